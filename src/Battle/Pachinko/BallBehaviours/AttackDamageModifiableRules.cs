/*
 * Holds four editor flags that say how damage boosts relate to base and crit damage; it has no
 * logic of its own.
 */
using Battle;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class AttackDamageModifiableRules : MonoBehaviour
    {
        public bool baseDamageNonMod;
        public bool critDamageNonMod;
        public bool regularBoostAppliesToCrit;
        public bool critBoostAppliesToRegular;
    }
}
