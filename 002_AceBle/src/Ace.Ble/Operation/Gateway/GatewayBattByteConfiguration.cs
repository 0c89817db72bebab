/*
 * Runs a Bluetooth gateway through a battery-byte configuration sequence and reports progress to
 * an Rx observer. Create starts PerformConfigurationLoop on a background task, which runs a state
 * machine: connect, optionally clear and commit the stored whitelist, discard and rewrite the
 * whitelist, poll status until every added device has reported, commit, write the battery counts,
 * then disconnect. Each gateway call goes through a wrapper that logs, disconnects on an exception
 * or an unsuccessful result, and returns a GatewayResult carrying an error code instead of
 * throwing. The loop, the connection-state callback and the status watchdog timer all share the
 * local gateway reference and state. A lost connection nulls the gateway, so the next pass
 * reconnects and resumes at the stored state.
 */
using Ace.Ble.Common;
using Ace.Ble.Gateway;
using Ace.Ble.Gateway.Packet;
using Ace.Ble.Manager;
using Ace.Ble.Services;
using Ace.Common.Logging;
using Newtonsoft.Json;
using ReactiveBluetooth.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ErrorCode = Ace.Ble.Gateway.ErrorCode;

namespace Ace.Ble.Operation.Gateway
{
    /// <summary>
    /// Adds the battery-byte sequence on top of GatewayConfiguration, which supplies DeviceManager,
    /// LogWriter, ConnectionStateDisposable and the MAC/serial Connect overload used below.
    /// </summary>
    public class GatewayBattByteConfiguration : GatewayConfiguration,
        IGatewayBattByteConfiguration
    {
        /// <summary>
        /// Supplies every input of a run: connection MAC and serial, the clear flag, the add and
        /// remove lists, and the battery counts per string and per system.
        /// </summary>
        private readonly BattByteConfigurationInfo _battByteConfiguration;

        public GatewayBattByteConfiguration(IDeviceManager deviceManager, ILogWriter logWriter,
            BattByteConfigurationInfo battByteConfiguration)
            : base(deviceManager, logWriter)
        {
            _battByteConfiguration = battByteConfiguration;
        }

        /// <summary>
        /// Each subscription starts its own independent run. Disposing the subscription cancels
        /// that run's token, which stops both loops at their next check and cancels any pending
        /// delay or gateway call that uses the token.
        /// </summary>
        public IObservable<GatewayConfigurationProgress> Create()
        {
            return Observable.Create<GatewayConfigurationProgress>(observer =>
            {

                // Each subscription gets its own token source, so cancelling one run leaves other
                // subscribers unaffected.
                var cancellationTokenSource = new CancellationTokenSource();

                // Passing the token to Task.Run means that if the subscription is disposed before
                // the task starts, the body never runs.
                Task.Run(async () =>
                {
                    await PerformConfigurationLoop(observer, cancellationTokenSource);
                    LogWriter.Log("GatewayModemConfigurationOperation Create Exit");
                    // OnCompleted is sent once the loop returns, whether it finished, was
                    // cancelled or caught an exception.
                    observer.OnCompleted();
                }, cancellationTokenSource.Token);

                // CancellationDisposable cancels the source when disposed, which links the Rx
                // subscription lifetime to the loop.
                return new CancellationDisposable(cancellationTokenSource);
            });
        }

        private static int _nrOfTries = 0;

        /// <summary>
        /// configurationState lives outside the outer loop, so a failure after a step does not
        /// repeat the steps already done. Every continue goes back to the cancellation check and
        /// then to the reconnect test at the top.
        /// </summary>
        private async Task PerformConfigurationLoop(IObserver<GatewayConfigurationProgress> observer, CancellationTokenSource cancellationTokenSource)
        {
            // None is resolved once, on the first pass that has a connection.
            BattByteConfigurationState configurationState = BattByteConfigurationState.None;
            IGateway gateway = null;
            // Holds the 60-second watchdog that runs while the loop waits for status reports.
            IDisposable timerDisp = null;
            try
            {
                do
                {
                    if (gateway == null)
                    {
                        UpdateOperationState(observer, GatewayConfigurationProgress.Operation.Connect);

                        // Connect returns null on any failure. An authentication failure is also
                        // sent to the observer as an error.
                        gateway = await Connect(observer, cancellationTokenSource);

                    }

                    // Without a connection nothing else can run, so the loop retries the
                    // connection unless cancellation was requested.
                    if (gateway == null) continue;

                    // The previous subscription is disposed before a new one is made, so only one
                    // connection-state callback is active at a time.
                    ConnectionStateDisposable?.Dispose();
                    ConnectionStateDisposable = gateway.Device.ConnectionState.Subscribe(state =>
                    {
                        LogWriter?.Log($"Connection Changed: {state.ToString()}");


                        // Setting the captured gateway local to null here is what the status loop
                        // and the next outer pass test to notice a dropped link.
                        if (state == ConnectionState.Disconnected)
                        {
                            gateway = null;
                            ConnectionStateDisposable?.Dispose();
                        }
                    });

                    if (configurationState == BattByteConfigurationState.None)
                    {
                        // For example, ClearConfiguration true gives ClearConfiguration, then
                        // WriteBattBytes after a successful clear. False goes straight to
                        // WriteBattBytes.
                        configurationState = _battByteConfiguration.ClearConfiguration
                           ? BattByteConfigurationState.ClearConfiguration
                            : BattByteConfigurationState.WriteBattBytes;
                    }

                    if (configurationState == BattByteConfigurationState.ClearConfiguration)
                    {
                        var result = await ClearGatewayConfiguration(gateway, cancellationTokenSource.Token);
                        // The state stays ClearConfiguration, so the clear is tried again on the
                        // next pass.
                        if (!result.Success) continue;

                        configurationState = BattByteConfigurationState.WriteBattBytes;
                    }

                    // Sent on every pass that reaches this point, even when the state is already
                    // past WriteBattBytes.
                    UpdateOperationState(observer, GatewayConfigurationProgress.Operation.Discard);

                    if (configurationState == BattByteConfigurationState.WriteBattBytes)
                    {
                        var discardResult = await AddAndRemoveBattBytesToGateway(gateway, _battByteConfiguration, cancellationTokenSource.Token);

                        if (!discardResult.Success)
                        {
                            // RemoveWhiteList puts the gateway's response packet into its failure
                            // result, which lets the NotAcknowledgedPacket error code be checked
                            // here.
                            var packet = discardResult.Packet as NotAcknowledgedPacket;
                            if (packet?.ErrorCode == GatewayError.BattbyteNotPresent)
                            {
                                observer.OnError(new BatteryNotPresentException());
                                continue;
                            }
                            continue;
                        }

                        // Reached only after discard, any removals and the add have all succeeded.
                        configurationState = BattByteConfigurationState.CheckStatus;

                    }

                    if (configurationState == BattByteConfigurationState.CheckStatus)
                    {
                        // Formats MACs alike on both sides, so "aa:bb:cc:dd:ee:ff" becomes
                        // "AABBCCDDEEFF" and compares equal to the same address reported in a
                        // status packet.
                        var noStatusBattBytes = _battByteConfiguration.AddBattByteInfos.Select(s => s.MacAddress.Replace(":", "").ToUpper()).ToList();
                        // battbyteList keeps the full set for progress reports, while
                        // noStatusBattBytes shrinks as devices report.
                        var battbyteList = noStatusBattBytes.ToList();
                        // Each entry into CheckStatus drops the old watchdog, so a fresh 60-second
                        // window starts with the timer created below.
                        timerDisp?.Dispose();
                        timerDisp = null;

                        do
                        {
                            // On a lost link the state stays CheckStatus, so the outer loop
                            // reconnects and polling restarts with the full device list.
                            if (gateway == null) break;

                            UpdateOperationState(observer, GatewayConfigurationProgress.Operation.GetStatus);

                            GatewayResult statusResult;
                            try
                            {
                                statusResult = await GetStatus(gateway, cancellationTokenSource.Token);
                            }
                            catch (TaskCanceledException)
                            {
                                break;
                            }

                            if (!statusResult.Success)
                            {
                                // Nulling the gateway forces a reconnect. The state is left at
                                // CheckStatus.
                                gateway = null;
                                LogWriter?.Log("StatusResponsePacket failed", LogLevel.Error);
                                break;
                            }

                            var packet = statusResult.GetPacket<StatusResponsePacket>();
                            if (packet == null)
                            {
                                LogWriter?.Log("StatusResponsePacket null", LogLevel.Error);
                                // The gateway stays set here, so the next outer pass subscribes
                                // again and re-enters CheckStatus on the same connection.
                                break;
                            }

                            var recievedMacAddresses = packet.BattBytes.Select(s => s.MacAddress.Replace(":", "").ToUpper()).ToList();

                            LogWriter?.Log($"Recieved: {string.Join(", ", recievedMacAddresses)}");

                            // Set difference over the polls. For example, with A, B and C
                            // expected, a report of B leaves A and C. A later report of A and C
                            // leaves nothing.
                            noStatusBattBytes = noStatusBattBytes.Where(x => !recievedMacAddresses.Contains(x)).ToList();

                            // Lists the devices that have reported at least once since polling
                            // began.
                            var configProg = new GatewayConfigurationProgress
                            {
                                ConfiguredBattBytes = battbyteList.Where(x => !noStatusBattBytes.Contains(x)).ToList(),
                            };

                            observer.OnNext(configProg);

                            // Once every expected device has reported, the whitelist is ready to
                            // commit.
                            if (!noStatusBattBytes.Any())
                            {
                                LogWriter?.Log("Completed getstatus");

                                configurationState = BattByteConfigurationState.CommitWhiteList;
                                break;
                            }
                            else
                            {
                                var waitingProg = new GatewayConfigurationProgress
                                {
                                    CurrentOperation = GatewayConfigurationProgress.Operation.Waiting
                                };

                                observer.OnNext(waitingProg);

                                LogWriter?.Log($"Remaining: {string.Join(", ", noStatusBattBytes)}");
                                LogWriter?.Log("Wait for status update");

                                // The ??= form creates the timer once per CheckStatus entry, so
                                // later 7-second polls do not restart it. Observable.Timer with a
                                // single due time emits one value and then completes. The
                                // completion handler sets the state back to WriteBattBytes and
                                // nulls the gateway. The next poll then breaks out, and the outer
                                // loop reconnects and writes the whitelist again.
                                timerDisp = timerDisp ?? Observable.Timer(TimeSpan.FromSeconds(60)).Subscribe(l =>
                                {
                                    LogWriter?.Log($"Timer tick {l}");
                                }, () =>
                                {
                                    LogWriter?.Log("Timer elapsed");
                                    configurationState = BattByteConfigurationState.WriteBattBytes;
                                    Disconnect(gateway);
                                    gateway = null;
                                });

                                try
                                {
                                    // Polls every 7 seconds. Cancellation throws here and ends
                                    // polling.
                                    await Task.Delay(TimeSpan.FromSeconds(7), cancellationTokenSource.Token);
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            }

                        }
                        while (!cancellationTokenSource.IsCancellationRequested);
                    }

                    if (configurationState == BattByteConfigurationState.CommitWhiteList)
                    {
                        var finalCommitResult = await Commit(gateway, cancellationTokenSource.Token);
                        // The Commit wrapper has already disconnected, so the gateway is nulled to
                        // reconnect. The state stays CommitWhiteList, which retries only the
                        // commit.
                        if (!finalCommitResult.Success)
                        {
                            gateway = null;
                            continue;
                        }

                        configurationState = BattByteConfigurationState.WriteInfo;
                        // The watchdog is dropped only after a successful commit, so it can no
                        // longer send the state back to WriteBattBytes.
                        timerDisp?.Dispose();
                    }

                    if (configurationState == BattByteConfigurationState.WriteInfo)
                    {
                        var powerDomainInfoSuccess = await SetPowerdomainInfo(_battByteConfiguration, gateway,
                            cancellationTokenSource);

                        // The state stays WriteInfo, so after the reconnect only the battery
                        // counts are written again.
                        if (!powerDomainInfoSuccess)
                        {
                            gateway = null;
                            continue;
                        }

                        configurationState = BattByteConfigurationState.Complete;
                    }

                    if (configurationState == BattByteConfigurationState.Complete)
                    {
                        // The subscription is dropped before the planned disconnect, so that
                        // disconnect is not handled as a lost connection.
                        ConnectionStateDisposable?.Dispose();

                        await Disconnect(gateway);

                        break;
                    }
                }
                while (!cancellationTokenSource.IsCancellationRequested);
            }
            catch (Exception e)
            {
                var message = e.Message;
                // Any exception that escapes the steps ends the run and goes to the observer as an
                // error.
                observer.OnError(e);
            }
        }

        private async Task<IGateway> Connect(IObserver<GatewayConfigurationProgress> observer,
            CancellationTokenSource cancellationTokenSource)
        {
            // The base overload returns a tuple: Item1 is the GatewayResult and Item2 is the
            // connected gateway.
            var connectionResult = await Connect(_battByteConfiguration.MacAddress,
                _battByteConfiguration.SerialNumber,
                cancellationTokenSource.Token);

            if (!connectionResult.Item1.Success)
            {
                var packet = connectionResult.Item1?.Packet as NotAcknowledgedPacket;
                // Only an authentication rejection reaches the observer. Other connection failures
                // just return null, so the caller retries.
                if (packet?.ErrorCode == GatewayError.AuthenticationFailed)
                {
                    observer.OnError(new AuthenticationFailedException());
                }
                return null;
            }

            var gateway = connectionResult.Item2;

            return gateway;
        }

        /// <summary>
        /// Sends a progress item that has only CurrentOperation set, which tells the subscriber
        /// which step is under way.
        /// </summary>
        private void UpdateOperationState(IObserver<GatewayConfigurationProgress> observer,
            GatewayConfigurationProgress.Operation currentOperation)
        {
            var connectProg = new GatewayConfigurationProgress
            {
                CurrentOperation = currentOperation
            };

            observer.OnNext(connectProg);
        }


        /// <summary>
        /// Turns the SetBatteryInfo result into a bool for the loop's WriteInfo step.
        /// </summary>
        protected async Task<bool> SetPowerdomainInfo(BattByteConfigurationInfo battByteConfigurationInfo,
            IGateway gateway, CancellationTokenSource cancellationTokenSource)
        {
            var infoResult = await SetBatteryInfo(gateway, battByteConfigurationInfo.BatteriesPerString,
                battByteConfigurationInfo.StringsPerSystem, cancellationTokenSource.Token);

            if (!infoResult.Success)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Unlike the other wrappers, a failed result here disposes the connection-state
        /// subscription and calls DeviceManager directly instead of going through Disconnect. Both
        /// paths return a CommitFailed error rather than the gateway's packet.
        /// </summary>
        protected async Task<GatewayResult> Commit(IGateway gateway, CancellationToken cancellationToken)
        {
            LogWriter?.Log("Commit");
            GatewayResult result;

            try
            {
                result = await gateway.Commit(cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("CommitFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.CommitFailed.ToError());
            }

            if (!result.Success)
            {
                ConnectionStateDisposable?.Dispose();
                await DeviceManager.DisconnectDevice(gateway);

                LogWriter?.Log("CommitFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.CommitFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Drops the connection-state subscription, then disconnects on the thread pool. The
        /// returned task completes when DisconnectDevice does.
        /// </summary>
        private Task Disconnect(IGateway gateway)
        {
            return Task.Run(async () =>
            {
                ConnectionStateDisposable?.Dispose();
                await DeviceManager.DisconnectDevice(gateway);
            }
            );
        }

        /// <summary>
        /// Follows the same pattern as the other wrappers: call the gateway with the token and 30,
        /// and on an exception or an unsuccessful result disconnect, log and return a DiscardFailed
        /// error.
        /// </summary>
        private async Task<GatewayResult> Discard(IGateway gateway, CancellationToken cancellationToken)
        {
            LogWriter?.Log("Discard");
            GatewayResult result;

            try
            {
                result = await gateway.Discard(cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("DiscardFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.DiscardFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("DiscardFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.DiscardFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Loads the gateway's stored configuration, and RemoveBatteries calls this before removing
        /// whitelist entries.
        /// </summary>
        private async Task<GatewayResult> LoadExisting(IGateway gateway, CancellationToken cancellationToken)
        {
            LogWriter?.Log("LoadExisting");
            GatewayResult result;

            try
            {
                result = await gateway.LoadExisting(cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("LoadExistingFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.LoadExistingFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("LoadExistingFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.LoadExistingFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Sends the devices to add to the gateway's whitelist, and any failure comes back as an
        /// AddWhiteListFailed error.
        /// </summary>
        private async Task<GatewayResult> AddWhiteList(IGateway gateway, List<BattByteInfo> battByteInfos,
            CancellationToken cancellationToken)
        {
            LogWriter?.Log("AddWhiteList");
            GatewayResult result;

            try
            {
                result = await gateway.AddWhiteList(battByteInfos, cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("AddWhiteListFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.AddWhiteListFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("AddWhiteListFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.AddWhiteListFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Logs the removal list as indented JSON. Unlike the other wrappers, its failure result
        /// keeps the gateway's packet so the caller can read the error code.
        /// </summary>
        private async Task<GatewayResult> RemoveWhiteList(IGateway gateway, List<BattByteInfo> battByteInfos, CancellationToken cancellationToken)
        {
            LogWriter?.Log($"RemoveWhiteList: {JsonConvert.SerializeObject(battByteInfos, Formatting.Indented)}");
            GatewayResult result;

            try
            {
                result = await gateway.RemoveWhiteList(battByteInfos, cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);
                LogWriter?.Log("RemoveWhiteListFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.RemoveWhiteListFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);
                LogWriter?.Log("RemoveWhiteListFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.RemoveWhiteListFailed, result.Packet);
            }

            return result;
        }

        /// <summary>
        /// Replaces the whitelist with the given list. ClearGatewayConfiguration passes an empty
        /// list.
        /// </summary>
        private async Task<GatewayResult> SetWhiteList(IGateway gateway, List<BattByteInfo> battByteInfos,
            CancellationToken cancellationToken)
        {
            LogWriter?.Log("SetWhiteList");
            GatewayResult result;

            try
            {
                result = await gateway.SetWhiteList(battByteInfos, cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("SetWhiteListFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.SetWhiteListFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("SetWhiteListFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.SetWhiteListFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// On success the result holds the StatusResponsePacket whose BattBytes the polling loop
        /// compares against the expected MACs.
        /// </summary>
        private async Task<GatewayResult> GetStatus(IGateway gateway, CancellationToken cancellationToken)
        {
            LogWriter?.Log("GetStatus");
            GatewayResult result;

            try
            {
                result = await gateway.GetStatus(cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("GetStatusFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.SetWhiteListFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("GetStatusFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.SetWhiteListFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Writes the batteries-per-string and strings-per-system counts in one gateway call.
        /// </summary>
        private async Task<GatewayResult> SetBatteryInfo(IGateway gateway, int batteriesPerString,
            int stringsPerSystem, CancellationToken cancellationToken)
        {
            LogWriter?.Log("SetBatteryInfo");
            GatewayResult result;

            try
            {
                result = await gateway.SetBatteryStringInfo(batteriesPerString, stringsPerSystem, cancellationToken, 30);
            }
            catch (Exception e)
            {
                await Disconnect(gateway);

                LogWriter?.Log("SetBatteryInfoFailed", e, LogLevel.Error);
                return new GatewayResult(ErrorCode.SetBatteryInfoFailed.ToError());
            }

            if (!result.Success)
            {
                await Disconnect(gateway);

                LogWriter?.Log("SetBatteryInfoFailed", LogLevel.Error);
                return new GatewayResult(ErrorCode.SetBatteryInfoFailed.ToError());
            }

            return result;
        }

        /// <summary>
        /// Runs discard, then the removals if any, then the add. The first failure returns that
        /// step's result and skips the rest.
        /// </summary>
        protected async Task<GatewayResult> AddAndRemoveBattBytesToGateway(IGateway gateway,
            BattByteConfigurationInfo battByteConfigurationInfo, CancellationToken cancellationToken)
        {
            var discardResult = await Discard(gateway, cancellationToken);
            if (!discardResult.Success) return discardResult;

            // A null or empty removal list skips LoadExisting and RemoveWhiteList entirely.
            if (battByteConfigurationInfo.RemoveBattByteInfos != null && battByteConfigurationInfo.RemoveBattByteInfos.Count > 0)
            {
                var removeResult = await RemoveBatteries(gateway, battByteConfigurationInfo, cancellationToken);
                if (!removeResult.Success) return removeResult;
            }

            var addResult = await AddWhiteList(gateway, battByteConfigurationInfo.AddBattByteInfos, cancellationToken);

            return addResult;
        }

        /// <summary>
        /// Removes entries only after LoadExisting succeeds, so the removal list is applied to the
        /// gateway's stored configuration.
        /// </summary>
        private async Task<GatewayResult> RemoveBatteries(IGateway gateway,
            BattByteConfigurationInfo battByteConfigurationInfo, CancellationToken cancellationToken)
        {
            var loadExistingResult = await LoadExisting(gateway, cancellationToken);
            if (!loadExistingResult.Success) return loadExistingResult;

            var removeResult = await RemoveWhiteList(gateway, battByteConfigurationInfo.RemoveBattByteInfos,
                cancellationToken);

            return removeResult;
        }

        /// <summary>
        /// Clear the config in the gateway, consists out of two operations;
        /// - store empty whitelist in gateway
        /// - commit
        /// </summary>
        /// <param name="gateway">The gateway</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns></returns>
        protected async Task<GatewayResult> ClearGatewayConfiguration(IGateway gateway, CancellationToken cancellationToken)
        {
            var setResult = await SetWhiteList(gateway, new List<BattByteInfo>(), cancellationToken);
            // A failed set returns before any commit, and the wrapper has already disconnected.
            if (!setResult.Success)
            {
                return setResult;
            }

            var commitResult = await Commit(gateway, cancellationToken);
            return commitResult;
        }
    }
}
