// Stand-in for UnityEngine.Application: paths under a folder of the run (env ELRENEX_DATA, else ./run/data), StreamingAssets
// beside the program,
// Quit sets a flag the frame loop sees, the log event, and plain values for the rest.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_Root;
        internal static bool s_QuitRequested;
        internal static int s_ExitCode;

        internal static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    var env = Environment.GetEnvironmentVariable("ELRENEX_DATA");
                    s_Root = Path.GetFullPath(string.IsNullOrEmpty(env) ? Path.Combine("run", "data") : env);
                    Directory.CreateDirectory(s_Root);
                }
                return s_Root;
            }
        }

        static string Dir(string name) { var p = Path.Combine(Root, name); Directory.CreateDirectory(p); return p; }

        public static string persistentDataPath => Dir("persistent");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Dir("Data");
        // As in a player build, StreamingAssets sit beside the program (the build copies the project's there).
        public static string streamingAssetsPath { get { var p = Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); Directory.CreateDirectory(p); return p; } }
        public static string consoleLogPath => Path.Combine(Root, "Player.log");
        public static string absoluteURL => "";

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode { get; set; }
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool runInBackground { get; set; } = true;
        /// <summary>
        /// Every system but Windows, macOS included, reports LinuxPlayer here.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Elrenex";
        public static string companyName { get; set; } = "Elrenex";
        public static string identifier { get; set; } = "com.elrenex.app";
        public static string unityVersion => "2022.3.0f1";
        public static string buildGUID => "";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => true;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;
        public static event Action<string> deepLinkActivated;
        public static event Action onBeforeRender;
        public static event Action unloading;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.WriteLine("[Exception in log handler] " + e); }
        }

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            s_QuitRequested = true;
            s_ExitCode = exitCode;
        }

        internal static void RaiseQuitting() => quitting?.Invoke();

        /// <summary>
        /// The URL is only logged and nothing is opened.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Any scene name or index counts as loadable, whether or not such a scene exists.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => true;
        /// <summary>
        /// Every authorization mode counts as granted, and a request completes at once.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }

        internal static void Reset()
        {
            s_QuitRequested = false;
            s_ExitCode = 0;
        }
    }
}
