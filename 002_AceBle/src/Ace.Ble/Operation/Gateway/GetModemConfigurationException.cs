/*
 * Exception for a failed modem configuration read; the string constructor passes its text through
 * as Message.
 */
using System;
using ReactiveBluetooth;
using Ace.Ble.Gateway;

namespace Ace.Ble.Operation.Gateway
{
    public class GetModemConfigurationException : Exception
    {
        public GetModemConfigurationException() {}
        public GetModemConfigurationException(string nakPacketDescription) : base (nakPacketDescription) {}
    }
}
