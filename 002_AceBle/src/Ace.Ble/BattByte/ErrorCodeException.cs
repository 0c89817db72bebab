/*
 * Exception carrying an ErrorCode value set in its constructor; it supplies no message.
 */
using System;

namespace Ace.Ble.BattByte
{
    public class ErrorCodeException: Exception
    {
        public ErrorCode ErrorCode { get; }

        public ErrorCodeException(ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }
    }
}
