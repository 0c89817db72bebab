// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init(activity, bundle) before an application is loaded.
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            IsInitialized = activity != null;
            Device.MainThread = System.Threading.SynchronizationContext.Current;
        }
    }
}
