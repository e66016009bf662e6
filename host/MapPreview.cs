// The map preview from the battle and the rooms: on the map controller (which the rooms keep loaded under them) the
// preview's open and close with its contents (the controller's first child, the nodes and the player), background
// and close button (MapPreviewClose); on each room's and battle's camera the scroll over the map; the map button
// (MapButton, also the MapButton action) that opens and closes it.
using Map;
using Map.MinimapView;
using PeglinUI.ControllerSupport;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The preview's part of the map controller, and the tag by which the rooms find it.</summary>
        private static void MapPreview(MapController map)
        {
            map.gameObject.tag = "MapController";
            var preview = map.gameObject.AddComponent<MapPreviewOpenClose>();
            preview.mapContents = map.transform.GetChild(0).gameObject;
            // The parchment: its canvas stands over the map's nodes, where the camera moves to.
            Canvas parchment = Ui<Canvas>("MapPreview", map.transform);
            preview.mapPreviewBackground = Ui<Image>("MapPreviewBackground", parchment.transform).gameObject;
            preview.closeButton = Button("MapPreviewClose", preview.mapPreviewBackground.transform,
                preview.CloseButtonPressed).gameObject;
            preview.mapPreviewBackground.SetActive(false);
        }

        /// <summary>A room's camera with its return to its default place, then the preview's part.</summary>
        private static void RoomMapPreview(Canvas canvas)
        {
            UnityEngine.Camera.main.gameObject.AddComponent<ReturnCameraToDefaultPos>();
            MapPreview(canvas);
        }

        /// <summary>
        /// The camera's scroll over the map (a body for its forces, slowed by its drag) and the map button under the
        /// scene's canvas.
        /// </summary>
        private static void MapPreview(Canvas canvas)
        {
            GameObject camera = UnityEngine.Camera.main.gameObject;
            var body = camera.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            body.gravityScale = 0f;
            body.drag = 10f;
            var movement = camera.AddComponent<MapPreviewCameraMovement>();

            GameObject go = RoomObject("MapButton", canvas.transform);
            go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            go.AddComponent<Animator>();
            button.onClick.AddListener(go.AddComponent<MapButtonCloseAction>().MapButtonPressed);
            var input = go.AddComponent<MapButtonToInput>();
            input._rewiredAction = "MapButton";
            Wire(input, "_buttonDown", true);
            // The button opens and closes the preview, so its action is not held back while the preview is open.
            Wire(input, "_isBlockingWindow", true);
            go.AddComponent<MapButton>();
            movement.mapButton = button;
            go.SetActive(true);
        }
    }
}
