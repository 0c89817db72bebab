// Stands in for ZXing.Net.Mobile's Android PermissionsHandler: the activity hands it the answers to permission requests; the headless scanner asks for none.
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
