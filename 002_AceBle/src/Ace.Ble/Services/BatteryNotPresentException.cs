/*
 * Exception without a message, so callers can tell it apart only by its type.
 */
using System;

namespace Ace.Ble.Services
{
    public class BatteryNotPresentException : Exception
    {
        public BatteryNotPresentException() {}
    }
}
