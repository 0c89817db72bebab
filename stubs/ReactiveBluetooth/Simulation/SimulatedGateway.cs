// Stand-in for a Gateway: Terminal I/O (UART with credits), CRC-32C framed JSON, authentication, BattByte whitelist and modem settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Extensions;

namespace ReactiveBluetooth.Simulation
{
    public sealed class SimulatedGateway : SimulatedDevice
    {
        private static readonly Guid TerminalIo = "FEFB".ToGuid();
        private static readonly Guid UartRx = Guid.Parse("00000001-0000-1000-8000-008025000000");
        private static readonly Guid UartTx = Guid.Parse("00000002-0000-1000-8000-008025000000");
        private static readonly Guid UartRxCredits = Guid.Parse("00000003-0000-1000-8000-008025000000");
        private static readonly Guid UartTxCredits = Guid.Parse("00000004-0000-1000-8000-008025000000");
        private static readonly byte[] Magic = { 0x02, 0xA6, 0x5E, 0x85 };
        private const int MaxCredits = 255;
        private const int MinCredits = 32;
        private const int ChunkSize = 20;

        private readonly GatewayData _data;
        private readonly SimulatedWorld _world;
        private readonly IList<IService> _services;
        private List<WhitelistEntry> _committed = new List<WhitelistEntry>();
        private List<WhitelistEntry> _staged = new List<WhitelistEntry>();
        private Stopwatch _modemTest;

        // state of the current link
        private readonly List<byte> _received = new List<byte>();
        private readonly Queue<byte[]> _outgoing = new Queue<byte[]>();
        private int _creditsFromPhone;
        private int _creditsToPhone;
        private string _challengeKey;
        private bool _authenticated;

        public SimulatedGateway(GatewayData data, SimulatedWorld world)
            : base(data.Mac, "NG" + Convert.ToBase64String(MacBytes(data.Mac)), data.Rssi, TerminalIo)
        {
            _data = data;
            _world = world;
            _services = new List<IService> { new Service(TerminalIo, UartRx, UartTx, UartRxCredits, UartTxCredits) };
            _committed = (data.Whitelist ?? new List<BattByteData>()).Select(x => new WhitelistEntry(x.Serial, x.Mac)).ToList();
        }

        public string SerialNumber => _data.Serial;

        /// <summary>The whitelist in force.</summary>
        public IReadOnlyList<WhitelistEntry> Committed => _committed;

        /// <summary>The last modem settings received (apn_setting, sim_pin, sim_puk, user, password).</summary>
        public JObject ModemSettings { get; private set; }

        protected override IList<IService> Services => _services;

        protected override IEnumerable<Guid> NotifyingCharacteristics => new[] { UartTx, UartTxCredits };

        protected override void OnConnected()
        {
            _received.Clear();
            _outgoing.Clear();
            _creditsFromPhone = 0;
            _creditsToPhone = 0;
            _challengeKey = null;
            _authenticated = false;
        }

        protected override byte[] Read(Guid characteristic)
        {
            throw new InvalidOperationException($"{characteristic} cannot be read");
        }

        protected override void NotificationsStarted(Guid characteristic)
        {
            if (characteristic == UartTxCredits)
                GrantCredits();
        }

        protected override bool Write(Guid characteristic, byte[] value)
        {
            if (characteristic == UartRxCredits && value.Length == 1)
            {
                _creditsFromPhone = Math.Min(MaxCredits, _creditsFromPhone + value[0]);
                SendPending();
                return true;
            }

            if (characteristic != UartRx || value.Length > ChunkSize || _creditsToPhone == 0)
                return false;

            _creditsToPhone--;
            if (_creditsToPhone <= MinCredits)
                GrantCredits();
            _received.AddRange(value);
            ReceiveFrames();
            return true;
        }

        private void GrantCredits()
        {
            var granted = MaxCredits - _creditsToPhone;
            _creditsToPhone = MaxCredits;
            Notify(UartTxCredits, new[] { (byte)granted });
        }

        /// <summary>Frame: magic 02 A6 5E 85, CRC-32C (little-endian) of the rest, JSON length (big-endian uint16), JSON.</summary>
        private void ReceiveFrames()
        {
            while (true)
            {
                var start = Enumerable.Range(0, Math.Max(0, _received.Count - 3))
                    .Where(i => _received.Skip(i).Take(4).SequenceEqual(Magic))
                    .DefaultIfEmpty(-1).First();
                if (start < 0)
                {
                    _received.RemoveRange(0, Math.Max(0, _received.Count - 3));
                    return;
                }

                _received.RemoveRange(0, start);
                if (_received.Count < 10) return;
                var length = (_received[8] << 8) | _received[9];
                if (_received.Count < 10 + length) return;

                var frame = _received.Take(10 + length).ToArray();
                _received.RemoveRange(0, 10 + length);
                var body = frame.Skip(8).ToArray();
                if (BitConverter.ToUInt32(frame, 4) != Crc32C(body))
                    SendNak(2, "crc error");
                else
                    Handle(Encoding.UTF8.GetString(body, 2, length));
            }
        }

