// Stands in for HockeySDK.Xamarin (HockeyApp.Android CrashManager/UpdateManager, Metrics.MetricsManager): there is no HockeyApp service, crashes are written to stderr.
using System;
using Android.Content;

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        private static bool _registered;

        public static void Register(Context context, string appId)
        {
            if (_registered) return;
            _registered = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.Error.WriteLine("[crash " + appId + "] " + e.ExceptionObject);
        }
    }

    public static class UpdateManager
    {
        // nothing was registered for update checks (MainActivity.CheckForUpdates is empty)
        public static void Unregister()
        {
        }
    }
}

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        // no metrics service: the session is not reported anywhere
        public static void Register(global::Android.App.Application application, string appId)
        {
        }
    }
}
