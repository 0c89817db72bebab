/*
 * Exception carrying an ErrorCode value, with or without a message, so a catcher can read which
 * code failed.
 */
using System;

namespace Ace.Ble.Gateway
{
    public class ErrorCodeException : Exception
    {
        public ErrorCodeException(ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodeException(ErrorCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }
}
