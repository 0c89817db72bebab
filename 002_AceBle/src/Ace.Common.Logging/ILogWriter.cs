/*
 * Logging contract: plain messages default to Info, messages with an exception to Error.
 */
using System;

namespace Ace.Common.Logging
{
    public interface ILogWriter
    {
        void Log(string message, LogLevel logLevel = LogLevel.Info);

        void Log(string message, Exception exception, LogLevel logLevel = LogLevel.Error);
    }
}
