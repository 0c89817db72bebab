/*
 * Maps a photo Guid to the file "{guid}.jpg" in Documents storage and opens it through the
 * IFileSystem found via DependencyService. Both getters return null when no such service is
 * registered.
 */
using System;
using System.IO;
using Ace.Common.FileSystem;
using Xamarin.Forms;
using FileMode = Ace.Common.FileSystem.FileMode;

namespace Ace.Common
{
    public static class ImageHelper
    {
        public static string PhotoLocalFilename(this Guid pictureId)
        {
            return $"{pictureId}.jpg";
        }

        public static ImageSource GetPhotoImageSource(Guid id)
        {
            var fileSystem = DependencyService.Get<IFileSystem>();
            if (fileSystem == null)
                return null;

            // The file is opened inside the factory each time the image asks for a stream, not
            // when this method runs.
            return ImageSource.FromStream(() =>
            {
                return fileSystem.OpenFile(PhotoLocalFilename(id), StorageLocation.Documents, FileMode.Read);
            });
        }

        public static Stream GetPhotoStream(Guid id)
        {
            return DependencyService.Get<IFileSystem>()?.OpenFile(PhotoLocalFilename(id), StorageLocation.Documents,
                FileMode.Read);
        }
    }
}
