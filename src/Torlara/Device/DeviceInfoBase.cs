using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Torlara.Device
{
    /// <summary>
    /// What the SDK knows of the device. Setup runs on the main thread and caches every value,
    /// because they are read on web threads too. No value is null.
    /// </summary>
    internal abstract class DeviceInfoBase
    {
        internal static DeviceInfoBase binding;

        internal string uniqueId = "";
        internal string platformVersion = "";
        internal string language = "";
        internal string networkType = "";
        internal string externalStoragePath = "";
        internal Vector2 location;
        internal string[] flake = new string[0];
        internal string[] hardwareInfo = new string[0];

        internal static void Create()
        {
            // Only the desktop binding exists in this build.
            if (binding.IsNull())
                binding = new DesktopDeviceInfo();
        }

        internal abstract void Setup();

        internal virtual bool HasPermission(string permission)
        {
            return true;
        }

        internal virtual bool RequestPermission(string permission)
        {
            return true;
        }
    }

    /// <summary>
    /// Desktop: no permissions, no location, app data in place of external storage.
    /// </summary>
    internal class DesktopDeviceInfo : DeviceInfoBase
    {
        private const string k_IdKey = "torlara_device_id";

        internal override void Setup()
        {
            if (!PlayerPrefs.HasKey(k_IdKey))
                PlayerPrefs.SetString(k_IdKey, Guid.NewGuid().ToString("N"));
            uniqueId = PlayerPrefs.GetString(k_IdKey);

            platformVersion = RuntimeInformation.OSDescription;
            language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            networkType = NetworkInterface.GetIsNetworkAvailable() ? "lan" : "none";
            externalStoragePath = Application.persistentDataPath;
            hardwareInfo = new string[] { RuntimeInformation.OSArchitecture.ToString(), Environment.ProcessorCount + " cores" };
        }
    }
}
