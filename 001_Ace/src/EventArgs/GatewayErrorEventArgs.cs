using Ace.Ble.Gateway.Packet;

namespace Ace.EventArgs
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
