/*
 * Serializes to JSON holding only its type, here get_gateway_info.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class GetInfoPacket : Packet
    {
        public GetInfoPacket()
        {
            Type = "get_gateway_info";
        }
    }
}
