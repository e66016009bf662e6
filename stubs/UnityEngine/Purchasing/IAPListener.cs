// Stand-in for Unity IAP's codeless IAPListener: a component whose onPurchaseComplete event receives purchases
// that no button handled. With the stand-in's unpaid store it fires only for a product a test granted.
using System;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public class IAPListener : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product>
        {
        }

        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
    }
}
