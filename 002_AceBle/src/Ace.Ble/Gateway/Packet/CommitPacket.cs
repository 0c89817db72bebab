/*
 * Serializes to JSON holding only its type, here battbytes_commit.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class CommitPacket : Packet
    {
        public CommitPacket()
        {
            Type = "battbytes_commit";
        }
    }
}
