namespace System
{
    /// <summary>
    /// Represents access to the version number of the current version
    /// </summary>
    static internal class AssemblyVersionInformation
    {
        /// <summary>
        /// Internal const, so uses in this assembly get the literal inlined at compile time.
        /// </summary>
        internal const string Version = "1.1.0";
    }
}
