/*
 * Writes each entry to Debug output as "[Level] message", adding ": " and the exception text in
 * the error overload; without the DEBUG symbol these calls are compiled away.
 */
using System;
using System.Diagnostics;

namespace Ace.Common.Logging
{
    public class DebugLogWriter : ILogWriter
    {
        public void Log(string message, LogLevel logLevel = LogLevel.Info)
        {
            Debug.WriteLine($"[{logLevel}] {message}");
        }

        public void Log(string message, Exception exception, LogLevel logLevel = LogLevel.Error)
        {
            Debug.WriteLine($"[{logLevel}] {message}: {exception}");
        }
    }
}
