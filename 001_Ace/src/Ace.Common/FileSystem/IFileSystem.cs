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

		/// <summary>
		/// Defaults to Documents, like OpenFile, so a file opened without a location is deleted
		/// from the same place.
		/// </summary>
		void DeleteFile(string filename, StorageLocation storageLocation = StorageLocation.Documents);

		/// <summary>
		/// Also defaults to Documents; pass the location used with OpenFile or the check looks
		/// elsewhere.
		/// </summary>
		bool FileExists(string filename, StorageLocation storageLocation = StorageLocation.Documents);

		/// <summary>
		/// Writes the data to the file in the documents folder.
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="data">Data.</param>
		/// <param name="overwrite">Replace the file if it exists (else an existing file is kept).</param>
		void SaveBinaryFile(string filename, byte[] data, bool overwrite);
	}
}
