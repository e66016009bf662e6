// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension: the detailed purchase failure description.
namespace UnityEngine.Purchasing.Extension
{
    public class PurchaseFailureDescription
    {
        public PurchaseFailureReason reason { get; }
    }
}
