/*
 * Android start-up activity for the app. OnCreate sets up image loading, custom controls, crash
 * and metrics reporting, Xamarin.Forms and barcode scanning, then loads the shared App built with
 * a PlatformInitializer. Links with the aceonsite scheme can arrive at launch through Intent.Data
 * or, under SingleTop, through OnNewIntent, and both routes pass the host and path segments to
 * App.HandleUrl. PlatformInitializer registers Android Bluetooth managers as container-held
 * singletons and one SQLite connection in the Unity container.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ace.Api.Services;
using Ace.Common.FileSystem;
using Ace.Droid.Common;
using Ace.Droid.Services;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using FFImageLoading.Forms.Droid;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Prism.Unity;
using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms.Android;
using Platform = Xamarin.Forms.Platform.Android.FormsApplicationActivity;

namespace Ace.Droid
{
    /// <summary>
    /// Listing screen size and orientation changes makes the activity handle rotation itself
    /// instead of being recreated. The intent filter lets a browser open aceonsite links here.
    /// </summary>
    [Activity(
     Icon = "@drawable/icon",
     MainLauncher = true,
     ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
     Theme = "@style/Theme.Example",
     ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
     LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    DataScheme = "aceonsite",
    Categories = new[] { Android.Content.Intent.CategoryBrowsable, Android.Content.Intent.CategoryDefault })]
    public class MainActivity : Platform
    {
        // Set in OnCreate before the launch link is handled, so HandleUri can route links to the
        // loaded app.
        private App _aceApp;

        public const string HockeyappAppid = "YOUR_HOCKEYAPP_APP_ID";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            CachedImageRenderer.Init();
            base.OnCreate(savedInstanceState);

            Shortstop.Droid.CustomControls.Init();

            // Register your app with HockeyApp and initialize the Metrics Manager during app start up.
            CrashManager.Register(this, HockeyappAppid);
            MetricsManager.Register(Application, HockeyappAppid);

            // Forms must be initialized before LoadApplication receives the App built further
            // down.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // Shared code can then get the Android IFileSystem through DependencyService.
            Xamarin.Forms.DependencyService.Register<IFileSystem, FileSystem>();

            // Handlers are attached for managed, unobserved-task and Android-raised exceptions.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;

            // The PlatformInitializer carries the Android type registrations into App.
            _aceApp = new App(new PlatformInitializer());
            LoadApplication(_aceApp);

            CheckForUpdates();

            // On a normal launcher start Data is null and no link is handled.
            var uri = Intent.Data;
            if (uri != null)
            {
                HandleUri(uri);
            }
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
        }

        private void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        // Because the launch mode is SingleTop, a link opened while this activity is on top
        // arrives here rather than creating a new instance.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var uri = intent.Data;
            if (uri != null)
            {
                HandleUri(uri);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Passes the results to ZXing's PermissionsHandler so its pending permission requests
            // can complete.
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Runs on both pause and destroy, so a finishing activity unregisters twice.
            UnregisterManagers();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterManagers();
        }

        private void CheckForUpdates()
        {
        }

        private void UnregisterManagers()
        {
            UpdateManager.Unregister();
        }

        private void HandleUri(Android.Net.Uri uri)
        {
            var path = uri.Host;
            var paths = uri.PathSegments;
            _aceApp.HandleUrl(path, paths.ToArray());
        }
    }

    public class PlatformInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IUnityContainer container)
        {
            try
            {
                var folderDownload = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                container.RegisterType<IAppInfo, AppInfo>();

                container.RegisterType<ReactiveBluetooth.Core.Central.ICentralManager, ReactiveBluetooth.Android.Central.CentralManager>(
                   new ContainerControlledLifetimeManager());

                // Both constructor arguments are set to null, which tells Unity which constructor
                // to use.
                container.RegisterType<ReactiveBluetooth.Core.Peripheral.IPeripheralManager, ReactiveBluetooth.Android.Peripheral.PeripheralManager>(
                   new ContainerControlledLifetimeManager(),
                   new InjectionConstructor(new InjectionParameter<ReactiveBluetooth.Android.Peripheral.GattServer.IServerCallback>(null),
                   new InjectionParameter<ReactiveBluetooth.Core.Peripheral.IBluetoothAbstractFactory>(null)));

                var path = Path.Combine(folderDownload, "ace_new.db");
                // The true argument stores DateTime values as ticks. The registered instance is
                // the one connection every resolver shares.
                var sqLiteConnection = new SQLite.SQLiteConnection(path, true);
                container.RegisterInstance(sqLiteConnection);
            }
            catch(Exception ex)
            {
                // Any failure ends registration at that step without rethrowing, so the
                // registrations after it are not made.
                var mes = ex.Message;
            }
        }
    }
}
