// Stand-in for UnityEngine's SystemInfo and DeviceType (Unity engine): describes the machine the stand-in runs on as a desktop.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); } }
    }
}
