// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension: the purchasing-module interface and the detailed
// purchase failure description.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public class PurchaseFailureDescription
    {
        public PurchaseFailureDescription(string productId, PurchaseFailureReason reason, string message)
        {
            this.productId = productId;
            this.reason = reason;
            this.message = message;
        }

        public string productId { get; }

        public PurchaseFailureReason reason { get; }

        public string message { get; }
    }
}
