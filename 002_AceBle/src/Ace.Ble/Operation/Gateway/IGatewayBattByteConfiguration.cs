/*
 * Gateway operation reporting GatewayConfigurationProgress; declares no members of its own.
 */
namespace Ace.Ble.Operation.Gateway
{
    public interface IGatewayBattByteConfiguration : IGatewayOperation<GatewayConfigurationProgress>
    {
    }
}
