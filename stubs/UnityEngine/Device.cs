// Stand-in for Unity's device classes: Screen, SystemInfo, Handheld, ScreenCapture, TouchScreenKeyboard, RuntimePlatform.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        // Stable for one machine and data folder.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.MachineName + "|" + Path.GetFullPath(Application.persistentDataPath);
                return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
        }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so the capture is a blank image of the screen's size.
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public static class TouchScreenKeyboard
    {
        public static bool visible { get; set; }
    }
}
