/*
 * Configuration operation pairing a ConfigurationInfo, fixed at construction, with a cancellation
 * token source that stays null until assigned.
 */
using System.Threading;
using Ace.Ble.BattByte;

namespace Ace.Ble.Services
{
    public class BattByteConfigurationOperation : ConfigurationOperation
    {
        public BattByteConfigurationOperation(ConfigurationInfo configurationInfo)
        {
            ConfigurationInfo = configurationInfo;
        }

        public ConfigurationInfo ConfigurationInfo { get; }

        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
