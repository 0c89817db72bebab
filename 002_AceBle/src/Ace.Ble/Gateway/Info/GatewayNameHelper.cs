/*
 * Derives a gateway's advertised BLE name from its MAC. The twelve hex digits are parsed into six
 * bytes, Base64-encoded into eight characters and prefixed with "NG". Any other input yields null.
 */
using System;
using System.Linq;

namespace Ace.Ble.Gateway
{
    public static class GatewayNameHelper
    {
        public static string ToDeviceName(string macAddress)
        {
            var hexIndexes = Enumerable.Range(0, macAddress.Length).Where(x => x%2 == 0).ToList();
            // Exactly six even indexes exist only for lengths 11 or 12. With 11, the last
            // Substring throws, and the catch returns null.
            if (hexIndexes.Count != 6)
                return null;
            byte[] bytes = null;
            try
            {
                bytes = hexIndexes.Select(x => Convert.ToByte(macAddress.Substring(x, 2), 16)).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
            return $"NG{Convert.ToBase64String(bytes.ToArray())}";
        }
    }
}
