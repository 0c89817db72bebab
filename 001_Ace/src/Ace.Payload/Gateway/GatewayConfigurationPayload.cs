/*
 * Read-only gateway description: identity, shelf layout, string layout and a clear-configuration
 * flag, with a settable battery list attached afterwards.
 */
using Ace.Model;
using System.Collections.Generic;

namespace Ace.Payload.Gateway
{
	public class GatewayConfigurationPayload : Payload
	{
		/// <summary>
		/// Stores the layout values as given, without checks. ReserveTime and ReserveTimeMin have
		/// no setter and stay 0, and Batteries stays null until assigned.
		/// </summary>
		public GatewayConfigurationPayload (string macAddress, string serialNumber,
			int batterisPerShelf,
			int shelves, bool clearConfig, int batteriesPerString, int stringsPerSystem)
		{
			MacAddress = macAddress;
			SerialNumber = serialNumber;
			BatterisPerShelf = batterisPerShelf;
			Shelves = shelves;
			ClearConfig = clearConfig;
			BatteriesPerString = batteriesPerString;
			StringsPerSystem = stringsPerSystem;
		}

		public string MacAddress { get; }

		public string SerialNumber { get; }

		public int ReserveTime { get; }

		public int ReserveTimeMin { get; }

		public int BatteriesPerString { get; }

		public int StringsPerSystem { get; }

		public int BatterisPerShelf { get; }

		public int Shelves { get; }

		public bool ClearConfig { get; }

		public List<Model.Battery> Batteries { get; set; }
	}
}
