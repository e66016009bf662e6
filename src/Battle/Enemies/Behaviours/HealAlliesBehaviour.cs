/*
 * Heal settings plus a turn counter that gates how often a heal is allowed.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class HealAlliesBehaviour : MonoBehaviour
    {
        public float healAmount = 30;
        public float damageBuffHealMod = 5;
        public float numDamagedAlliesRequired = 2;
        public float healInterval = 1;
        public float turnsSinceHeal = 0;

        /// <summary>
        /// Returns true and resets once the counter reaches healInterval, and counts up otherwise.
        /// With interval 1 and counter 0, calls go false, true, false, true.
        /// </summary>
        public bool CheckForHeal()
        {
            if (turnsSinceHeal >= healInterval)
            {
                turnsSinceHeal = 0;
                return true;
            }
            else
            {
                turnsSinceHeal++;
                return false;
            }
        }
    }
}
