/*
 * Packet typed set_reserve_time that carries two integers, serialized as reserve_time and
 * reserve_min.
 */
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class ReserveTimePacket : Packet
    {
        public ReserveTimePacket()
        {
            Type = "set_reserve_time";
        }

        /// <summary>
        /// Chains to this() so that Type is set before the two values are assigned.
        /// </summary>
        public ReserveTimePacket(int reserveTime, int reserveTimeMin) : this()
        {
            ReserveTime = reserveTime;
            ReserveTimeMin = reserveTimeMin;
        }

        [JsonProperty(PropertyName = "reserve_time")]
        public int ReserveTime { get; set; }

        [JsonProperty(PropertyName = "reserve_min")]
        public int ReserveTimeMin { get; set; }
    }
}
