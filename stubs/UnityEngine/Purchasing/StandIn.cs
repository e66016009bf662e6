// Stand-in only (no Unity IAP counterpart): the one way to own a product. Only a test's own code calls
// GrantForTest; nothing in the host, its input or a setting does. Grants are dropped by PlayerLoop.Reset.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StandIn
    {
        private static readonly HashSet<string> Granted = new HashSet<string>();

        static StandIn()
        {
            PlayerLoop.Resetting += Granted.Clear;
        }

        /// <summary>
        /// For tests: the product now has a receipt, a purchase of it is processed, and every enabled IAPListener
        /// receives it at once, as the store delivers an owned purchase.
        /// </summary>
        public static void GrantForTest(string productId)
        {
            Granted.Add(productId);
            foreach (IAPListener listener in Object.FindObjectsOfType<IAPListener>())
            {
                if (listener.enabled)
                {
                    listener.onPurchaseComplete.Invoke(new Product(new ProductDefinition(productId, ProductType.NonConsumable)));
                }
            }
        }

        internal static bool IsGranted(string productId)
        {
            return productId != null && Granted.Contains(productId);
        }
    }
}
