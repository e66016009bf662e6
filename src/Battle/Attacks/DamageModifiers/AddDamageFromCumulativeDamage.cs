/*
 * Scales bonus damage with the total damage the player has taken this battle. It uses separate
 * per-100-damage rates for normal hits and crits and rounds the result up.
 */
using UnityEngine;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageFromCumulativeDamage : AttackBaseDamageModifier
    {

        public float damageAt100DamageTaken = 10;
        public float critAt100DamageTaken = 15;

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController statusEffectController, int critCount = 0)
        {

            float dmg = 0;

            if (healthController != null)
            {
                // Example: 150 damage taken gives 10 × 1.5 = 15 normally. On a crit it gives 15 ×
                // 1.5 = 22.5, which rounds up to 23.
                dmg = Mathf.Ceil((critCount > 0 ? this.critAt100DamageTaken : this.damageAt100DamageTaken) * (healthController.totalDamageTakenThisBattle / 100f));
            }

            return dmg;
        }
    }
}
