/*
 * Turns an ErrorCode into an error tuple of typeof(IBattByteService) and the code's integer value,
 * the same shape ConfigurationOperation.Errors holds.
 */
using System;
using Ace.Ble.Gateway;

namespace Ace.Ble.Services
{
    public static class ErrorCodeExtension
    {
        public static Tuple<Type, int> ToError(this ErrorCode errorCode)
        {
            return new Tuple<Type, int>(typeof(IBattByteService), (int)errorCode);
        }
    }
}
