/*
 * Records which of three actions was chosen, paired with the shelf and position of the battery it
 * applies to.
 */
using System;

namespace Ace.Payload.Battery
{
	public class BatteryErrorResultPayload : Payload
	{
		public enum ActionOption
		{
			Continue,
			AddAnyway,
			Remove
		}

		public BatteryErrorResultPayload (ActionOption action, int shelf, int positionOnShelf)
		{
			Action = action;
			Shelf = shelf;
			PositionOnShelf = positionOnShelf;
		}

		public ActionOption Action { get; }

		public int Shelf { get; }

		public int PositionOnShelf { get; }
	}
}
