/*
 * Builds a device name by uppercasing the MAC, dropping colons and prefixing "BB"; the reverse
 * only strips two characters.
 */
using System;

namespace Ace.Ble.BattByte
{
    public static class BattByteNameHelper
    {
        public static string ToBattByteDeviceName(string macAddress)
        {
            var prepareMac = macAddress.ToUpper().Replace(":", "");
            return $"BB{prepareMac}";
        }

        public static string ToMacAddress(string name)
        {
            return name.Substring(2);
        }
    }
}
