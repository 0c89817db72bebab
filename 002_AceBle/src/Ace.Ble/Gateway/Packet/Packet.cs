/*
 * Base class for gateway packets. ToJson serializes the object with camel-cased property names,
 * for example Type becomes type. ToBytes wraps the UTF-8 bytes of that JSON in a binary frame that
 * adds a magic number, a checksum and a length.
 */
using System;
using System.Text;
using Ace.Ble.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ace.Ble.Gateway.Packet
{
    public class Packet : IPacket
    {
        private const int Magic = 0x02a65e85;

        public string Type { get; set; }

        /// <summary>
        /// Frame layout: bytes 0 to 3 hold Magic, bytes 4 to 7 the Crc32C hash, bytes 8 to 9 the
        /// payload length, then the payload follows. Multi-byte fields are reversed from
        /// BitConverter order, which gives big-endian on little-endian hosts. The hash covers the
        /// length field plus the payload. For example, a 30-byte JSON payload gives a 32-byte
        /// checked block and a 40-byte frame.
        /// </summary>
        public byte[] ToBytes()
        {
            var jsonString = ToJson();
            var sendData = Encoding.UTF8.GetBytes(jsonString);
            var parcel = new byte[sendData.Length + 10];
            var magicBytes = BitConverter.GetBytes(Magic);
            Array.Reverse(magicBytes);
            magicBytes.CopyTo(parcel, 0);
            var checkSum = new byte[sendData.Length + 2];
            var sizeBytes = BitConverter.GetBytes((short)sendData.Length);
            Array.Reverse(sizeBytes);
            sizeBytes.CopyTo(checkSum, 0);
            sendData.CopyTo(checkSum, 2);
            checkSum.CopyTo(parcel, 8);

            var hash = new Crc32C();
            var check = hash.ComputeHash(checkSum);
            Array.Reverse(check);
            check.CopyTo(parcel, 4);

            return parcel;
        }

        public string ToJson()
        {
            var jsonString = JsonConvert.SerializeObject(this, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
            return jsonString;
        }
    }
}
