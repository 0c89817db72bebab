/*
 * Captures one photo through the media plugin and writes it to a file with the shared file-system
 * service. The result is true only when a photo was taken and saved; it is false when the camera
 * is unavailable, when the capture returns no file, or when any step throws.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Ace.Api
{
    public class CameraService
    {
        public async Task<bool> TakePicture(string filePath)
        {
            try {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) {
                    return false;
                }

                using var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions {
                    PhotoSize = PhotoSize.Medium,
                    CompressionQuality = 80
                });

                if (file == null) {
                    return false;
                }

                using var stream = file.GetStream();
                var data = ReadFully(stream);

                AceApi.Instance.FileSystemService.SaveBinaryFile(filePath, data, true);

                return true;
            }
            catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// Copies the stream into memory in 16 KB chunks until Read returns 0, so a stream whose
        /// length is unknown still comes back as a single array.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream()) {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
