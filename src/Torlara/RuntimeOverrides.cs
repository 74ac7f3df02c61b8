/*
 * Reads mode switches from the file system: each status method reports whether a named folder
 * exists inside a "torlara" folder in the device's external storage path. A mode can be switched
 * by creating or removing that folder; file contents are never read.
 */
using System.IO;

using Torlara.Device;

namespace Torlara {
    internal class RuntimeOverrides{
        /// <summary>
        /// Built again on each access, so a folder created while the game runs is seen on the next
        /// check.
        /// </summary>
        static string SDKDirectory { get { return Path.Combine(DeviceInfoBase.binding.externalStoragePath, "torlara"); }}
        static string DebugModeOverridePath        			{ get{ return Path.Combine(SDKDirectory, "debug"); }}
        static string PrivateLogModeOverridePath   			{ get{ return Path.Combine(SDKDirectory, "private"); }}
        static string IntegrationModeOverridePath   		{ get{ return Path.Combine(SDKDirectory, "integration"); }}
        static string DemoModeOverridePath   				{ get{ return Path.Combine(SDKDirectory, "demo"); }}
        static string ProductionModeOverridePath   			{ get{ return Path.Combine(SDKDirectory, "production"); }}


        internal static bool GetDebugModeStatus(){
            return Directory.Exists(DebugModeOverridePath);
        }

        internal static bool GetPrivateLogModeStatus(){
            return Directory.Exists(PrivateLogModeOverridePath);
        }

        internal static bool GetIntegrationModeStatus(){
            return Directory.Exists(IntegrationModeOverridePath);
        }

        internal static bool GetDemoModeStatus(){
            return Directory.Exists(DemoModeOverridePath);
        }

        internal static bool GetProductionModeStatus(){
            return Directory.Exists(ProductionModeOverridePath);
        }
    }
}
