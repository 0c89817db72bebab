/*
 * Drives the first step of a battery replacement. It takes an auth code and company from mode info
 * and a battery serial from a scan, then finds the site, power domain and cabinet that hold that
 * battery. The location comes either from a site fetched through GetReportPage or from an existing
 * ReportPayload. A site from GetReportPage is handled by Update, which also builds and saves a new
 * report. Once the cabinet is found, its gateway is marked unconfigured and the flow moves to
 * ReplaceBatteriesPage. Setting a new serial clears the resolved location, and CanNavigate is held
 * false during each navigation.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Page;
using Ace.Page.Battery;
using Ace.Page.Replace;
using Ace.Payload;
using Ace.Payload.Common;
using Ace.Payload.Replace;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Ace.Payload.Report;
using System;
using System.Linq;
using Ace.ViewModel.Install;
using System.Threading.Tasks;

namespace Ace.ViewModel.Replace
{
    using Report = Ace.Model.Report;
    public class ConfigureReplaceViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly PageDialogService _pageDialogService;
        private readonly ILanguageHelper _languageHelper;
        private readonly IDataService _dataService;
		private string _company;
		private string _batterySerialNumber;
		private string _authCode;

        public ConfigureReplaceViewModel(INavigationService navigationService, PageDialogService pageDialogService, ILanguageHelper languageHelper, IDataService dataService, ILogWriter logWriter) : base(AceViews.ConfigureReplace, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _languageHelper = languageHelper;
            _dataService = dataService;
            // ScanCommand is enabled only while CanNavigate is true, so it stays disabled while a
            // navigation started here is in flight.
            ScanCommand = new DelegateCommand(ScanBattery).ObservesCanExecute(() => CanNavigate);
        }

		public DelegateCommand ScanCommand { get; }

		public string Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }
        public string BatterySerialNumber
        {
            get => _batterySerialNumber;
            set
            {
                SetProperty(ref _batterySerialNumber, value);
                // Any assignment, even of the same serial, clears the resolved site, power domain
                // and cabinet. NextStepNavigation then fetches a fresh report instead of reusing a
                // location found for an earlier battery.
                ResetData();
            }
        }

		public void OnNavigatingTo(NavigationParameters parameters)
		{
		    if (parameters == null) return;
		    
		    // Mode info supplies the auth code later sent with the report request, and the company
		    // shown on the page.
		    ModeInfoPayload modeInfoPayload = parameters.GetPayload<ModeInfoPayload>();

		    if (modeInfoPayload != null)
		    {
		        _authCode = modeInfoPayload.AuthCode;
		        Company = modeInfoPayload.CompanyName;
		    }

		    ScanPayload scanPayload = parameters.GetPayload<ScanPayload>();

		    if (scanPayload != null)
		    {
		        BatterySerialNumber = scanPayload.SerialNumber;
		    }
		}

	    public void OnNavigatedFrom(NavigationParameters parameters)
		{
			
		}

		public async void OnNavigatedTo(NavigationParameters parameters)
		{
		    // Arrives after GetReportPage fetched a site successfully; Update looks for the
		    // scanned battery in that site.
		    GetReportResultPayload getReportResultPayload = parameters.GetPayload<GetReportResultPayload>();

		    if (getReportResultPayload != null)
		    {
                Update(getReportResultPayload.Site);
		    }

            ReportPayload reportPayload = parameters.GetPayload<ReportPayload>();

            if (reportPayload != null)
		    {
		        // Finds the first power domain with a cabinet holding the battery to replace, then
		        // that cabinet within it. If no battery matches, both stay null and the alert is
		        // shown instead.
		        PowerDomain powerDomain = reportPayload.Report.Site.PowerDomains.FirstOrDefault(x => x.Cabinets.Any(y => y.Batteries.Any(z => z.SerialNumber == reportPayload.Report.ReplaceBatterySerialNumber)));

		        Cabinet myCabinet = powerDomain?.Cabinets.FirstOrDefault(y => y.Batteries.Any(z => z.SerialNumber == reportPayload.Report.ReplaceBatterySerialNumber));

                if (myCabinet == null)
		        {
		            await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.General.AnErrorOccured),
		                _languageHelper.Get(LanguageKeys.ConfigureReplace.ReportIncorrect),
		                _languageHelper.Get(LanguageKeys.General.Ok));

		            return;
		        }

		        CurrentReport = reportPayload.Report;

		        CurrentSite = reportPayload.Report.Site;
		        CurrentPowerDomain = powerDomain;
		        CurrentCabinet = myCabinet;

		        // Clearing the flag makes FinalizeViewModel list this cabinet's gateway
		        // configuration as a warning until it is configured again.
		        CurrentCabinet.GatewayConfigured = false;

                NavigateToReplaceBattery();
            }
		}

	    private async Task Update(Site site)
	    {
	        PowerDomain powerDomain = site?.PowerDomains.FirstOrDefault(x => x.Cabinets.Any(y => y.Batteries.Any(z => z.SerialNumber == _batterySerialNumber)));

	        Cabinet myCabinet = powerDomain?.Cabinets.FirstOrDefault(y => y.Batteries.Any(z => z.SerialNumber == _batterySerialNumber));

	        if (myCabinet == null)
	        {
	            await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.General.AnErrorOccured),
	                _languageHelper.Get(LanguageKeys.ConfigureReplace.ReportIncorrect),
	                _languageHelper.Get(LanguageKeys.General.Ok));

	            return;
	        }

	        // Builds a fresh replace report from the server site, keyed by the scanned serial and
	        // the current auth code, and saves it before moving on.
	        Report r = new Report {Site = site, ReplaceBatterySerialNumber = _batterySerialNumber, AuthCode = _authCode};

            CurrentReport = r;

	        CurrentSite = site;
	        CurrentPowerDomain = powerDomain;
	        CurrentCabinet = myCabinet;
            CurrentCabinet.GatewayConfigured = false;
	        _dataService.Save(r);

            NavigateToReplaceBattery();
	    }

        private async void NavigateToReplaceBattery()
        {
            // Clearing CanNavigate while the navigation is awaited keeps ScanCommand disabled
            // until it returns.
            CanNavigate = false;

            await _navigationService.NavigateAsync(nameof(ReplaceBatteriesPage), GetSetupPayload(1));

            CanNavigate = true;
        }

	    protected override async void NextStepNavigation()
	    {
	        // With a location already resolved, the flow goes straight to battery replacement.
	        // With only a serial and no site, it first opens GetReportPage, whose result comes
	        // back through OnNavigatedTo.
	        if (CurrentSite != null && CurrentPowerDomain != null && CurrentCabinet != null)
	        {
	            NavigateToReplaceBattery();
	        }
            else if (BatterySerialNumber != null && CurrentSite == null)
	        {
                CanNavigate = false;

                await _navigationService.NavigateAsync($"{nameof(BaseNavigationPage)}/{nameof(GetReportPage)}", new GetReportPayload(_batterySerialNumber, _authCode), true);

                CanNavigate = true;
            }
	    }

	    private async void ScanBattery()
	    {
	        CanNavigate = false;

	        await _navigationService.NavigateAsync($"{nameof(BaseNavigationPage)}/{nameof(BatteryScanPage)}", null, true);

            CanNavigate = true;
        }

		private void ResetData()
		{
			CurrentSite = null;
			CurrentPowerDomain = null;
			CurrentCabinet = null;
		}
    }
}
