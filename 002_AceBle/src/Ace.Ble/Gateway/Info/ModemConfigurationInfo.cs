/*
 * Cellular modem settings for a gateway identified by MAC address and serial number. They cover
 * the APN, the SIM PIN and PUK, and the login user and password, all kept as unchanged strings.
 */
using Ace.Ble.Common;

namespace Ace.Ble.Gateway
{
    public class ModemConfigurationInfo : ConfigurationInfo
    {
        public ModemConfigurationInfo(string macAddress, string serialNumber, string apnSetting, string simPin, string simPuk, string user, string password) : base(macAddress, serialNumber)
        {
            ApnSetting = apnSetting;
            SimPin = simPin;
            SimPuk = simPuk;
            User = user;
            Password = password;
        }

        public string ApnSetting { get;}
        public string SimPin { get; }
        public string SimPuk { get; }
        public string User { get; }
        public string Password { get; }
    }
}
