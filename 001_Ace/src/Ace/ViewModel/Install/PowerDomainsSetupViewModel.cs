/*
 * Install step where the user sets how many cabinets each power domain of the site has. Arriving
 * with a SetupPayload fills PowerDomains with one PowerDomainViewModel per domain of the payload's
 * site. On next, Save grows or trims each domain's cabinet list to its NumberOfCabinets, asking
 * before any removal, and stores the report through the data service. Navigation then moves to the
 * configuration page of the first power domain. CanNavigate stays false while the step saves and
 * navigates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ace.Api;
using Ace.Common;
using Ace.Common.Extensions;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    public class PowerDomainsSetupViewModel : AceInstallViewModelBase, INavigationAware
    {
        private IDataService _dataService;
        private readonly ILanguageHelper _languageHelper;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private ObservableCollection<PowerDomainViewModel> _powerDomains;

        public PowerDomainsSetupViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter)
            : base(AceViews.PowerDomain, navigationService, logWriter)
        {
            _dataService = dataService;
            _languageHelper = languageHelper;
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

        }

        public ObservableCollection<PowerDomainViewModel> PowerDomains
        {
            get
            {
                return _powerDomains;
            }
            set
            {
                SetProperty(ref _powerDomains, value);
            }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<SetupPayload>();
            // Without a payload, PowerDomains keeps whatever it held before.
            if (payload != null)
            {
                UpdateData(payload);
                PowerDomains = payload.Site.PowerDomains.Select(x => new PowerDomainViewModel(x)).ToObservableCollection();
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {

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

            // PowerDomains must not be empty here, as First() throws on an empty collection.
            CurrentPowerDomain = PowerDomains.First().PowerDomain;

            if (CurrentPowerDomain == null)
            {
                CanNavigate = true;
                throw new Exception("Missing PowerDomains");
            }

            await _navigationService.NavigateAsync("PowerDomainConfigurationPage", GetSetupPayload(1));
            CanNavigate = true;
        }

        private async Task<bool> Save()
        {
            foreach (var item in PowerDomains)
            {
                var cabinets = item.PowerDomain.Cabinets;

                // Surplus cabinets are trimmed from the end after the user confirms. With 5
                // cabinets and NumberOfCabinets 3, deleteCount is 2 and the loop removes the items
                // at index 4 and 3.
                if (cabinets.Count > item.NumberOfCabinets)
                {
                    var deleteCount = cabinets.Count - item.NumberOfCabinets;

                    var result = await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.PowerDomainSetup.Warning), string.Format(_languageHelper.Get(LanguageKeys.PowerDomainSetup.WarningText), deleteCount, item.PowerDomain.Name), _languageHelper.Get(LanguageKeys.General.Continue), _languageHelper.Get(LanguageKeys.General.Cancel));

                    // Cancel returns before the data service save, so nothing is stored; cabinets
                    // already trimmed in earlier domains of this loop stay trimmed in memory.
                    if (result == false)
                    {
                        return false;
                    }

                    // Indexes come from a copy, so they do not shift while items are removed from
                    // the live list.
                    var list = cabinets.ToList();
                    for (var i = list.Count - 1; i > list.Count - 1 - deleteCount; i--)
                    {
                        var delete = list[i];

                        cabinets.Remove(delete);
                    }
                }
                else if (cabinets.Count < item.NumberOfCabinets)
                {
                    // New cabinets are numbered after the existing ones. With 2 cabinets and
                    // NumberOfCabinets 4, Cabinet 3 and Cabinet 4 are added with the current UTC
                    // time as install date.
                    var startValue = cabinets?.Count ?? 0;
                    var addCount = item.NumberOfCabinets - startValue;

                    for (var i = 0; i < addCount; i++)
                    {
                        var cabinet = new Cabinet
                        {
                            Name = $"Cabinet {startValue + i + 1}",
                            InstallDate = DateTimeOffset.UtcNow
                        };

                        cabinets.Add(cabinet);
                    }
                }

                item.PowerDomain.Cabinets = cabinets;
            }

            // The whole current report is saved, not only the changed domains.
            _dataService.Save(CurrentReport);

            return true;
        }
    }
}
