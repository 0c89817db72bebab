/*
 * Packet typed set_string_info that carries batteries_per_string and strings_per_system as
 * integers.
 */
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class StringInfoPacket : Packet
    {
        public StringInfoPacket()
        {
            Type = "set_string_info";
        }

        /// <summary>
        /// Chains to this() so that the type is set; with the parameterless constructor both counts
        /// stay 0.
        /// </summary>
        public StringInfoPacket(int batteriesPerString, int stringsPerSystem) : this()
        {
            BatteriesPerString = batteriesPerString;
            StringsPerSystem = stringsPerSystem;
        }

        [JsonProperty(PropertyName = "batteries_per_string")]
        public int BatteriesPerString { get; set; }

        [JsonProperty(PropertyName = "strings_per_system")]
        public int StringsPerSystem { get; set; }
    }
}
