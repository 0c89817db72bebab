/*
 * Severities run Verbose (0) to Exception (5) by the enum's implicit values.
 */
namespace Ace.Common.Logging
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warning,
        Error,
        Exception
    }
}
