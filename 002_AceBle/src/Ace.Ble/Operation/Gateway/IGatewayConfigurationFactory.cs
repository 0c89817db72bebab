/*
 * Turns configuration info into observables that report progress of configuring either the modem
 * or the BattBytes on a gateway.
 */
using System;
using Ace.Ble.Gateway;

namespace Ace.Ble.Operation.Gateway
{
    public interface IGatewayConfigurationFactory
    {
        IObservable<GatewayModemConfigurationProgress> CreateModemConfiguration(ModemConfigurationInfo configurationInfo);
        IObservable<GatewayConfigurationProgress> CreateGatewayBattByteConfiguration(BattByteConfigurationInfo battByteConfiguration);
    }
}
