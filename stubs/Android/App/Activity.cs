// Stands in for Android.App.Activity / Android.Content.Context: the intent it was started with and its lifecycle callbacks.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
    }
}

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Application Application => Application.Instance;

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// This stub only sets IsFinishing; on Android, finishing also makes the system pause and
        /// destroy the activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        // the system (here Android.Host.Phone) drives the lifecycle through these
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformDestroy() => OnDestroy();
    }
}
