// Stands in for Xam.Plugin.Connectivity: CrossConnectivity.Current, connected unless ACE_OFFLINE is "1" or "true".
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new HostConnectivity();
    }

    internal class HostConnectivity : IConnectivity
    {
        public bool IsConnected
        {
            get
            {
                // Read anew on every call, and no network is checked, unlike the plugin.
                var offline = Environment.GetEnvironmentVariable("ACE_OFFLINE")?.Trim();
                return !(offline == "1" || string.Equals(offline, "true", StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
