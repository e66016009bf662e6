/*
 * Shows the full-game unlock button only while IAPManager reports the game as locked, and keeps
 * the restore button hidden. On platforms that require an IAP unlock, the saved purchase flag is
 * merged into IAPManager.FullGamePurchased when the menu is enabled. Both a successful purchase
 * and a duplicate-transaction failure mark the game as purchased.
 */
using Saving;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace PeglinUI
{
    public class MainMenuIAPButtonController : MonoBehaviour
    {
        public Button FullGameUnlockButton;
        public Button RestorePurchasesButton;

        void OnEnable()
        {
            // The OR never clears a purchase that is already recorded.
            if(IAPManager.PlatformRequiresIAPUnlock)
                IAPManager.FullGamePurchased = IAPManager.FullGamePurchased || PersistentPlayerData.Instance.HasPurchasedFullGameUnlock;
            
            UpdatePurchaseButtonVisible();
        }

        private void UpdatePurchaseButtonVisible()
        {
            FullGameUnlockButton.gameObject.SetActive( IAPManager.IsFullGameLocked );
            bool restoreButtonActive = false;
            RestorePurchasesButton.gameObject.SetActive( restoreButtonActive );
        }

        public void PurchaseSuccessful()
        {
            IAPManager.FullGamePurchased = true;
            UpdatePurchaseButtonVisible();
            // Only the success path saves persistent data.
            PersistentPlayerData.Instance.SavePersistentData(true);
        }
        
        public void PurchaseFailed( Product product, PurchaseFailureDescription failureDescription )
        {
            // A duplicate transaction means the product is already owned. Other failure reasons
            // leave the state unchanged.
            if (failureDescription.reason == PurchaseFailureReason.DuplicateTransaction)
            {
                IAPManager.FullGamePurchased = true;
                UpdatePurchaseButtonVisible();
            }
        }
    }
}
