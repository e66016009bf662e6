// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension: the detailed purchase failure description.
namespace UnityEngine.Purchasing.Extension
{
    public class PurchaseFailureDescription
    {
        internal PurchaseFailureDescription(PurchaseFailureReason reason)
        {
            this.reason = reason;
        }

        public PurchaseFailureReason reason { get; }
    }
}
