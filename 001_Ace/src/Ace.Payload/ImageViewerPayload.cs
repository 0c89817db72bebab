/*
 * Navigation payload naming an image to show and saying whether that image is a local resource.
 */
namespace Ace.Payload
{
    public class ImageViewerPayload : Payload
    {
        public ImageViewerPayload(string imageName)
        {
            ImageName = imageName;
        }

        public ImageViewerPayload(bool isLocalResource, string imageName) : this(imageName)
        {
            IsLocalResource = isLocalResource;
        }

        /// <summary>
        /// The showPhoto flag is inverted before chaining: true gives IsLocalResource false, and
        /// false gives IsLocalResource true.
        /// </summary>
        public ImageViewerPayload(string filename, bool showPhoto) : this(!showPhoto, filename)
        {
        }

        public bool IsLocalResource { get; }

        public string ImageName { get; }
    }
}
