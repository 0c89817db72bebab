/*
 * Stages of a BattByte configuration run on a gateway.
 */
namespace Ace.Ble.Services
{
    public enum BattByteConfigurationState
    {
        None,
        ClearConfiguration,
        WriteBattBytes,
        CheckStatus,
        /// <summary>
        /// Pinning this member to 5 leaves 4 unused, so WriteInfo is 6 and Complete is 7.
        /// </summary>
        CommitWhiteList = 5,
        WriteInfo,
        Complete
    }
}
