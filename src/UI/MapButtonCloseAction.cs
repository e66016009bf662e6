/*
 * Forwards a button press to the preview camera movement component on the main camera, and does
 * nothing when that camera has none.
 */
using Map.MinimapView;
using UnityEngine;

namespace UI
{
    public class MapButtonCloseAction : MonoBehaviour
    {
        public void MapButtonPressed()
        {
            var previewCameraController = Camera.main.GetComponent<MapPreviewCameraMovement>();
            if (previewCameraController != null)
            {
                previewCameraController.MapButtonPressed();
            }
        }
    }
}
