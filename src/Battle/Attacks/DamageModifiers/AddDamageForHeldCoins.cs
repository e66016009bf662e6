/*
 * Grants one point of bonus damage for every coinModifier gold the player holds, and doubles it on
 * any crit. In the editor it writes the ratio into a localization parameter for the description
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using Currency;
using Battle.StatusEffects;

namespace Battle.Attacks.DamageModifiers
{
    public class AddDamageForHeldCoins : AttackBaseDamageModifier
    {

        public int coinModifier = 30;

        BattleController _battleController;

        public override float GetDamageMod(DeckManager deckManager,
            Relics.RelicManager relicManager, PlayerHealthController healthController, PlayerStatusEffectController sfController, int critCount = 0)
        {

            // Example: 95 gold with coinModifier 30 floors to 3, and a crit makes it 6.
            float dmg = Mathf.FloorToInt(
                CurrencyManager.Instance.GoldAmount / this.coinModifier);

            if (critCount > 0)
            {
                return dmg * 2;
            }

            return dmg;
        }

        private void OnValidate()
        {
            // OnValidate runs when inspector values change, so the shown ratio follows
            // coinModifier. Objects without a params manager are skipped.
            var manager = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (manager != null)
            {
                manager.SetParameterValue("DMG_PER_COINS", this.coinModifier.ToString(), true);
            }
        }
    }
}
