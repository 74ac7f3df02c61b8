// Stand-in for Unity's Time, Debug and Application.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return time; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>The data folder: the GAME_DATA setting, else ./data.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                    dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA") ?? "data");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static bool isShowingSplashScreen { get { return false; } }
        public static string productName { get { return "Cricket Quiz"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static void LoadLevel(int index) { Engine.LoadLevel(index); }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { Engine.Broadcast("OnApplicationQuit"); Engine.QuitRequested = true; }
    }
}
