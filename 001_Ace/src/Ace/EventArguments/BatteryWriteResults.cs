/*
 * Carries one battery's result: serial number, device name, string number and position,
 * installation date and warning flag, and optionally voltage, temperature and firmware.
 */
using System;

namespace Ace.EventArguments
{
    public class BatteryWriteResults
    {

        public double Voltage { get; }

        public double Temperature { get; }

        public string SerialNumber { get; }

        public string DeviceName { get; }

        public int StringNumber { get; }

        public int PositionInString { get; }

        public DateTimeOffset InstallationDate { get; }

        public bool HasWarning { get; }

        public string Firmware { get; }

        /// <summary>
        /// This constructor leaves Voltage and Temperature at 0 and Firmware null. The longer
        /// constructor chains here and then fills in those three values.
        /// </summary>
        public BatteryWriteResults(string serialNumber, string deviceName, int stringNumber, int positionInString, DateTimeOffset installationDate, bool hasWarning)
        {
            SerialNumber = serialNumber;
            DeviceName = deviceName;
            StringNumber = stringNumber;
            PositionInString = positionInString;
            InstallationDate = installationDate;
            HasWarning = hasWarning;
        }

        public BatteryWriteResults(string serialNumber, string deviceName, int stringNumber, int positionInString, DateTimeOffset installationDate, bool hasWarning, double voltage, double temperature, string firmware) : this(serialNumber, deviceName, stringNumber, positionInString, installationDate, hasWarning)
        {
            Voltage = voltage;
            Temperature = temperature;
            Firmware = firmware;
        }
    }

}
