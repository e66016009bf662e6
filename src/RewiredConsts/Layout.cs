/*
 * Gives controller layout ids per controller type as nested constant classes. Only joysticks have
 * a second layout.
 */
namespace RewiredConsts {
    public static class Layout {
        public static class CustomController {
            public const int Default = 0;
        }
        public static class Joystick {
            public const int Default = 0;
            /// <summary>
            /// Switch is the only layout besides Default, id 1.
            /// </summary>
            public const int Switch = 1;
        }
        public static class Keyboard {
            public const int Default = 0;
        }
        public static class Mouse {
            public const int Default = 0;
        }
    }
}
