/*
 * Authenticates a pin code with the cloud service and then sends the user on according to the
 * requested mode. OnNavigatingTo reads the mode and any error flag from the payload, and logs in
 * automatically with the stored pin when the payload has none. OnNavigatedTo sends the user back
 * when offline, or logs in with a pin from the payload. LoginTask runs one authentication at a
 * time and moves DisplayState from Connecting to Failed or UserInfo. ContinueAsUser then uses the
 * stored result. CanNavigate is set false while a navigation awaits, which disables the navigation
 * commands.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ace.Api.Services;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload.Common;
using Plugin.Connectivity.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Common
{
    public class PinCodeViewModel: AceViewModelBase, INavigationAware
    {
        public const string PinCodeParameter = "PinCode";
        public const string ErrorParameter = "Error";

        private readonly ICloudService _cloudService;
        private readonly ISettingsService _settingsService;
        private readonly IConnectivity _connectivity;
        private readonly ILanguageHelper _languageHelper;
        private readonly IPageDialogService _pageDialogService;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _canLogin;
        private bool _displayCancel;
        private DisplayState _displayState;
        private Task _loginTask;
        public Mode _mode;
        private string _pinCode;
        private string _companyName;
        private string _userName;
        private AuthResult _authResult;

        public PinCodeViewModel(INavigationService navigationService, ICloudService cloudService, ISettingsService settingsService, 
            IConnectivity connectivity, ILanguageHelper languageHelper, IPageDialogService pageDialogService, ILogWriter logWriter)
            :base(navigationService, logWriter)
        {
            _cloudService = cloudService;
            _settingsService = settingsService;
            _connectivity = connectivity;
            _languageHelper = languageHelper;
            _pageDialogService = pageDialogService;

            // Login is enabled only while CanLogin is true, and CanLogin is driven by
            // TextChangedCommand.
            LoginCommand = new DelegateCommand(() => Login()).ObservesCanExecute(() => CanLogin);
            ContinueCommand = new DelegateCommand(Continue).ObservesCanExecute(() => CanNavigate);
            CancelCommand = new DelegateCommand(Cancel).ObservesCanExecute(() => CanNavigate);
            ContinueAsUserCommand = new DelegateCommand(ContinueAsUser).ObservesCanExecute(() => CanNavigate);
            // Item2 of the tuple is read as the new text, so a null or empty value disables login
            // and any other text enables it.
            TextChangedCommand = new DelegateCommand<Tuple<string, string>>(s =>
            {
                var newTextEmpty = string.IsNullOrEmpty(s.Item2);
                CanLogin = !newTextEmpty;
            });
            // Clears the stored pin and the auth result so the next visit does not log in
            // automatically, then returns the view to the Input state.
            ChangeCustomerCommand = new DelegateCommand( () =>
            {
                _settingsService.PinCode = null;
                _authResult = null;
                PinCode = "";
                DisplayState = DisplayState.Input;
            });
        }

        public DelegateCommand CancelCommand { get; }

        public DelegateCommand ContinueAsUserCommand { get; }

        public DelegateCommand<Tuple<string, string>> TextChangedCommand { get;}

        public DelegateCommand LoginCommand { get; }

        public DelegateCommand ContinueCommand { get; }

        public DelegateCommand ChangeCustomerCommand { get; }

        public bool CanLogin 
        {
            get { return _canLogin; }
            set { SetProperty(ref _canLogin, value); }
        }

        public DisplayState DisplayState
        {
            get { return _displayState; }
            set { SetProperty(ref _displayState, value); }
        }

        public string PinCode
        {
            get { return _pinCode; }
            set { SetProperty(ref _pinCode, value, PinCodeParameter); }
        }

        public Mode Mode
        {
            get { return _mode; }
            set { SetProperty(ref _mode, value); }
        }

        public bool DisplayCancel
        {
            get { return _displayCancel; }
            set { SetProperty(ref _displayCancel, value); }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { SetProperty(ref _companyName, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var pinCodePayload = parameters.GetPayload<PinCodePayload>();
            if (pinCodePayload != null)
            {
                Mode = pinCodePayload.Mode;

                if (pinCodePayload.Error)
                {
                    DisplayState = DisplayState.Failed;
                }
            }

            // Only these three modes show a cancel option; nothing here sets DisplayCancel back to
            // false.
            if (Mode == Mode.Report || Mode == Mode.Replace || Mode == Mode.ConfigureModem)
            {
                DisplayCancel = true;
            }

            // Automatic login happens only when the payload carries no pin and a non-blank pin is
            // stored. A pin in the payload is handled in OnNavigatedTo instead.
            if (pinCodePayload?.PinCode == null && !string.IsNullOrEmpty(_settingsService.PinCode) && !string.IsNullOrWhiteSpace(_settingsService.PinCode))
            {
                PinCode = _settingsService.PinCode;
                // The returned task is not awaited, so authentication runs in the background while
                // navigation continues.
                LoginTask(_settingsService.PinCode);
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {}

        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Without a connection the page shows an alert and then leaves through modal back
            // navigation, so no login is tried.
            if (!_connectivity.IsConnected)
            {
                await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.General.NoConnection),
                    _languageHelper.Get(LanguageKeys.General.NoConnectionBody),
                    _languageHelper.Get(LanguageKeys.General.GoBack));

                CanNavigate = false;
                await NavigationService.GoBackAsync(useModalNavigation: true);
                CanNavigate = true;
                return;
            }

            var parameter = parameters.GetPayload<PinCodePayload>();
            // The payload pin is shown in PinCode first, because Login reads the pin from that
            // property.
            if (parameter?.PinCode != null)
            {
                PinCode = parameter.PinCode;
                Login();
            }
        }

        private Task Login()
        {
            return LoginTask(PinCode);
        }

        private Task LoginTask(string pinCode)
        {
            // A new attempt starts only when no task exists or the last one has completed.
            // Otherwise the running task is returned and the new pin is ignored. The task clears
            // _loginTask itself when it ends, which also lets the next attempt start.
            if (_loginTask?.IsCompleted ?? true)
            {
                _cancellationTokenSource?.Dispose();
                // The previous source can be disposed because its task has finished. The new token
                // cancels authentication after 15 seconds.
                _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                _loginTask = Task.Run(async () =>
                {
                    DisplayState = DisplayState.Connecting;
                    var response = await _cloudService.Authenticate(pinCode, _cancellationTokenSource.Token);
                    // A null response or any status other than OK, for example 401, moves the view
                    // to Failed and keeps no result.
                    if (response == null || response.Item2 != HttpStatusCode.OK)
                    {
                        DisplayState = DisplayState.Failed;
                        _loginTask = null;
                        return;
                    }

                    // Item1 carries the customer and user names shown to the user, and is kept for
                    // ContinueAsUser.
                    CompanyName = response.Item1.CustomerName;
                    UserName = response.Item1.Name;
                    _authResult = response.Item1;
                    DisplayState = DisplayState.UserInfo;
                    _loginTask = null;
                }, _cancellationTokenSource.Token);
            }

            return _loginTask;
        }

        /// <summary>
        /// Expects _authResult to hold the result of a successful login, and copies its customer
        /// name, auth code and user name with the current mode into the payload.
        /// </summary>
        private void ContinueAsUser()
        {
            var modeInfo = new ModeInfoPayload(_authResult.CustomerName,
                _authResult.AuthCode,
                _authResult.Name,
                _mode);

            // The pin is saved only when the user continues, so a later visit logs in
            // automatically through OnNavigatingTo.
            _settingsService.PinCode = PinCode;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                CanNavigate = false;

                // Install, Replace and ConfigureModem reset the stack to the start page with the
                // payload. Report goes back and passes the payload. Any other mode does not
                // navigate.
                switch (modeInfo.Mode)
                {
                    case Ace.Payload.Common.Mode.Install:
                        await NavigationService.NavigateAsync($"/{Constants.BaseNavigationPage}/{Constants.StartPage}", modeInfo);
                        break;
                    case Ace.Payload.Common.Mode.Report:
                        await NavigationService.GoBackAsync(modeInfo);
                        break;
                    case Ace.Payload.Common.Mode.Replace:
                    case Ace.Payload.Common.Mode.ConfigureModem:
                        await NavigationService.NavigateAsync($"/{Constants.BaseNavigationPage}/{Constants.StartPage}", modeInfo);
                        break;
                }

                CanNavigate = true;
            });
        }

        /// <summary>
        /// Goes back modally and passes only the mode, without any authentication data.
        /// </summary>
        private async void Continue()
        {
            CanNavigate = false;

            await NavigationService.GoBackAsync(new ModeInfoPayload { Mode = _mode }, useModalNavigation: true);

            CanNavigate = true;
        }

        /// <summary>
        /// Resets the stack to the start page with no payload.
        /// </summary>
        private async void Cancel()
        {
            CanNavigate = false;
            await NavigationService.NavigateAsync($"/{Constants.BaseNavigationPage}/{Constants.StartPage}");
            CanNavigate = true;
        }
    }
}
