/*
 * Connection failure codes, plus the entry point that connects BattBytes and gateways and
 * disconnects any IBleDevice.
 */
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Common;
using Ace.Ble.Gateway;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Manager
{
    public enum ErrorCode
    {
        /// <summary>
        /// Unlike the other ErrorCode enums, zero here is Unknown rather than success, so an unset
        /// value is not a success.
        /// </summary>
        Unknown = 0,
        NotFound,
        DeviceNotDiscovered,
        ConnectionFailed,
        DiscoverServiceFailed,
        DiscoverCharacteristicsFailed,
        WriteFailed,
        ReadFailed,
        EnableNotifyFailed,
        DisableNotifyFailed,
        Disconnected,
        InvalidDeviceName
    }

    public interface IDeviceManager
    {
        /// <summary>
        /// A BattByte can be connected from an already discovered IDevice or from a MAC address,
        /// but a gateway only from a MAC address. All three overloads share the same timeout and
        /// retry parameters and wrap the outcome in Result.
        /// </summary>
        Task<Result<IBattByte>> ConnectBattbyte(IDevice device, CancellationToken cancellationToken, int timeoutSeconds = 30, int connectionAttempts = 3, int connectionPause = 10, int connectionPauseMultiplier = 3);
        Task<Result<IBattByte>> ConnectBattbyte(string macAddress, CancellationToken cancellationToken, int timeoutSeconds = 30, int connectionAttempts = 3, int connectionPause = 10, int connectionPauseMultiplier = 3);
        Task<Result<IGateway>> ConnectGateway(string macAddress, CancellationToken cancellationToken, int timeoutSeconds = 30, int connectionAttempts = 3, int connectionPause = 10, int connectionPauseMultiplier = 3);
        Task DisconnectDevice(IBleDevice device);
    }
}
