// Stand-in for Unity's UnityEngine.Application. dataPath is the repository's Assets/ folder (found by walking
// up to the folder holding Game.csproj) unless set; persistentDataPath is a user folder unless set.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_DataPath, s_PersistentDataPath;

        public static string dataPath { get => s_DataPath ??= FindDataPath(); set => s_DataPath = value; }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                    if (string.IsNullOrEmpty(config))
                    {
                        config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                    }
                    s_PersistentDataPath = Path.Combine(config, "unity3d", "DefaultCompany", "Game");
                    Directory.CreateDirectory(s_PersistentDataPath);
                }
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }
        public static string version { get; set; } = "1.0.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;

        /// <summary>
        /// Only raises a flag for the engine loop, where Unity shuts the player down.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// Only logs the link, where Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        /// <summary>
        /// Empty here, where Unity changes how stack traces are logged for that log type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }

        internal static void RaiseQuitting() => quitting?.Invoke();

        static string FindDataPath()
        {
            foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
                    {
                        return Path.Combine(dir.FullName, "Assets");
                    }
                }
            }
            return Path.Combine(Environment.CurrentDirectory, "Assets");
        }
    }
}
