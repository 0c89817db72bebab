/*
 * Plain property bag for one battery's readings, placement and revision strings, with no
 * validation or conversion.
 */
using System;

namespace Ace.Ble.Services
{
    public class BattByteData
    {
        public double Voltage { get; set; }
        public double Temperature { get; set; }
        public UInt32 UpTime { get; set; }
        public DateTimeOffset InstallationDate { get; set; }
        /// <summary>
        /// Despite its name, String holds an int and is used alongside PositionInString.
        /// </summary>
        public int String { get; set; }
        public int PositionInString { get; set; }
        public int Shelf { get; set; }
        public int PositionOnShelf { get; set; }
        public string SoftwareRevision { get; set; }
        public string FirmwareRevision { get; set; }
        public string HardwareRevision { get; set; }
    }
}
