// Stand-in for the Flurry analytics plugin (namespace Analytics): prints each event it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics
{
    public enum LogLevel { All }

    /// <summary>
    /// Events go only to the Unity console, and nothing reaches Flurry.
    /// </summary>
    public class Flurry
    {
        public static Flurry Instance { get; } = new Flurry();

        public void StartSession(string apiKeyAndroid, string apiKeyIos)
        {
            Debug.Log("Flurry: session " + apiKeyAndroid);
        }

        public void SetLogLevel(LogLevel level)
        {
        }

        public void LogEvent(string eventName)
        {
            Debug.Log("Flurry: " + eventName);
        }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Debug.Log("Flurry: " + eventName + " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
        }
    }

    public static class FlurryAndroid
    {
        public static void SetLogEnabled(bool enabled) { }
        public static void SetLogLevel(LogLevel level) { }
    }
}
