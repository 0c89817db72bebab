/*
 * Packet typed nak that carries a GatewayError under code and a Description, which camel-casing
 * writes as description.
 */
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class NotAcknowledgedPacket : Packet
    {
        public NotAcknowledgedPacket()
        {
            Type = "nak";
        }

        [JsonProperty(PropertyName = "code")]
        public GatewayError ErrorCode { get; set; }

        public string Description { get; set; }
    }
}
