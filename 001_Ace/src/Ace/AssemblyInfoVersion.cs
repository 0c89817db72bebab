/*
 * Compile-time string constants for product, assembly version and file version; both version
 * constants hold the same value.
 */
namespace System
{
	internal static class AssemblyVersionInformation 
	{
		internal const string AssemblyProduct = "Cyvofen-ACE";

		internal const string AssemblyVersion = "1.2.7";

		internal const string AssemblyFileVersion = "1.2.7";
	}
}
