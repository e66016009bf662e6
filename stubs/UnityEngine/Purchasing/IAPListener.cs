// Stand-in for Unity IAP's codeless IAPListener: the component that receives the store's answers while enabled;
// with no store, the only answer is a failed purchase (from an IAPButton).
using System;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public class IAPListener : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseFailedEvent : UnityEvent<Product, PurchaseFailureReason>
        {
        }

        public OnPurchaseFailedEvent onPurchaseFailed = new OnPurchaseFailedEvent();
    }
}
