/*
 * Failure codes reported by BattByte device operations, covering authentication, reads and writes
 * of time, temperature, voltage, installation data and version strings, missing characteristics,
 * and unhandled exceptions.
 */
namespace Ace.Ble.BattByte
{
    public enum ErrorCode
    {
        /// <summary>
        /// NoError is zero, so a default-initialised value reads as success. The other members take
        /// implicit consecutive values from 1, so inserting one mid-list renumbers every member
        /// after it.
        /// </summary>
        NoError = 0,
        AuthenticationFailed,
        WriteInstallationDateFailed,
        ReadTemperatureAndVoltageFailed,
        TemperatureAndVoltageCharacteristicMissing,
        TimeCharacteristicMissing,
        ReadTimeFailed,
        ReadInstallationDataFailed,
        ReadTimeNullResult,
        ReadInstallationNullResult,
        InstallationDataCharacteristicMissing,
        SetGetDataCharacteristicMissing,
        WriteInstallationPositionFailed,
        AuthenticationNotificationNoDataReceived,
        AuthenticationNotificationWriteFailed,
        AuthenticationNotificationInvalidResultLength,
        AuthenticationNotificationWriteTimeout,
        AuthenticationStartNotificationsFailed,
        AuthenticationWriteFailed,
        ReadFirmwareVersionFailed,
        UnhandledException,
        ReadHardwareVersionFailed,
        ReadSoftwareVersionFailed,
        AuthenticationCharacteristicMissing
    }
}
