// The full game's store on a phone: the unlock buttons are the store's buy buttons (IAPButton) for the full game,
// and the IAPManager's listener hears the store's answers. The billing stand-in never pays: a purchase fails, and
// the failure goes to the game's own failure paths (PurchaseFailed, IAPManager.OnPurchaseFailed).
using PeglinUI;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The full game's product, as IAPManager looks it up in the store.</summary>
        private const string FullGameProduct = "peglin_full_game";

        /// <summary>The IAPManager's listener (enabled by its Awake where the platform needs the unlock): failed purchases go to it.</summary>
        private static void StoreListener(IAPManager manager)
        {
            manager.GetComponent<IAPListener>().onPurchaseFailed.AddListener(manager.OnPurchaseFailed);
        }

        /// <summary>Makes the button buy the full game; the store's failure goes to the method.</summary>
        private static void StoreButton(Button button, UnityAction<Product, PurchaseFailureDescription> failed)
        {
            var store = button.gameObject.AddComponent<IAPButton>();
            store.productId = FullGameProduct;
            store.onPurchaseDetailedFailedEvent.AddListener(failed);
        }
    }
}
