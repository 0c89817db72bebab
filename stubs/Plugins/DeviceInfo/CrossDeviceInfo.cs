// Stands in for Xam.Plugin.DeviceInfo: CrossDeviceInfo.Current, the platform and model of the host machine.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new HostDeviceInfo();
    }

    internal class HostDeviceInfo : IDeviceInfo
    {
        private const string DmiProductName = "/sys/class/dmi/id/product_name";

        public Platform Platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Platform.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? Platform.macOS :
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? Platform.Linux : Platform.Unknown;

        public string Model
        {
            get
            {
                // The host's Linux DMI product name, else the machine name; the real plugin
                // reports the phone's model.
                var model = File.Exists(DmiProductName) ? File.ReadAllText(DmiProductName).Trim() : null;
                return string.IsNullOrEmpty(model) ? Environment.MachineName : model;
            }
        }
    }
}
