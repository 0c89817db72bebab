/*
 * Drives the install step that writes the gateway configuration for the current cabinet, tracking
 * progress in ConfigureGatewayState and saving the whole report through the data service. On
 * arrival it reads either a setup payload, handed to UpdateData, or a gateway selection payload
 * from the selection page, which replaces the power domain's gateway serial number and MAC
 * address. WriteGateway subscribes to the configuration-complete event before opening the
 * configuration page. The event handler then either marks the cabinet configured, saves and
 * advances, or clears the flag and returns. NextStepNavigation moves to the next cabinet, the next
 * power domain or the photo summary. CanNavigate gates both commands and is cleared while each
 * navigation is awaited.
 */
using System;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Gateway;
using Ace.Payload.Install;
using Ace.ViewModel.Gateway;
using Xamarin.Forms;

namespace Ace.ViewModel.Install
{
    public class ConfigureGatewayViewModel : AceInstallViewModelBase, INavigationAware, IPageApperaingAware, IDestructible
    {
        private readonly IDataService _dataService;
        protected readonly ILanguageHelper LanguageHelper;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        /// <summary>
        /// Token for the application-paused subscription made in the constructor, kept so Destroy
        /// can dispose it.
        /// </summary>
        private readonly SubscriptionToken _subscription;
        /// <summary>
        /// Replaced on every WriteGateway call, so at most one configuration-complete handler from
        /// this view model is live; Destroy disposes and clears it.
        /// </summary>
        private SubscriptionToken _configurationSubscription;
        private ConfigureGatewayState _configureGatewayState;
        /// <summary>
        /// Set by the first appearance that starts an automatic write, so later appearances of the
        /// page do not start another one.
        /// </summary>
        private bool _firstShow;
        private string _gatewayMacAddress;
        private string _gatewaySerialNumber;

        public ConfigureGatewayViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IEventAggregator eventAggregator,
            IDataService dataService, ILanguageHelper languageHelper,
            ILogWriter logWriter) : base(AceViews.ConfigureGateway, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _eventAggregator = eventAggregator;
            _dataService = dataService;
            
            LanguageHelper = languageHelper;
            
            // Both commands are disabled whenever CanNavigate is false, which every async path
            // here sets while its navigation is awaited.
            SelectGatewayCommand = new DelegateCommand(SelectGateway).ObservesCanExecute(() => CanNavigate);
            WriteGatewayCommand = new DelegateCommand(WriteGateway).ObservesCanExecute(() => CanNavigate);

            _subscription = eventAggregator.GetEvent<OnApplicationPausedEvent>().Subscribe(OnApplicationPaused);
        }

        public DelegateCommand WriteGatewayCommand { get; }
        public DelegateCommand SelectGatewayCommand { get; }

        public ConfigureGatewayState ConfigureGatewayState
        {
            get
            {
                return _configureGatewayState;
            }

            set
            {
                SetProperty(ref _configureGatewayState, value);
            }
        }

        public string GatewayMacAddress
        {
            get
            {
                return _gatewayMacAddress;
            }

            set
            {
                SetProperty(ref _gatewayMacAddress, value);
            }
        }

