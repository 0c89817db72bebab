/*
 * Parses a raw installation-data payload into a UTC date plus four single-byte position fields.
 * Fields that the payload does not cover keep their defaults.
 */
using System;
using System.Linq;

namespace Ace.Ble.BattByte
{
    public class InstallationData
    {
        public InstallationData(byte[] bytes)
        {
            // The date uses only bytes 0 to 3, but a payload of exactly 4 bytes is skipped. In
            // that case InstallationDate stays at default(DateTimeOffset).
            if (bytes != null && bytes.Length > 4)
            {
                byte[] dateBytes = new byte[2];
                Array.Copy(bytes, 0, dateBytes, 0, 2);
                // The year is stored big-endian, and BitConverter reads in host order, so the
                // bytes are swapped first. For example, 0x07 0xE8 becomes 0x07E8, which is 2024,
                // on a little-endian host.
                dateBytes = dateBytes.Reverse().ToArray();
                UInt16 year = BitConverter.ToUInt16(dateBytes, 0);
                byte month = bytes[2];
                byte day = bytes[3];
                // A month or day outside the calendar range, such as 0, makes this constructor
                // throw ArgumentOutOfRangeException.
                InstallationDate = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero);
            }
            // Positions are read only when the payload is exactly 8 bytes. With 5 to 7 bytes the
            // date is set and all four positions stay 0.
            if (bytes != null && bytes.Length == 8)
            {
                Shelf = bytes[4];
                PositionOnShelf = bytes[5];

                String = bytes[6];
                PositionInString = bytes[7];
            }
        }

        public DateTimeOffset InstallationDate { get; }

        public int PositionOnShelf { get; }

        public int Shelf { get; }

        public int PositionInString { get; }

        public int String { get; }
    }
}
