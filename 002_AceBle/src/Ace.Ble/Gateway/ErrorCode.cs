/*
 * Failure codes for gateway operations, such as authentication, terminal I/O, packet handling and
 * whitelist, commit and configuration commands.
 */
namespace Ace.Ble.Gateway
{
    public enum ErrorCode
    {
        /// <summary>
        /// Zero means success, and later members are numbered implicitly, so their values depend on
        /// their order.
        /// </summary>
        NoError = 0,
        AuthenticationFailed,
        ReadModemConfigurationFailed,
        WriteFailed,
        TerminalIOInitFailed,
        SendHelloFailed,
        SendKeyResponseFailed,
        DeserializePacketFailed,
        DeserializePacketFailedInvalidPacketType,
        InvalidPacket,
        PacketCrcError,
        SetWhiteListFailed,
        CommitFailed,
        DiscardFailed,
        LoadExistingFailed,
        AddWhiteListFailed,
        RemoveWhiteListFailed,
        SetReserveTimeFailed,
        SetBatteryInfoFailed
    }
}
