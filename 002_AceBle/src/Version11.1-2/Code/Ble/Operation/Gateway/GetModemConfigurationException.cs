using System;
using ReactiveBluetooth;
using Ace.Ble.Gateway;
using Ace.Ble.Session;
using Ace.Network.Services;

namespace Ace.Ble.Operation.Gateway
{
    public class GetModemConfigurationException : Exception
    {
        public GetModemConfigurationException() {}
        public GetModemConfigurationException(string nakPacketDescription) : base (nakPacketDescription) {}
    }
}
