// Stands in for FFImageLoading.Forms.Droid.CachedImageRenderer: Init registers the renderer; nothing is drawn headless.
namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
