/*
 * Commands sent to a connected gateway, each returning a GatewayResult to inspect for success.
 * Through IBleDevice it is disposable and exposes its IDevice. Apart from Init, every call takes a
 * timeout in seconds that defaults to 30, plus a cancellation token. The command set covers
 * authentication, status, battery-string layout, modem configuration and whitelist changes. Commit
 * and Discard appear alongside them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.Common;

namespace Ace.Ble.Gateway
{
    public interface IGateway : IBleDevice
    {
        /// <summary>
        /// Init has no timeout parameter, so only the cancellation token can end a call that does
        /// not finish.
        /// </summary>
        Task<GatewayResult> Init(CancellationToken cancellationToken);
        Task<GatewayResult> Authenticate(string serialNumber, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> SendHello(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> Discard(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> Commit(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> SetBatteryStringInfo(int batteriesPerString, int stringsPerSystem, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> LoadExisting(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> GetStatus(CancellationToken cancellationToken, int timeoutSeconds = 30);
        /// <summary>
        /// Set, Add and Remove all take the same list of BattByteInfo entries, and each has its own
        /// error code in Gateway.ErrorCode.
        /// </summary>
        Task<GatewayResult> SetWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> AddWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> RemoveWhiteList(List<BattByteInfo> battBytes, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> SetModemConfiguration(ModemConfigurationInfo modemConfigurationInfo, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<GatewayResult> GetModemConfiguration(CancellationToken cancellationToken, int timeoutSeconds = 30);
    }
}
