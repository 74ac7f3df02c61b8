using System;
using System.IO;
using Torlara.Device;
using Torlara.Models;
using Torlara.Utils;
using UnityEngine;

namespace Torlara
{
    /// <summary>
    /// The SDK's files: app data as JSON in &lt;persistentDataPath&gt;/torlara/appdata.json and the
    /// campaign images under &lt;persistentDataPath&gt;/torlara/images.
    /// </summary>
    internal static class TorlaraDisk
    {
        private static readonly object SAVE_LOCK = new object();

        internal static AppData app;
        internal static string imageAssetDir;
        private static string dataPath;

        /// <summary>
        /// Runs on the main thread, so the paths are ready for Save and
        /// EnsureCampaignDirectories on web threads.
        /// </summary>
        internal static void Init()
        {
            string root = Path.Combine(Application.persistentDataPath, "torlara");
            dataPath = Path.Combine(root, "appdata.json");
            imageAssetDir = Path.Combine(root, "images");
            Directory.CreateDirectory(imageAssetDir);
            app = null;
        }

        /// <summary>
        /// Reads the disk once after Init. A later call (on resume) keeps the state in memory,
        /// which is never older than the file.
        /// </summary>
        internal static void Load()
        {
            if (app.IsNotNull())
                return;

            try
            {
                if (File.Exists(dataPath))
                    app = JSON.Deserialize<AppData>(File.ReadAllText(dataPath));
            }
            catch (Exception e)
            {
                Console.Error("Stored TORLARA data could not be read and is reset. Error: ", e);
            }

            if (app.IsNull()) app = new AppData();
            if (app.user.IsNull()) app.user = new UserInfo();
            if (app.lastResponse.IsNull()) app.lastResponse = new AdServerResponse();
        }

        internal static void Save()
        {
            try
            {
                lock (SAVE_LOCK)
                {
                    string temp = dataPath + ".tmp";
                    File.WriteAllText(temp, JSON.Serialize(app));
                    File.Move(temp, dataPath, true);
                }
            }
            catch (Exception e)
            {
                Console.Error("Could not save TORLARA data. Error: ", e);
            }
        }

        internal static void EnsureCampaignDirectories(string campaignId)
        {
            Directory.CreateDirectory(Path.Combine(imageAssetDir, campaignId));
        }

        /// <summary>
        /// Writes the log to &lt;externalStoragePath&gt;/torlara/debug/torlara_log.txt, the folder
        /// that turns debug mode on.
        /// </summary>
        internal static void StoreLogs(string logs)
        {
            try
            {
                string dir = Path.Combine(DeviceInfoBase.binding.externalStoragePath, "torlara", "debug");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "torlara_log.txt"), logs);
            }
            catch (Exception e)
            {
                Console.Error("Could not store TORLARA logs. Error: ", e);
            }
        }
    }
}
