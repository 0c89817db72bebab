// Stands in for Xam.Plugin.Geolocator: Plugin.Geolocator.Abstractions (IGeolocator, Position).
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        Task<Position> GetPositionAsync(int timeoutMilliseconds, CancellationToken? token, bool includeHeading);
    }

    /// <summary>
    /// The plugin's Position also carries accuracy, altitude, heading, speed and a timestamp.
    /// </summary>
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
