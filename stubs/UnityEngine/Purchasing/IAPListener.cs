// Stand-in for Unity IAP's codeless IAPListener: the component that receives purchases; with no store, none come.
namespace UnityEngine.Purchasing
{
    public class IAPListener : MonoBehaviour
    {
    }
}
