/*
 * Edits the gateway of the current power domain. The bound Name, serial number and MAC address are
 * loaded from the domain on navigation and each time the page appears. Picking a gateway opens a
 * modal selection page; the chosen serial and MAC come back in a GatewaySelectionPayload and are
 * copied to the domain. Whenever either value changes, every cabinet of the domain is marked as
 * not gateway-configured. Save writes the values to the domain, makes the first cabinet current
 * and stores the report; it runs before moving to cabinet setup and when the page is destroyed.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Gateway;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Linq.Expressions;
using Ace.Common.Utils;

namespace Ace.ViewModel.Install
{
    public class PowerDomainConfigurationViewModel : AceInstallViewModelBase, INavigationAware, IDestructible, IPageApperaingAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDataService _dataService;
        private readonly ILanguageHelper _languageHelper;

        public PowerDomainConfigurationViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter)
            : base(AceViews.PowerDomainSetup, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dataService = dataService;
            _languageHelper = languageHelper;
            // Disabled while CanNavigate is false, which SelectGateway sets while the selection
            // page is open.
            SelectGatewayCommand = new DelegateCommand(SelectGateway).ObservesCanExecute(() => CanNavigate);
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _gatewayMacAddress;
        public string GatewayMacAddress
        {
            get { return _gatewayMacAddress; }
            set { SetProperty(ref _gatewayMacAddress, value); }
        }

        private string _gatewaySerialNumber;
        public string GatewaySerialNumber
        {
            get { return _gatewaySerialNumber; }
            set { SetProperty(ref _gatewaySerialNumber, value); }
        }

        public DelegateCommand SelectGatewayCommand { get; }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // The two payload types are checked independently, so one navigation can carry setup
            // data, a gateway selection, or both. Setup data is applied first.
            var setuppayload = parameters.GetPayload<SetupPayload>();
            if (setuppayload != null)
            {
                UpdateData(setuppayload);
                Name = CurrentPowerDomain?.Name;
                GatewaySerialNumber = CurrentPowerDomain?.GatewaySerialNumber;
                GatewayMacAddress = CurrentPowerDomain?.GatewayMacAddress;
            }

            var selectPayload = parameters.GetPayload<GatewaySelectionPayload>();
            if (selectPayload != null)
            {
                // serial or mac address changed
                if (GatewaySerialNumber != selectPayload.SerialNumber || GatewayMacAddress != selectPayload.MacAddress)
                {
                    // For example, serial A1 replaced by B2, or the same serial with a new MAC,
                    // clears GatewayConfigured on all cabinets. An identical selection leaves the
                    // flags alone.
                    foreach (var cabinet in CurrentPowerDomain.Cabinets)
                    {
                        cabinet.GatewayConfigured = false;
                    }
                }

                // The bound values are only overwritten after the comparison, so the comparison
                // sees the previous values.
                GatewaySerialNumber = selectPayload.SerialNumber;
                GatewayMacAddress = selectPayload.MacAddress;

                // When no domain is loaded, the selection lives only in the bound properties.
                if (CurrentPowerDomain != null)
                {
                    CurrentPowerDomain.GatewaySerialNumber = GatewaySerialNumber;
                    CurrentPowerDomain.GatewayMacAddress = GatewayMacAddress;
                }
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            CheckForPhotos(CurrentPowerDomain);
        }

        /// <summary>
        /// A selection handled in OnNavigatingTo has already been copied to the domain, so it does
        /// not trigger a second reset here. Only bound values that differ from the domain do.
        /// </summary>
        private void Save()
        {
            // serial or mac address changed
            if (GatewaySerialNumber != CurrentPowerDomain.GatewaySerialNumber || GatewayMacAddress != CurrentPowerDomain.GatewayMacAddress)
            {
                foreach (var cabinet in CurrentPowerDomain.Cabinets)
                {
                    cabinet.GatewayConfigured = false;
                }
            }

            CurrentPowerDomain.GatewaySerialNumber = GatewaySerialNumber;
            CurrentPowerDomain.GatewayMacAddress = GatewayMacAddress;

            // First() requires the domain to have at least one cabinet, and makes that first
            // cabinet the current one for the next step.
            CurrentCabinet = CurrentPowerDomain.Cabinets.First();

            _dataService.Save(CurrentReport);
        }

        private async void SelectGateway()
        {
            CanNavigate = false;
            // The current serial and MAC are passed along, so the selection page receives the
            // existing choice.
            var selectGatewayPayload = new GatewaySelectionPayload(GatewaySerialNumber, GatewayMacAddress);
            var nextPage = $"{AceNavigation.BaseNavigationPage}/{AceNavigation.GatewaySelectPage}";
            await _navigationService.NavigateAsync(nextPage, selectGatewayPayload, useModalNavigation: true);

            CanNavigate = true;
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentPowerDomain);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            // The warning only appears when both serial and MAC are empty; having either one skips
            // it.
            if (string.IsNullOrEmpty(GatewaySerialNumber) && string.IsNullOrEmpty(GatewayMacAddress))
            {
                var response = await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.PowerDomainConfiguration.Warning),
                                                    _languageHelper.Get(LanguageKeys.PowerDomainConfiguration.WarningText),
                                                    _languageHelper.Get(LanguageKeys.General.Continue),
                                                    _languageHelper.Get(LanguageKeys.General.Cancel));
                // Cancel keeps the user on this page, with nothing saved and CanNavigate restored.
                if (!response)
                {
                    CanNavigate = true;
                    return;
                }
            }
            Save();
            var nextPayload = GetSetupPayload();
            var nextPage = $"{AceViews.CabinetSetupPage.Page}";
            await _navigationService.NavigateAsync(nextPage, nextPayload);
            CanNavigate = true;
        }

        /// <summary>
        /// Persists the bound values whenever Prism destroys the page, not only when next is
        /// pressed.
        /// </summary>
        public void Destroy() // IDestructible
        {
            Save();
        }

        /// <summary>
        /// Reloads the bound fields from the domain each time the page appears, replacing bound
        /// values that were not yet copied to the model.
        /// </summary>
        public void OnPageAppearing()
        {
            Name = CurrentPowerDomain?.Name;
            GatewaySerialNumber = CurrentPowerDomain?.GatewaySerialNumber;
            GatewayMacAddress = CurrentPowerDomain?.GatewayMacAddress;
        }

        public void OnPageDisappearing()
        {
        }
    }
}
