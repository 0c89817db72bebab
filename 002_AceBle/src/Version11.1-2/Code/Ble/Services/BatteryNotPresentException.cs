using System;
using Ace.Network.Services;

namespace Ace.Ble.Services
{
    public class BatteryNotPresentException : Exception
    {
        public BatteryNotPresentException() {}
    }
}