        private void Handle(string json)
        {
            JObject request;
            try
            {
                request = JObject.Parse(json);
            }
            catch (JsonException)
            {
                SendNak(5, "syntax error");
                return;
            }

            var type = (string)request["type"];
            if (type == "hello")
            {
                _authenticated = false;
                _challengeKey = Guid.NewGuid().ToString("N");
                Send(new JObject { ["type"] = "challenge", ["key"] = _challengeKey });
                return;
            }

            if (type == "authentication")
            {
                _authenticated = _challengeKey != null
                                 && string.Equals((string)request["response"], ExpectedResponse(_challengeKey), StringComparison.OrdinalIgnoreCase);
                _challengeKey = null;
                if (_authenticated) SendAck();
                else SendNak(3, "authentication failed");
                return;
            }

            if (!_authenticated)
            {
                SendNak(4, "not authenticated");
                return;
            }

            switch (type)
            {
                case "battbytes_set":
                    _staged = Entries(request);
                    break;
                case "battbytes_add":
                    var added = Entries(request);
                    _staged = _staged.Where(x => added.All(a => a.Mac != x.Mac)).Concat(added).ToList();
                    break;
                case "battbytes_rm":
                    var removed = Entries(request);
                    var missing = removed.FirstOrDefault(r => _staged.All(x => x.Mac != r.Mac));
                    if (missing != null)
                    {
                        SendNak(6, $"battbyte {missing.Mac} not present");
                        return;
                    }
                    _staged = _staged.Where(x => removed.All(r => r.Mac != x.Mac)).ToList();
                    break;
                case "battbytes_discard": // drops the changes pending since the last discard/commit/load
                case "battbytes_load":
                    _staged = _committed.ToList();
                    break;
                case "battbytes_commit":
                    _committed = _staged.ToList();
                    break;
                case "battbytes_get":
                    Send(new JObject { ["type"] = "battbytes_status", ["battbytes"] = new JArray(BattByteStatuses()) });
                    return;
                case "set_string_info":
                    break;
                case "set_modem_settings":
                    if (string.IsNullOrEmpty((string)request["apn_setting"]))
                    {
                        SendNak(5, "apn_setting missing");
                        return;
                    }
                    request.Remove("type");
                    ModemSettings = request;
                    _modemTest = Stopwatch.StartNew();
                    break;
                case "get_modem_settings":
                    Send(ModemStatus());
                    return;
                default:
                    SendNak(99, $"unsupported message type {type}");
                    return;
            }

            SendAck();
        }

        /// <summary>The staged BattBytes that this gateway hears, with what it learnt from them.</summary>
        private IEnumerable<JObject> BattByteStatuses()
        {
            return from entry in _staged
                   let battByte = _world.BattByte(entry.Mac)
                   where battByte != null
                   select new JObject
                   {
                       ["successful_auth"] = battByte.SerialNumber == entry.Serial,
                       ["rssi"] = battByte.RssiValue,
                       ["mac"] = entry.MacAsSent,
                       ["bb_time"] = (int)battByte.UpTime
                   };
        }

        private JObject ModemStatus()
        {
            var status = new JObject { ["type"] = "modem_settings" };
            if (ModemSettings != null)
            {
                status["apn_setting"] = ModemSettings["apn_setting"];
                status["user"] = ModemSettings["user"];
            }
            var tested = _modemTest != null && _modemTest.Elapsed.TotalSeconds >= _data.ModemTestSeconds;
            status["test_status"] = tested ? "tested" : "untested";
            if (tested)
            {
                var ok = string.Equals(_data.ModemResult, "ok", StringComparison.OrdinalIgnoreCase);
                status["result"] = ok ? "status_ok" : "status_fail";
                if (!ok) status["failed_reason"] = _data.ModemFailedReason;
            }
            return status;
        }

        private static List<WhitelistEntry> Entries(JObject request)
        {
            return (request["battbytes"] as JArray ?? new JArray())
                .Select(x => new WhitelistEntry((string)x["serial"], (string)x["mac"]))
                .ToList();
        }

        private string ExpectedResponse(string key)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(_data.Serial))).Replace("-", "");
        }

        private void SendAck() => Send(new JObject { ["type"] = "ack" });

        private void SendNak(int code, string description) => Send(new JObject { ["type"] = "nak", ["code"] = code, ["description"] = description });

        private void Send(JObject packet)
        {
            var json = Encoding.UTF8.GetBytes(packet.ToString(Formatting.None));
            var body = new[] { (byte)(json.Length >> 8), (byte)json.Length }.Concat(json).ToArray();
            var frame = Magic.Concat(BitConverter.GetBytes(Crc32C(body))).Concat(body).ToArray();
            for (var i = 0; i < frame.Length; i += ChunkSize)
                _outgoing.Enqueue(frame.Skip(i).Take(ChunkSize).ToArray());
            SendPending();
        }

        /// <summary>Each UART notification costs one of the credits that the phone granted.</summary>
        private void SendPending()
        {
            while (_creditsFromPhone > 0 && _outgoing.Count > 0)
            {
                _creditsFromPhone--;
                Notify(UartTx, _outgoing.Dequeue());
            }
        }

        private static uint Crc32C(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x82F63B78u : crc >> 1;
            }
            return ~crc;
        }

        private static byte[] MacBytes(string macAddress)
        {
            var hex = SimulatedWorld.NormalizeMac(macAddress);
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        public sealed class WhitelistEntry
        {
            public WhitelistEntry(string serial, string macAddress)
            {
                Serial = serial;
                MacAsSent = macAddress;
                Mac = SimulatedWorld.NormalizeMac(macAddress);
            }

            public string Serial { get; }

            /// <summary>MAC as 12 upper-case hex digits.</summary>
            public string Mac { get; }

            internal string MacAsSent { get; }
        }
    }
}
