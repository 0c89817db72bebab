namespace Ace.Common.FileSystem
{
	/// <summary>
	/// Location of a file on the file system.
	/// </summary>
	public enum StorageLocation
	{
		/// <summary>
		/// App resource version of the file. (Manifest's file)
		/// </summary>
		AppResource,

		/// <summary>
		/// Documents folder of the app's container.
		/// </summary>
		Documents,

		/// <summary>
		/// Cache folder of the app's container.
		/// </summary>
		Cache
	}
}
