/*
 * Serializes to JSON holding only its type, here battbytes_discard.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class DiscardPacket : Packet
    {
        public DiscardPacket()
        {
            Type = "battbytes_discard";
        }
    }
}
