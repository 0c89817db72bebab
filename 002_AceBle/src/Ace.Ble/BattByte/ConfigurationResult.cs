/*
 * Immutable report of one device's configuration attempt, built either as a full result with
 * placement, readings, firmware version, installation date and status, or as an error result
 * holding identity, shelf placement and a (Type, int) error code.
 */
using System;

namespace Ace.Ble.BattByte
{
    public class ConfigurationResult
    {
        public string MacAddress { get; }
        public string SerialNumber { get; }
        public int Shelf { get; }
        public int PositionOnShelf { get; }
        public int String { get; }
        public int PositionInString { get; }
        public float Temperature { get; }
        public float Ocv { get; }
        public string FirmwareVersion { get; }
        public DateTimeOffset InstallationDate { get; }
        public ConfigurationStatus Status { get; }
        public Tuple<Type, int> ErrorCode { get; }

        public ConfigurationResult(string macAddress, string serialNumber, 
            int shelf, int positionOnShelf, 
            int @string, int positionInString,
            float temperature, float ocv, string firmwareVersion, DateTimeOffset installationDate,
            ConfigurationStatus status)
        {
            MacAddress = macAddress;
            SerialNumber = serialNumber;

            Shelf = shelf;
            PositionOnShelf = positionOnShelf;
            String = @string;
            PositionInString = positionInString;

            Temperature = temperature;
            Ocv = ocv;
            FirmwareVersion = firmwareVersion;
            InstallationDate = installationDate;
            Status = status;
            // A null ErrorCode marks a non-error result; only the error constructor sets it.
            ErrorCode = null;
        }

        /// <summary>
        /// Here String and PositionInString stay 0, Temperature and Ocv stay 0, FirmwareVersion
        /// stays null, InstallationDate keeps its default, and Status is forced to Error.
        /// </summary>
        public ConfigurationResult(string macAddress, string serialNumber, 
            int shelf, int positionOnShelf, 
            Tuple<Type, int> errorCode)
        {
            MacAddress = macAddress;
            SerialNumber = serialNumber;

            Status = ConfigurationStatus.Error;
            ErrorCode = errorCode;

            Shelf = shelf;
            PositionOnShelf = positionOnShelf;
        }

        public enum ConfigurationStatus
        {
            Pending,
            InProgress,
            Completed,
            Error,
        }
    }
}
