// Stand-in for UnityEngine's Application (Unity engine): app settings, data folder, OpenURL/Quit handed to host handlers, log callback, user authorization (always granted).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string versionSetting;

        // Host hook (not in Unity): receives every URL passed to OpenURL. Nothing is opened when unset.
        public static Action<string> OpenURLHandler;

        // Host hook (not in Unity): called by Quit(exitCode). Nothing happens when unset.
        public static Action<int> QuitHandler;

        public static event LogCallback logMessageReceived;

        // Settable by a host or test (read-only in Unity); default from env UNITY_APP_VERSION, else "1.0.0".
        public static string version
        {
            get
            {
                if (versionSetting != null)
                {
                    return versionSetting;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
                return string.IsNullOrEmpty(fromEnvironment) ? "1.0.0" : fromEnvironment;
            }
            set
            {
                versionSetting = value;
            }
        }

        public static bool isPlaying { get { return true; } }

        // Settable by a host (read-only in Unity).
        public static bool isFocused { get; set; } = true;

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string absoluteURL { get { return ""; } }

        // A folder from env UNITY_DATA_PATH, else ./unity-data in the current directory; created on first use.
        public static string persistentDataPath
        {
            get
            {
                string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                string path = Path.GetFullPath(string.IsNullOrEmpty(fromEnvironment) ? "unity-data" : fromEnvironment);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url)
        {
            Action<string> handler = OpenURLHandler;
            if (handler != null)
            {
                handler(url);
            }
        }

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            Action<int> handler = QuitHandler;
            if (handler != null)
            {
                handler(exitCode);
            }
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new CompletedAsyncOperation();
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }

        internal static bool HasLogListeners
        {
            get { return logMessageReceived != null; }
        }

        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        private sealed class CompletedAsyncOperation : AsyncOperation
        {
            public override bool isDone
            {
                get { return true; }
            }
        }
    }
}
