/*
 * Turns a device URL into a device type, serial number and MAC address. It also converts between
 * addresses and device names: battery names are the address prefixed with "BB", gateway names are
 * the address unchanged. Name checks compare the first two characters case-insensitively.
 */
using System;
using System.Linq;

namespace Ace.Common
{
    public static class DeviceHelper
    {
        public static Tuple<DeviceTypes, string, string> GetDeviceTypeMacAddressSerialNumber(string url)
        {
            // Spaces are stripped and the text is lower-cased first, so "b" and "gw" match in any
            // case, and a trailing " 1111" becomes part of the last segment.
            url = url.Replace(" ", "").ToLower();

            // Remove leading text before URL, i.e. an android-app:// prefix
            var start = url.IndexOf("http://", StringComparison.Ordinal);
            if (start == -1)
                throw new InvalidOperationException($"Url is not a valid URI {url}");
            if (start != 0)
                url = url.Substring(start);

            // The newer boards are serialized with " 1111" after the URI so this is removed
            var index = url.LastIndexOf("/", StringComparison.Ordinal);
            // Keeps at most 12 characters after the last slash. For example, a 16-character last
            // segment (12 plus a joined "1111") is cut to its first 12.
            if (url.Length > index + 12 + 1)
                url = url.Remove(index + 12 + 1);

            // Remove "ACE/" if present (Batteries)
            url = url.Replace("ace/", "");

            var uri = new Uri(url);
            if (uri == null)
                throw new InvalidOperationException($"Url is not a valid URI {url}");
            var parts = uri.Segments.Select(x => x.TrimEnd('/')).Skip(1).ToArray();

            DeviceTypes deviceType;
            if (parts[0] == "b")
                deviceType = DeviceTypes.Battery;
            else if (parts[0] == "gw")
                deviceType = DeviceTypes.Gateway;
            else
                throw new Exception($"Unknown type {parts[0]}");

            var macAddress = parts[1];
            var serialNumber = parts[2];

            // Item2 is the third segment upper-cased and Item3 is the second segment upper-cased.
            return new Tuple<DeviceTypes, string, string>(deviceType, serialNumber.ToUpper(), macAddress.ToUpper());
        }

        static private string DeviceName(DeviceTypes deviceType, string bdAddress)
        {
            string result;
            switch (deviceType)
            {
                case DeviceTypes.Battery:
                    result = $"BB{bdAddress}";
                    break;
                case DeviceTypes.Gateway:
                    result = $"{bdAddress}";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return result;
        }

        public static string MacAddressToDeviceName(DeviceTypes deviceType, string macAddress)
        {
            return DeviceName(deviceType, macAddress);
        }

        /// <summary>
        /// Returns null unless the name is exactly 14 characters, and otherwise drops the first two
        /// characters; a null name throws. This reverses MacAddressToDeviceName for a battery with
        /// a 12-character address.
        /// </summary>
        public static string DeviceNameToBdAddress(string deviceName)
        {
            if (deviceName.Length != 14)
            {
                return null;
            }

            return deviceName.Substring(2);
        }

        public static bool IsBattery(string deviceName)
        {
            return !string.IsNullOrWhiteSpace(deviceName) && deviceName.Length == 14 && deviceName.Substring(0, 2).ToUpper() == "BB";
        }

        public static bool IsGateway(string deviceName)
        {
            return !string.IsNullOrWhiteSpace(deviceName) && deviceName.Length >= 2 && deviceName.Substring(0, 2).ToUpper() == "NG";
        }
    }
}
