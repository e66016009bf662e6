// Stand-in for Unity IAP's codeless IAPButton: a button that buys its product from the store. There is no billing
// behind it, so a purchase always fails as unavailable: the failure goes to the button's detailed failure event and
// to every enabled IAPListener, and nothing is ever paid.
using System;
using UnityEngine.Events;
using UnityEngine.Purchasing.Extension;
using UnityEngine.UI;

namespace UnityEngine.Purchasing
{
    [RequireComponent(typeof(Button))]
    public class IAPButton : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseDetailedFailedEvent : UnityEvent<Product, PurchaseFailureDescription>
        {
        }

        public string productId;

        public OnPurchaseDetailedFailedEvent onPurchaseDetailedFailedEvent = new OnPurchaseDetailedFailedEvent();

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(PurchaseProduct);
        }

        /// <summary>Asks the store for the product, which refuses: no purchase is possible.</summary>
        public void PurchaseProduct()
        {
            var product = new Product(new ProductDefinition(productId));
            var failure = new PurchaseFailureDescription(PurchaseFailureReason.PurchasingUnavailable);
            onPurchaseDetailedFailedEvent.Invoke(product, failure);
            foreach (IAPListener listener in FindObjectsOfType<IAPListener>())
            {
                if (listener.isActiveAndEnabled)
                {
                    listener.onPurchaseFailed.Invoke(product, failure.reason);
                }
            }
        }
    }
}
