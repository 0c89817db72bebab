/*
 * Immutable record of one battery's identity and its place, both physically on a shelf and
 * electrically within a string. A second constructor also carries the cabinet's current string
 * count and battery list.
 */
using Ace.Model;
using System;
using System.Collections.Generic;

namespace Ace.Payload.Battery
{
	public class BatteryConfigurationPayload : Payload
	{
		public BatteryConfigurationPayload (string macAddress, string serialNumber,
			int shelf, int positionOnShelf,
			int stringNumber, int positionInString, int stringLength)
		{
			MacAddress = macAddress;
			SerialNumber = serialNumber;

			Shelf = shelf;
			PositionOnShelf = positionOnShelf;

			String = stringNumber;
			PositionInString = positionInString;
			StringLength = stringLength;
		}

		/// <summary>
		/// Passes the shared fields to the first constructor, then adds the cabinet context.
		/// Instances built with the first constructor leave CurrentCabinetStrings at 0 and
		/// CurrentCabinetBatteries null.
		/// </summary>
		public BatteryConfigurationPayload (int currentCabinetStrings, string macAddress, string serialNumber,
			int shelf, int positionOnShelf,
			int stringNumber, int positionInString, int stringLength,
			List<Model.Battery> currentCabinetBatteries)
			: this (macAddress, serialNumber, shelf, positionOnShelf, stringNumber, positionInString, stringLength)
		{
			CurrentCabinetStrings = currentCabinetStrings;
			CurrentCabinetBatteries = currentCabinetBatteries;
		}

		public string MacAddress { get; }

		public string SerialNumber { get; }

		public int Shelf { get; }

		public int PositionOnShelf { get; }

		public int String { get; }

		public int PositionInString { get; }

		public int StringLength { get; }

		public int CurrentCabinetStrings { get; }

		public List<Model.Battery> CurrentCabinetBatteries { get; }
	}
}
