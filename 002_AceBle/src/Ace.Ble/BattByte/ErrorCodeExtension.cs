/*
 * Packs an ErrorCode into the (Type, int) pair that the Result types take as an error.
 */
using System;

namespace Ace.Ble.BattByte
{
    public static class ErrorCodeExtension
    {
        public static Tuple<Type, int> ToError(this ErrorCode errorCode)
        {
            return new Tuple<Type, int>(typeof(ErrorCode), (int) errorCode);
        }
    }
}
