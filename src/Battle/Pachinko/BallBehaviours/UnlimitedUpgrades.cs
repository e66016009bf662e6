/*
 * Adds damage in proportion to how many times the ball has been upgraded, at a higher rate on
 * crits.
 */
using Battle.Attacks.DamageModifiers;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class UnlimitedUpgrades : AttackBaseDamageModifier
    {
        public int damageIncrease = 1;
        public int critIncrease = 2;

        private int _timesUpgraded;

        public int timesUpgraded { get { return _timesUpgraded; } set { _timesUpgraded = value; } }

        public override float GetDamageMod(DeckManager deckManager, Relics.RelicManager relicManager,
            PlayerHealthController healthController, PlayerStatusEffectController statusEffectController,
            int critCount = 0)
        {
            // Crit count only picks the rate and doesn't scale it: 3 upgrades give 3 with no crit
            // and 6 with any crit.
            return critCount < 1 ? damageIncrease * _timesUpgraded : critIncrease * _timesUpgraded;
        }

        /// <summary>
        /// Writes both rates into the localized text parameters.
        /// </summary>
        private void OnValidate()
        {
            var manager = GetComponent<I2.Loc.LocalizationParamsManager>();
            manager.SetParameterValue("UPG_DMG", damageIncrease.ToString(), true);
            manager.SetParameterValue("UPG_CRIT", critIncrease.ToString(), true);
        }
    }
}
