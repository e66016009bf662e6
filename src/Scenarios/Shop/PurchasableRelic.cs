/*
 * Wraps a relic as a shop item with a flat price of 50 times the shop's cost multiplier. Buying
 * hands the relic to the relic manager, and display uses the relic's sprite at unit scale with a
 * white tint.
 */
using Relics;
using UnityEngine;

namespace Scenarios.Shop
{
    public class PurchasableRelic : IPurchasableItem
    {
        private Relic _relic;
        private RelicManager _relicManager;
        private int _costMultiplier;
        
        public PurchasableRelic(Relic relic, RelicManager rm, int costMultiplier)
        {
            _costMultiplier = costMultiplier;
            _relic = relic;
            _relicManager = rm;
        }
        
        public void PurchaseItem()
        {
            Debug.Log($"Purchased relic {_relic}");
            _relicManager.AddRelic(_relic);
        }

        public Sprite GetPurchasableImage()
        {
            return _relic.sprite;
        }

        public Vector3 GetSpriteLocalScale()
        {
            return Vector3.one;
        }

        public Color GetSpriteColor()
        {
            return Color.white;
        }

        public int GetCost()
        {
            // A multiplier of 2 gives 100; the price does not depend on the relic itself.
            return 50*_costMultiplier;
        }

        public void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false)
        {
            TooltipManager.Instance.ShowTooltipRelic(_relic, position, offset, followMousePosition);
        }

        /// <summary>
        /// A relic whose effect is NONE always counts as unlocked, so it never gets the new-reward
        /// icon.
        /// </summary>
        public bool GetUnlocked()
        {
            return Saving.PersistentPlayerData.Instance.UnlockedRelics.Contains(_relic.effect) || Saving.PersistentPlayerData.Instance.QueuedRelicUnlocks.Contains(_relic.effect) || _relic.effect == RelicEffect.NONE;
        }

        public void ShowUpgradeDetailsPanel(PeglinUI.PostBattle.UpgradeConfirmationRelic panel)
        {
            panel.Populate(_relic, GetCost());
        }
    }
}
