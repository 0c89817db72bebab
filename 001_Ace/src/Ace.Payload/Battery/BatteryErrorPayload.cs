/*
 * Read-only payload carrying one battery's shelf slot together with two separate error-code lists,
 * one of battery-side codes and one of manager-side codes.
 */
using System.Collections.Generic;

namespace Ace.Payload.Battery
{
	public class BatteryErrorPayload : Payload
	{
		public BatteryErrorPayload (int shelf, int positionOnShelf, List<Ble.BattByte.ErrorCode> battByteErrorCodes, List<Ble.Manager.ErrorCode> managerErrorCodes)
		{
			Shelf = shelf;
			PositionOnShelf = positionOnShelf;
			BattByteErrorCodes = battByteErrorCodes;
			ManagerErrorCodes = managerErrorCodes;
		}

		public int Shelf { get; }

		public int PositionOnShelf { get; }

		public List<Ble.BattByte.ErrorCode> BattByteErrorCodes { get; }

		public List<Ble.Manager.ErrorCode> ManagerErrorCodes { get; }
	}
}
