// Stands in for Xam.Plugin.Geolocator: CrossGeolocator.Current, its position read from ACE_POSITION "lat,lon" (no fix when unset).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new SettingGeolocator();
    }

    internal class SettingGeolocator : IGeolocator
    {
        public double DesiredAccuracy { get; set; }

        /// <summary>
        /// The timeout, includeHeading and DesiredAccuracy are all ignored here, where the plugin
        /// uses them to bound the wait and choose the fix.
        /// </summary>
        public async Task<Position> GetPositionAsync(int timeoutMilliseconds, CancellationToken? token, bool includeHeading)
        {
            token?.ThrowIfCancellationRequested();

            var setting = Environment.GetEnvironmentVariable("ACE_POSITION");
            if (string.IsNullOrWhiteSpace(setting))
            {
                throw new TimeoutException("No position fix: ACE_POSITION is not set.");
            }

            var parts = setting.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                || Math.Abs(latitude) > 90 || Math.Abs(longitude) > 180)
            {
                throw new FormatException($"ACE_POSITION \"{setting}\" is not \"lat,lon\" in degrees.");
            }

            return new Position { Latitude = latitude, Longitude = longitude };
        }
    }
}
