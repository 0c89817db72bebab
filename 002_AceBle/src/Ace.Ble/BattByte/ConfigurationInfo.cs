/*
 * Extends the common configuration info (MAC address and serial number) with a device's placement:
 * shelf, position on shelf, string and position in string, all fixed at construction.
 */
using System;
using Ace.Ble.Common;

namespace Ace.Ble.BattByte
{
    public class ConfigurationInfo : Ace.Ble.Common.ConfigurationInfo
    {
        public ConfigurationInfo(string macAddress, string serialNumber, 
            int shelf, int positionOnShelf,
            int @string, int positionInString) : base(macAddress, serialNumber)
        {
            Shelf = shelf;
            PositionOnShelf = positionOnShelf;
            String = @string;
            PositionInString = positionInString;
        }

        public int Shelf { get; }
        public int PositionOnShelf { get; }
        public int String { get; }
        public int PositionInString { get; }
    }
}
