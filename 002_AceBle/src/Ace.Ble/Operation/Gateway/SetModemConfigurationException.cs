/*
 * Exception for a failed modem configuration write, able to carry a message and, optionally, the
 * underlying cause as InnerException.
 */
using System;
using ReactiveBluetooth;
using Ace.Ble.Gateway;

namespace Ace.Ble.Operation.Gateway
{
    public class SetModemConfigurationException : Exception
    {
        public SetModemConfigurationException() {}
        public SetModemConfigurationException(string message) : base (message) {}
        public SetModemConfigurationException(string message, Exception innerException) : base (message, innerException) {}
    }
}
