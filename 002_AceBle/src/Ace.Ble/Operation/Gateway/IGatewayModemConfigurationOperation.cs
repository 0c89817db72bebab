/*
 * Gateway operation reporting GatewayModemConfigurationProgress; adds no members of its own.
 */
namespace Ace.Ble.Operation.Gateway
{
    public interface IGatewayModemConfigurationOperation : IGatewayOperation<GatewayModemConfigurationProgress>
    {
    }
}
