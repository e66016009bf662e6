// Stand-in for Unity IAP's (UnityEngine.Purchasing) result enums.
namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        DuplicateTransaction,
        PurchasingUnavailable,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }
}
