/*
 * Packet with no fields beyond Type, which is set to ack.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class AckPacket : Packet
    {
        public AckPacket()
        {
            Type = "ack";
        }
    }
}
