// The pointer: in the first scene the input-type manager (on the event system) and the cursor; in the battle the
// board's pointer detector (the camera finds it under the pointer), the fire button of click-to-aim mode, the drawn
// orb's details and the speed-up badge.
using System.Linq;
using Battle;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.OrbDisplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The input-type manager on the event system, and the cursor with its four (blank) textures.</summary>
        private static void PointerInput(GameObject eventSystem)
        {
            eventSystem.AddComponent<ControllerInputManager>();
            var cursor = Inactive<CursorManagement>("CursorManagement", null);
            cursor.normalCursor = CursorTexture("cursor_normal");
            cursor.targetCursor = CursorTexture("cursor_target");
            cursor.readyToShootCursor = CursorTexture("cursor_ready");
            cursor.duringShotCursor = CursorTexture("cursor_shot");
            cursor.gameObject.SetActive(true);
        }

        private static Texture2D CursorTexture(string name)
        {
            return new Texture2D(32, 32, TextureFormat.ARGB32, false) { name = name };
        }

        /// <summary>
        /// The battle's pointer parts: the camera's raycaster, the detector over the board (PlayfieldMouseDetection), the
        /// fire button (FireButton, on FireButtonCanvas), the drawn orb's details (ShotDetails: OrbName, OrbDamage,
        /// OrbCrit, OrbDescription) and the speed-up badge (SpeedupIndicator, its amount in SpeedupText).
        /// </summary>
        private static void BattlePointer(Canvas canvas)
        {
            UnityEngine.Camera camera = Object.FindObjectsOfType<UnityEngine.Camera>().OrderBy(c => c.GetInstanceID()).Last();
            camera.gameObject.AddComponent<Physics2DRaycaster>();

            // Over the pegboard, below the enemies; on the layer that the game's physics queries leave out.
            var playfield = new GameObject("PlayfieldMouseDetection");
            playfield.layer = 2;
            playfield.transform.position = new Vector3(0f, -1.75f);
            var area = playfield.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            area.size = new Vector2(10f, 6.5f);
            var detector = playfield.AddComponent<PlayfieldMouseDetector>();

            var fireCanvas = new GameObject("FireButtonCanvas", typeof(RectTransform));
            fireCanvas.SetActive(false);
            fireCanvas.transform.SetParent(canvas.transform, false);
            fireCanvas.AddComponent<Canvas>();
            Wire(fireCanvas.AddComponent<ConditionalFireButton>(), "_mouseDetector", detector);
            Button fire = Button("FireButton", fireCanvas.transform, null);
            var fireButton = fire.gameObject.AddComponent<PachinkoFireButton>();
            Wire(fireButton, "_relicManger", Content.RelicManager);
            fire.onClick.AddListener(fireButton.FireButton);
            fireCanvas.SetActive(true);

            var details = Inactive<ShotDetailsWidget>("ShotDetails", canvas.transform);
            details.gameObject.AddComponent<RectTransform>();
            details._scrollAnim = details.gameObject.AddComponent<Animator>();
            details._mask = Ui<Mask>("ShotDetailsMask", details.transform);
            var info = Inactive<OrbInfoWidget>("OrbInfo", details._mask.transform);
            info.gameObject.AddComponent<RectTransform>();
            Wire(info, "_nameText", Ui<TextMeshProUGUI>("OrbName", info.transform));
            Wire(info, "_damageText", Ui<TextMeshProUGUI>("OrbDamage", info.transform));
            Wire(info, "_critText", Ui<TextMeshProUGUI>("OrbCrit", info.transform));
            Wire(info, "_descriptionText", Ui<TextMeshProUGUI>("OrbDescription", info.transform));
            Wire(info, "_defaultColor", Color.white);
            Wire(info, "_betterColor", Color.green);
            Wire(info, "_worseColor", Color.red);
            info.gameObject.SetActive(true);
            details._orbInfoWidget = info;
            details.gameObject.SetActive(true);

            var speedup = Inactive<SpeedupIndicator>("SpeedupIndicator", canvas.transform);
            speedup.gameObject.AddComponent<RectTransform>();
            speedup.gameObject.AddComponent<Image>();
            speedup.gameObject.AddComponent<Button>().onClick.AddListener(speedup.ToggleSpeedup);
            speedup.SpeedupNotPressed = Content.BlankSprite("speedup_off");
            speedup.SpeedupPressed = Content.BlankSprite("speedup_on");
            speedup.Text = Ui<TextMeshProUGUI>("SpeedupText", speedup.transform);
            speedup.gameObject.SetActive(true);
        }
    }
}
