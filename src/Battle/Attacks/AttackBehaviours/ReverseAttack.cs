/*
 * Holds only data: a fixed x offset constant and a crit-only flag.
 */
using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
    public class ReverseAttack : MonoBehaviour
    {
        public const float RIGHT_FIRING_X_OFFSET = 16f;

        public bool onlyOnCrit = true;
    }
}
