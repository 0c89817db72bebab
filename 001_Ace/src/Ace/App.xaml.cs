/*
 * Boots the Prism application on a Unity container and routes its start-up, lifecycle and incoming
 * links. RegisterTypes pairs each navigable page with its view model and maps service interfaces
 * to implementations. OnInitialized then loads the embedded language files into the shared
 * language helper and navigates to the start page. The lifecycle overrides rebroadcast start,
 * sleep and resume as aggregator events, and HandleUrl sends "install" or "replace" links back to
 * the start page with a mode payload.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ace.Api;
using Ace.Api.Services;
using Ace.Ble.Manager;
using Ace.Ble.Operation.Gateway;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Common.Languages;
using Ace.Page;
using Ace.Page.Battery;
using Ace.Page.Check;
using Ace.Page.Common;
using Ace.Page.Gateway;
using Ace.Page.Gateway.Modem;
using Ace.Page.History;
using Ace.Page.Install;
using Ace.Page.Report;
using Ace.Page.Replace;
using Ace.Page.Settings;
using Ace.Page.Start;
using Ace.Payload;
using Ace.Payload.Common;
using Ace.ViewModel;
using Ace.ViewModel.Battery;
using Ace.ViewModel.Check;
using Ace.ViewModel.Common;
using Ace.ViewModel.Gateway;
using Ace.ViewModel.Gateway.Modem;
using Ace.ViewModel.History;
using Ace.ViewModel.Info;
using Ace.ViewModel.Install;
using Ace.ViewModel.Replace;
using Ace.ViewModel.Report;
using Ace.ViewModel.Start;
using Unity;
using Unity.Lifetime;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Prism.Events;
using Prism.Unity;
using Xamarin.Forms;

namespace Ace
{
	public partial class App : PrismApplication
	{
		/// <summary>
		/// Used to rebroadcast lifecycle changes; the null-conditional calls below skip publishing
		/// when it is null.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;

		public App(IPlatformInitializer initializer = null) : base(initializer)
		{
            // The constructor body runs after base(initializer), so this resolve happens only once
            // the base class constructor has finished.
            _eventAggregator = Container.Resolve<IEventAggregator>();
		}

		protected override async void OnStart()
		{
			// The event is published only after this await completes, so ApplicationStartedEvent
			// handlers see an initialized media plugin; being async void, OnStart returns to its
			// caller at this await.
			await CrossMedia.Current.Initialize();
	        base.OnStart();
            _eventAggregator?.GetEvent<ApplicationStartedEvent>().Publish();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Lets subscribers react to the app going to the background without depending on App.
            _eventAggregator?.GetEvent<OnApplicationPausedEvent>().Publish();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Counterpart of the paused event, published after the base resume handling.
            _eventAggregator?.GetEvent<OnApplicationResumedEvent>().Publish();
        }  

	    protected override void OnInitialized()
		{
			// Languages are loaded before the first navigation, so the helper holds them by the
			// time the start page is created; the leading slash makes the navigation absolute and
			// replaces the page stack.
			InitializeComponent();
			InitLanguages();
			NavigationService.NavigateAsync(string.Format("/{0}/{1}", nameof(BaseNavigationPage), nameof(StartPage)));
        }

		protected override void RegisterTypes()
		{
			//Navigation
			Container.RegisterTypeForNavigation<NavigationPage>();
            // The root navigation page is bound to MainViewModel, which carries no state.
            Container.RegisterTypeForNavigation<BaseNavigationPage, MainViewModel>();
            Container.RegisterTypeForNavigation<CompatibilityProblemPage>();
			Container.RegisterTypeForNavigation<ImageViewerPage, ImageViewerViewModel>();
            Container.RegisterTypeForNavigation<InfoPage, InfoViewModel>();
            // Registered under the key "StartPage" with an Android-specific page type, so Android
            // gets the Droid page while other platforms use the shared StartPage.
            Container.RegisterTypeForNavigationOnPlatform<StartPage, StartViewModel>("StartPage", typeof(global::Ace.Page.Start.Droid.StartPage));
			Container.RegisterTypeForNavigation<SettingsPage, SettingsViewModel>();

			Container.RegisterTypeForNavigation<HistoryTabbedPage>();
			Container.RegisterTypeForNavigation<InstallHistoryPage, InstallHistoryViewModel>();
			Container.RegisterTypeForNavigation<ReplaceHistoryPage, ReplaceHistoryViewModel>();

			Container.RegisterTypeForNavigation<PinCodePage, PinCodeViewModel>();

			Container.RegisterTypeForNavigation<BatteryDataPage, BatteryDataViewModel>();

			Container.RegisterTypeForNavigation<FindBatteryScanPage, FindBatteryScanQrViewModel>();
			// Same platform split as StartPage, keeping the default navigation name.
			Container.RegisterTypeForNavigationOnPlatform<BatteryListPage, BatteryListViewModel>(null, typeof(global::Ace.Page.Check.Android.BatteryListPage));

			Container.RegisterTypeForNavigation<ScanPage>();
			Container.RegisterTypeForNavigation<BatteryScanPage, BatteryScanQrViewModel>();
			Container.RegisterTypeForNavigation<GatewayScanPage, GatewayScanQrViewModel>();

			Container.RegisterTypeForNavigation<ModemConfigurationPage, ModemConfigurationViewModel>();
		    Container.RegisterTypeForNavigation<ModemStatusPage, ModemStatusViewModel>();
		    Container.RegisterTypeForNavigation<ConfigurationPage, ConfigurationViewModel>();


            //installing
            Container.RegisterTypeForNavigation<SiteSetupPage, SiteSetupViewModel>();
			Container.RegisterTypeForNavigation<PowerDomainsSetupPage, PowerDomainsSetupViewModel>();
			Container.RegisterTypeForNavigation<PowerDomainConfigurationPage, PowerDomainConfigurationViewModel>();
			Container.RegisterTypeForNavigation<GatewaySelectPage, GatewaySelectViewModel>();
			Container.RegisterTypeForNavigation<CabinetSetupPage, CabinetSetupViewModel>();
			Container.RegisterTypeForNavigation<InstallBatteriesPage, InstallBatteriesViewModel>();
			Container.RegisterTypeForNavigation<BatteryConfigurationPage, BatteryConfigurationViewModel>();
			Container.RegisterTypeForNavigation<PlaceTempSensorPage, PlaceTempSensorViewModel>();
			Container.RegisterTypeForNavigation<ElectricalSetupPage, ElectricalSetupViewModel>();
			Container.RegisterTypeForNavigation<VentilationTubesPage, VentilationTubesViewModel>();
			// Install and Replace each have a ConfigureGatewayViewModel and a FinalizeViewModel,
			// so the namespace is spelled out to bind the install flow's versions.
			Container.RegisterTypeForNavigation<InstallConfigureGatewayPage, global::Ace.ViewModel.Install.ConfigureGatewayViewModel>();
			Container.RegisterTypeForNavigation<PhotoSummaryPage, PhotoSummaryViewModel>();
			Container.RegisterTypeForNavigation<FinalizePage, global::Ace.ViewModel.Install.FinalizeViewModel>();

			//battery not working
			Container.RegisterTypeForNavigation<BatteryErrorPage, BatteryErrorViewModel>();

			//report charge
			Container.RegisterTypeForNavigation<ReportPage, ReportViewModel>();

			//replace
			Container.RegisterTypeForNavigation<GetReportPage, GetReportViewModel>();
			Container.RegisterTypeForNavigation<ConfigureReplacePage, ConfigureReplaceViewModel>();
			Container.RegisterTypeForNavigation<ReplaceBatteriesPage, ReplaceBatteriesViewModel>();
			// Fully qualified for the same reason, here selecting the replace flow's view models.
			Container.RegisterTypeForNavigation<ReplaceConfigureGatewayPage, global::Ace.ViewModel.Replace.ConfigureGatewayViewModel>();
			Container.RegisterTypeForNavigation<ReplaceFinalizePage, global::Ace.ViewModel.Replace.FinalizeViewModel>();
            Container.RegisterTypeForNavigation<ModemStatusPage, ModemStatusViewModel>();
            // Registrations without a lifetime manager make Unity build a new instance on every
            // resolve.
            Container.RegisterType<IHttpService, HttpService>();
			Container.RegisterType<IHttpServiceOption, ProductionHttpServiceOption>();
			Container.RegisterType<ICloudServiceOption, ProductionCloudServiceOption>();
			Container.RegisterType<ICloudService, CloudService>();
			Container.RegisterType<ISettingsService, SettingsService>();
            // The plugin singletons are registered as instances, so every resolve of their
            // interface returns the same Current object.
            Container.RegisterInstance(CrossDeviceInfo.Current);
            Container.RegisterInstance(CrossSettings.Current);
            Container.RegisterInstance(CrossConnectivity.Current);
            Container.RegisterType<IReportService, ReportService>();
            Container.RegisterType<ILogWriter, DebugLogWriter>();
            Container.RegisterType<IBattByteService, BattByteService> ();
            Container.RegisterType<IGatewayConfigurationFactory, GatewayConfigurationFactory>();
            Container.RegisterType<IDeviceManager, DeviceManager>();
			// A container-controlled lifetime keeps one shared helper, so the translations
			// InitLanguages loads into it are the ones every consumer sees.
			Container.RegisterType<ILanguageHelper, LanguageHelper>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDataService, DataService>();
        }

        public void HandleUrl(string path, string[] segments)
		{
			// Null, empty or blank paths are ignored.
			if (string.IsNullOrEmpty(path) || string.IsNullOrWhiteSpace(path))
			{
				return;
			}

			// Matching is case-insensitive, so "Install" and "INSTALL" both select install mode;
			// any other path does nothing.
			switch (path.ToLower())
			{
				case "install":
					HandleMode(Mode.Install, segments);
					break;
				case "replace":
					HandleMode(Mode.Replace, segments);
					break;
			}
		}

		private void HandleMode(Mode mode, string[] segments)
		{
			// The first segment is treated as the pin code and is null when there are no segments;
			// e.g. path "replace" with segments ["4711"] navigates with Mode.Replace and pin
			// "4711".
			var pinCode = GetSegment(segments, 0);
			var modeInfo = new ModeInfoPayload(mode, pinCode);
			NavigationService.NavigateAsync(string.Format("/{0}/{1}", nameof(BaseNavigationPage), nameof(StartPage)), modeInfo);
		}
        
        /// <summary>
        /// Returns null instead of throwing when segments is null or too short; e.g. index 0 on an
        /// empty array gives null, and on ["a","b"] gives "a".
        /// </summary>
        private static string GetSegment(string[] segments, int index)
        {
            string segment = null;
            if (segments != null && segments.Length > index)
            {
                segment = segments[index];
            }

            return segment;
        }

        private void InitLanguages()
        {
	        // The cast to the concrete class exposes Update; it throws InvalidCastException if
	        // ILanguageHelper is ever registered to another type.
	        var languageHelper = (LanguageHelper)Container.Resolve<ILanguageHelper>();
	        var assembly = typeof(App).GetTypeInfo().Assembly;

	        // Picks embedded resources whose names contain both the language folder prefix and the
	        // .json extension.
	        var names = assembly.GetManifestResourceNames().Where(x => x.Contains("Ace.Languages.") && x.Contains(".json"));

	        foreach (var name in names)
	        {
		        var stream = assembly.GetManifestResourceStream(name);
		        if (stream != null)
		        {
			        // The lazy group captures the text between the prefix and the extension as the
			        // culture code; e.g. "Ace.Languages.de.json" yields "de".
			        var match = Regex.Match(name, @"Ace.Languages.(.*?).json");
			        if (match.Success)
			        {
				        // Disposing the reader also disposes the resource stream.
				        using (var reader = new StreamReader(stream))
				        {
					        var text = reader.ReadToEnd();
					        var cultureCode = match.Groups[1].Value;
					        // Each file's whole JSON text is handed to the helper keyed by its
					        // culture code.
					        languageHelper.Update(cultureCode, text);
				        }
			        }
		        }
	        }

        }
    }
}
