/*
 * Adds flat damage equal to held gold times multiplyCoinAmount, rounded to an integer, ignoring
 * deck, relics and crits; for example, 40 gold at 0.5 gives 20.
 */
using Currency;
using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    public class AddFlatDamageForHeldCoins : AttackFlatDamageModifier
    {
        public float multiplyCoinAmount = 1f;

        public override float GetFlatDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            return Mathf.RoundToInt(CurrencyManager.Instance.GoldAmount * multiplyCoinAmount);
        }

        /// <summary>
        /// In the editor, pushes the multiplier into a localization parameter when the component
        /// has a params manager.
        /// </summary>
        private void OnValidate()
        {
            var ll = GetComponent<I2.Loc.LocalizationParamsManager>();
            if (ll != null)
            {
                ll.SetParameterValue("DMG_PER_COINS_MUlTIPLIER", multiplyCoinAmount.ToString());
            }
        }
    }
}
