using Battle.StatusEffects;
using UnityEngine;
using StatusEffect = Battle.StatusEffects.StatusEffect;

namespace Battle.Enemies.Behaviours
{
    public class ApplyStatusEffectsToPlayerBehaviour : MonoBehaviour
    {
        public StatusEffect[] statuses;
        /// <summary>
        /// With interval 1 effects apply every other call; a value of 0 or less makes them apply on
        /// every call.
        /// </summary>
        public int applicationInterval = 1;
        public int turnsSinceApplication = 1;
        public string animOverride;

        /// <summary>
        /// Checks to see if the StatusEffectsApplicationBehaviour should apply its StatusEffects this turn.
        /// </summary>
        public bool CheckForApplication()
        {
            if (turnsSinceApplication >= applicationInterval)
            {
                // Reset to 0, so the next application needs applicationInterval further calls.
                turnsSinceApplication = 0;
                return true;
            }
            else
            {
                turnsSinceApplication += 1;
                return false;
            }
        }

        /// <summary>
        /// Increments the intensity of all status effects applied by this component. Use this in conjunction with something else like an EffectPassingEnemiesBehaviour to create an aura effect.
        /// </summary>
        public void IncreaseStatusEffectApplicationIntencity(int amount)
        {
            for (int i = 0; i < statuses.Length; i ++)
            {
                // Changes the shared array entries, so the increase lasts for all later
                // applications.
                statuses[i].Intensity += amount;
            }
        }
    }
}
