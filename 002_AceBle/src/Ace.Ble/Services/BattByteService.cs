/*
 * Queues and runs configuration of BattByte devices over Bluetooth LE, and also offers one-off
 * reads of a single device's voltage or full data. Callers add ConfigurationInfo entries to a
 * concurrent queue, and ConfigureBattBytesAsync starts one background loop. For each operation the
 * loop connects through the device manager, authenticates with the serial number, writes the
 * installation date and position, reads temperature, voltage and firmware, then disconnects.
 * Progress and outcomes are pushed on BattByteConfigurationUpdated, and failed operations are
 * re-queued until their error count passes MaxOperationRetryCount. The queue, the current
 * operation and the task field are shared between callers and the background loop, which is how
 * the cancel methods reach pending or running work.
 */
namespace Ace.Ble.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;
    using BattByte;
    using BattByte = Ace.Ble.BattByte;
    using Common;
    using Ace.Common.Logging;
    using Manager;
    using Newtonsoft.Json;
    using ReactiveBluetooth.Core;
    using ReactiveBluetooth.Core.Central;
    using ReactiveBluetooth.Core.Peripheral;
    using ReactiveBluetooth.Core.Types;
    using Result = Common.Result;

    /// <summary>
    /// Holds the central and peripheral managers passed in at construction, plus all mutable
    /// configuration state, in instance fields, so separate instances keep separate queues and
    /// loops.
    /// </summary>
    public class BattByteService : IBattByteService
    {
        private readonly ICentralManager _centralManager;
        private readonly IPeripheralManager _peripheralManager;
        /// <summary>
        /// Receives an InProgress result before each attempt and the attempt's outcome after it;
        /// subscribers only see it through AsObservable, so they cannot push values themselves.
        /// </summary>
        private readonly Subject<ConfigurationResult> _configurationUpdateSubject = new Subject<ConfigurationResult>();
        private readonly ILogWriter _logWriter;
        /// <summary>
        /// Shared by callers, the cancel methods and the background loop.
        /// ClearBattByteConfigurations replaces the whole instance rather than emptying it, so
        /// every reader goes through the field each time instead of keeping a reference.
        /// </summary>
        private ConcurrentQueue<BattByteConfigurationOperation> _configurationOperations;
        /// <summary>
        /// Null when no loop has been started or the loop has finished, because the loop sets it
        /// back to null itself; RunningConfigurations is derived from this.
        /// </summary>
        private Task _backgroundConfigurationTask;
        /// <summary>
        /// Token source of the most recently started loop; it is handed back to callers so they can
        /// stop the whole loop, and each operation's own source is linked to its token.
        /// </summary>
        private CancellationTokenSource _backgroundTaskCancellationTokenSource;
        /// <summary>
        /// Operation being configured right now, null between operations; the cancel methods read
        /// it to reach work that has already left the queue.
        /// </summary>
        private BattByteConfigurationOperation _currentOperation;
        /// <summary>
        /// Subscription that keeps advertising alive; it is disposed before a new advertisement
        /// starts and when the observable returned by StartAdvertising is disposed.
        /// </summary>
        private IDisposable _advertisingDisposable;

        /// <summary>
        /// Takes its managers and log writer from the caller; the log writer is used with null
        /// checks in most places, but LogUnhandledException and several failure branches call it
        /// directly.
        /// </summary>
        public BattByteService(ICentralManager centralManager, IPeripheralManager peripheralManager, IDeviceManager deviceManager, ILogWriter logWriter)
        {
            _centralManager = centralManager;
            _peripheralManager = peripheralManager;
            _logWriter = logWriter;
            DeviceManager = deviceManager;
            // The state observables are taken once here, so every subscriber shares the same
            // manager streams.
            CentralStateChanged = _centralManager.State();
            PeripheralStateChanged = _peripheralManager.State();
            // Creates the queue; without this call AddBattByteConfiguration, QueuedOperations and
            // the cancel methods would work on a null queue.
            ClearBattByteConfigurations();
            // With 3, an operation that fails every time is tried four times in total (see
            // ConfigureBattBytesTask).
            MaxOperationRetryCount = 3;
        }

        /// <summary>
        /// Get or set the number of times each ConfigurationOperation will be retried if unsuccessful.
        /// Default value will be 3.
        /// </summary>
        public int MaxOperationRetryCount { get; set; }

        /// <summary>
        /// BluetoothState changed observable
        /// </summary>
        public IObservable<ManagerState> CentralStateChanged { get; }

        /// <summary>
        /// State stream of the peripheral manager, obtained once in the constructor; it is the side
        /// used by StartAdvertising.
        /// </summary>
        public IObservable<ManagerState> PeripheralStateChanged { get; }

        /// <summary>
        /// IDeviceManager implementation
        /// </summary>
        public IDeviceManager DeviceManager { get; }

        /// <summary>
        /// Notifies when a new ble configuration is updated.
        /// </summary>
        public IObservable<ConfigurationResult> BattByteConfigurationUpdated => _configurationUpdateSubject.AsObservable();

        /// <summary>
        /// Return the operations waiting in queue until processed
        /// </summary>
        public BattByteConfigurationOperation[] QueuedOperations => _configurationOperations.ToArray();

        /// <summary>
        /// Adds a battByte to the configuration queue
        /// </summary>
        /// <param name="configurationInfo">Configuration information</param>
        public void AddBattByteConfiguration(BattByte.ConfigurationInfo configurationInfo)
        {
            // Any queued or running operation for the same MAC address and serial number, or for
            // the same shelf slot, is cancelled first, so only the newest request for a device or
            // slot runs. For example, adding shelf 2 position 5 twice leaves the first entry in
            // the queue marked cancelled, and the loop skips it.
            CancelBattByteConfiguration(configurationInfo.MacAddress, configurationInfo.SerialNumber);
            CancelBattByteConfiguration(configurationInfo.Shelf, configurationInfo.PositionOnShelf);
            // The new operation starts with an empty error list, so its retry budget begins at
            // zero.
            var newOperation = new BattByteConfigurationOperation(configurationInfo);
            _configurationOperations.Enqueue(newOperation);
        }

        /// <summary>
        /// Remove all the BattByte configurations from the queue
        /// </summary>
        public void ClearBattByteConfigurations()
        {
            // Pending operations are dropped by swapping in a fresh queue; a running loop picks up
            // the new queue on its next TryDequeue, and the operation already in progress is not
            // cancelled by this.
            _configurationOperations = new ConcurrentQueue<BattByteConfigurationOperation>();
        }

        /// <summary>
        /// Start advertising the ace mobile
        /// </summary>
        /// <returns>Async task wait</returns>
        public IObservable<bool> StartAdvertising()
        {
            // Only failures raised synchronously while starting the advertisement are caught here;
            // later errors go to the empty error handler of the subscription.
            try
            {
                // Stops any earlier advertisement, so at most one subscription from this service
                // is active.
                _advertisingDisposable?.Dispose();
                // Advertising starts right here, at call time and not on subscription to the
                // returned observable, and it runs until the subscription is disposed; the empty
                // handlers ignore every value and error. The advertisement carries only the
                // BattByte advertisement service UUID and an empty service list.
                _advertisingDisposable = _peripheralManager.Advertise(new AdvertisingOptions
                                                        {
                                                            AdvertiseMode = AdvertiseMode.LowLatency,
                                                            AdvertiseTx = AdvertiseTx.High,
                                                            ServiceUuids = new List<Guid> { BattByte.Specification.AdvertisementServiceGuid }
                                                        }, new List<IService>()).Subscribe(b => { },
                                                                     exception => { });
            }
            catch (Exception)
            {
                // A start failure is reported as a single false value followed by completion.
                return Observable.Return(false);
            }
            // On success the returned observable never emits a value; its only effect is that
            // disposing the subscription stops the advertisement started above.
            return Observable.Create<bool>(observer =>
                                           {
                                               return Disposable.Create(() => { _advertisingDisposable?.Dispose(); });
                                           });
        }

        /// <summary>
        /// Find the BattBytes
        /// </summary>
        /// <returns>Async task wait</returns>
        public IObservable<IDevice> FindBattBytes()
        {
            // Passes on only scanned devices whose advertised name is present and begins with
            // "BB"; a device with no name is dropped rather than throwing.
            return _centralManager.ScanForDevices()
                                  .Where(x => x.Name != null && x.Name.StartsWith("BB"));
        }

        /// <summary>
        /// Gets the OCV of one Battbyte
        /// </summary>
        /// <param name="device">Device</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>Async task wait</returns>
        public async Task<Result<double>> GetBattByteOcv(IDevice device, CancellationToken cancellationToken)
        {
            // The MAC address is derived from the advertised name and is used here only in log
            // messages.
            var macAddress = BattByteNameHelper.ToMacAddress(device.Name);
            _logWriter?.Log($"GetBattByteOcv {macAddress} => Start");
            Result<IBattByte> connectionResult;
            try
            {
                // The numeric arguments are passed straight to the device manager and differ from
                // the ones used for configuration and full data reads.
                connectionResult = await DeviceManager.ConnectBattbyte(device, cancellationToken, 10, 1, 1, 1);
            }
            catch (Exception e)
            {
                // A thrown connection error is logged without touching any operation and is
                // reported as ConnectionFailed; a failed result, by contrast, is passed through
                // with its own error.
                LogUnhandledException("GetBattByteOcv Connnection failed", e);
                return new Result<double>(Manager.ErrorCode.ConnectionFailed.ToError());
            }

            if (!connectionResult.Success)
            {
                _logWriter?.Log("GetBattByteOcv Connection failed", LogLevel.Error);
                return new Result<double>(connectionResult.Error);
            }

            // If the caller cancels while the device is connected, the callback disconnects it,
            // which ends the pending read. The registration is disposed on both exits before the
            // explicit disconnect, so a later cancellation does not start a second disconnect.
            var registration = cancellationToken.Register(async () => { await DeviceManager.DisconnectDevice(connectionResult.Data); });

            // A null operation means a failed read is logged but no error list is updated.
            var result = await ReadTemperatureAndVoltage(connectionResult.Data, null, cancellationToken);
            if (!result.Success)
            {
                _logWriter?.Log($"GetBattByteOcv {macAddress} => ReadTemperatureAndVoltage Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(connectionResult.Data);
                return new Result<double>(BattByte.ErrorCode.ReadTemperatureAndVoltageFailed.ToError());
            }

            _logWriter?.Log($"GetBattByteOcv {macAddress} => End");
            registration.Dispose();
            await DeviceManager.DisconnectDevice(connectionResult.Data);
            // Item2 of the temperature and voltage pair is the voltage (GetBattByteData stores it
            // as Voltage), and it is returned here as the OCV.
            return new Result<double>(result.Data.Item2);
        }

        /// <summary>
        /// Gets the OCV of one Battbyte
        /// </summary>
        /// <param name="macAddress">Device id</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>Async task wait</returns>
        public async Task<Result<double>> GetBattByteOcv(string macAddress, CancellationToken cancellationToken)
        {
            // Same flow as the device overload, except the connection is made by MAC address, so
            // no scanned device is needed.
            _logWriter?.Log($"GetBattByteOcv {macAddress} => Start");
            Result<IBattByte> connectionResult;
            try
            {
                connectionResult = await DeviceManager.ConnectBattbyte(macAddress, cancellationToken, 10, 1, 1, 1);
            }
            catch (Exception e)
            {
                LogUnhandledException("GetBattByteOcv Connnection failed", e);
                return new Result<double>(Manager.ErrorCode.ConnectionFailed.ToError());
            }

            if (!connectionResult.Success)
            {
                _logWriter?.Log("GetBattByteOcv Connection failed", LogLevel.Error);
                return new Result<double>(connectionResult.Error);
            }

            // The connected device is held in a local so the cancellation callback disconnects
            // this device.
            var device = connectionResult.Data;
            var registration = cancellationToken.Register(async () => { await DeviceManager.DisconnectDevice(device); });

            var result = await ReadTemperatureAndVoltage(connectionResult.Data, null, cancellationToken);
            if (!result.Success)
            {
                _logWriter?.Log($"GetBattByteOcv {macAddress} => ReadTemperatureAndVoltage Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new Result<double>(BattByte.ErrorCode.ReadTemperatureAndVoltageFailed.ToError());
            }

            _logWriter?.Log($"GetBattByteOcv {macAddress} => End");
            registration.Dispose();
            await DeviceManager.DisconnectDevice(device);
            return new Result<double>(result.Data.Item2);
        }

        /// <summary>
        /// Finishes an OCV read from a result the caller already has: on failure or success it
        /// disposes the registration, disconnects, and returns either
        /// ReadTemperatureAndVoltageFailed or the voltage in Item2.
        /// </summary>
        public async Task<Result<double>> GetBattByteOcv(string macAddress, Result<Tuple<float, float>> result, IBattByte device, CancellationTokenRegistration registration)
        {
            if (!result.Success)
            {
                _logWriter?.Log($"GetBattByteOcv {macAddress} => ReadTemperatureAndVoltage Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new Result<double>(BattByte.ErrorCode.ReadTemperatureAndVoltageFailed.ToError());
            }

            _logWriter?.Log($"GetBattByteOcv {macAddress} => End");
            registration.Dispose();
            await DeviceManager.DisconnectDevice(device);
            return new Result<double>(result.Data.Item2);
        }
        
        #region Battbyte configuration

        /// <summary>
        /// Is running BattByte configurations
        /// </summary>
        public bool RunningConfigurations => _backgroundConfigurationTask != null;

        /// <summary>
        /// Start a task to will proccess the configuration queue
        /// </summary>
        public CancellationTokenSource ConfigureBattBytesAsync()
        {
            // A new loop is started only when none exists or the last one has completed; otherwise
            // the running loop's token source is returned. For example, a second call while items
            // are being processed returns the same source, and entries added in between are
            // handled by the running loop as long as it has not yet found the queue empty.
            if (_backgroundConfigurationTask?.IsCompleted ?? true)
            {
                // Each new loop gets a fresh source, so cancelling an earlier loop's source does
                // not affect the new one.
                _backgroundTaskCancellationTokenSource = new CancellationTokenSource();
                _backgroundConfigurationTask = ConfigureBattBytesTask(_backgroundTaskCancellationTokenSource.Token);
            }
            return _backgroundTaskCancellationTokenSource;
        }

        /// <summary>
        /// Cancels every queued or running operation whose MAC address and serial number both
        /// match; both must be equal, and two null values compare as equal.
        /// </summary>
        public void CancelBattByteConfiguration(string macAddress, string serialNumber)
        {
            // The query is lazy and runs once in the foreach, over the queue instance the field
            // holds at that moment; ConcurrentQueue enumeration is a snapshot, so entries added
            // during the loop are not marked.
            var operations = _configurationOperations.Where(y =>
                                                            {
                                                                return y.ConfigurationInfo.MacAddress == macAddress
                                                                       && y.ConfigurationInfo.SerialNumber == serialNumber;
                                                            });
            foreach (var operation in operations)
            {
                // Matching entries stay in the queue and are only flagged; the background loop
                // discards flagged entries when it dequeues them.
                operation.Cancelled = true;
            }

            // Copied to a local because the background loop can set the field to null between the
            // null check and the field reads.
            var currentOperation = _currentOperation;
            if (currentOperation != null
                && currentOperation.ConfigurationInfo.MacAddress == macAddress
                && currentOperation.ConfigurationInfo.SerialNumber == serialNumber)
            {
                currentOperation.Cancelled = true;
                // Cancelling the operation's linked source fires the disconnect registered in
                // ConfigureBattByte and cancels the pending device call; the Cancelled flag then
                // stops the loop from re-queuing the operation or publishing its result.
                currentOperation.CancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Same as the identity overload, but matches on shelf and position on shelf, so a
        /// different device assigned to the same slot replaces the earlier request.
        /// </summary>
        public void CancelBattByteConfiguration(int shelf, int positionOnShelf)
        {
            var operations = _configurationOperations.Where(y =>
                                                            {
                                                                return y.ConfigurationInfo.Shelf == shelf
                                                                       && y.ConfigurationInfo.PositionOnShelf == positionOnShelf;
                                                            });
            foreach (var operation in operations)
            {
                operation.Cancelled = true;
            }

            var currentOperation = _currentOperation;
            if (currentOperation != null
                && currentOperation.ConfigurationInfo.Shelf == shelf
                && currentOperation.ConfigurationInfo.PositionOnShelf == positionOnShelf)
            {
                currentOperation.Cancelled = true;
                currentOperation.CancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Start a task to will proccess the configuration queue
        /// </summary>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>Async task wait</returns>
        public Task ConfigureBattBytesTask(CancellationToken cancellationToken)
        {
            // Runs on the thread pool. If the token is already cancelled before the body starts,
            // the body never runs, and the returned task ends as cancelled.
            return Task.Run(async () =>
                            {
                                _logWriter?.Log("ConfigureBattBytesTask Started");
                                // A do-while, so the first dequeue is attempted even if the queue
                                // looked empty when the loop was started.
                                do
                                {
                                    // An empty queue ends the loop at once and clears the task
                                    // field, which is what lets ConfigureBattBytesAsync and
                                    // RunningConfigurations see that no loop is running.
                                    if (!_configurationOperations.TryDequeue(out BattByteConfigurationOperation configurationOperation))
                                    {
                                        _logWriter?.Log("ConfigureBattBytesTask Completed");
                                        _backgroundConfigurationTask = null;
                                        return;
                                    }

                                    // In a do-while, continue jumps to the loop condition, so a
                                    // cancelled entry is dropped without any result being
                                    // published.
                                    if (configurationOperation.Cancelled)
                                    {
                                        continue;
                                    }

                                    // The current operation is published before its token source
                                    // is set, so a cancel arriving in that gap marks it cancelled
                                    // but has no source to cancel yet.
                                    _currentOperation = configurationOperation;
                                    // The linked source is cancelled either by the whole-loop
                                    // token or by the cancel methods for this one operation.
                                    _currentOperation.CancellationTokenSource =
                                        CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

                                    // Announces the attempt with the slot data from the request,
                                    // zero readings, an empty firmware string and
                                    // DateTimeOffset.MinValue, since nothing has been read from
                                    // the device yet.
                                    _configurationUpdateSubject.OnNext(new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                                                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                                                                               configurationOperation.ConfigurationInfo.Shelf,
                                                                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                                                                               configurationOperation.ConfigurationInfo.String,
                                                                                               configurationOperation.ConfigurationInfo.PositionInString,
                                                                                               0,
                                                                                               0,
                                                                                               string.Empty,
                                                                                               DateTimeOffset.MinValue,
                                                                                               ConfigurationResult.ConfigurationStatus.InProgress));

                                    // Always returns a result instead of throwing for connection,
                                    // device or cancellation failures that the step helpers catch.
                                    var result = await ConfigureBattByte(configurationOperation, _currentOperation.CancellationTokenSource.Token);
                                    // Re-queues a failed attempt unless it was cancelled or its
                                    // errors exceed the limit. Each failing step adds one error,
                                    // so with the limit 3 the operation is re-queued after
                                    // failures with 1, 2 and 3 errors, and it stops after the
                                    // fourth failure, when the count is 4.
                                    if (result.Status != ConfigurationResult.ConfigurationStatus.Completed
                                        && !configurationOperation.Cancelled
                                        && configurationOperation.Errors.Count <= MaxOperationRetryCount)
                                    {
                                        _configurationOperations.Enqueue(configurationOperation);
                                        // The 300 ms pause comes before the next dequeue; with
                                        // only one operation queued, that next item is this same
                                        // operation.
                                        await Task.Delay(300);
                                    }

                                    // The source reference is cleared before the current operation
                                    // is released, so the cancel methods stop reaching this
                                    // attempt.
                                    _currentOperation.CancellationTokenSource = null;
                                    _currentOperation = null;
                                    // Published for every attempt that was not cancelled,
                                    // including failed attempts that were just re-queued, so
                                    // subscribers can see several results for one operation.
                                    if (!configurationOperation.Cancelled)
                                        _configurationUpdateSubject.OnNext(result);
                                } while (!_configurationOperations.IsEmpty && !cancellationToken.IsCancellationRequested);

                                // Reached when the queue is found empty at the loop condition or
                                // the loop token is cancelled; either way the task field is
                                // cleared so a new loop can be started.
                                _logWriter?.Log("ConfigureBattBytesTask Completed");
                                _backgroundConfigurationTask = null;
                            }, cancellationToken);
        }

        /// <summary>
        /// Runs the configuration steps in a fixed order: connect, authenticate, write installation
        /// date, write position, read temperature and voltage, read firmware. It stops at the first
        /// failure and returns that step's error, after the step helper has added the error to the
        /// operation.
        /// </summary>
        public async Task<ConfigurationResult> ConfigureBattByte(BattByteConfigurationOperation configurationOperation, CancellationToken cancellationToken)
        {
            _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => Start");
            Result<IBattByte> connectionResult;
            try
            {
                // A longer connect than the OCV reads; the numeric arguments go straight to the
                // device manager.
                connectionResult = await DeviceManager.ConnectBattbyte(configurationOperation.ConfigurationInfo.MacAddress, cancellationToken, 30, 1, 10, 1);
            }
            catch (Exception e)
            {
                // LogUnhandledException adds an UnhandledException error to the operation, so this
                // counts toward the retry limit, while the result returned to subscribers carries
                // DeviceNotDiscovered.
                LogUnhandledException("Connnection failed", e, configurationOperation);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               Manager.ErrorCode.DeviceNotDiscovered.ToError());
            }

            if (!connectionResult.Success)
            {
                _logWriter?.Log("Connection failed", LogLevel.Error);
                // The connection failure counts toward the retry limit like any later step
                // failure.
                configurationOperation.Errors.Add(connectionResult.Error);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               connectionResult.Error);
            }

            var device = connectionResult.Data;
            // The callback starts the disconnect without awaiting it; it only runs if the token is
            // cancelled before the registration is disposed.
            var registration = cancellationToken.Register(() => { DeviceManager.DisconnectDevice(device); });

            // Authenticates with the serial number from the request before any write or read on
            // the device.
            var authenticationResult = await Authenticate(connectionResult.Data, configurationOperation, cancellationToken);
            if (!authenticationResult.Success)
            {
                _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => Authenticate Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               authenticationResult.Error);
            }

            // On success this carries the exact UTC timestamp written to the device, which becomes
            // the installation date in the completed result.
            var installationDateResult = await WriteInstallationDate(connectionResult.Data, configurationOperation, cancellationToken);
            if (!installationDateResult.Success)
            {
                _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => WriteInstallationDate Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               installationDateResult.Error);
            }

            // Writes shelf, position on shelf, string and position in string from the request.
            var writeInstallationPositionResult = await WriteInstallationPosition(cancellationToken, connectionResult.Data, configurationOperation);
            if (!writeInstallationPositionResult.Success)
            {
                _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => WriteInstallationPosition Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               writeInstallationPositionResult.Error);
            }

            // Item1 is the temperature and Item2 the voltage, as placed in the completed result
            // below.
            var readTemperatureVoltageResult = await ReadTemperatureAndVoltage(connectionResult.Data, configurationOperation, cancellationToken);
            if (!readTemperatureVoltageResult.Success)
            {
                _logWriter?.Log(
                    $"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => ReadTemperatureAndVoltage Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               readTemperatureVoltageResult.Error);
            }

            // The firmware revision string is the last value read before the result is assembled.
            var readFirmwareResult = await ReadFirmwareRevision(connectionResult.Data, configurationOperation, cancellationToken);
            if (!readFirmwareResult.Success)
            {
                _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => ReadFirmwareRevision Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                               configurationOperation.ConfigurationInfo.SerialNumber,
                                               configurationOperation.ConfigurationInfo.Shelf,
                                               configurationOperation.ConfigurationInfo.PositionOnShelf,
                                               readFirmwareResult.Error);
            }

            // Only reached when all steps succeeded; it combines the request's slot data with the
            // readings, the firmware string and the installation date.
            var configurationResult = new ConfigurationResult(configurationOperation.ConfigurationInfo.MacAddress,
                                                              configurationOperation.ConfigurationInfo.SerialNumber,
                                                              configurationOperation.ConfigurationInfo.Shelf,
                                                              configurationOperation.ConfigurationInfo.PositionOnShelf,
                                                              configurationOperation.ConfigurationInfo.String,
                                                              configurationOperation.ConfigurationInfo.PositionInString,
                                                              readTemperatureVoltageResult.Data.Item1,
                                                              readTemperatureVoltageResult.Data.Item2,
                                                              readFirmwareResult.Data,
                                                              installationDateResult.Data,
                                                              ConfigurationResult.ConfigurationStatus.Completed);

            _logWriter?.Log($"ConfigureBattByte {configurationOperation.ConfigurationInfo.MacAddress} => End");
            // The registration is disposed first so that a cancellation arriving during the
            // disconnect does not trigger a second one.
            registration.Dispose();
            await DeviceManager.DisconnectDevice(device);
            return configurationResult;
        }

        /// <summary>
        /// Adds the read's error to the operation on failure, so the retry count includes it, and
        /// returns the same result either way.
        /// </summary>
        private async Task<Result<string>> ReadFirmwareRevision(IBattByte battByte,
                                                                BattByteConfigurationOperation configurationOperation,
                                                                CancellationToken cancellationToken)
        {
            var readFirmwareResult = await ReadFirmwareRevision(battByte, cancellationToken);
            if (!readFirmwareResult.Success)
                configurationOperation.Errors.Add(readFirmwareResult.Error);
            return readFirmwareResult;
        }

        /// <summary>
        /// Converts a thrown exception into ReadFirmwareVersionFailed, so callers only need to
        /// check Success.
        /// </summary>
        private async Task<BattByteResult<string>> ReadFirmwareRevision(IBattByte battByte,
                                                                        CancellationToken cancellationToken)
        {
            BattByteResult<string> readResult;
            try
            {
                readResult = await battByte.ReadFirmwareVersion(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("ReadFirmwareRevision failed", e, LogLevel.Error);
                return new BattByteResult<string>(BattByte.ErrorCode.ReadFirmwareVersionFailed.ToError());
            }

            if (!readResult.Success)
                _logWriter.Log("ReadFirmwareRevision failed", LogLevel.Error);

            return readResult;
        }

        /// <summary>
        /// Same pattern as the firmware read: a thrown exception becomes ReadHardwareVersionFailed
        /// and a failed result is logged and passed through.
        /// </summary>
        private async Task<BattByteResult<string>> ReadHardwareRevision(IBattByte battByte,
                                                                        CancellationToken cancellationToken)
        {
            BattByteResult<string> readResult;
            try
            {
                readResult = await battByte.ReadHardwareVersion(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("ReadHardwareVersion failed", e, LogLevel.Error);
                return new BattByteResult<string>(BattByte.ErrorCode.ReadHardwareVersionFailed.ToError());
            }

            if (!readResult.Success)
                _logWriter.Log("ReadHardwareVersion failed", LogLevel.Error);

            return readResult;
        }

        /// <summary>
        /// Same pattern for the software version: exceptions become ReadSoftwareVersionFailed.
        /// </summary>
        private async Task<BattByteResult<string>> ReadSoftwareRevision(IBattByte battByte, CancellationToken cancellationToken)
        {
            BattByteResult<string> readResult;
            try
            {
                readResult = await battByte.ReadSoftwareVersion(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("ReadSoftwareVersion failed", e, LogLevel.Error);
                return new BattByteResult<string>(BattByte.ErrorCode.ReadSoftwareVersionFailed.ToError());
            }

            if (!readResult.Success)
                _logWriter.Log("ReadSoftwareVersion failed", LogLevel.Error);

            return readResult;
        }

        /// <summary>
        /// The operation may be null (the OCV reads pass null), in which case failures are logged
        /// but nothing is recorded.
        /// </summary>
        private async Task<Result<Tuple<float, float>>> ReadTemperatureAndVoltage(IBattByte battByte,
                                                                                  BattByteConfigurationOperation battByteConfigurationOperation,
                                                                                  CancellationToken cancellationToken)
        {
            Result<Tuple<float, float>> readResult;
            try
            {
                readResult = await battByte.ReadTemperatureAndVoltage(cancellationToken);
            }
            catch (Exception e)
            {
                // With a non-null operation, the exception adds one UnhandledException error to
                // it.
                LogUnhandledException("ReadTemperatureAndVoltage failed", e, battByteConfigurationOperation);
                return new Result<Tuple<float, float>>(BattByte.ErrorCode.WriteInstallationPositionFailed.ToError());
            }

            // Success is returned as is, without touching the operation.
            if (readResult.Success) return readResult;

            _logWriter.Log("ReadTemperatureAndVoltage failed", LogLevel.Error);
            // Null-conditional because the OCV paths call this without an operation.
            battByteConfigurationOperation?.Errors.Add(readResult.Error);
            return readResult;
        }

        /// <summary>
        /// Variant without an operation, used by GetBattByteData; it returns a BattByteResult so
        /// the caller can read ErrorCode.
        /// </summary>
        private async Task<BattByteResult<Tuple<float, float>>> ReadTemperatureAndVoltage(IBattByte battByte,
                                                                                          CancellationToken cancellationToken)
        {
            BattByteResult<Tuple<float, float>> readResult;
            try
            {
                readResult = await battByte.ReadTemperatureAndVoltage(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("ReadTemperatureAndVoltage failed", e, LogLevel.Error);
                return new BattByteResult<Tuple<float, float>>(BattByte.ErrorCode.WriteInstallationPositionFailed.ToError());
            }

            if (readResult.Success) return readResult;

            _logWriter.Log("ReadTemperatureAndVoltage failed", LogLevel.Error);
            return readResult;
        }

        /// <summary>
        /// Reads the installation slot data and date stored on the device; used only when
        /// GetBattByteData has a serial number to authenticate with.
        /// </summary>
        private async Task<BattByteResult<InstallationData>> ReadInstallationData(IBattByte battByte, CancellationToken cancellationToken)
        {
            BattByteResult<InstallationData> readResult;
            try
            {
                readResult = await battByte.ReadInstallationData(cancellationToken);
            }
            catch (Exception e)
            {
                LogUnhandledException("ReadInstallationData failed", e);
                // This result type is built from the ErrorCode itself, unlike the other paths that
                // call ToError.
                return new BattByteResult<InstallationData>(BattByte.ErrorCode.ReadInstallationDataFailed);
            }

            // A successful read is re-wrapped around its Data before being returned.
            if (readResult.Success) return new BattByteResult<InstallationData>(readResult.Data);

            _logWriter.Log("ReadTemperatureAndVoltage failed", LogLevel.Error);
            return readResult;
        }

        /// <summary>
        /// The token comes first in this parameter list, unlike the sibling helpers; the four
        /// position values are taken from the operation's ConfigurationInfo.
        /// </summary>
        private async Task<Result> WriteInstallationPosition(CancellationToken cancellationToken, IBattByte battByte,
                                                             BattByteConfigurationOperation battByteConfigurationOperation)
        {
            Result writeResult;
            try
            {
                writeResult = await battByte.WriteInstallationPosition(battByteConfigurationOperation.ConfigurationInfo.Shelf,
                                                                       battByteConfigurationOperation.ConfigurationInfo.PositionOnShelf,
                                                                       battByteConfigurationOperation.ConfigurationInfo.String,
                                                                       battByteConfigurationOperation.ConfigurationInfo.PositionInString,
                                                                       cancellationToken);
            }
            catch (Exception e)
            {
                LogUnhandledException("WriteInstallationPosition failed", e, battByteConfigurationOperation);
                return new Result(BattByte.ErrorCode.WriteInstallationPositionFailed.ToError());
            }

            if (writeResult.Success) return writeResult;

            _logWriter.Log("WriteInstallationPosition failed", LogLevel.Error);
            battByteConfigurationOperation.Errors.Add(writeResult.Error);
            return writeResult;
        }

        /// <summary>
        /// Writes the current UTC time as the installation date and, on success, returns that same
        /// value so the result reports exactly what was written.
        /// </summary>
        private async Task<Result<DateTimeOffset>> WriteInstallationDate(IBattByte battbyte,
                                                                         BattByteConfigurationOperation battByteConfigurationOperation,
                                                                         CancellationToken cancellationToken)
        {
            // Taken once before the write, so the returned date matches the device value even if
            // the write takes time.
            var installationDate = DateTimeOffset.UtcNow;
            Result writeResult;
            try
            {
                writeResult = await battbyte.WriteInstallationDate(installationDate, cancellationToken);
            }
            catch (Exception e)
            {
                LogUnhandledException("WriteInstallationDate failed", e, battByteConfigurationOperation);
                return new Result<DateTimeOffset>(BattByte.ErrorCode.WriteInstallationDateFailed.ToError());
            }

            if (writeResult.Success) return new Result<DateTimeOffset>(installationDate);

            _logWriter.Log("WriteInstallationDate failed", LogLevel.Error);
            battByteConfigurationOperation.Errors.Add(writeResult.Error);
            // The write's error is wrapped in a typed result so ConfigureBattByte can read either
            // the date or the error.
            return new Result<DateTimeOffset>(writeResult.Error);
        }

        /// <summary>
        /// Adds the authentication error to the operation on failure, so it counts toward the retry
        /// limit.
        /// </summary>
        private async Task<BattByteResult> Authenticate(IBattByte battbyte, 
                                                        BattByteConfigurationOperation battByteConfigurationOperation,
                                                        CancellationToken cancellationToken)
        {
            var authenticationResult = await Authenticate(battbyte, battByteConfigurationOperation.ConfigurationInfo.SerialNumber, cancellationToken);
            if (!authenticationResult.Success)
            {
                _logWriter?.Log("Authentication failed", LogLevel.Error);
                battByteConfigurationOperation.Errors.Add(authenticationResult.Error);
            }
            return authenticationResult;
        }

        /// <summary>
        /// Exceptions are logged and mapped to UnhandledException; a failed authentication result
        /// is passed back without logging here.
        /// </summary>
        private async Task<BattByteResult> Authenticate(IBattByte battbyte,
                                                        string serialNumber,
                                                        CancellationToken cancellationToken)
        {
            BattByteResult authenticationResult;
            try
            {
                authenticationResult = await battbyte.Authenticate(serialNumber, cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("Authentication failed", e, LogLevel.Error);
                return new BattByteResult(BattByte.ErrorCode.UnhandledException);
            }

            return authenticationResult;
        }

        /// <summary>
        /// Reads the device uptime as an unsigned value; exceptions become ReadTimeFailed.
        /// </summary>
        private async Task<BattByteResult<uint>> ReadUpTime(IBattByte battByte, CancellationToken cancellationToken)
        {
            BattByteResult<uint> readUptimeResult;
            try
            {
                readUptimeResult = await battByte.ReadUpTime(cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("ReadUpTime failed", e, LogLevel.Error);
                return new BattByteResult<uint>(BattByte.ErrorCode.ReadTimeFailed);
            }

            return readUptimeResult;
        }

        /// <summary>
        /// The operation is optional so the one-off reads can use this without recording anything.
        /// </summary>
        private void LogUnhandledException(string message, Exception e,
                                           BattByteConfigurationOperation battByteConfigurationOperation = null)
        {
            _logWriter.Log(message, e, LogLevel.Error);
            // Each call adds exactly one error, which is what makes an exception count as one
            // retry in ConfigureBattBytesTask.
            battByteConfigurationOperation?.Errors.Add(ErrorCode.UnhandledException.ToError());
        }
        
        #endregion

        #region Battbyte commands

        /// <summary>
        /// Reads all the BattByte data
        /// </summary>
        /// <param name="macAddress">macAddress</param>
        /// <param name="serialNumber">Serial number to authenticate</param>
        /// <param name="cancellationToken">cancellationToken</param>
        /// <returns>Get the data</returns>
        public async Task<BattByteResult<BattByteData>> GetBattByteData(string macAddress, string serialNumber,
                                                                        CancellationToken cancellationToken)
        {
            // Connects, optionally authenticates and reads the installation data, then reads
            // temperature and voltage, uptime, software, hardware and firmware revisions in that
            // order; the first failure disconnects and returns that step's error code.
            _logWriter?.Log($"GetBattByteData {macAddress} => Start");
            Result<IBattByte> connectionResult;
            try
            {
                // Uses its own connection arguments, passed straight to the device manager.
                connectionResult = await DeviceManager.ConnectBattbyte(macAddress, cancellationToken, 30, 10, 10, 1);
            }
            catch (Exception e)
            {
                LogUnhandledException("GetBattByteData Connnection failed", e);
                // A thrown connection error is reported as DeviceNotDiscovered, as in
                // ConfigureBattByte.
                return new BattByteResult<BattByteData>(Manager.ErrorCode.DeviceNotDiscovered.ToError());
            }

            if (!connectionResult.Success)
            {
                _logWriter?.Log("GetBattByteData Connection failed", LogLevel.Error);
                return new BattByteResult<BattByteData>(connectionResult.Error);
            }

            var device = connectionResult.Data;
            // Cancelling the caller's token disconnects the device without awaiting, which ends
            // whichever read is pending.
            var registration = cancellationToken.Register(() => { DeviceManager.DisconnectDevice(device); });

            // Filled in step by step, but only returned once every read has succeeded; any failure
            // returns an error result instead.
            var battByteData = new BattByteData();

            // Without a serial number, authentication and the installation read are skipped, and
            // the slot fields and installation date keep their default values.
            if (serialNumber != null)
            {
                var authenticationResult = await Authenticate(connectionResult.Data, serialNumber, cancellationToken);
                if (!authenticationResult.Success)
                {
                    _logWriter?.Log($"GetBattByteData {macAddress} => Authenticate Failed");
                    registration.Dispose();
                    await DeviceManager.DisconnectDevice(device);
                    return new BattByteResult<BattByteData>(authenticationResult.Error);
                }

                var battByteResult = await ReadInstallationData(device, cancellationToken);
                if (!battByteResult.Success)
                {
                    _logWriter?.Log($"GetBattByteData {macAddress} => ReadInstallationData Failed");
                    registration.Dispose();
                    await DeviceManager.DisconnectDevice(device);
                    // The installation read's error code is passed through unchanged.
                    return new BattByteResult<BattByteData>(battByteResult.ErrorCode);
                }

                // Copies the slot data and installation date stored on the device into the
                // returned data.
                battByteData.Shelf = battByteResult.Data.Shelf;
                battByteData.PositionOnShelf = battByteResult.Data.PositionOnShelf;
                battByteData.String = battByteResult.Data.String;
                battByteData.PositionInString = battByteResult.Data.PositionInString;
                battByteData.InstallationDate = battByteResult.Data.InstallationDate;
            }

            // Runs whether or not authentication took place.
            var tempVoltageResult = await ReadTemperatureAndVoltage(device, cancellationToken);
            if (!tempVoltageResult.Success)
            {
                _logWriter?.Log($"GetBattByteData {macAddress} => ReadTemperatureAndVoltage Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new BattByteResult<BattByteData>(tempVoltageResult.ErrorCode);
            }

            var uptimeResult = await ReadUpTime(device, cancellationToken);
            if (!uptimeResult.Success)
            {
                _logWriter?.Log($"GetBattByteData {macAddress} => ReadUpTime Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new BattByteResult<BattByteData>(uptimeResult.ErrorCode);
            }

            var softwareRevisionResult = await ReadSoftwareRevision(device, cancellationToken);
            if (!softwareRevisionResult.Success)
            {
                _logWriter?.Log($"GetBattByteData {macAddress} => ReadSoftwareRevision Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new BattByteResult<BattByteData>(softwareRevisionResult.ErrorCode);
            }

            var hardwareRevisionResult = await ReadHardwareRevision(device, cancellationToken);
            if (!hardwareRevisionResult.Success)
            {
                _logWriter?.Log($"GetBattByteData {macAddress} => ReadHardwareRevision Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new BattByteResult<BattByteData>(hardwareRevisionResult.ErrorCode);
            }

            var firmwareRevisionResult = await ReadFirmwareRevision(device, cancellationToken);
            if (!firmwareRevisionResult.Success)
            {
                _logWriter?.Log($"GetBattByteData {macAddress} => ReadFirmwareRevision Failed");
                registration.Dispose();
                await DeviceManager.DisconnectDevice(device);
                return new BattByteResult<BattByteData>(firmwareRevisionResult.ErrorCode);
            }

            // Item1 is stored as temperature and Item2 as voltage, the same order the
            // configuration result uses.
            battByteData.Temperature = tempVoltageResult.Data.Item1;
            battByteData.Voltage = tempVoltageResult.Data.Item2;
            battByteData.UpTime = uptimeResult.Data;
            battByteData.SoftwareRevision = softwareRevisionResult.Data;
            battByteData.FirmwareRevision = firmwareRevisionResult.Data;
            battByteData.HardwareRevision = hardwareRevisionResult.Data;

            // Here the device is disconnected before the registration is disposed, so a
            // cancellation during this disconnect can also fire the registered disconnect.
            await DeviceManager.DisconnectDevice(device);
            registration.Dispose();
            return new BattByteResult<BattByteData>(battByteData);
        }
        
        #endregion
    }
}
