/*
 * Adds bonus damage in proportion to the player's missing health. Crits use a larger fraction, and
 * the result is floored to a whole number.
 */
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageRelativeToMissingHealth : AttackBaseDamageModifier
    {
        public float regularHitMultiplier = 0.05f;
        public float critHitMultiplier = 0.1f;

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController statusEffectController, int critCount = 0)
        {

            float dmg = 0;
            if (healthController != null)
            {
                // Missing health is measured against the current maximum, so it is zero at full
                // health.
                float missingHealth = healthController.MaxHealth - healthController.CurrentHealth;
                dmg = critCount > 0 ? missingHealth * this.critHitMultiplier :
                    missingHealth * this.regularHitMultiplier;

                // Example: 100 max and 40 current leave 60 missing, giving 3 normally or 6 on a
                // crit. With 30 missing, 1.5 floors to 1.
                dmg = Mathf.Floor(dmg);
            }

            return dmg;
        }
    }
}
