/*
 * Chooses which end-of-content canvas to show when enabled. The demo canvas is shown while the
 * release demo is active, and the unlock canvas on platforms that need an in-app purchase that
 * hasn't been made. Otherwise the full release canvas is shown. Purchase callbacks switch to the
 * release canvas once the game counts as bought.
 */
using System.Collections.Generic;
using PeglinUI;
using Saving;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class DemoEndingManager : MonoBehaviour
{
    public GameObject DemoCanvas;
    public Canvas UnlockFullGameCanvas;
    public GameObject ReleaseCanvas;

    private static readonly List<string> _mapNames = new List<string>()
    {
        "ForestMap", "CastleMap", "MinesMap"
    };

    private void OnEnable()
    {
        if (ReleaseDemoManager.ReleaseDemoActive)
        {
            SetUpDemo();
            return;
        }

        if (IAPManager.PlatformRequiresIAPUnlock && !IAPManager.FullGamePurchased)
        {
            SetUpFullGameUnlock();
            return;
        }

        if (ReleaseDemoManager.ReleaseDemoActive)
        {
            SetUpDemo();
            return;
        }

        SetUpRelease();
    }

    private void SetUpDemo()
    {
        DemoCanvas.SetActive(true);
        UnlockFullGameCanvas.gameObject.SetActive(false);
        ReleaseCanvas.SetActive(false);
        // Entering the demo ending also asks SaveManager to delete the save.
        SaveManager.RequestDelete();
    }

    private void SetUpFullGameUnlock()
    {
        if (DemoCanvas != null)
        {
            DemoCanvas.SetActive(false);
        }
        UnlockFullGameCanvas.gameObject.SetActive(true);
        ReleaseCanvas.SetActive(false);
    }

    /// <summary>
    /// Each canvas is null-checked here, so this works in scenes that lack any of them.
    /// </summary>
    private void SetUpRelease()
    {
        if (DemoCanvas != null)
        {
            DemoCanvas.SetActive(false);
        }

        if (UnlockFullGameCanvas != null)
        {
            UnlockFullGameCanvas.gameObject.SetActive(false);
        }

        if (ReleaseCanvas != null)
        {
            ReleaseCanvas.SetActive(true);
        }
    }

    public void FullGamePurchaseSuccessful()
    {
        IAPManager.FullGamePurchased = true;
        SetUpRelease();
        PersistentPlayerData.Instance.SavePersistentData(true, false);
    }

    public void PurchaseFailed(Product product, PurchaseFailureDescription failureDescription)
    {
        // A duplicate transaction is taken as proof the game is already owned, so it unlocks just
        // as a success does, but without saving persistent data.
        if (failureDescription.reason == PurchaseFailureReason.DuplicateTransaction)
        {
            IAPManager.FullGamePurchased = true;
            SetUpRelease();
        }
    }
}
