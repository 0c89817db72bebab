/*
 * Exception without a message, visible only within this assembly because it is declared internal.
 */
using System;
using ReactiveBluetooth;
using Ace.Ble.BattByte;
using Ace.Ble.Gateway;

namespace Ace.Ble.Services
{
    internal class GetStatusFailedException : Exception
    {
        public GetStatusFailedException() {}
    }
}
