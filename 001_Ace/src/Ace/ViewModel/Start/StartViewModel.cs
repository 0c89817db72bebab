/*
 * Drives the start screen: its commands open the install, replace, modem configuration, check,
 * history and settings flows, and each is enabled only while CanNavigate is true. Install, replace
 * and modem configuration first go through DisplayLogin, which opens the PIN page modally, or
 * handles an offline device directly. When the app navigates back here with a ModeInfoPayload,
 * OnNavigatedTo either opens the chosen flow or parks a payload that carries a PIN code;
 * OnPageAppearing then re-runs the login with that PIN. Bluetooth manager states from the service
 * are cached through subscriptions and read by DisplayWarnings when the page appears or the app
 * resumes. Destroy releases those subscriptions.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Ble.Services;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Common;
using Ace.Payload.Gateway;
using Ace.Payload.Gateway.Modem;
using Plugin.Connectivity.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using ReactiveBluetooth.Core;

namespace Ace.ViewModel.Start
{
    public class StartViewModel : AceViewModelBase, INavigationAware, INavigatedAware, INavigatingAware, IPageApperaingAware, IDestructible
    {
        private readonly IConnectivity _connectivity;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILanguageHelper _languageHelper;
        private readonly IDisposable _peripheralDisposable;
        private readonly IDisposable _centralDisposable;
        /// <summary>
        /// Set on the first DisplayWarnings pass that reaches the support checks, so the
        /// unsupported and partial support alerts appear at most once per view model.
        /// </summary>
        private bool _bleWarningDisplayed;
        /// <summary>
        /// Latest states pushed by the Bluetooth service; until the first notification arrives they
        /// hold the enum's default value.
        /// </summary>
        private ManagerState _latestCentralManagerState;
        private ManagerState _latestPeripheralManagerState;
        /// <summary>
        /// A payload that came back with a PIN code, kept until the page appears again and then
        /// consumed by OnPageAppearing.
        /// </summary>
        private ModeInfoPayload _infoPayload;
        /// <summary>
        /// True while the compatibility page is on the navigation stack, so DisplayWarnings pushes
        /// it only once and pops it when the central state leaves Unauthorized.
        /// </summary>
        private bool _compatWarningDisplayed;
        private readonly SubscriptionToken _applicationResumedSubscriptionToken;

        public StartViewModel(INavigationService navigationService, IConnectivity connectivity, IPageDialogService pageDialogService, IBattByteService battByteService, IEventAggregator eventAggregator, ILanguageHelper languageHelper, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _connectivity = connectivity;
            _pageDialogService = pageDialogService;
            _languageHelper = languageHelper;

            // ObservesCanExecute re-evaluates each command whenever CanNavigate changes, so all
            // six buttons are disabled together while a navigation is in progress.
            InstallCommand = new DelegateCommand(() => DisplayLogin(Mode.Install))
                .ObservesCanExecute(() => CanNavigate);

            ReplaceCommand = new DelegateCommand(() => DisplayLogin(Mode.Replace))
                .ObservesCanExecute(() => CanNavigate);

            ConfigureModemCommand = new DelegateCommand(() => DisplayLogin(Mode.ConfigureModem))
                .ObservesCanExecute(() => CanNavigate);

            CheckCommand = new DelegateCommand(DisplayCheck)
                .ObservesCanExecute(() => CanNavigate);

            HistoryCommand = new DelegateCommand(DisplayHistory)
                .ObservesCanExecute(() => CanNavigate);

            SettingsCommand = new DelegateCommand(DisplaySettings)
                .ObservesCanExecute(() => CanNavigate);

            // The handlers only record the state; no warning is shown here, since DisplayWarnings
            // reads these values later when the page appears or the app resumes.
            _centralDisposable = battByteService.CentralStateChanged.Subscribe(state => _latestCentralManagerState = state);
            _peripheralDisposable = battByteService.PeripheralStateChanged.Subscribe(state => _latestPeripheralManagerState = state);
            _applicationResumedSubscriptionToken = eventAggregator.GetEvent<OnApplicationResumedEvent>().Subscribe(OnApplicationResumed);
        }

        public ICommand InstallCommand { get; }

        public ICommand CheckCommand { get; }

        public ICommand HistoryCommand { get; }

        public ICommand SettingsCommand { get; }

        public ICommand ReplaceCommand { get; }

        public ICommand ConfigureModemCommand { get; }

        private void DisplaySettings()
        {
            NavigateTask("NavigationPage/SettingsPage", true);
        }

        private void DisplayHistory()
        {
            NavigateTask("HistoryTabbedPage");
        }

        private void DisplayCheck()
        {
            NavigateTask("BatteryListPage");
        }

        /// <summary>
        /// Builds the payload for the modem configuration page from whichever selection came back
        /// in the navigation parameters; with neither present, both values stay null.
        /// </summary>
        private async void DisplayConfigureModem(NavigationParameters parameters)
        {
            CanNavigate = false;

            var configurationPayload = new ConfigurationPayload(null, null);
            var gatewaySelectionPayload = parameters.GetPayload<GatewaySelectionPayload>();
            if (gatewaySelectionPayload != null)
            {
                configurationPayload = new ConfigurationPayload(gatewaySelectionPayload.MacAddress,
                    gatewaySelectionPayload.SerialNumber);
            }

            // Checked after the gateway selection, so a scan result wins: if both payloads are
            // present, the scan's MAC address and serial number are the ones used.
            var scanPayload = parameters.GetPayload<ScanPayload>();
            if (scanPayload != null)
            {
                configurationPayload = new ConfigurationPayload(scanPayload.MacAddress,
                    scanPayload.SerialNumber);
            }

           await ViewModemConfigPage(configurationPayload);

            CanNavigate = true;
        }

        private async Task ViewModemConfigPage(ConfigurationPayload payload)
        {
            // A navigation failure is logged and swallowed, so the caller still re-enables
            // CanNavigate afterwards.
            try
            {
                await NavigationService.NavigateAsync("ModemConfigurationPage", payload);
            }
            catch (Exception e)
            {
                LogWriter?.Log("Navigation to the modem configuration failed", e);
            }
        }

        private void DisplayInstall(ModeInfoPayload infoPayload)
        {
            CanNavigate = false;
            NavigationService.NavigateAsync("SiteSetupPage", infoPayload);
            CanNavigate = true;
        }

        private void DisplayReplace(ModeInfoPayload infoPayload)
        {
            CanNavigate = false;
            NavigationService.NavigateAsync("ConfigureReplacePage", infoPayload);
            CanNavigate = true;
        }

        /// <summary>
        /// Called first without a PIN from the commands, then again with the PIN from
        /// OnPageAppearing once the PIN page has returned one.
        /// </summary>
        private async void DisplayLogin(Mode mode, string pinCode = null)
        {
            CanNavigate = false;
            // Offline handling depends on the mode: replace and modem configuration stop with an
            // alert, while install skips the PIN page and opens site setup directly.
            if (!_connectivity.IsConnected)
            {
                if (mode == Mode.Replace)
                {
                    await _pageDialogService.DisplayAlertAsync(
                        _languageHelper.Get(LanguageKeys.Start.NotConnected),
                        _languageHelper.Get(LanguageKeys.Start.NotConnectedReplaceText),
                        _languageHelper.Get(LanguageKeys.General.Ok));
                    CanNavigate = true;
                    return;
                }

                if (mode == Mode.Install)
                {
                    DisplayInstall(new ModeInfoPayload
                    {
                        Mode = mode
                    });
                    // DisplayInstall re-enables CanNavigate itself, so this path returns without
                    // doing so.
                    return;
                }

                if (mode == Mode.ConfigureModem)
                {
                    await _pageDialogService.DisplayAlertAsync(
                        _languageHelper.Get(LanguageKeys.Start.NotConnected),
                        _languageHelper.Get(LanguageKeys.Start.NotConnectedReplaceText),
                        _languageHelper.Get(LanguageKeys.General.Ok));
                    CanNavigate = true;
                    return;
                }
            }

            // Opened modally; the PIN page is expected to come back with a ModeInfoPayload, which
            // OnNavigatedTo then handles.
            await NavigationService.NavigateAsync("NavigationPage/PinCodePage",
                new PinCodePayload(mode, pinCode), true);

            CanNavigate = true;
        }

        private void NavigateTask(string page, bool? modal = false)
        {
            CanNavigate = false;
            NavigationService.NavigateAsync(page, null, modal);
            CanNavigate = true;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        /// <summary>
        /// Parameters without a ModeInfoPayload, such as plain back navigation, are ignored.
        /// </summary>
        public void OnNavigatedTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<ModeInfoPayload>();
            if (payload == null)
            {
                return;
            }

            // A payload with a PIN code is not acted on here; it is stored so that OnPageAppearing
            // can run DisplayLogin again with that PIN.
            if (payload.PinCode != null)
            {
                _infoPayload = payload;
                return;
            }

            switch (payload.Mode)
            {
                // Report mode starts no flow from this page.
                case Mode.Report:
                    return;
                case Mode.Install:
                    DisplayInstall(payload);
                    return;
                case Mode.Replace:
                    DisplayReplace(payload);
                    return;
                case Mode.ConfigureModem:
                    // Receives the whole parameter set rather than the payload, because the
                    // gateway or scan selection travels as separate payloads.
                    DisplayConfigureModem(parameters);
                    return;
                default:
                    // Any Mode value without a case here, including a future addition to the enum,
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnPageAppearing()
        {
            // A parked payload takes priority over warnings: it is cleared before DisplayLogin so
            // it is used exactly once, and warnings are skipped for that appearance.
            if (_infoPayload != null)
            {
                var payload = _infoPayload;
                _infoPayload = null;
                DisplayLogin(payload.Mode, payload.PinCode);
                return;
            }

            DisplayWarnings();
        }

        public void OnPageDisappearing()
        {
        }

        /// <summary>
        /// Disposes all three subscriptions; the null checks guard against a constructor that threw
        /// before assigning them.
        /// </summary>
        public void Destroy()
        {
            _centralDisposable?.Dispose();
            _peripheralDisposable?.Dispose();
            _applicationResumedSubscriptionToken?.Dispose();
        }

        private void OnApplicationResumed()
        {
            DisplayWarnings();
        }

        /// <summary>
        /// Runs on page appearance and on app resume; the order matters because an unauthorized
        /// central manager blocks every other warning.
        /// </summary>
        private async void DisplayWarnings()
        {
            if (_latestCentralManagerState == ManagerState.Unauthorized)
            {
                if (!_compatWarningDisplayed)
                {
                    _compatWarningDisplayed = true;
                    CanNavigate = false;
                    // Pushed modally, which is why the recovery path below pops it with
                    // GoBackAsync using the modal flag.
                    await NavigationService.NavigateAsync("CompatibilityProblemPage", null, true);
                    CanNavigate = true;
                }

                return;
            }

            // Reached only when the state is no longer Unauthorized, so the compatibility page
            // that was pushed earlier is closed automatically.
            if (_compatWarningDisplayed)
            {
                _compatWarningDisplayed = false;
                CanNavigate = false;
                await NavigationService.GoBackAsync(null, true, false);
                CanNavigate = true;
            }

            // Not gated by _bleWarningDisplayed, so this alert repeats on every appearance or
            // resume while Bluetooth stays off.
            if (_latestCentralManagerState == ManagerState.PoweredOff)
            {
                await _pageDialogService.DisplayAlertAsync(
                    _languageHelper.Get(LanguageKeys.Bluetooth.OffTitle),
                    _languageHelper.Get(LanguageKeys.Bluetooth.OffText),
                    _languageHelper.Get(LanguageKeys.General.Ok));
                return;
            }

            // The flag is set before the alerts are shown, so a second call arriving during an
            // alert does not show them again.
            if (_bleWarningDisplayed) return;
            _bleWarningDisplayed = true;

            if (_latestPeripheralManagerState == ManagerState.Unsupported)
            {
                await _pageDialogService.DisplayAlertAsync(
                    _languageHelper.Get(LanguageKeys.Bluetooth.UnSupportedTitle),
                    _languageHelper.Get(LanguageKeys.Bluetooth.UnSupportedText),
                    _languageHelper.Get(LanguageKeys.General.Ok));
            }

            // Either manager reporting partial support triggers this alert, and it can follow the
            // unsupported alert in the same pass.
            if (_latestPeripheralManagerState == ManagerState.PartiallySupported ||
                _latestCentralManagerState == ManagerState.PartiallySupported)
            {
                await _pageDialogService.DisplayAlertAsync(
                    _languageHelper.Get(LanguageKeys.Bluetooth.PartialSupportTitle),
                    _languageHelper.Get(LanguageKeys.Bluetooth.PartialSupportText),
                    _languageHelper.Get(LanguageKeys.General.Ok));
            }
        }
    }
}
