/*
 * Packet typed battbytes_status that carries a list of BattByteStatus entries, serialized under
 * the JSON key battbytes.
 */
using System.Collections.Generic;
using Ace.Ble.Common;
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class StatusResponsePacket : Packet
    {
        public StatusResponsePacket()
        {
            Type = "battbytes_status";
        }

        [JsonProperty(PropertyName = "battbytes")]
        public List<BattByteStatus> BattBytes { get; set; }
    }
}