        public string GatewaySerialNumber
        {
            get
            {
                return _gatewaySerialNumber;
            }

            set
            {
                SetProperty(ref _gatewaySerialNumber, value);
            }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var setupPayload = parameters.GetPayload<SetupPayload>();

            if (setupPayload != null)
            {
                UpdateData(setupPayload);

                // The gateway shown on the page comes from the power domain, so a cabinet in a
                // domain with a stored gateway starts with it filled in.
                GatewaySerialNumber = CurrentPowerDomain.GatewaySerialNumber;
                GatewayMacAddress = CurrentPowerDomain.GatewayMacAddress;

                if (!CurrentCabinet.GatewayConfigured)
                {
                    ConfigureGatewayState = ConfigureGatewayState.None;
                }
                else
                {
                    ConfigureGatewayState = ConfigureGatewayState.Complete;
                }

                // Overrides the state chosen above. If the cabinet has no battery that is both
                // installed and not added with a warning, the state is NotAvailable. For example,
                // two installed batteries that were both added with a warning give NotAvailable
                // even when GatewayConfigured is true.
                if (!CurrentCabinet.Batteries.Where(x => x.InstallStatus == InstallStatus.Installed && !x.AddedWithWarning).Any())
                {
                    ConfigureGatewayState = ConfigureGatewayState.NotAvailable;
                }

                // When the cabinet is already configured, Save also marks its installed batteries
                // as having a confirmed gateway connection.
                Save();
            }

            // Both payloads are checked independently, so one navigation can carry either or both.
            var gatewayPayload = parameters.GetPayload<GatewaySelectionPayload>();

            if (gatewayPayload != null)
            {
                GatewaySerialNumber = gatewayPayload.SerialNumber;
                GatewayMacAddress = gatewayPayload.MacAddress;

                // Choosing a different gateway invalidates the earlier configuration, so the
                // cabinet flag and the state are reset. Choosing the same serial number and MAC
                // address leaves them unchanged.
                if (CurrentPowerDomain.GatewayMacAddress != GatewayMacAddress ||
                    CurrentPowerDomain.GatewaySerialNumber != GatewaySerialNumber)
                {
                    CurrentCabinet.GatewayConfigured = false;
                    ConfigureGatewayState = ConfigureGatewayState.None;
                }

                CurrentPowerDomain.GatewayMacAddress = GatewayMacAddress;
                CurrentPowerDomain.GatewaySerialNumber = GatewaySerialNumber;

                Save();
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnPageAppearing()
        {
            // Starts the write automatically the first time the page appears for an unconfigured
            // cabinet. WriteGateway returns at once if the power domain has no gateway MAC address
            // or serial number yet.
            if (!_firstShow && !CurrentCabinet.GatewayConfigured)
            {
                _firstShow = true;
                WriteGateway();
            }
        }

        public void OnPageDisappearing()
        {
        }

        public void Save()
        {
            // Only a configured cabinet confirms its batteries, and every installed battery is
            // confirmed, including those added with a warning. The report is saved in either case.
            if (CurrentCabinet.GatewayConfigured)
            {
                foreach (var battery in CurrentCabinet.Batteries.Where(x => x.InstallStatus == InstallStatus.Installed))
                {
                    battery.ConfirmedGatewayConnection = true;
                }
            }

            _dataService.Save(CurrentReport);
        }

        /// <summary>
        /// Also called from the configuration-success handler after the configuration page has been
        /// closed.
        /// </summary>
        protected override async void NextStepNavigation()
        {
            CanNavigate = false;

            // Leaving without a configured gateway needs the user's confirmation. Cancelling
            // re-enables navigation and stays on this page.
            if (!CurrentCabinet.GatewayConfigured)
            {
                //Gateway is not configured.
                var result = await _pageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.ConfigureGateway.WarningTitle),
                    LanguageHelper.Get(LanguageKeys.ConfigureGateway.WarningText),
                    LanguageHelper.Get(LanguageKeys.General.Continue), LanguageHelper.Get(LanguageKeys.General.Cancel));
                if (!result)
                {
                    CanNavigate = true;
                    return;
                }
            }

            var currentSetupData = GetSetupPayload(1);

            //Not all cabinets are full, not cabinet is current.
            var index = CurrentPowerDomain.Cabinets.FindIndex(x => x.Id == CurrentCabinet.Id) + 1;
            // The index is one past the current cabinet's position. For example, the second of
            // three cabinets gives 2, which is in range, so the third cabinet is set up next.
            if (index < CurrentPowerDomain.Cabinets.Count)
            {
                currentSetupData.Cabinet = CurrentPowerDomain.Cabinets[index];
                await _navigationService.NavigateAsync("CabinetSetupPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            //Not all power domains are full, go back to the list.
            var powerDomainIndex = CurrentSite.PowerDomains.FindIndex(x => x.Id == CurrentPowerDomain.Id) + 1;
            // After the last cabinet, the next power domain is opened with the cabinet cleared
            // from the payload.
            if (powerDomainIndex < CurrentSite.PowerDomains.Count)
            {
                currentSetupData.Cabinet = null;
                currentSetupData.PowerDomain = CurrentSite.PowerDomains[powerDomainIndex];
                await _navigationService.NavigateAsync("PowerDomainConfigurationPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            // Reached only after the last cabinet of the last power domain.
            await _navigationService.NavigateAsync("PhotoSummaryPage", currentSetupData);
            CanNavigate = true;
        }

        private async void SelectGateway()
        {
            CanNavigate = false;
            // The current identifiers go to the selection page, and the choice comes back through
            // OnNavigatingTo as a GatewaySelectionPayload.
            var payload = new GatewaySelectionPayload(GatewaySerialNumber, GatewayMacAddress);
            await _navigationService.NavigateAsync("BaseNavigationPage/GatewaySelectPage", payload, true);
            CanNavigate = true;
        }

        public async void WriteGateway()
        {
            // Checks the identifiers stored on the power domain, not the view-model properties.
            if (string.IsNullOrEmpty(CurrentPowerDomain.GatewayMacAddress) || 
                string.IsNullOrEmpty(CurrentPowerDomain.GatewaySerialNumber))
            {
                return;
            }

            CanNavigate = false;

            // Batteries added with a warning are left out of the list sent for configuration.
            var batteries = CurrentCabinet.Batteries.Where(x => !x.AddedWithWarning)
                .ToList();

            // At least one remaining battery must be installed; otherwise an error is shown and
            // navigation is re-enabled.
            if (!batteries.Any(x => x.InstallStatus == InstallStatus.Installed))
            {
                await _pageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.ConfigureGateway.CabinetErrorTitle),
                    LanguageHelper.Get(LanguageKeys.ConfigureGateway.CabinetErrorBody),
                    LanguageHelper.Get(LanguageKeys.General.Ok));

                CanNavigate = true;
                return;
            }

            // Disposing the previous handler stops repeated writes from reacting more than once to
            // a single completion event.
            _configurationSubscription?.Dispose();
            _configurationSubscription = _eventAggregator.GetEvent<ConfigurationCompleteEvent>()
                .Subscribe(tuple =>
                {
                    LogWriter?.Log("Configuration Complete");
                    // Item1 carries the success flag of the configuration.
                    if (tuple.Item1)
                    {
                        LogWriter?.Log("Configuration Success");
                        // The flag is set before Save so that Save marks the installed batteries
                        // as confirmed.
                        CurrentCabinet.GatewayConfigured = true;
                        Save();
                        ConfigureGatewayState = ConfigureGatewayState.Complete;

                        // Navigation is posted to the main thread. It first closes the
                        // configuration page, then runs the normal next-step routing.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await _navigationService.GoBackAsync(null, true);
                            NextStepNavigation();
                        });
                    }
                    else
                    {
                        LogWriter?.Log("Configuration Failed");
                        // On failure the flag is cleared but not saved. The configuration page is
                        // closed and navigation re-enabled so the user can try again.
                        CurrentCabinet.GatewayConfigured = false;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            CanNavigate = false;
                            await _navigationService.GoBackAsync(null, true);
                            CanNavigate = true;
                        });
                    }
                });

            // The clear flag is true only for the first cabinet of the power domain in an Install
            // report.
            var clearConfig = CurrentCabinet == CurrentPowerDomain.Cabinets.First() &&
                            CurrentSite.ReportType == ReportType.Install;

            var payload = new GatewayConfigurationPayload(CurrentPowerDomain.GatewayMacAddress,
                CurrentPowerDomain.GatewaySerialNumber, CurrentCabinet.BatteriesPerShelf, CurrentCabinet.Shelves,
                clearConfig,
                CurrentCabinet.BatteriesPerString, CurrentCabinet.Strings)
            {
                Batteries = batteries
            };

            // CanNavigate is restored once this call returns. The configured state itself is set
            // only by the event handler above.
            await _navigationService.NavigateAsync("ConfigurationPage", payload, true);

            CanNavigate = true;
        }

        private void OnApplicationPaused()
        {
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentPowerDomain);
        }

        /// <summary>
        /// Disposes both subscriptions. The configuration token is also nulled, so a later Destroy
        /// or WriteGateway does not dispose it twice.
        /// </summary>
        public void Destroy()
        {
            _subscription?.Dispose();
            _configurationSubscription?.Dispose();
            _configurationSubscription = null;
        }
    }
}
