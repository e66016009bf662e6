// Stand-in for Unity's Input (pointer, mouse buttons, keys): it reports the state that the start sets through
// the Set* methods; a press or release shows as Down / Up during the next frame only. There is no wheel and no
// touch screen. Each frame the collider under the pointer gets OnMouseEnter / OnMouseOver / OnMouseExit, and
// OnMouseDown / OnMouseUp / OnMouseUpAsButton for the left button, as the engine sends them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        N = 110,
        UpArrow = 273,
        DownArrow = 274,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> KeyDownFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> KeyUpFrame = new Dictionary<KeyCode, int>();
        private static GameObject _hovered;
        private static GameObject _pressed;

        static Input()
        {
            PlayerLoop.Resetting += Clear;
            PlayerLoop.Ticked += SendMouseMessages;
        }

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount => 0;

        public static Vector2 mouseScrollDelta => Vector2.zero;

        /// <summary>Any key or mouse button held.</summary>
        public static bool anyKey => HeldKeys.Count > 0;

        /// <summary>Any key or mouse button pressed in this frame.</summary>
        public static bool anyKeyDown => KeyDownFrame.Values.Contains(Time.frameCount);

        public static bool GetKeyDown(KeyCode key)
        {
            return KeyDownFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
        }

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static bool GetMouseButton(int button)
        {
            return HeldKeys.Contains(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return KeyUpFrame.TryGetValue(KeyCode.Mouse0 + button, out int frame) && frame == Time.frameCount;
        }

        // The start's input, stand-in only.

        /// <summary>A key or mouse button was pressed (stand-in only: Rewired's controllers follow it).</summary>
        public static event System.Action<KeyCode> KeyPressed;

        /// <summary>The pointer moved (stand-in only: Rewired's mouse follows it).</summary>
        public static event System.Action PointerMoved;

        public static void SetMousePosition(Vector3 position)
        {
            bool moved = position != mousePosition;
            mousePosition = position;
            if (moved)
            {
                PointerMoved?.Invoke();
            }
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && HeldKeys.Add(key))
            {
                KeyDownFrame[key] = Time.frameCount + 1;
                KeyPressed?.Invoke(key);
            }
            else if (!down && HeldKeys.Remove(key))
            {
                KeyUpFrame[key] = Time.frameCount + 1;
            }
        }

        private static void SendMouseMessages()
        {
            Camera camera = Camera.main;
            Collider2D hit = camera == null ? null : Physics2D.OverlapPoint(camera.ScreenToWorldPoint(mousePosition), ~(1 << 2));
            GameObject over = hit != null ? hit.gameObject : null;
            if (_hovered != over)
            {
                Send(_hovered, "OnMouseExit");
                Send(over, "OnMouseEnter");
                _hovered = over;
            }
            Send(over, "OnMouseOver");
            if (GetMouseButtonDown(0))
            {
                _pressed = over;
                Send(over, "OnMouseDown");
            }
            if (GetMouseButtonUp(0))
            {
                Send(_pressed, "OnMouseUp");
                if (_pressed != null && _pressed == over)
                {
                    Send(over, "OnMouseUpAsButton");
                }
                _pressed = null;
            }
        }

        private static void Send(GameObject target, string message)
        {
            if (target == null)
            {
                return;
            }
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
            {
                if (mb.isActiveAndEnabled)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        private static void Clear()
        {
            HeldKeys.Clear();
            KeyDownFrame.Clear();
            KeyUpFrame.Clear();
            mousePosition = Vector3.zero;
            _hovered = null;
            _pressed = null;
        }
    }
}
