/*
 * Abstract base holding a device's MAC address and serial number, both set once in the constructor
 * and read-only afterwards.
 */
namespace Ace.Ble.Common
{
    public abstract class ConfigurationInfo
    {
        public ConfigurationInfo(string macAddress, string serialNumber)
        {
            MacAddress = macAddress;
            SerialNumber = serialNumber;
        }

        public string MacAddress { get; }

        public string SerialNumber { get; }
    }
}
