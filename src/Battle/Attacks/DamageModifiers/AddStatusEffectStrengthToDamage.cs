/*
 * Adds base damage scaled by the strength of one status effect on the player; it reads that
 * strength and does not change it.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class AddStatusEffectStrengthToDamage : AttackBaseDamageModifier
    {
        public StatusEffectType effectToConsume;
        public float damagePerStack = 1f;
        public float critPerStack = 2f;
        public int stackDivisor = 1;
    
        private I2.Loc.LocalizationParamsManager _paramsManager;

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController sfController, int critCount = 0)
        {
            if (sfController != null)
            {
                // Strength 6 with divisor 2 gives 3 stacks, which the defaults turn into 3 damage
                // on a normal hit and 6 when any crit is counted. Ceil rounds fractional results
                // up, and a missing status controller yields 0.
                var amt = sfController.EffectStrength(effectToConsume) / stackDivisor;
                if (critCount != 0)
                {
                    return Mathf.Ceil(critPerStack * amt);
                }
                else
                {
                    return Mathf.Ceil(damagePerStack * amt); 
                }
            }
            return 0f;
        }

        private void SetLocParams()
        {
            _paramsManager.SetParameterValue("STATUS_EFFECT_BONUS_DMG", damagePerStack.ToString());
            _paramsManager.SetParameterValue("STATUS_EFFECT_BONUS_CRIT", critPerStack.ToString());
            _paramsManager.SetParameterValue("STATUS_EFFECT_COUNT", stackDivisor.ToString());
        }
    }
}
