/*
 * Event data holding a gateway error code together with its text description.
 */
using Ace.Ble.Gateway.Packet;

namespace Ace.EventArguments
{
    public class GatewayErrorEventArgs : System.EventArgs
    {
        public GatewayError Code { get; }

        public string Description { get; }

        public GatewayErrorEventArgs(GatewayError code, string description)
        {
            Code = code;
            Description = description;
        }
    }
}
