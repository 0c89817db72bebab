/*
 * Packet typed authentication whose get-only Response, set in the constructor, serializes as
 * response.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class AuthenticationPacket : Packet
    {
        public string Response { get; }

        public AuthenticationPacket(string response)
        {
            Type = "authentication";
            Response = response;
        }
    }
}
