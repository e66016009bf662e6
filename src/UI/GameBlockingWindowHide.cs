/*
 * Hides a target object, and can also disable a second component, while the game is paused or a
 * blocking window is open. It rechecks each time pause, map preview or inventory is toggled.
 */
using PeglinUI;
using Map.MinimapView;
using UnityEngine;

namespace UI
{
    public class GameBlockingWindowHide : MonoBehaviour
    {
        public GameObject toControl;
        public MonoBehaviour altControl;

        private void OnEnable()
        {
            PauseMenu.OnPauseToggled += ToggleActive;
            MapPreviewOpenClose.onMapPreviewToggled += ToggleActive;
            InventoryViewController.onInventoryViewToggled += ToggleActive;
        }
        
        
        private void OnDisable()
        {
            PauseMenu.OnPauseToggled -= ToggleActive;
            MapPreviewOpenClose.onMapPreviewToggled -= ToggleActive;
            InventoryViewController.onInventoryViewToggled -= ToggleActive;

        }

        private void ToggleActive(bool windowVisible)
        {
            // The event's own flag is ignored; the shared window and pause flags decide
            // visibility, whichever event fired.
            var shouldHide = GameBlockingWindow.windowOpen || PauseMenu.Paused;
            toControl?.SetActive(!shouldHide);

            if (altControl != null)
            {
                altControl.enabled = !shouldHide;
            }
        }
    }
}
