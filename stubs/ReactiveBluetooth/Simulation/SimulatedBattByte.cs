// Stand-in for a BattByte battery sensor: Device Information, its 0100 service and challenge/response authentication.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Extensions;

namespace ReactiveBluetooth.Simulation
{
    public sealed class SimulatedBattByte : SimulatedDevice
    {
        private static readonly Guid DeviceInformation = "180A".ToGuid();
        private static readonly Guid FirmwareRevision = "2A26".ToGuid();
        private static readonly Guid HardwareRevision = "2A27".ToGuid();
        private static readonly Guid SoftwareRevision = "2A28".ToGuid();
        private static readonly Guid BattByteService = BattByteUuid("0100");
        private static readonly Guid VoltageTemperature = BattByteUuid("0101");
        private static readonly Guid Time = BattByteUuid("0103");
        private static readonly Guid SetGetData = BattByteUuid("0104");
        private static readonly Guid Authenticate = BattByteUuid("0107");
        private static readonly Guid InstallationData = BattByteUuid("0108");

        private readonly BattByteData _data;
        private readonly Stopwatch _running = Stopwatch.StartNew();
        private readonly IList<IService> _services;
        private readonly Random _random = new Random();
        private byte[] _challenge;
        private bool _authenticated;
        // written by the app, or null: installation date [yearHi, yearLo, month, day], position [shelf, positionOnShelf, string, positionInString]
        private byte[] _installationDate;
        private byte[] _position;

        public SimulatedBattByte(BattByteData data)
            : base(data.Mac, "BB" + SimulatedWorld.NormalizeMac(data.Mac), data.Rssi, BattByteService)
        {
            _data = data;
            _services = new List<IService>
            {
                new Service(DeviceInformation, FirmwareRevision, HardwareRevision, SoftwareRevision),
                new Service(BattByteService, VoltageTemperature, Time, SetGetData, Authenticate, InstallationData)
            };
        }

        public string SerialNumber => _data.Serial;

        public uint UpTime => _data.UpTime + (uint)_running.Elapsed.TotalSeconds;

        protected override IList<IService> Services => _services;

        protected override IEnumerable<Guid> NotifyingCharacteristics => new[] { Authenticate };

        protected override void OnConnected()
        {
            _authenticated = false;
            _challenge = null;
        }

        protected override byte[] Read(Guid characteristic)
        {
            if (characteristic == VoltageTemperature)
                return BitConverter.GetBytes((short)Math.Round(_data.Temperature * 100))
                    .Concat(BitConverter.GetBytes((ushort)Math.Round(_data.Voltage * 1000))).ToArray();
            if (characteristic == Time)
                return BitConverter.GetBytes(UpTime);
            if (characteristic == FirmwareRevision)
                return Encoding.UTF8.GetBytes(_data.Firmware ?? "");
            if (characteristic == HardwareRevision)
                return Encoding.UTF8.GetBytes(_data.Hardware ?? "");
            if (characteristic == SoftwareRevision)
                return Encoding.UTF8.GetBytes(_data.Software ?? "");
            if (characteristic == InstallationData)
            {
                if (!_authenticated)
                    throw new UnauthorizedAccessException("Installation data needs authentication");
                if (_position != null)
                    return (_installationDate ?? new byte[4]).Concat(_position).ToArray();
                return _installationDate ?? new byte[0];
            }
            throw new InvalidOperationException($"{characteristic} cannot be read");
        }

        protected override bool Write(Guid characteristic, byte[] value)
        {
            if (characteristic == Authenticate)
                return WriteAuthentication(value);
            if (characteristic != SetGetData || !_authenticated || value.Length != 5)
                return false;

            var parameter = value.Skip(1).ToArray();
            switch (value[0])
            {
                case 0x01:
                    _installationDate = parameter;
                    return true;
                case 0x02:
                    _position = parameter;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>[0x01] asks for a challenge; 16 bytes answer it with HMAC-MD5(key: hex of the challenge, message: serial number).</summary>
        private bool WriteAuthentication(byte[] value)
        {
            if (value.Length == 1 && value[0] == 0x01)
            {
                _challenge = new byte[16];
                _random.NextBytes(_challenge);
                _authenticated = false;
                Notify(Authenticate, _challenge);
                return true;
            }

            if (value.Length != 16)
                return false;

            _authenticated = _challenge != null && ExpectedResponse(_challenge).SequenceEqual(value);
            _challenge = null;
            Notify(Authenticate, new[] { _authenticated ? (byte)0x01 : (byte)0x00 });
            return true;
        }

        private byte[] ExpectedResponse(byte[] challenge)
        {
            var key = Encoding.UTF8.GetBytes(BitConverter.ToString(challenge).Replace("-", "").ToLowerInvariant());
            using (var hmac = new HMACMD5(key))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(_data.Serial));
        }

        private static Guid BattByteUuid(string uuid) => Guid.Parse($"0000{uuid}-A67B-40A4-956B-06BD578DBB65");
    }
}
