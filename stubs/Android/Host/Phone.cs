// Stands in for the Android system's part: gives the app its folder (ACE_DATA) and its main thread, starts an activity with an intent and runs its lifecycle.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public sealed class Phone
    {
        private readonly MainThread _mainThread = new MainThread();

        private Phone(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }

        public Xamarin.Forms.Application Application => Xamarin.Forms.Application.Current;

        // the app's own folder, which the app sees as its personal folder: ACE_DATA, else <local data>/Ace
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("ACE_DATA");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Ace")
                    : Path.GetFullPath(folder);
            }
        }

        // the launcher (no link) or a link with the activity's data scheme starts the activity: create, start, resume
        public static Phone Start<TActivity>(string link = null) where TActivity : Activity, new()
        {
            var folder = DataFolder;
            Directory.CreateDirectory(folder);
            // .NET on Linux answers the personal folder (SpecialFolder.Personal) from XDG_DOCUMENTS_DIR
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);

            var activity = new TActivity { Intent = NewIntent(link) };
            var phone = new Phone(activity);
            phone.Touch(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            return phone;
        }

        // the hardware back button; false when it closed the activity
        public bool Back()
        {
            Touch(Activity.OnBackPressed);
            if (!Activity.IsFinishing) return true;
            Close();
            return false;
        }

        public void Close() => Touch(() =>
        {
            Activity.PerformPause();
            Activity.PerformDestroy();
        });

        // runs what the user did on the main thread; an exception that escapes goes to AndroidEnvironment (else the app would crash)
        public void Touch(Action action)
        {
            try
            {
                OnMainThread(action);
            }
            catch (Exception e) when (Runtime.AndroidEnvironment.Raise(e))
            {
            }
        }

        // runs an action on the main thread and waits for it
        public void OnMainThread(Action action) => _mainThread.Send(_ => action(), null);

        private static Intent NewIntent(string link)
            => string.IsNullOrEmpty(link) ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Net.Uri.Parse(link));

        // the app's main (UI) thread: runs the lifecycle, the touches and what is posted to it, as Android's looper does
        private sealed class MainThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            private readonly Thread _thread;

            public MainThread()
            {
                _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                _thread.Start();
            }

            private void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        work();
                    }
                    catch (Exception e) when (!Runtime.AndroidEnvironment.Raise(e))
                    {
                        Console.Error.WriteLine("[crash] " + e);
                    }
                }
            }

            public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == _thread)
                {
                    d(state);
                    return;
                }
                ExceptionDispatchInfo error = null;
                using (var done = new ManualResetEventSlim())
                {
                    _queue.Add(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
