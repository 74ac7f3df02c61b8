using System;
using System.Text;
using Torlara.Device;
using Torlara.Utils;

namespace Torlara
{
    /// <summary>
    /// The SDK's log: prefixed lines to the engine log, also kept in memory for StoreLogs. Safe on
    /// any thread and never throws.
    /// </summary>
    internal static class Console
    {
        private const string k_Prefix = "[TORLARA] ";
        private static readonly StringBuilder logs = new StringBuilder();

        internal static void Log(string message)
        {
            Write("LOG", message, UnityEngine.Debug.Log);
        }

        internal static void Warning(string message)
        {
            Write("WARNING", message, UnityEngine.Debug.LogWarning);
        }

        internal static void Error(string message)
        {
            Write("ERROR", message, UnityEngine.Debug.LogError);
        }

        internal static void Error(string message, Exception e)
        {
            Error(message + e.Print());
        }

        /// <summary>
        /// Verbose or sensitive output, printed only while the "private" override folder exists.
        /// </summary>
        internal static void PrivateLog(string message)
        {
            try
            {
                if (DeviceInfoBase.binding.IsNotNull() && RuntimeOverrides.GetPrivateLogModeStatus())
                    Write("PRIVATE", message, UnityEngine.Debug.Log);
            }
            catch (Exception)
            {
            }
        }

        internal static string GetLogs()
        {
            lock (logs)
                return logs.ToString();
        }

        private static void Write(string level, string message, Action<object> sink)
        {
            try
            {
                string line = k_Prefix + message;
                lock (logs)
                    logs.Append(DateTime.UtcNow.ToString("o")).Append(' ').Append(level).Append(' ').Append(line).Append('\n');
                sink(line);
            }
            catch (Exception)
            {
            }
        }
    }
}
