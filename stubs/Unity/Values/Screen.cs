// Stand-in for UnityEngine's Screen and SleepTimeout (Unity engine): a fixed-size virtual screen that never sleeps.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        // Settable by a host (read-only in Unity).
        public static int width { get; set; } = 1920;

        // Settable by a host (read-only in Unity).
        public static int height { get; set; } = 1080;

        /// <summary>
        /// Only stores the value; in Unity setting it also changes when the device screen may dim
        /// or sleep.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
