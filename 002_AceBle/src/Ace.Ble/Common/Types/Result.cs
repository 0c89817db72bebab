/*
 * Reports an operation's outcome: success with no Error, or failure holding an Error pair of a
 * Type and an int, while Result<T> adds Data. The data constructor chains to the parameterless
 * base, so it always reports success.
 */
using System;

namespace Ace.Ble.Common
{
    public class Result<T> : Result
    {
        public Result(T data)
        {
            Data = data;
        }

        public Result(Tuple<Type, int> error) : base(error)
        {
        }

        public T Data { get; }
    }

    public class Result
    {
        public Result()
        {
            Success = true;
        }

        public Result(Tuple<Type, int> error)
        {
            Success = false;
            Error = error;
        }

        public Result(bool success)
        {
            Success = success;
        }

        public Tuple<Type, int> Error { get; }

        public bool Success { get; }
    }
}
