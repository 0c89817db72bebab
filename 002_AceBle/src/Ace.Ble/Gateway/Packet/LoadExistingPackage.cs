/*
 * Serializes to JSON holding only its type, here battbytes_load.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class LoadExistingPacket : Packet
    {
        public LoadExistingPacket()
        {
            Type = "battbytes_load";
        }
    }
}
