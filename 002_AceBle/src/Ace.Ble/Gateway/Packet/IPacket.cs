/*
 * Error codes a gateway can report, plus the contract for packets that serialise both to bytes and
 * to JSON.
 */
namespace Ace.Ble.Gateway.Packet
{
    public enum GatewayError
    {
        Reserved = 0,
        GeneralFailure,
        CrcError,
        AuthenticationFailed,
        NotAuthenticatied,
        SyntaxError,
        BattbyteNotPresent,
        InternalError,
        ModemFailure,
        /// <summary>
        /// This value is pinned to 99, while the others run consecutively from 0 to 8.
        /// </summary>
        UnsupportedMessageType = 99
    }

    public interface IPacket
    {
        string Type { get; set; }
        byte[] ToBytes();
        string ToJson();
    }
}
