/*
 * A BattByte's serial and MAC address, written to JSON under "serial" and "mac". The MAC is
 * normalized when the object is built.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Ace.Ble.Gateway
{
    public class BattByteInfo
    {
        [JsonProperty("serial")]
        public string Serial { get; }
        [JsonProperty("mac")]
        public string MacAddress { get; }

        public BattByteInfo(string serial,
                            string macAddress)
        {
            Serial = serial;
            MacAddress = ConvertMacaddress(macAddress);
        }

        /// <summary>
        /// Lowercases the input and adds a colon after each two characters except the final ones,
        /// so "AABBCCDDEEFF" becomes "aa:bb:cc:dd:ee:ff" and an odd length such as "abcde" gives
        /// "ab:cd:e".
        /// </summary>
        public static string ConvertMacaddress(string macAddress)
        {
            string result = Regex.Replace(macAddress.ToLower(), ".{2}(?!$)", "$0:");
            return result;
        }
    }
}
