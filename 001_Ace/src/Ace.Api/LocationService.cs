/*
 * Asks the geolocator plugin for one position fix, with a 100 m accuracy target and a 10 s
 * timeout. It keeps the last good fix in DeviceLocation and sets HasLocation.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Ace.Api
{
    public class LocationService
    {
        private const int TIMEOUT_IN_MS = 10000; // ten seconds
        private const int ACCURACY_IN_METERS = 100;//maximum 100 meter error

        public Position DeviceLocation { get; private set; }

        public bool HasLocation { get; private set; }

        public async Task<Position> Update(CancellationToken? cancellationToken = null)
        {
            Position location;

            try {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = ACCURACY_IN_METERS;

                location = await locator.GetPositionAsync(TIMEOUT_IN_MS, cancellationToken, false);
            }
            catch {
                location = null;
            }

            // A thrown exception or a null result returns an empty Position and leaves the cached
            // fix and HasLocation unchanged, so callers should test HasLocation rather than the
            // returned value.
            if (location == null) {
                return new Position();
            }

            DeviceLocation = location;
            HasLocation = true;

            return location;
        }
    }
}
