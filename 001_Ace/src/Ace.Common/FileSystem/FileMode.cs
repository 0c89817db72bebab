namespace Ace.Common.FileSystem
{
	/// <summary>
	/// Mode for opening a file.
	/// </summary>
	public enum FileMode
	{
		/// <summary>
		/// Open an existing file for read.
		/// </summary>
		Read,

		/// <summary>
		/// Open an existing file for read/write.
		/// </summary>
		Write,

		/// <summary>
		/// Create a new file and open it for read/write.
		/// </summary>
		CreateNew
	}
}
