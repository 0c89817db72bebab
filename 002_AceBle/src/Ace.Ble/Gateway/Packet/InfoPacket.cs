/*
 * Plain data class, not derived from Packet, that maps the JSON keys temperature, sw_version and
 * hw_version to typed properties.
 */
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class InfoPacket
    {
        [JsonProperty(PropertyName = "temperature")]
        public int Temperature { get; set; }

        [JsonProperty(PropertyName = "sw_version")]
        public string SoftwareVersion { get; set; }

        [JsonProperty(PropertyName = "hw_version")]
        public string HardwareVersion { get; set; }
    }
}
