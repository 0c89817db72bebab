/*
 * Immutable pair of serial number and MAC address identifying one gateway.
 */
namespace Ace.Payload.Gateway
{
	public class GatewaySelectionPayload : Payload
	{
		public string SerialNumber { get; }

		public string MacAddress { get; }

		public GatewaySelectionPayload (string serialNumber, string macAddress)
		{
			SerialNumber = serialNumber;
			MacAddress = macAddress;
		}
	}
}
