// Stand-in for ReactiveBluetooth.Core: the manager state and the characteristic handle.
using System;

namespace ReactiveBluetooth.Core
{
    public enum ManagerState
    {
        Unknown,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn,
        Restoring,
        PartiallySupported
    }

    public interface ICharacteristic
    {
        Guid Uuid { get; }
    }
}

namespace ReactiveBluetooth.Core.Types
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    public enum WriteType
    {
        WithResponse,
        WithoutResponse
    }

    public enum ConnectionPriority
    {
        Balanced,
        HighPower,
        LowPower
    }
}

namespace ReactiveBluetooth.Core.Extensions
{
    public static class StringExtensions
    {
        private const string BluetoothBaseUuid = "-0000-1000-8000-00805F9B34FB";

        /// <summary>A 16- or 32-bit Bluetooth UUID ("180A") widened with the Bluetooth base UUID; a full UUID is parsed as is.</summary>
        public static Guid ToGuid(this string uuid)
        {
            if (uuid.Length == 4)
                uuid = "0000" + uuid;
            if (uuid.Length == 8)
                uuid += BluetoothBaseUuid;
            return Guid.Parse(uuid);
        }
    }
}

namespace ReactiveBluetooth.Core.Exceptions
{
    public class AdvertisingNotSupportedException : Exception
    {
        public AdvertisingNotSupportedException() : base("Advertising is not supported by this phone") { }
    }
}
