/*
 * Serializes to JSON holding only its type, here battbytes_get.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class StatusRequestPacket : Packet
    {
        public StatusRequestPacket()
        {
            Type = "battbytes_get";
        }
    }
}
