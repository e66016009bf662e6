using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour
{
    public static bool PlatformRequiresIAPUnlock;
    public static bool FullGamePurchased;
    private IStoreController _storeController;

    /// <summary>
    /// Locked only where the platform needs an IAP unlock and no receipt was seen. On other
    /// platforms it is always unlocked.
    /// </summary>
    public static bool IsFullGameLocked
    {
        get
        {
            return PlatformRequiresIAPUnlock && !FullGamePurchased;
        }
    }

    private void Awake()
    {
        // Static flags set here, so IsFullGameLocked reads false until this Awake runs.
        PlatformRequiresIAPUnlock = Application.isMobilePlatform || Application.platform == RuntimePlatform.WebGLPlayer; // Mobile and WebGL platforms require IAP to unlock game
        if (PlatformRequiresIAPUnlock)
            GetComponent<IAPListener>().enabled = true; // Enables Purchase Listeners
    }

    /// Purchasing Boilerplate
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogWarning("Unity Purchasing Initialization Failed.");
    }

    public void OnInitializeFailed(InitializationFailureReason error, string message)
    {
        Debug.LogWarning("Unity Purchasing Initialization Failed with message: " + message);
    }

    /// OnPurchaseComplete gets hooked to here
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
    {
        if (purchaseEvent.purchasedProduct.hasReceipt)
        {
            Debug.Log("Purchase Processed!");
            FullGamePurchased = true;
        }
        // Completes the transaction even without a receipt, so it is finished rather than left
        // pending. Only a receipt unlocks the game.
        return PurchaseProcessingResult.Complete;
    }

    /// There is a feature on android where if the app closes during purchase-fetching, you will receive your purchase on the next update loop. This function handles that. 
    /// There is no iOS equivelant
    public void HandlePurchaseComplete(Product product)
    {
        if (product.hasReceipt)
        {
            Debug.Log("Full Game granted from Existing purchase!");
            FullGamePurchased = true;
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogWarning("Unity Purchase Failed. " + failureReason.ToString());
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
        if(PlatformRequiresIAPUnlock)
        {
            // A missing product or missing receipt gives false. Ownership is re-read on every
            // initialization.
            FullGamePurchased = controller.products.WithID("peglin_full_game")?.hasReceipt ?? false;
            Debug.Log("Store Initialized. Full Game Purchase Owned? " + FullGamePurchased);
        }
    }
}
