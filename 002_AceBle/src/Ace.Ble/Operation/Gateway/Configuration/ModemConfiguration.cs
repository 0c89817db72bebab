/*
 * Stages of a modem configuration run, from None through set and get to Complete.
 */
namespace Ace.Ble.Operation.Gateway
{
    public enum ModemConfigurationState
    {
        None,
        SetModemConfiguration,
        GetModemConfiguration,
        Complete,
    }  
}
