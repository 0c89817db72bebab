/*
 * First install step, which edits the site's name, position, company and comments and sets the
 * number of power domains. When no report is passed in, it creates a new install report.
 * OnNavigatingTo loads values from a ReportPayload and applies the company and auth code from a
 * ModeInfoPayload. Save validates the input, copies the fields back to the site, grows or trims
 * the power domain list, makes the first domain current and stores the report. NextStepNavigation
 * saves and then opens the power domains page. Location lookups share one cancellation source,
 * which is cancelled when the page is left or disappears and is replaced by each new lookup.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Common.Validation;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Common;
using Ace.Payload.Report;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    using Report = Ace.Model.Report;
    public class SiteSetupViewModel : AceInstallViewModelBase, INavigationAware, IPageApperaingAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDataService _dataService;
        private readonly ILanguageHelper _languageHelper;
        private CancellationTokenSource _cancellationTokenSource;
        private string _comments;
        private string _company;
        /// <summary>
        /// Defaults to one, so a site without power domains gets one when saved.
        /// </summary>
        private int _numberOfPowerDomains = 1;
        private ValidableProperty<string> _siteIdName;
        private double _sitePositionLatitude;
        private double _sitePositionLongitude;

        public SiteSetupViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter)
            : base(AceViews.SiteSetup, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dataService = dataService;
            _languageHelper = languageHelper;
            IsValid = true;
            // The lambda starts the lookup without awaiting it.
            UpdateLocationCommand = new DelegateCommand(() => { UpdateLocation(); });
            TotalSteps = 20;
            CurrentStep = 0;
            // Created here so OnNavigatedFrom and OnPageDisappearing can cancel even before any
            // lookup has run.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public int NumberOfPowerDomains
        {
            get { return _numberOfPowerDomains; }
            set
            {
                SetProperty(ref _numberOfPowerDomains, value);
            }
        }

        public ValidableProperty<string> SiteIdName
        {
            get
            {
                if (_siteIdName == null)
                {
                    // Created lazily on first read. The value is valid only when it is not null,
                    // empty or whitespace, and the error text comes from the language helper.
                    _siteIdName = new ValidableProperty<string>(value => string.IsNullOrWhiteSpace(value) == false, _languageHelper.Get(LanguageKeys.SiteSetup.InvalidName));
                }

                return _siteIdName;
            }
            set
            {
                SetProperty(ref _siteIdName, value);
            }
        }

        public DelegateCommand UpdateLocationCommand { get; }

        public double SitePositionLatitude
        {
            get { return _sitePositionLatitude; }
            set
            {
                SetProperty(ref _sitePositionLatitude, value);
            }
        }

        public double SitePositionLongitude
        {
            get { return _sitePositionLongitude; }
            set
            {
                SetProperty(ref _sitePositionLongitude, value);
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                SetProperty(ref _company, value);
            }
        }

        public string Comments
        {
            get { return _comments; }
            set
            {
                SetProperty(ref _comments, value);
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            // Cancels a pending location lookup so its result does not overwrite the position
            // after the page is left.
            _cancellationTokenSource.Cancel();
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            CheckForPhotos(CurrentSite);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<ReportPayload>();
            if (payload != null)
            {
                // Editing an existing report: fields are loaded from its site, and the power
                // domain count starts at the current number of domains.
                IsValid = true;
                CurrentReport = payload.Report;
                CurrentSite = CurrentReport.Site;
                SiteIdName.Value = CurrentSite.Name;
                SitePositionLatitude = CurrentSite.PositionLatitude;
                SitePositionLongitude = CurrentSite.PositionLongitude;
                Comments = CurrentSite.Comment;
                Company = CurrentSite.Company;
                NumberOfPowerDomains = CurrentSite.PowerDomains.Count();
            }

            if (CurrentReport == null)
            {
                // Reached with no report payload and no report from an earlier visit. A fresh
                // install report is built, and a location lookup is started in the background.
                CreateNewReport();
            }

            var modeInfoPayload = parameters.GetPayload<ModeInfoPayload>();
            if (modeInfoPayload != null)
            {
                Company = modeInfoPayload.CompanyName;
                CurrentReport.AuthCode = modeInfoPayload.AuthCode;
                CurrentSite.Company = modeInfoPayload.CompanyName;
            }
        }

        public void OnPageAppearing()
        {
        }

        public void OnPageDisappearing()
        {
            _cancellationTokenSource.Cancel();
        }

        private void CreateNewReport()
        {
            CurrentReport = new Report();
            CurrentSite = new Site();
            CurrentSite.ReportType = ReportType.Install;
            CurrentReport.Site = CurrentSite;
            UpdateLocation();
        }

        public async Task<bool> Save()
        {
            // Invalid input stops the save before anything on the site changes.
            if (!Validate())
            {
                return false;
            }
            CurrentSite.Name = SiteIdName.Value;
            CurrentSite.PositionLatitude = SitePositionLatitude;
            CurrentSite.PositionLongitude = SitePositionLongitude;
            CurrentSite.Comment = Comments;
            CurrentSite.ReportType = ReportType.Install;

            // A missing list becomes an empty one, so the comparisons below start from zero.
            var powerDomains = CurrentSite.PowerDomains ?? new System.Collections.Generic.List<PowerDomain>();

            // Surplus domains are removed from the end after the user confirms. With 4 domains and
            // NumberOfPowerDomains 2, deleteCount is 2 and the items at index 3 and 2 are removed.
            if (powerDomains != null && powerDomains.Count() > NumberOfPowerDomains)
            {

                var deleteCount = powerDomains.Count - NumberOfPowerDomains;

                var result = await _pageDialogService.DisplayAlertAsync("Warning",
                    $"Removing {deleteCount} Power Domains",
                    "Continue", "Cancel");

                if (result == false)
                {
                    // Cancel leaves the site fields copied above in place but stores nothing.
                    return false;
                }

                var list = powerDomains.ToList();
                for (var i = list.Count - 1; i > list.Count - 1 - deleteCount; i--)
                {
                    var delete = list[i];

                    powerDomains.Remove(delete);
                }
            }
            else if (powerDomains.Count() < NumberOfPowerDomains)
            {
                // Missing domains are appended and numbered after the existing ones. Going from 1
                // to 3 adds Power Domain 2 and Power Domain 3, each with the current UTC time as
                // install date.
                var startValue = powerDomains?.Count ?? 0;
                var addCount = NumberOfPowerDomains - startValue;

                for (var i = 0; i < addCount; i++)
                {
                    var domain = new PowerDomain
                    {
                        Name = $"Power Domain {startValue + i + 1}",
                        InstallDate = DateTimeOffset.UtcNow
                    };

                    powerDomains.Add(domain);
                }
            }

            CurrentSite.PowerDomains = powerDomains;

            // NumberOfPowerDomains must be at least 1 here, as First() throws on an empty list.
            CurrentPowerDomain = powerDomains.First();

            _dataService.Save(CurrentReport);

            return true;
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentSite);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;

            var saved = await Save();

            if (!saved)
            {
                CanNavigate = true;
                return;
            }

            await _navigationService.NavigateAsync("PowerDomainsSetupPage", GetSetupPayload(1));
            CanNavigate = true;
        }

        private async Task UpdateLocation()
        {
            // Cancels any lookup still running before this one starts with a fresh token.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var position = await AceApi.Instance.LocationService.Update(_cancellationTokenSource.Token);

            // A cancel during the lookup, from leaving the page or from OnPageDisappearing, leaves
            // the stored position unchanged.
            if (_cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            SitePositionLatitude = position.Latitude;
            SitePositionLongitude = position.Longitude;
        }
    }
}
