/*
 * Holds one status entry read from JSON under the keys successful_auth, rssi, mac and bb_time, and
 * compares entries by value across all four properties.
 */
using System;
using Newtonsoft.Json;

namespace Ace.Ble.Gateway
{
    public class BattByteStatus : IEquatable<BattByteStatus>
	{
		[JsonProperty(PropertyName = "successful_auth")]
		public bool SuccessfullAuth { get; set; }

		[JsonProperty(PropertyName = "rssi")]
		public int Rssi {get;set;}

		[JsonProperty(PropertyName = "mac")]
		public string MacAddress {get;set;}

		[JsonProperty(PropertyName = "bb_time")]
		public int BbTime {get;set;}

        /// <summary>
        /// Two entries match only when every property matches; MacAddress is compared by string
        /// value, not by reference.
        /// </summary>
        public bool Equals(BattByteStatus other) { return other.SuccessfullAuth == SuccessfullAuth && other.Rssi == Rssi && other.MacAddress == MacAddress && other.BbTime == BbTime; }
	}

}
