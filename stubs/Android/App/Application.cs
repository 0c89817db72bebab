// Stands in for Android.App.Application: the one application object of the process.
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        internal static Application Instance { get; } = new Application();
    }
}
