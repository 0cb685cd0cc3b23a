// Stand-in for part of the game engine (UnityEngine): the screen (size set by the host) and the mouse cursor.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3
    }

    public enum CursorLockMode
    {
        None = 0, Locked = 1, Confined = 2
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; } = true;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        /// <summary>
        /// This stub always returns a fixed list of two modes, whereas Unity reports the modes the
        /// display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }

        /// <summary>
        /// The refresh rate is ignored here, unlike Unity, which applies it where the display
        /// supports it.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) => SetResolution(w, h, full);

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            SetResolution(w, h, mode != FullScreenMode.Windowed);
            fullScreenMode = mode;
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        internal static void Reset()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
