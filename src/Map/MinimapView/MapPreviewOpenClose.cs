/*
 * Shows and hides the map preview and keeps its state in static flags that other code reads. Open
 * records the focused UI element and moves focus to the close button. Close hides the preview and,
 * at the end of the frame, clears wasOpenThisFrame and restores that focus. Both notify
 * onMapPreviewToggled subscribers.
 */
using System.Collections;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Map.MinimapView
{
    public class MapPreviewOpenClose : MonoBehaviour
    {
        public delegate void MapPreviewToggle(bool open);
        /// <summary>
        /// Starts with an empty handler, so it can be invoked with no subscribers.
        /// </summary>
        public static MapPreviewToggle onMapPreviewToggled = open => { };
        
        public GameObject mapContents;
        public GameObject mapPreviewBackground;
        public GameObject closeButton;
        private RewiredEventSystem _rewiredEventSystem;
        private GameObject _previouslySelected;
        
        public static bool isOpen = false;
        /// <summary>
        /// wasOpenThisFrame stays true for the rest of the frame in which the preview closes.
        /// </summary>
        public static bool wasOpenThisFrame = false;

        private void OnEnable()
        {
            // Flag needs to get set back to false for map preview, since we no longer unload the map tool
            SceneManager.sceneLoaded += CloseOnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= CloseOnSceneLoaded;

            isOpen = false;
            wasOpenThisFrame = false;
        }

        public void CloseButtonPressed()
        {
            // Routes closing through the camera script so that its state machine and camera return
            // run; without that script on the main camera, the button does nothing.
            var cameraMovement = Camera.main.GetComponent<MapPreviewCameraMovement>();

            if (cameraMovement != null)
            {
                cameraMovement.MapButtonPressed();
            }
        }
        
        public void Open()
        {
            // Without map contents nothing happens, and no flags or events change.
            if (mapContents == null)
                return;
            
            isOpen = true;
            wasOpenThisFrame = true;
            _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
            _rewiredEventSystem.SetSelectedGameObject(closeButton);
            mapContents.SetActive(true);
            mapPreviewBackground.SetActive(true);
            onMapPreviewToggled?.Invoke(isOpen);
        }

        public void Close(bool instant = false)
        {
            isOpen = false;
            onMapPreviewToggled?.Invoke(isOpen);
            StartCoroutine(MarkClosedAtEndOfFrame());
            mapContents.SetActive(false);
            mapPreviewBackground.SetActive(false);
        }
        
        private void CloseOnSceneLoaded(Scene arg0, LoadSceneMode loadSceneMode)
        {
            isOpen = false;
            wasOpenThisFrame = false;
        }

        private IEnumerator MarkClosedAtEndOfFrame()
        {
            // End of frame coroutine makes it so we can tell if we should queue an action
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;

            wasOpenThisFrame = false;
            
            if (_previouslySelected != null)
            {
                _rewiredEventSystem.SetSelectedGameObject(_previouslySelected);
            }
        }

        public void CloseMapUI()
        {
            // Unlike Close, this hides only the background, leaves wasOpenThisFrame and focus
            // alone, and notifies no one.
            isOpen = false;
            mapPreviewBackground.SetActive(false);
        }
    }
}
