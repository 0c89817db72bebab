/*
 * Holds the library version string, visible only inside this assembly.
 */
namespace System
{
    internal static class AssemblyVersionInformation
    {
        internal const string Version = "2.0.0";
    }
}
