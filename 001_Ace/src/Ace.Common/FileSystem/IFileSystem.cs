using System.IO;

namespace Ace.Common.FileSystem
{
	/// <summary>
	/// Handles interaction with the file system.
	/// </summary>
	public interface IFileSystem
	{
		/// <summary>
		/// Opens the file at the specified location and with the specified mode.
		/// </summary>
		/// <returns>Stream with the file's contents.</returns>
		/// <param name="filename">Filename.</param>
		/// <param name="storageLocation">Storage location.</param>
		/// <param name="fileMode">File mode.</param>
		Stream OpenFile(
			string filename, StorageLocation storageLocation = StorageLocation.Documents,
			FileMode fileMode = FileMode.Read);

		void DeleteFile(string filename, StorageLocation storageLocation = StorageLocation.Documents);

		bool FileExists(string filename, StorageLocation storageLocation = StorageLocation.Documents);
	}
}
