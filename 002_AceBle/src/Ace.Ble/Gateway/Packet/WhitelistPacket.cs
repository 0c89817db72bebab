/*
 * Packet that carries a BattByteInfo list under the key battbytes, with its type chosen by mode:
 * Add gives battbytes_add, Remove gives battbytes_rm and Set gives battbytes_set.
 */
using System.Collections.Generic;
using Ace.Ble.Common;
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class WhitelistPacket : Packet
    {
        /// <summary>
        /// The switch has no default, so a value outside the enum leaves Type null. The list is
        /// stored as given, including null.
        /// </summary>
        public WhitelistPacket(OperationMode writeMode, List<BattByteInfo> battBytes)
        {
            switch (writeMode)
            {
                case OperationMode.Add:
                    Type = "battbytes_add";
                    break;
                case OperationMode.Remove:
                    Type = "battbytes_rm";
                    break;
                case OperationMode.Set:
                    Type = "battbytes_set";
                    break;
            }
            BattBytes = battBytes;
        }

        public enum OperationMode
        {
            Add,
            Remove,
            Set
        }

        [JsonProperty(PropertyName = "battbytes")]
        public List<BattByteInfo> BattBytes { get; set; }
    }
}
