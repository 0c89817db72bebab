/*
 * Builds a DeviceManager, a BattByteService and a GatewayConfigurationFactory over one
 * CentralManager and one DebugLogWriter for every test, since xUnit makes a new instance per test.
 * Each test then checks that bad input or a device's refusal ends in the expected exception, error
 * code or retry count. Gateway operations are observables: the helpers await their last or first
 * matching progress under a 30-second limit. After that they wait for the simulated gateway to
 * report Disconnected, so a later operation in the same test finds the gateway free. Devices are
 * picked by their index in the simulated world's lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Gateway;
using Ace.Ble.Manager;
using Ace.Ble.Operation.Gateway;
using Ace.Ble.Services;
using Ace.Common.Logging;
using ReactiveBluetooth.Android.Central;
using ReactiveBluetooth.Android.Peripheral;
using ReactiveBluetooth.Core.Types;
using ReactiveBluetooth.Simulation;
using Xunit;

namespace Ace.Ble.Tests
{
    // Ace.Ble's error paths (the jobs themselves run through the app in Ace.Droid.Tests), joined as the app's container joins them,
    // against the simulated devices of devices.json.
    public class BleJobsTests
    {
        /// <summary>
        /// Each awaited operation fails with a TimeoutException after 30 seconds, so a simulated
        /// device that never answers ends the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);
        private readonly DeviceManager _deviceManager;
        private readonly BattByteService _battByteService;
        private readonly GatewayConfigurationFactory _gatewayFactory;

        public BleJobsTests()
        {
            // Set in the constructor before the managers are made, so every test points the
            // simulation at the devices.json in the test output folder (AppContext.BaseDirectory).
            Environment.SetEnvironmentVariable(SimulatedWorld.DevicesFileVariable, Path.Combine(AppContext.BaseDirectory, "devices.json"));
            var logWriter = new DebugLogWriter();
            var centralManager = new CentralManager();
            _deviceManager = new DeviceManager(centralManager, logWriter);
            _battByteService = new BattByteService(centralManager, new PeripheralManager(null, null), _deviceManager, logWriter);
            _gatewayFactory = new GatewayConfigurationFactory(_deviceManager, logWriter);
        }

        /// <summary>
        /// Read from SimulatedWorld.Current on each access; the index picks a device in the file's
        /// order.
        /// </summary>
        private static IReadOnlyList<SimulatedBattByte> BattBytes => SimulatedWorld.Current.BattBytes;
        private static IReadOnlyList<SimulatedGateway> Gateways => SimulatedWorld.Current.Gateways;

        [Fact]
        public async Task RemovingABattByteTheGatewayLacksIsBatteryNotPresent()
        {
            var gateway = Gateways[1];
            var absent = new List<BattByteInfo> { new BattByteInfo("T-BB-9", "AA0000000009") };
            // Asks to add BattByte 0 and to remove T-BB-9, which the gateway does not hold;
            // Configure awaits the operation's end, where the exception surfaces.
            var configuration = new BattByteConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, Infos(0), absent, false, 1, 1);
            await Assert.ThrowsAsync<BatteryNotPresentException>(() => Configure(gateway, configuration));
            // The failed removal must leave the gateway's committed whitelist untouched.
            Assert.Empty(gateway.Committed);
        }

        [Fact]
        public async Task ABattByteTheGatewayNeverHearsIsWrittenAgainAfterAMinute()
        {
            var gateway = Gateways[1];
            var unheard = new List<BattByteInfo> { new BattByteInfo("T-BB-9", "AA0000000009") };
            // T-BB-9 goes on the list to add and nothing is removed; Take(2) then LastAsync
            // completes on the second Discard progress, that is the second write, and the
            // 75-second timeout leaves room for the minute of polling between the two writes.
            var configuration = new BattByteConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, unheard, null, false, 1, 1);
            // polled in vain for a minute, the whitelist is written again (each write starts with Discard)
            await _gatewayFactory.CreateGatewayBattByteConfiguration(configuration)
                .Where(x => x.CurrentOperation == GatewayConfigurationProgress.Operation.Discard).Take(2).LastAsync().Timeout(TimeSpan.FromSeconds(75));
        }

        [Fact]
        public async Task ModemSettingsTheGatewayRefusesFailAndConfiguringAgainCompletes()
        {
            var gateway = Gateways[0];
            // An empty APN is refused, which surfaces as SetModemConfigurationException from the
            // awaited last progress.
            await Assert.ThrowsAsync<SetModemConfigurationException>(() => ConfigureModem(gateway, ""));
            await Disconnected(gateway);
            // Once disconnected, the same gateway takes a non-empty APN and the operation's last
            // progress is Success.
            Assert.Equal(GatewayModemConfigurationProgress.Operation.Success, (await ConfigureModem(gateway, "internet.example")).CurrentOperation);
            await Disconnected(gateway);
            // cancelled while the gateway tests the modem, the operation lets the gateway go
            await _gatewayFactory.CreateModemConfiguration(new ModemConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, "internet.example", null, null, null, null))
                .FirstAsync(x => x.CurrentOperation == GatewayModemConfigurationProgress.Operation.Waiting).Timeout(Limit);
            // FirstAsync completing disposes its subscription to the operation, which is what
            // cancels it; this wait times out if the gateway is left connected.
            await Disconnected(gateway);
        }

        [Fact]
        public async Task ABattByteConfigurationThatKeepsFailingIsTriedMaxOperationRetryCountTimesMore()
        {
            var errors = 0;
            // Every Error status counts, each retry's included; the subscription is disposed only
            // after the runs have stopped.
            using (_battByteService.BattByteConfigurationUpdated.Where(x => x.Status == ConfigurationResult.ConfigurationStatus.Error).Subscribe(_ => errors++))
            {
                // The serial does not belong to BattByte 0, so every attempt fails.
                _battByteService.AddBattByteConfiguration(new ConfigurationInfo(BattBytes[0].MacAddress, "T-BB-WRONG", 1, 1, 1, 1));
                _battByteService.ConfigureBattBytesAsync();
                // Polls every 100 ms until RunningConfigurations is false, so all retries are
                // counted before the assertion; with MaxOperationRetryCount 3, for example, errors
                // must be 4.
                await Observable.Interval(TimeSpan.FromMilliseconds(100)).FirstAsync(_ => !_battByteService.RunningConfigurations).Timeout(Limit);
            }
            Assert.Equal(1 + _battByteService.MaxOperationRetryCount, errors);
        }

        [Fact]
        public async Task WrongSerialFailsAuthentication()
        {
            // With the wrong serial there is no data, and the simulated BattByte must not be left
            // connected.
            var result = await _battByteService.GetBattByteData(BattBytes[0].MacAddress, "T-BB-WRONG", CancellationToken.None);
            Assert.False(result.Success);
            Assert.Null(result.Data);
            Assert.False(BattBytes[0].IsConnected);
        }

        [Fact]
        public async Task UnknownMacIsNotDiscovered()
        {
            // This MAC is not among the simulated BattBytes, so discovery never finds it.
            var result = await _deviceManager.ConnectBattbyte("AA00000000FF", CancellationToken.None, 2);
            Assert.Equal(Manager.ErrorCode.DeviceNotDiscovered.ToError(), result.Error);
        }

        [Fact]
        public async Task GatewayMacOfWrongLengthIsInvalidDeviceName()
        {
            // Ten characters where the gateway MACs used here have twelve, so the name is
            // rejected.
            var result = await _deviceManager.ConnectGateway("0123456789", CancellationToken.None);
            Assert.Equal(Manager.ErrorCode.InvalidDeviceName.ToError(), result.Error);
        }

        private async Task Configure(SimulatedGateway gateway, BattByteConfigurationInfo configuration)
        {
            // LastOrDefaultAsync waits for completion or rethrows the operation's error, which the
            // calling assertion expects; on an error the Disconnected wait is skipped.
            await _gatewayFactory.CreateGatewayBattByteConfiguration(configuration).LastOrDefaultAsync().Timeout(Limit);
            await Disconnected(gateway);
        }

        /// <summary>
        /// Returns the last progress as a Task, so callers can read CurrentOperation or let
        /// Assert.ThrowsAsync catch the error.
        /// </summary>
        private Task<GatewayModemConfigurationProgress> ConfigureModem(SimulatedGateway gateway, string apn) =>
            _gatewayFactory.CreateModemConfiguration(new ModemConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, apn, null, null, null, null))
                .LastOrDefaultAsync().Timeout(Limit).ToTask();

        // the operations disconnect in the background; the next one waits as a user would
        private static Task Disconnected(SimulatedGateway gateway) =>
            gateway.ConnectionState.FirstAsync(x => x == ConnectionState.Disconnected).Timeout(Limit).ToTask();

        /// <summary>
        /// Builds entries from BattByte indexes, serial first and MAC second, as BattByteInfo takes
        /// them; Infos(0) gives BattByte 0's pair.
        /// </summary>
        private static List<BattByteInfo> Infos(params int[] battBytes) =>
            battBytes.Select(i => new BattByteInfo(BattBytes[i].SerialNumber, BattBytes[i].MacAddress)).ToList();
    }
}
