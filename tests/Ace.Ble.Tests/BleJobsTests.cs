using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.BattByte;
using Ace.Ble.Check;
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
    // Ace.Ble's jobs, joined as the app's container joins them, against the simulated devices of devices.json.
    public class BleJobsTests
    {
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);
        private readonly DeviceManager _deviceManager;
        private readonly BattByteService _battByteService;
        private readonly GatewayConfigurationFactory _gatewayFactory;

        public BleJobsTests()
        {
            Environment.SetEnvironmentVariable(SimulatedWorld.DevicesFileVariable, Path.Combine(AppContext.BaseDirectory, "devices.json"));
            var logWriter = new DebugLogWriter();
            var centralManager = new CentralManager();
            _deviceManager = new DeviceManager(centralManager, logWriter);
            _battByteService = new BattByteService(centralManager, new PeripheralManager(null, null), _deviceManager, logWriter);
            _gatewayFactory = new GatewayConfigurationFactory(_deviceManager, logWriter);
        }

        private static IReadOnlyList<SimulatedBattByte> BattBytes => SimulatedWorld.Current.BattBytes;
        private static IReadOnlyList<SimulatedGateway> Gateways => SimulatedWorld.Current.Gateways;

        [Fact]
        public async Task ConfiguredBattByteReportsItsDataBack()
        {
            var battByte = BattBytes[0];
            var done = _battByteService.BattByteConfigurationUpdated
                .FirstAsync(x => x.Status != ConfigurationResult.ConfigurationStatus.InProgress).Timeout(Limit).ToTask();
            _battByteService.AddBattByteConfiguration(new ConfigurationInfo(battByte.MacAddress, battByte.SerialNumber, 2, 3, 1, 7));
            _battByteService.ConfigureBattBytesAsync();
            var configured = await done;
            Assert.Equal(ConfigurationResult.ConfigurationStatus.Completed, configured.Status);
            Assert.Equal((battByte.Voltage, battByte.Temperature, "2.1.0"), (Math.Round(configured.Ocv, 3), Math.Round(configured.Temperature, 3), configured.FirmwareVersion));

            var data = (await _battByteService.GetBattByteData(battByte.MacAddress, battByte.SerialNumber, CancellationToken.None)).Data;
            Assert.Equal((2, 3, 1, 7), (data.Shelf, data.PositionOnShelf, data.String, data.PositionInString));
            Assert.Equal(new DateTimeOffset(configured.InstallationDate.UtcDateTime.Date, TimeSpan.Zero), data.InstallationDate);
            Assert.Equal((battByte.Voltage, "B3", "1.4.2"), (Math.Round(data.Voltage, 3), data.HardwareRevision, data.SoftwareRevision));
            Assert.InRange(data.UpTime, 5000u, battByte.UpTime);

            var unauthenticated = (await _battByteService.GetBattByteData(battByte.MacAddress, null, CancellationToken.None)).Data;
            Assert.Equal((0, 0, DateTimeOffset.MinValue), (unauthenticated.Shelf, unauthenticated.String, unauthenticated.InstallationDate));
            Assert.Equal((battByte.Temperature, "2.1.0"), (Math.Round(unauthenticated.Temperature, 3), unauthenticated.FirmwareRevision));
        }

        [Fact]
        public async Task CheckReadsTheOcvOfEveryBattByte()
        {
            var context = new CheckStateContext(new CheckStateFactory(_battByteService));
            var done = context.DeviceUpdated.LastOrDefaultAsync().Timeout(Limit).ToTask();
            context.Start();
            await done;
            Assert.Equal(BattBytes.Select(x => (x.Name, x.Voltage)).OrderBy(x => x.Name),
                         context.Devices.Select(x => (x.Name, Math.Round(x.Ocv, 3))).OrderBy(x => x.Name));
        }

        [Fact]
        public async Task GatewayWhitelistEndsCommittedWithTheStringInfo()
        {
            var gateway = Gateways[0];
            await Configure(gateway, new BattByteConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, Infos(1, 2), true, 2, 4));
            Assert.Equal(Entries(1, 2), gateway.Committed.Select(x => (x.Serial, x.Mac)));
            Assert.Equal((4, 2), (gateway.BatteriesPerString.Value, gateway.StringsPerSystem.Value));

            // replacing a battery: the committed whitelist is loaded, the old BattByte removed and the new one added
            await Configure(gateway, new BattByteConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, Infos(0), Infos(1), false, 2, 4));
            Assert.Equal(Entries(2, 0), gateway.Committed.Select(x => (x.Serial, x.Mac)));
        }

        [Fact]
        public async Task ModemConfigurationSucceedsOrFailsWithTheGatewaysReason()
        {
            var succeeding = ConfigureModem(Gateways[0]);
            var failing = ConfigureModem(Gateways[1]);
            await succeeding;
            Assert.Equal("internet.example", (string)Gateways[0].ModemSettings["apn_setting"]);
            var failure = await Assert.ThrowsAsync<ModemConfigurationFailedException>(() => failing);
            Assert.Equal("No network registration", failure.FailedMessage);
            await Task.WhenAll(Disconnected(Gateways[0]), Disconnected(Gateways[1]));
        }

        [Fact]
        public async Task RemovingABattByteTheGatewayLacksIsBatteryNotPresent()
        {
            var gateway = Gateways[1];
            var absent = new List<BattByteInfo> { new BattByteInfo("T-BB-9", "AA0000000009") };
            var configuration = new BattByteConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, Infos(0), absent, false, 1, 1);
            await Assert.ThrowsAsync<BatteryNotPresentException>(() => Configure(gateway, configuration));
            Assert.Empty(gateway.Committed);
        }

        [Fact]
        public async Task WrongSerialFailsAuthentication()
        {
            var result = await _battByteService.GetBattByteData(BattBytes[0].MacAddress, "T-BB-WRONG", CancellationToken.None);
            Assert.False(result.Success);
            Assert.Null(result.Data);
        }

        [Fact]
        public async Task UnknownMacIsNotDiscovered()
        {
            var result = await _deviceManager.ConnectBattbyte("AA00000000FF", CancellationToken.None, 2);
            Assert.Equal(Manager.ErrorCode.DeviceNotDiscovered.ToError(), result.Error);
        }

        [Fact]
        public async Task GatewayMacOfWrongLengthIsInvalidDeviceName()
        {
            var result = await _deviceManager.ConnectGateway("0123456789", CancellationToken.None);
            Assert.Equal(Manager.ErrorCode.InvalidDeviceName.ToError(), result.Error);
        }

        private async Task Configure(SimulatedGateway gateway, BattByteConfigurationInfo configuration)
        {
            await _gatewayFactory.CreateGatewayBattByteConfiguration(configuration).LastOrDefaultAsync().Timeout(Limit);
            await Disconnected(gateway);
        }

        private Task<GatewayModemConfigurationProgress> ConfigureModem(SimulatedGateway gateway)
        {
            var modem = new ModemConfigurationInfo(gateway.MacAddress, gateway.SerialNumber, "internet.example", "1234", "12345678", "user", "secret");
            return _gatewayFactory.CreateModemConfiguration(modem)
                .FirstAsync(x => x.CurrentOperation == GatewayModemConfigurationProgress.Operation.Success).Timeout(Limit).ToTask();
        }

        // the operations disconnect in the background; the next one waits as a user would
        private static Task Disconnected(SimulatedGateway gateway) =>
            gateway.ConnectionState.FirstAsync(x => x == ConnectionState.Disconnected).Timeout(Limit).ToTask();

        private static List<BattByteInfo> Infos(params int[] battBytes) =>
            battBytes.Select(i => new BattByteInfo(BattBytes[i].SerialNumber, BattBytes[i].MacAddress)).ToList();

        private static IEnumerable<(string, string)> Entries(params int[] battBytes) =>
            battBytes.Select(i => (BattBytes[i].SerialNumber, BattBytes[i].MacAddress));
    }
}
