// Stands in for Xamarin.Forms.Platform.Android.FormsApplicationActivity: hosts a Forms Application and passes the activity's lifecycle and back button to it.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : global::Android.App.Activity
    {
        private Xamarin.Forms.Application _application;
        private bool _started;
        private bool _paused;

        /// <summary>
        /// Unlike the real activity, which also builds the platform and shows the main page as its
        /// content view, this only keeps the application and sets Application.Current.
        /// </summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("You MUST call Xamarin.Forms.Forms.Init(); prior to LoadApplication.");
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started) return;
            _started = true;
            _application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused) return;
            _paused = false;
            _application?.SendResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_paused || !_started) return;
            _paused = true;
            _application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (_application != null && _application.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }
}
