/*
 * Returns bonus damage equal to a multiplier times the most recent damage the player received. A
 * crit also adds the damage from the hit before that. Without a health controller the bonus is
 * zero.
 */
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageFromDamageReceived : AttackBaseDamageModifier
    {
        public float multiplier = 1;

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController statusEffectController, int critCount = 0)
        {

            float dmg = 0;
            if (healthController != null)
            {
                if (critCount > 0)
                {
                    // Example: a last hit of 4 and a previous hit of 6 with multiplier 1 give 4
                    // normally or 10 on a crit.
                    dmg = this.multiplier * (healthController.LastSourceOfDamage +
            healthController.NextToLastSourceOfDamage);
                }
                else
                {
                    dmg = this.multiplier * healthController.LastSourceOfDamage;
                }
            }

            return dmg;
        }

        void OnValidate()
        {
            var man = GetComponent<I2.Loc.LocalizationParamsManager>();
            // A multiplier of exactly 1 shows as an empty prefix. Any other value renders with a
            // trailing asterisk, for example "2*".
            man.SetParameterValue("MULTIPLIER", this.multiplier == 1 ? "" : $"{multiplier}*", true);                        
        }
    }
}
