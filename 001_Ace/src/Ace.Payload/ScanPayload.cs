/*
 * Navigation payload carrying a device's MAC address and serial number, as sent back by the QR
 * scan view models.
 */
namespace Ace.Payload
{
    public class ScanPayload : Payload
    {
        public ScanPayload(string macAddress, string serialNumber)
        {
            MacAddress = macAddress;
            SerialNumber = serialNumber;
        }

        public string MacAddress { get; }

        public string SerialNumber { get; }
    }
}
