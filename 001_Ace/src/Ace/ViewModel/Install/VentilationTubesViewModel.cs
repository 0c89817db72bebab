/*
 * Install step that records whether ventilation tubes are installed in the current cabinet and
 * then chooses the next page. The Installed text is "Yes" or "No" and is written straight through
 * to the cabinet's flag; it is loaded from the cabinet when a SetupPayload arrives. On next, a
 * cabinet whose gateway is not yet configured goes to gateway setup. Otherwise the flow goes to
 * the next cabinet of the power domain, then to the configuration page of the next power domain,
 * and finally to the photo summary.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Navigation;

namespace Ace.ViewModel.Install
{
    public class VentilationTubesViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IDataService _dataService;
        private string _installed;
        
        public VentilationTubesViewModel(INavigationService navigationService, IDataService dataService, ILogWriter logWriter)
            : base(AceViews.VentilationTubes, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _dataService = dataService;
            // Taps work only while CanNavigate is true, so a second tap cannot open another viewer
            // while a navigation is running.
            ImageTappedCommand = new DelegateCommand<string>(DisplayImageViewer).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand<string> ImageTappedCommand { get; }

        public string Installed
        {
            get
            {
                return _installed;
            }
            set
            {
                SetProperty(ref _installed, value);
                if (CurrentCabinet != null)
                {
                    // Any text other than exactly "Yes" stores false; with no cabinet, only the
                    // text is kept.
                    CurrentCabinet.VentilationTubesInstalled = Installed == "Yes";
                }
            }
        }

        public void Save()
        {
            _dataService.Save(CurrentReport);
        }
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<SetupPayload>();
            if (payload != null)
            {
                UpdateData(payload);
                // The setter then writes the same value back to the cabinet, so loading leaves the
                // flag unchanged.
                Installed = CurrentCabinet.VentilationTubesInstalled ? "Yes" : "No";
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            CheckForPhotos(CurrentCabinet);
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentCabinet);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            var currentSetupData = GetSetupPayload(1);

            // An unconfigured gateway takes priority, and the same payload is passed to that page.
            if (CurrentCabinet.GatewayConfigured == false)
            {
               await _navigationService.NavigateAsync("InstallConfigureGatewayPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            // Check for next Cabinet
            var currentIndex = CurrentPowerDomain.Cabinets.FindIndex(x => x.Id == CurrentCabinet.Id) + 1;
            // FindIndex returns -1 for a missing cabinet, so adding 1 gives index 0. With 3
            // cabinets and the current one at index 1, index 2 is opened next.
            if (currentIndex < CurrentPowerDomain.Cabinets.Count)
            {
                currentSetupData.Cabinet = CurrentPowerDomain.Cabinets[currentIndex];
                 await _navigationService.NavigateAsync("CabinetSetupPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            // Check for next PD
            var nextPD = CurrentSite.PowerDomains.FindIndex(x => x.Id == CurrentPowerDomain.Id) + 1;
            if (nextPD < CurrentSite.PowerDomains.Count)
            {
                // Cabinet is cleared so the next domain's page does not start with a cabinet from
                // this domain.
                currentSetupData.Cabinet = null;
                currentSetupData.PowerDomain = CurrentSite.PowerDomains[nextPD];
                await _navigationService.NavigateAsync("PowerDomainConfigurationPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            // Reached after the last cabinet of the last power domain.
            await _navigationService.NavigateAsync("PhotoSummaryPage", currentSetupData);
            CanNavigate = true;
        }
        private async void DisplayImageViewer(string imageName)
        {
            CanNavigate = false;
            // Opens the viewer modally inside its own navigation page and passes the tapped image
            // name.
            await _navigationService.NavigateAsync("NavigationPage/ImageViewerPage", new ImageViewerPayload(imageName), true);
            CanNavigate = true;
        }
    }
}
