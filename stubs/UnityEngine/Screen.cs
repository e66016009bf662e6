// Stand-in for Unity's Screen, Resolution and FullScreenMode: one fixed 1920x1080 display at 60 Hz.

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public int height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public int refreshRate
        {
            get => m_RefreshRate;
            set => m_RefreshRate = value;
        }

        public override string ToString()
        {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private const int DisplayWidth = 1920;
        private const int DisplayHeight = 1080;
        private const int DisplayRefreshRate = 60;

        private static int _width = DisplayWidth;
        private static int _height = DisplayHeight;
        private static FullScreenMode _fullScreenMode = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// A reset of the engine starts the display afresh, as a new program would.
        /// </summary>
        static Screen()
        {
            PlayerLoop.Resetting += () =>
            {
                _width = DisplayWidth;
                _height = DisplayHeight;
                _fullScreenMode = FullScreenMode.FullScreenWindow;
            };
        }

        /// <summary>
        /// The window's size in pixels, as last set by SetResolution.
        /// </summary>
        public static int width => _width;

        public static int height => _height;

        /// <summary>
        /// The display's full-screen resolutions, smallest first; the last is the display's own.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            Make(1280, 720),
            Make(1366, 768),
            Make(1600, 900),
            Make(DisplayWidth, DisplayHeight)
        };

        /// <summary>
        /// In a window, the desktop's resolution; full screen, the resolution that was set.
        /// </summary>
        public static Resolution currentResolution => _fullScreenMode == FullScreenMode.Windowed
            ? Make(DisplayWidth, DisplayHeight)
            : Make(_width, _height);

        public static FullScreenMode fullScreenMode
        {
            get => _fullScreenMode;
            set => _fullScreenMode = value;
        }

        /// <summary>
        /// Seconds of inactivity before the device sleeps; only mobile devices use it.
        /// </summary>
        public static int sleepTimeout { get; set; } = -2;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            _width = width;
            _height = height;
            _fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        private static Resolution Make(int width, int height)
        {
            Resolution r = new Resolution();
            r.width = width;
            r.height = height;
            r.refreshRate = DisplayRefreshRate;
            return r;
        }
    }
}
