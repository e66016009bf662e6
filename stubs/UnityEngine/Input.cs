// Stand-in for Unity's Input (mouse, keys, touches): it reports the state that the start sets through the
// Set* methods. A press or release shows as Down / Up during the next frame only.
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
        F7 = 288
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> KeyDownFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> KeyUpFrame = new Dictionary<KeyCode, int>();
        private static readonly bool[] HeldButtons = new bool[3];
        private static readonly int[] ButtonDownFrame = { -1, -1, -1 };
        private static readonly int[] ButtonUpFrame = { -1, -1, -1 };
        private static Vector2 _scrollDelta;
        private static int _scrollFrame = -1;

        static Input()
        {
            PlayerLoop.Resetting += Clear;
        }

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount { get; private set; }

        /// <summary>The wheel's movement during this frame.</summary>
        public static Vector2 mouseScrollDelta => _scrollFrame == Time.frameCount ? _scrollDelta : Vector2.zero;

        /// <summary>Any key or mouse button held.</summary>
        public static bool anyKey => HeldKeys.Count > 0 || HeldButtons.Any(b => b);

        /// <summary>Any key or mouse button pressed in this frame.</summary>
        public static bool anyKeyDown => KeyDownFrame.Values.Contains(Time.frameCount) || ButtonDownFrame.Contains(Time.frameCount);

        public static bool GetKeyDown(KeyCode key)
        {
            return KeyDownFrame.TryGetValue(key, out int frame) && frame == Time.frameCount;
        }

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static bool GetMouseButton(int button)
        {
            return ValidButton(button) && HeldButtons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return ValidButton(button) && ButtonDownFrame[button] == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return ValidButton(button) && ButtonUpFrame[button] == Time.frameCount;
        }

        // The start's input, stand-in only.

        public static void SetMousePosition(Vector3 position)
        {
            mousePosition = position;
        }

        private static bool ValidButton(int button)
        {
            return button >= 0 && button < HeldButtons.Length;
        }

        private static void Clear()
        {
            HeldKeys.Clear();
            KeyDownFrame.Clear();
            KeyUpFrame.Clear();
            for (int i = 0; i < HeldButtons.Length; i++)
            {
                HeldButtons[i] = false;
                ButtonDownFrame[i] = -1;
                ButtonUpFrame[i] = -1;
            }
            _scrollFrame = -1;
            mousePosition = Vector3.zero;
            touchCount = 0;
        }
    }
}
