// Stand-in for the Unity engine's platform settings: Application (non-scene part), RuntimePlatform, Screen, Caching.
using System;
using System.IO;

namespace UnityEngine
{
    // Numbers as Unity's; the game sends (ushort)Application.platform to the login server.
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
    }

    public static partial class Application
    {
        private static string sPersistentDataPath;

        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        // From SetPersistentDataPath, else the environment variable UNITY_PERSISTENT_DATA_PATH, else
        // a folder under the system temp dir; created on first use.
        public static string persistentDataPath
        {
            get
            {
                string path = sPersistentDataPath;
                if (string.IsNullOrEmpty(path))
                {
                    path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                }
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Stand-in only: null or empty goes back to the environment variable or the default.
        public static void SetPersistentDataPath(string path)
        {
            sPersistentDataPath = path;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Screen
    {
        private static int sWidth = 1280;
        private static int sHeight = 720;

        public static int width { get { return sWidth; } }
        public static int height { get { return sHeight; } }

        // Stand-in only: the screen size in pixels (default 1280 x 720).
        public static void SetSize(int newWidth, int newHeight)
        {
            sWidth = newWidth;
            sHeight = newHeight;
        }
    }

    public static class Caching
    {
        public static long maximumAvailableDiskSpace { get; set; }
    }
}
