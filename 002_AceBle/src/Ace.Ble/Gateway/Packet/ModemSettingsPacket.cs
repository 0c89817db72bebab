/*
 * Packet for reading or writing modem settings. The Get/Set constructor picks the type and copies
 * the five settings from a ModemConfigurationInfo, while the parameterless constructor sets the
 * type modem_settings. The five settings are written to JSON even when null, whereas test_status,
 * result and failed_reason are left out of the JSON whenever they are null.
 */
using System;
using Ace.Ble.Common;
using Newtonsoft.Json;

namespace Ace.Ble.Gateway.Packet
{
    public class ModemSettingsPacket : Packet
    {
        /// <summary>
        /// Set without a configuration throws ArgumentNullException before the type is chosen. Get
        /// accepts no configuration and then leaves all five settings null, but it still copies
        /// them if one is passed. An enum value other than Get or Set throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public ModemSettingsPacket(OperationMode operationMode, ModemConfigurationInfo modemConfigurationInfo = null)
        {
            if (operationMode == OperationMode.Set && modemConfigurationInfo == null)
            {
                throw new ArgumentNullException(nameof(modemConfigurationInfo), "ModemConfigurationInfo cannot be null in set operation");
            }

            switch (operationMode)
            {
                case OperationMode.Get:
                    Type = "get_modem_settings";
                    break;
                case OperationMode.Set:
                    Type = "set_modem_settings";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(operationMode), operationMode, null);
            }

            ApnSetting = modemConfigurationInfo?.ApnSetting;
            SimPin = modemConfigurationInfo?.SimPin;
            SimPuk = modemConfigurationInfo?.SimPuk;
            User = modemConfigurationInfo?.User;
            Password = modemConfigurationInfo?.Password;
        }

        /// <summary>
        /// Sets the type modem_settings and leaves every setting and status field null.
        /// </summary>
        public ModemSettingsPacket()
        {
            Type = "modem_settings";
        }

        public enum OperationMode
        {
            Get,
            Set
        }

        [JsonProperty(PropertyName = "apn_setting")]
        public string ApnSetting { get; set; }

        [JsonProperty(PropertyName = "sim_pin")]
        public string SimPin { get; set; }

        [JsonProperty(PropertyName = "sim_puk")]
        public string SimPuk { get; set; }

        [JsonProperty(PropertyName = "user")]
        public string User { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        /// <summary>
        /// Named string values placed beside TestStatus (tested, untested) and Result (status_ok,
        /// status_fail); this class never assigns them itself.
        /// </summary>
        public static string Tested = "tested";
        public static string Untested = "untested";

        [JsonProperty(PropertyName = "test_status", NullValueHandling = NullValueHandling.Ignore)]
        public string TestStatus { get; set; }

        public static string StatusOk = "status_ok";
        public static string StatusFail = "status_fail";

        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)]
        public string Result { get; set; }

        [JsonProperty(PropertyName = "failed_reason", NullValueHandling = NullValueHandling.Ignore)]
        public string FailedReason { get; set; }
    }
}
