/*
 * Holds the Bluetooth Device Information service (180A) and its firmware, hardware and software
 * revision string characteristics (2A26 to 2A28), converted to Guids by ReactiveBluetooth's
 * ToGuid.
 */
using ReactiveBluetooth.Core.Extensions;

namespace Ace.Ble.Common
{
    using System;

    public class Specification
    {
        public static Guid DeviceInformationServiceUuid = StringExtensions.ToGuid("180A");

        public static Guid FirmwareRevisionStringCharacteristic = StringExtensions.ToGuid("2A26");

        public static Guid HardwareRevisionStringCharacteristic = StringExtensions.ToGuid("2A27");

        public static Guid SoftwareRevisionStringCharacteristic = StringExtensions.ToGuid("2A28");
    }
}
