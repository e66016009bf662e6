/*
 * Holds one integer setting, defaulting to 1, and runs no logic of its own.
 */
using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
#pragma warning disable CS0649
    public class CritsGrantPierceAttackBehaviour :  MonoBehaviour
    {
        public int maxPierceAmount = 1;
    }
#pragma warning restore
}
