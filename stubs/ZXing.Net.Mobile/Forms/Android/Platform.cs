// Stands in for ZXing.Net.Mobile.Forms on Android: Platform.Init, which registers the scanner view's renderer; headless there is none to register.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
