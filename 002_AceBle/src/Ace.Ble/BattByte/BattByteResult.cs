/*
 * Wraps the shared Result types for BattByte calls, so a success result carries data and a failure
 * carries an error code as a (Type, int) pair.
 */
using System;
using Ace.Ble.Common;

namespace Ace.Ble.BattByte
{
    public class BattByteResult<T> : Result<T>
    {
        public ErrorCode ErrorCode { get; }
        
        public BattByteResult(T data) : base(data)
        {
        }

        public BattByteResult(Tuple<Type, int> error) : base(error)
        {
        }

        /// <summary>
        /// Only this constructor sets ErrorCode; the data and tuple constructors leave it at its
        /// default value.
        /// </summary>
        public BattByteResult(ErrorCode errorCode) : base(errorCode.ToError())
        {
            ErrorCode = errorCode;
        }

     
    }

    public class BattByteResult : Result
    {
        public BattByteResult()
        {
        }

        public BattByteResult(bool success) : base(success)
        {
        }

        public BattByteResult(ErrorCode errorCode) : base(errorCode.ToError())
        {
        }

        
    }
}
