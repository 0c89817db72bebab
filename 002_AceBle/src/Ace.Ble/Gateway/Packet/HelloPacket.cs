/*
 * Serializes to JSON holding only its type, here hello.
 */
namespace Ace.Ble.Gateway.Packet
{
    public class HelloPacket : Packet
    {
        public HelloPacket()
        {
            Type = "hello";
        }
    }
}
