// Stand-in for part of the game engine (UnityEngine): application paths, state and quit.
// Paths live under the working folder (./GameData); the host may set them (e.g. a temporary folder in tests).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Russian = 30, Spanish = 34, Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        static string s_dataPath, s_streaming, s_persistent;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);

        public static bool isPlaying => EngineLoop.playing;

        public static bool isEditor { get; set; }

        public static bool isFocused { get; set; } = true;

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static string version { get; set; } = "1.0";

        public static string productName { get; set; } = "Game";

        public static string companyName { get; set; } = "Company";

        public static string unityVersion => "2019.4.0f1";

        // The engine's check that the build was not altered: a stand-in cannot vouch for the build, so it refuses.
        public static bool genuine => false;

        public static bool genuineCheckAvailable => true;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static RuntimePlatform platform =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer
            : Environment.OSVersion.Platform == PlatformID.MacOSX ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string dataPath
        {
            get => s_dataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "GameData");
            set => s_dataPath = value;
        }

        public static string streamingAssetsPath
        {
            get => s_streaming ?? Path.Combine(dataPath, "StreamingAssets");
            set => s_streaming = value;
        }

        public static string persistentDataPath
        {
            get => s_persistent ?? Path.Combine(dataPath, "Persistent");
            set => s_persistent = value;
        }

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), productName);

        public static void Quit() => EngineLoop.Quit();

        /// <summary>
        /// exitCode is ignored here, while a Unity desktop player passes it on as the process exit
        /// code.
        /// </summary>
        public static void Quit(int exitCode) => EngineLoop.Quit();

        /// <summary>
        /// Only writes a log line, whereas Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Reset()
        {
            targetFrameRate = -1;
            runInBackground = false;
            isFocused = true;
            s_dataPath = s_streaming = null;
        }
    }
}
