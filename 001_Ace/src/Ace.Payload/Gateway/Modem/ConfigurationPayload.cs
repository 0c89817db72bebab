/*
 * Holds a modem's fixed identity from the constructor, plus APN, credential, SIM PIN and PUK
 * fields that callers fill in afterwards.
 */
namespace Ace.Payload.Gateway.Modem
{
	public class ConfigurationPayload : Payload
	{
		public ConfigurationPayload (string macAddress, string serialNumber)
		{
			MacAddress = macAddress;
			SerialNumber = serialNumber;
		}

		public string MacAddress { get; }

		public string SerialNumber { get; }

		public string ApnSetting { get; set; }

		public string Password { get; set; }

		public string SimPin { get; set; }

		public string SimPuk { get; set; }

		public string User { get; set; }
	}
}
