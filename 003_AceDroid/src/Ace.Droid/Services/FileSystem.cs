/*
 * Maps a file name and a StorageLocation to a path and does file I/O there: Documents, the
 * default, resolve under the personal folder, Cache under its "cache" subfolder, and AppResource
 * under the app domain's base directory. OpenFile picks how to open by FileMode, while
 * SaveBinaryFile, DeleteFile and FileExists all build their paths through GetPath. Unknown
 * FileMode or StorageLocation values fall to the default branches, read-only and Documents.
 */
using System;
using System.IO;
using Ace.Common.FileSystem;
using FileMode = Ace.Common.FileSystem.FileMode;

namespace Ace.Droid.Services
{
    /// <summary>
    /// The app's files: documents in the app's personal folder, a cache folder beside them, and read-only
    /// resources shipped with the app.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public Stream OpenFile(string filename, StorageLocation storageLocation = StorageLocation.Documents,
            FileMode fileMode = FileMode.Read)
        {
            var path = GetPath(filename, storageLocation);
            switch (fileMode)
            {
                case FileMode.Write:
                    // Opens an existing file for read/write without truncating, so a missing file
                    // throws and old bytes past the new end remain.
                    return File.Open(path, System.IO.FileMode.Open, FileAccess.ReadWrite);
                case FileMode.CreateNew:
                    // Missing folders are created first; FileMode.Create then truncates an
                    // existing file rather than rejecting it.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    return File.Open(path, System.IO.FileMode.Create, FileAccess.ReadWrite);
                default:
                    return File.OpenRead(path);
            }
        }

        public void SaveBinaryFile(string filename, byte[] data, bool overwrite)
        {
            var path = GetPath(filename, StorageLocation.Documents);
            // With overwrite false an existing file is left untouched and the call returns
            // silently; this method always writes to Documents.
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }

        public void DeleteFile(string filename, StorageLocation storageLocation = StorageLocation.Documents)
        {
            var path = GetPath(filename, storageLocation);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public bool FileExists(string filename, StorageLocation storageLocation = StorageLocation.Documents)
        {
            return File.Exists(GetPath(filename, storageLocation));
        }

        private static string GetPath(string filename, StorageLocation storageLocation)
        {
            switch (storageLocation)
            {
                case StorageLocation.AppResource:
                    return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
                case StorageLocation.Cache:
                    return Path.Combine(DataFolder, "cache", filename);
                default:
                    return Path.Combine(DataFolder, filename);
            }
        }

        private static string DataFolder => System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
    }
}
