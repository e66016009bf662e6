/*
 * Grants bonus damage for each time the player has damaged themselves this battle, as counted by
 * the BattleController. Crits use a larger per-count bonus. It returns zero when no DeckManager is
 * passed or no controller is found. OnValidate mirrors both bonus values into localization
 * parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageWhenSelfDamaged : AttackBaseDamageModifier
    {
        public int normalDamageBonus = 1;
        public int critDamageBonus = 2;

        BattleController _battleController;

        public override float GetDamageMod(DeckManager deckManager,
            Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController sfController, int critCount = 0)
        {
            // A null deckManager returns zero before any scene lookup. The deck itself is not
            // otherwise read.
            if (deckManager == null)
            {
                return 0;
            }

            float dmg = 0;
            
            if (this._battleController == null)
            {
                this._battleController = Object.FindObjectOfType<BattleController>();
            }
            if (this._battleController != null)
            {
                // Example: 3 self-damage events give 3 normally and 6 on a crit at the defaults.
                dmg = this._battleController.selfDamageCount * (critCount == 0 ? normalDamageBonus : critDamageBonus);
            }

            return dmg;
        }

        private void OnValidate()
        {
            var manager = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (manager != null)
            {
                manager.SetParameterValue("SELF_DMG_BOOST_DMG", this.normalDamageBonus.ToString(), true);
                manager.SetParameterValue("SELF_DMG_BOOST_CRIT", this.critDamageBonus.ToString(), true);
            }                        
        }

    }
}
