/*
 * Fixed identifiers for talking to a BattByte over BLE. The advertised service UUID is given in
 * full. The service and characteristic UUIDs are built from one shared base that differs only in
 * the first group. Nested byte constants name the parameter codes used with the device.
 */
using System;

namespace Ace.Ble.BattByte
{
    public static class Specification
    {
        /// <summary>
        /// A 4-character id is left-padded with "0000" to form the first group, and an 8-character
        /// id becomes the whole first group. For example, "0101" gives
        /// 00000101-A67B-40A4-956B-06BD578DBB65. Any other length goes to Guid.Parse unchanged and
        /// must already be a complete UUID, or parsing throws FormatException.
        /// </summary>
        private static Guid BattByteGuid(string uuid)
        {
            var format = "{0}{1}-A67B-40A4-956B-06BD578DBB65";
            if (uuid.Length == 4)
            {
                uuid = string.Format(format, "0000", uuid);
            }
            if (uuid.Length == 8)
            {
                uuid = string.Format(format, "", uuid);
            }
            return Guid.Parse(uuid);
        }

        /// <summary>
        /// This one is not derived from the shared base, unlike the fields below it.
        /// </summary>
        public static readonly Guid AdvertisementServiceGuid = Guid.Parse("222A1FEB-6173-4059-818A-B826A09526A2");
        public static readonly Guid ServiceGuid = BattByteGuid("0100");
        public static readonly Guid VoltageTemperatureGuid = BattByteGuid("0101");
        public static readonly Guid RssiGuid = BattByteGuid("0109");
        public static readonly Guid TimeGuid = BattByteGuid("0103");
        public static readonly Guid SetGetDataGuid = BattByteGuid("0104");
        public static readonly Guid AuthenticateGuid = BattByteGuid("0107");
        public static readonly Guid InstallationDataGuid = BattByteGuid("0108");

        /// <summary>
        /// Single-byte parameter codes. Several values are absent from the sequence, and
        /// RequestDataLog and RequestEventLog share 0x08.
        /// </summary>
        public static class ConfigurationParameters
        {
            public static readonly byte InstallationDate = 0x01;
            public static readonly byte Postion = 0x02;
            public static readonly byte SetSystemParameter = 0x03;
            public static readonly byte Mode = 0x06;
            public static readonly byte RequestMatrixData = 0x07;
            public static readonly byte RequestDataLog = 0x08;
            public static readonly byte RequestEventLog = 0x08;
            public static readonly byte GetSystemParameters = 0x0A;
            public static readonly byte EnableManualTemp = 0x64;
            public static readonly byte EnableManualVolt = 0x65;
            public static readonly byte SetManualTemp = 0x66;
            public static readonly byte SetManualVolt = 0x67;
        }
    }
}
