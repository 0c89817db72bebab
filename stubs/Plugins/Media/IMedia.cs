// Stands in for Xam.Plugin.Media: Plugin.Media.Abstractions (IMedia, StoreCameraMediaOptions, PhotoSize, MediaFile).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize
    {
        Medium
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        /// <summary>
        /// This does nothing here, so GetStream still opens the file afterwards; the plugin's
        /// MediaFile throws ObjectDisposedException then.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
