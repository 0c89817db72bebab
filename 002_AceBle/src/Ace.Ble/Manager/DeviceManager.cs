/*
 * Connects to gateways and BattByte devices over Bluetooth LE and returns ready device objects
 * wrapped in Result values instead of throwing. Each public connect call first obtains the device,
 * either by scanning for a name derived from a MAC address or by using an IDevice the caller
 * already holds. The private IDevice overload of ConnectToDevice then retries the connection with
 * growing pauses and discovers services. The device-specific step looks for the expected service,
 * discovers its characteristics under a deadline linked to the caller's token, and builds the
 * Gateway or BattByte. If any step fails after connecting, the device is disconnected without
 * awaiting and an ErrorCode result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Common;
using Ace.Ble.Gateway;
using Ace.Common.Logging;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Types;
using IService = ReactiveBluetooth.Core.Central.IService;
using IDevice = ReactiveBluetooth.Core.Central.IDevice;
using ICharacteristic = ReactiveBluetooth.Core.ICharacteristic;

namespace Ace.Ble.Manager
{
    public class DeviceManager : IDeviceManager
    {
        private readonly ICentralManager _centralManager;
        /// <summary>
        /// May be null; every log call in this class goes through ?., so logging is then skipped.
        /// </summary>
        private readonly ILogWriter _logWriter;

        public DeviceManager(ICentralManager centralManager,
                             ILogWriter logWriter)
        {
            _centralManager = centralManager;
            _logWriter = logWriter;
        }

        /// <summary>
        /// An unparsable MAC fails at once with InvalidDeviceName, before any scan starts.
        /// timeoutSeconds applies separately to the scan, each connect attempt, service discovery
        /// and characteristic discovery, so the whole call can take far longer than that value.
        /// </summary>
        public async Task<Result<IGateway>> ConnectGateway(string macAddress,
                                                           CancellationToken cancellationToken,
                                                           int timeoutSeconds = 30,
                                                           int connectionAttempts = 3,
                                                           int connectionPause = 10,
                                                           int connectionPauseMultiplier = 3)
        {
            var deviceName = GatewayNameHelper.ToDeviceName(macAddress);

            if (deviceName == null)
                return new Result<IGateway>(ErrorCode.InvalidDeviceName.ToError());

            // Scanning is filtered to devices advertising the TIO service, and the result is then
            // matched on the derived name.
            var connectionResult = await ConnectToDevice(deviceName,
                                                         cancellationToken,
                                                         timeoutSeconds,
                                                         new List<Guid> { Gateway.Specification.TioServiceUuid },
                                                         connectionAttempts,
                                                         connectionPause,
                                                         connectionPauseMultiplier);

            if (!connectionResult.Success)
                return new Result<IGateway>(connectionResult.Error);

            // A refused high-power priority request is only logged; the connection is still used.
            if (!connectionResult.Data.Item1.RequestConnectionPriority(ConnectionPriority.HighPower))
                _logWriter?.Log("ConnectionPriority.HighPower failed");

            var terminalIoService = connectionResult.Data.Item2.FirstOrDefault(x => x.Uuid == Gateway.Specification.TioServiceUuid);
            if (terminalIoService == null)
            {
                _logWriter?.Log("Missing TIO service");
                // The disconnect task is discarded, not awaited, so the error result returns
                // without waiting for the link to close.
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IGateway>(ErrorCode.DiscoverServiceFailed.ToError());
            }

            // The linked source keeps the caller's cancellation in force, while CancelAfter adds a
            // deadline for this discovery step. The using statement disposes the source when the
            // method exits.
            using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            IList<ICharacteristic> characteristics = null;
            try
            {
                characteristics = await terminalIoService.DiscoverCharacteristics(timeoutCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Discover Characteristics failed", e);
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IGateway>(ErrorCode.DiscoverCharacteristicsFailed.ToError());
            }

            return new Result<IGateway>(new Gateway.Gateway(connectionResult.Data.Item1, 
                                                  characteristics, 
                                                  _logWriter));
        }

        /// <summary>
        /// Skips scanning because the caller already holds the device, and goes straight to the
        /// retrying connect.
        /// </summary>
        public async Task<Result<IBattByte>> ConnectBattbyte(IDevice device,
                                                             CancellationToken cancellationToken,
                                                             int timeoutSeconds = 30,
                                                             int connectionAttempts = 3,
                                                             int connectionPause = 10,
                                                             int connectionPauseMultiplier = 3)
        {
            var connectionResult = await ConnectToDevice(device,
                                                         cancellationToken,
                                                         timeoutSeconds,
                                                         connectionAttempts,
                                                         connectionPause,
                                                         connectionPauseMultiplier);

            return await ConnectBattbyte(cancellationToken, timeoutSeconds, connectionResult);
        }

        public async Task<Result<IBattByte>> ConnectBattbyte(string macAddress,
                                                             CancellationToken cancellationToken,
                                                             int timeoutSeconds = 30,
                                                             int connectionAttempts = 3,
                                                             int connectionPause = 10,
                                                             int connectionPauseMultiplier = 3)
        {
            var deviceName = BattByteNameHelper.ToBattByteDeviceName(macAddress);

            // Passing null as the service filter means every advertising device is checked against
            // the name.
            var connectionResult = await ConnectToDevice(deviceName,
                                                         cancellationToken,
                                                         timeoutSeconds,
                                                         null,
                                                         connectionAttempts,
                                                         connectionPause,
                                                         connectionPauseMultiplier);

            return await ConnectBattbyte(cancellationToken, timeoutSeconds, connectionResult);
        }

        /// <summary>
        /// Shared final step of both BattByte connects. It requires both the BattByte service and
        /// the Device Information service. If either is missing, or characteristic discovery fails
        /// on either, the device is disconnected and the call fails.
        /// </summary>
        private async Task<Result<IBattByte>> ConnectBattbyte(CancellationToken cancellationToken, 
                                                              int timeoutSeconds, 
                                                              Result<Tuple<IDevice, IList<IService>>> connectionResult)
        {
            if (!connectionResult.Success)
                return new Result<IBattByte>(connectionResult.Error);

            var battByteService = connectionResult.Data.Item2.FirstOrDefault(x => x.Uuid == BattByte.Specification.ServiceGuid);
            if (battByteService == null)
            {
                _logWriter?.Log("Missing BattByte service");
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IBattByte>(ErrorCode.DiscoverServiceFailed.ToError());
            }
            using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            IList<ICharacteristic> characteristics = null;
            try
            {
                characteristics = await battByteService.DiscoverCharacteristics(timeoutCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Discover Characteristics failed", e);
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IBattByte>(ErrorCode.DiscoverCharacteristicsFailed.ToError());
            }


            var deviceInformationService = connectionResult.Data.Item2.FirstOrDefault(x => x.Uuid == Common.Specification.DeviceInformationServiceUuid);
            if (deviceInformationService == null)
            {
                _logWriter?.Log("Missing Device Information Service");
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IBattByte>(ErrorCode.DiscoverServiceFailed.ToError());
            }
            // CancelAfter on the same source restarts the timer, so this second discovery gets a
            // full timeoutSeconds of its own instead of what remains from the first. It has no
            // effect if the source was already cancelled.
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            IList<ICharacteristic> deviceInformationCharacteristics = null;
            try
            {
                deviceInformationCharacteristics = await deviceInformationService.DiscoverCharacteristics(timeoutCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Discover Characteristics failed", e);
                var _ = _centralManager.Disconnect(connectionResult.Data.Item1);
                return new Result<IBattByte>(ErrorCode.DiscoverCharacteristicsFailed.ToError());
            }

            return new Result<IBattByte>(new BattByte.BattByte(connectionResult.Data.Item1, characteristics, deviceInformationCharacteristics, _logWriter));
        }

        /// <summary>
        /// Null is ignored. The wrapper is disposed first, and then the underlying device link is
        /// closed through the central manager.
        /// </summary>
        public async Task DisconnectDevice(IBleDevice device)
        {
            if (device == null)
                return;
            device.Dispose();
            await _centralManager.Disconnect(device.Device);
        }

        /// <summary>
        /// Takes the first scanned device whose name equals deviceName exactly, and logs every
        /// discovered name at debug level. Once the device is found, connecting and service
        /// discovery are handed to the IDevice overload.
        /// </summary>
        public async Task<Result<Tuple<IDevice, IList<IService>>>> ConnectToDevice(string deviceName,
                                                                                    CancellationToken cancellationToken,
                                                                                    int timeoutSeconds,
                                                                                    List<Guid> serviceGuids = null,
                                                                                    int connectionAttempts = 3,
                                                                                    int connectionPause = 10,
                                                                                    int connectionPauseMultiplier = 3)
        {
            _logWriter?.Log($"Connect to: {deviceName}", LogLevel.Debug);

            // Timeout covers the whole scan: if no match appears within timeoutSeconds, a
            // TimeoutException surfaces at the await. FirstOrDefaultAsync yields null only if the
            // scan sequence completes without a match.
            var deviceObservable = _centralManager.ScanForDevices(serviceGuids)
                                                  .FirstOrDefaultAsync(x =>
                                                   {
                                                       _logWriter?.Log($"Discovered: {x.Name}", LogLevel.Debug);
                                                       return x.Name == deviceName;
                                                   })
                                                   .Timeout(TimeSpan.FromSeconds(timeoutSeconds));
            IDevice device = null;
            try
            {

                // Any failure, including cancellation of the caller's token, becomes
                // DeviceNotDiscovered instead of being rethrown.
                device = await deviceObservable.ToTask(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Device discovery failed");
                return new Result<Tuple<IDevice, IList<IService>>>(ErrorCode.DeviceNotDiscovered.ToError());
            }

            return await ConnectToDevice(device, cancellationToken, timeoutSeconds, connectionAttempts, connectionPause, connectionPauseMultiplier);
        }

        /// <summary>
        /// Retries the connection up to connectionAttempts times, pausing between attempts with
        /// delays from CalculateConnectionDelay. After a successful connect it discovers services
        /// and returns the device together with its service list.
        /// </summary>
        private async Task<Result<Tuple<IDevice, IList<IService>>>> ConnectToDevice(IDevice device,
                                                                                    CancellationToken cancellationToken,
                                                                                    int timeoutSeconds,
                                                                                    int connectionAttempts,
                                                                                    int connectionPause,
                                                                                    int connectionPauseMultiplier)
        {
            var connectionAttempt = 1;
            // Starts as Disconnected, so a first attempt that throws still counts as failed.
            var connection = ConnectionState.Disconnected;

            do
            {
                try
                {
                    // Waits only for the first Connected or Disconnected state and ignores
                    // intermediate states. A timeout or cancellation throws, is logged, and leaves
                    // connection at its previous value.
                    connection = await _centralManager.Connect(device)
                        .FirstAsync(x => x == ConnectionState.Disconnected || x == ConnectionState.Connected)
                        .Timeout(TimeSpan.FromSeconds(timeoutSeconds))
                        .ToTask(cancellationToken);
                }
                catch (Exception e)
                {
                    _logWriter?.Log("Connection failed", e);
                }

                if (connection != ConnectionState.Connected)
                {
                    // With the defaults (pause 10, multiplier 3, attempts 3), a failed first
                    // attempt waits 10 s and a failed second waits 40 s. After a failed third
                    // attempt the loop breaks without waiting, for 50 s of pauses in total.
                    var connectionDelay = CalculateConnectionDelay(connectionPause, connectionPauseMultiplier, connectionAttempt);
                    connectionAttempt++;
                    // The pause is skipped after the last attempt. With connectionAttempts at 0 or
                    // 1, exactly one attempt is made.
                    if (connectionAttempt > connectionAttempts)
                        break;
                    // If the token is cancelled during the pause, Task.Delay throws, and that
                    // exception leaves this method uncaught.
                    await Task.Delay(TimeSpan.FromSeconds(connectionDelay), cancellationToken);
                }

            } while (connection != ConnectionState.Connected && !cancellationToken.IsCancellationRequested);

            if (connection != ConnectionState.Connected)
                return new Result<Tuple<IDevice, IList<IService>>>(ErrorCode.ConnectionFailed.ToError());

            // Service discovery gets its own deadline, linked to the caller's token.
            using var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            IList<IService> services = null;
            try
            {
                services = await device.DiscoverServices(timeoutCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Discover Services failed", e);
                var _ = _centralManager.Disconnect(device);
                return new Result<Tuple<IDevice, IList<IService>>>(ErrorCode.DiscoverServiceFailed.ToError());
            }

            // A null service list is handled like a discovery failure: the device is disconnected
            // and DiscoverServiceFailed is returned.
            if (services == null)
            {
                var _ = _centralManager.Disconnect(device);
                return new Result<Tuple<IDevice, IList<IService>>>(ErrorCode.DiscoverServiceFailed.ToError());
            }

            return new Result<Tuple<IDevice, IList<IService>>>(new Tuple<IDevice, IList<IService>>(device, services));
        }

        /// <summary>
        /// Returns seconds as pause × (1 + (attempt − 1) × multiplier), so the delay grows linearly
        /// with the attempt number. Example: pause 10, multiplier 3, attempt 3 gives 10 + 2 × 3 ×
        /// 10 = 70.
        /// </summary>
        public static int CalculateConnectionDelay(int connectionPause, int connectionPauseMultiplier, int connectionAttempt)
        {
            return connectionPause + ((connectionAttempt - 1) * connectionPauseMultiplier * connectionPause);
        }
    }
}
