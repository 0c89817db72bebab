/*
 * Packet typed challenge with a settable Key, serialized as key.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class ChallengePacket : Packet
    {
        public ChallengePacket()
        {
            Type = "challenge";
        }

        public string Key { get; set; }
    }
}
