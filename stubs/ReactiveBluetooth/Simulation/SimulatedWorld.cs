// Stand-in for the radio world around the phone: the phone's Bluetooth state and the simulated devices of the devices file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ReactiveBluetooth.Core;

namespace ReactiveBluetooth.Simulation
{
    public sealed class SimulatedWorld
    {
        /// <summary>Environment variable naming the devices file; unset -> the devices.json embedded in this assembly.</summary>
        public const string DevicesFileVariable = "ACE_DEVICES";

        private static volatile SimulatedWorld _current;

        private SimulatedWorld(DevicesFile file)
        {
            CentralState = file.CentralState;
            PeripheralState = file.PeripheralState;
            BattBytes = (file.BattBytes ?? new List<BattByteData>()).Select(x => new SimulatedBattByte(x)).ToList();
            Gateways = (file.Gateways ?? new List<GatewayData>()).Select(x => new SimulatedGateway(x, this)).ToList();
        }

        /// <summary>The world of the phone's latest Bluetooth start (each CentralManager reads the devices file anew).</summary>
        public static SimulatedWorld Current => _current ?? Reload();

        internal static SimulatedWorld Reload() => _current = Load();

        public ManagerState CentralState { get; }
        public ManagerState PeripheralState { get; }
        public IReadOnlyList<SimulatedBattByte> BattBytes { get; }
        public IReadOnlyList<SimulatedGateway> Gateways { get; }
        public IEnumerable<SimulatedDevice> Devices => BattBytes.Cast<SimulatedDevice>().Concat(Gateways);

        public SimulatedBattByte BattByte(string macAddress) => BattBytes.FirstOrDefault(x => x.MacAddress == NormalizeMac(macAddress));

        public SimulatedGateway Gateway(string macAddress) => Gateways.FirstOrDefault(x => x.MacAddress == NormalizeMac(macAddress));

        internal static string NormalizeMac(string macAddress) => macAddress?.Replace(":", "").ToUpperInvariant();

        private static SimulatedWorld Load()
        {
            var path = Environment.GetEnvironmentVariable(DevicesFileVariable);
            string json;
            if (!string.IsNullOrEmpty(path))
            {
                json = File.ReadAllText(path);
            }
            else
            {
                using (var stream = typeof(SimulatedWorld).Assembly.GetManifestResourceStream("ReactiveBluetooth.devices.json"))
                using (var reader = new StreamReader(stream))
                    json = reader.ReadToEnd();
            }
            return new SimulatedWorld(JsonConvert.DeserializeObject<DevicesFile>(json));
        }
    }

    /// <summary>The devices file: the phone's Bluetooth state and the devices in range.</summary>
    public class DevicesFile
    {
        public ManagerState CentralState { get; set; } = ManagerState.PoweredOn;
        public ManagerState PeripheralState { get; set; } = ManagerState.PoweredOn;
        public List<BattByteData> BattBytes { get; set; }
        public List<GatewayData> Gateways { get; set; }
    }

    public class BattByteData
    {
        public string Mac { get; set; }
        public string Serial { get; set; }
        /// <summary>Volts.</summary>
        public double Voltage { get; set; }
        /// <summary>Degrees Celsius.</summary>
        public double Temperature { get; set; }
        /// <summary>Seconds the BattByte had been running when the file was loaded.</summary>
        public uint UpTime { get; set; }
        public string Firmware { get; set; }
        public string Hardware { get; set; }
        public string Software { get; set; }
        public int Rssi { get; set; } = -60;
    }

    public class GatewayData
    {
        public string Mac { get; set; }
        public string Serial { get; set; }
        /// <summary>"ok" or "failed": what the modem test gives after new modem settings.</summary>
        public string ModemResult { get; set; } = "ok";
        public string ModemFailedReason { get; set; }
        /// <summary>How long the modem test runs after new settings.</summary>
        public double ModemTestSeconds { get; set; } = 1;
        public int Rssi { get; set; } = -60;
        /// <summary>The BattBytes (serial, mac) in the whitelist in force when the file is loaded, as a site's gateway keeps it.</summary>
        public List<BattByteData> Whitelist { get; set; }
    }
}
