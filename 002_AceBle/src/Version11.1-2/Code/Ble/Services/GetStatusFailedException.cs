using System;
using ReactiveBluetooth;
using Ace.Network;
using Ace.Ble.BattByte;
using Ace.Ble.Gateway;
using Ace.Ble.Session;
using Ace.Network.Services;

namespace Ace.Ble.Services
{
    internal class GetStatusFailedException : Exception
    {
        public GetStatusFailedException() {}
    }
}
