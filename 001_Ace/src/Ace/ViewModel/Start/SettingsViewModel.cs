/*
 * Backs the settings screen. It shows the app version and build, read from IAppInfo each time the
 * page is about to appear, and exposes the OCV display setting as a "Yes"/"No" string stored as a
 * bool in the settings service. Done closes the modal screen, using CanNavigate to block repeated
 * taps while it closes.
 */
using Ace.Api.Services;
using Ace.Common.Logging;
using Prism.Commands;
using Prism.Navigation;

namespace Ace.ViewModel.Start
{
    public class SettingsViewModel : AceViewModelBase, INavigationAware
	{
	    private readonly ISettingsService _settingsService;
        private string _build;
        private string _versionName;
        private readonly IAppInfo _appInfo;

        public SettingsViewModel(INavigationService navigationService,
            ISettingsService settingsService, IAppInfo appInfo, ILogWriter logWriter) : base(navigationService,
            logWriter)
	    {
            _appInfo = appInfo;
            _settingsService = settingsService;
			DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
	    }

		public DelegateCommand DoneCommand { get; }

        public string DisplayOCV
		{
			// Only the exact string "Yes" stores true; "yes", "No" or null all store false, and
			// the getter maps the stored bool back to "Yes" or "No".
			get => _settingsService.DisplayOCV ? "Yes" : "No";
			set
			{
				_settingsService.DisplayOCV = value == "Yes";
				// Raised by hand because the value lives in the settings service, not in a backing
				// field SetProperty could compare.
				RaisePropertyChanged();
			}
		}

        public string VersionName
        {
            get => _versionName;
            set => SetProperty(ref _versionName, value);
        }

        public string Build
        {
            get => _build;
            set => SetProperty(ref _build, value);
        }

		private async void Done()
		{
			CanNavigate = false;
			// Modal back navigation matches the modal way settings are opened; the disabled
			// command blocks a second tap until it finishes.
			await NavigationService.GoBackAsync(useModalNavigation: true);
			CanNavigate = true;
		}

        public void OnNavigatedFrom(NavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {

        }

        public void OnNavigatingTo(NavigationParameters parameters)
	    {
            // Read on every navigation to the page, before it is shown, so the labels are filled
            // when it appears.
            VersionName = _appInfo.Version;
            Build = _appInfo.Build;
        }
	}
}
