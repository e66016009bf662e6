// Stand-in for Unity's QualitySettings and Cursor: hold what is set; nothing is rendered or shown.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Cursor
    {
        /// <summary>The texture last given to SetCursor (null: the system cursor), for inspection.</summary>
        public static Texture2D CurrentTexture { get; private set; }

        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }

    public enum CursorMode
    {
        Auto
    }
}
