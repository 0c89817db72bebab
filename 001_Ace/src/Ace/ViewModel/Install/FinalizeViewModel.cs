/*
 * Builds the final installation checklist and passes the finished report on for sending. On
 * navigation in, a SetupPayload is passed to UpdateData and then walked from site to power domain
 * to cabinet, producing a flat list of Items. Each item is flagged, with localized warning texts,
 * when a photo, gateway or battery condition is not met. Tapping a flagged item fills an embedded
 * HTML template with its warnings and opens it on the info page. The send step marks the site
 * done, saves the report, waits for connectivity and then opens the report page; CanNavigate is
 * cleared during each async step so both commands stay disabled until it ends.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Ace.Api;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Common;
using Ace.Payload.Info;
using Ace.Payload.Install;
using Ace.Payload.Report;
using Ace.ViewModel.Install.Finalize;
using Plugin.Connectivity.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    public class FinalizeViewModel : AceInstallViewModelBase, INavigationAware
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IConnectivity _connectivity;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILanguageHelper _languageHelper;
        private readonly IDataService _dataService;
        private ObservableCollection<Item> _items;
        #endregion

        public FinalizeViewModel(INavigationService navigationService,
            IConnectivity connectivity,
            IPageDialogService pageDialogService,
            ILanguageHelper languageHelper,
            IDataService dataService,
            ILogWriter logWriter)
            : base(AceViews.FinalizeInstallation, navigationService,logWriter)
        {
            _navigationService = navigationService;
            _connectivity = connectivity;
            _pageDialogService = pageDialogService;
            _languageHelper = languageHelper;
            _dataService = dataService;
            // Both commands observe CanNavigate, so Prism re-queries CanExecute whenever that
            // property raises a change; clearing it inside a handler disables the send button and
            // item taps until the handler sets it back.
            SendReportCommand = new DelegateCommand(NextStep).ObservesCanExecute(() => CanNavigate);
            ItemSelectedCommand = new DelegateCommand<object>(DisplayWarningInfo).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand<object> ItemSelectedCommand { get; }

        public ObservableCollection<Item> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public DelegateCommand SendReportCommand { get; }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Without a SetupPayload, neither UpdateData nor the list rebuild runs, and Items
            // keeps whatever it held before.
            SetupPayload setupPayload = parameters.GetPayload<SetupPayload>();
            if (setupPayload != null)
            {
                UpdateData(setupPayload);

                Items = CreateItems(setupPayload);
            }

            if (parameters != null && parameters.ContainsKey("ModeInfoPayload"))
            {
                var payload = (ModeInfoPayload)parameters["ModeInfoPayload"];
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        private ObservableCollection<Item> CreateItems(SetupPayload setupPayload)
        {
            var items = new ObservableCollection<Item>();

            var missingPhotoString = _languageHelper.Get(LanguageKeys.Finalize.MissingPhoto);
            // A node needs attention when its Pictures dictionary has no entry under the id of the
            // view that takes its photo; the site row checks the SiteSetup id.
            var siteNeedsAttention = !CurrentSite.Pictures.ContainsKey(AceViews.SiteSetup.Id);
            var siteItem = new Item(setupPayload.Site.Name, siteNeedsAttention, Item.TableID.Site);
            if (siteNeedsAttention) siteItem.Warnings.Add(missingPhotoString);
            items.Add(siteItem);
            foreach (var powerDomain in setupPayload.Site.PowerDomains)
            {
                var powerDomainNeedsAttention = !powerDomain.Pictures.ContainsKey(AceViews.PowerDomainSetup.Id);
                // A power domain is flagged if its gateway MAC address is null or its gateway
                // photo is missing, but only the missing photo adds a warning text.
                var powerdomainItem = new Item(powerDomain.Name, powerDomain.GatewayMacAddress == null || powerDomainNeedsAttention, Item.TableID.PowerDomain);
                if (powerDomainNeedsAttention) powerdomainItem.Warnings.Add(_languageHelper.Get(LanguageKeys.Finalize.MissingGatewayPhoto));
                items.Add(powerdomainItem);

                foreach (var cabinet in powerDomain.Cabinets)
                {
                    // display warning for cabinets
                    var batteries = cabinet.Batteries;
                    // A null battery list stops the whole build with an exception; an empty list
                    // passes and yields no battery warnings.
                    if (batteries == null) throw new Exception($"No configured batteries for cabinet {cabinet.Id}!!!");
                    var batteriesAddedWithWarning = batteries.Any(x => x.AddedWithWarning);
                    var batteriesNotInGateway = batteries.Any(x => !x.ConfirmedGatewayConnection);
                    // Ventilation only counts as a problem when tubes are installed; with
                    // VentilationTubesInstalled false this is false and no ventilation row is
                    // added below.
                    var ventilationTubeNeedsAttention = !cabinet.Pictures.ContainsKey(AceViews.VentilationTubes.Id) && cabinet.VentilationTubesInstalled;
                    var tempSensorPlacementNeedsAttention = !cabinet.Pictures.ContainsKey(AceViews.PlaceTempSensor.Id);
                    var electricalMaterialNeedsAttention = !cabinet.Pictures.ContainsKey(AceViews.ElectricalSetup.Id);
                    // The cabinet row is flagged for a missing cabinet photo or for any battery
                    // added with a warning, so that battery problem also shows at cabinet level;
                    // the install-batteries row is created unflagged and only carries the texts.
                    var cabinetNeedsAttention = (!cabinet.Pictures.ContainsKey(AceViews.Cabinet.Id) || batteriesAddedWithWarning);

                    var cabinetItem = new Item(cabinet.Name, cabinetNeedsAttention, Item.TableID.Cabinet);
                    if (!cabinet.Pictures.ContainsKey(AceViews.Cabinet.Id)) cabinetItem.Warnings.Add(missingPhotoString);
                    var installBatteryItem = new Item(AceViews.InstallBatteries.Title, false, Item.TableID.CabinetComponent);
                    if (batteriesAddedWithWarning) installBatteryItem.Warnings.Add(_languageHelper.Get(LanguageKeys.Finalize.BatteriesAddedWithWarning));
                    if (batteriesNotInGateway) installBatteryItem.Warnings.Add(_languageHelper.Get(LanguageKeys.Finalize.BatteriesNotConfiguredInGateway));
                    var tempSensorItem = new Item(AceViews.PlaceTempSensor.Title, tempSensorPlacementNeedsAttention, Item.TableID.CabinetComponent);
                    if (tempSensorPlacementNeedsAttention) tempSensorItem.Warnings.Add(missingPhotoString);
                    var electricalsItem = new Item(AceViews.ElectricalSetup.Title, electricalMaterialNeedsAttention, Item.TableID.CabinetComponent);
                    if (electricalMaterialNeedsAttention) electricalsItem.Warnings.Add(missingPhotoString);
                    var cabinetGatewayItem = new Item(_languageHelper.Get(LanguageKeys.Finalize.GatewayConfigurationTitle), !cabinet.GatewayConfigured, Item.TableID.CabinetComponent);
                    if (!cabinet.GatewayConfigured) cabinetGatewayItem.Warnings.Add(_languageHelper.Get(LanguageKeys.Finalize.GatewayNotConfigured));

                    // Rows are added in display order, not creation order: cabinet, temperature
                    // sensor, batteries, ventilation tubes if installed, electrical setup, gateway
                    // configuration, so a cabinet gives six rows with tubes and five without.
                    items.Add(cabinetItem);
                    items.Add(tempSensorItem);
                    items.Add(installBatteryItem);

                    if (cabinet.VentilationTubesInstalled)
                    {
                        var ventilationTubeItem = new Item(AceViews.VentilationTubes.Title, ventilationTubeNeedsAttention, Item.TableID.CabinetComponent);
                        if (ventilationTubeNeedsAttention) ventilationTubeItem.Warnings.Add(missingPhotoString);
                        items.Add(ventilationTubeItem);
                    }

                    items.Add(electricalsItem);
                    items.Add(cabinetGatewayItem);
                }
            }

            return items;
        }

        protected override async void NextStepNavigation()
        {
            // Save runs before the connectivity check, so the site is marked Done and the report
            // saved even if the user gives up below and returns to the start page.
            CanNavigate = false;
            Save();

            // DisplayAlertAsync returns true for the accept button (Try again), which loops back
            // to recheck IsConnected; the cancel button (Continue) returns false and leaves for
            // the start page.
            while (_connectivity.IsConnected == false)
            {
                if (!await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.General.NoConnection), _languageHelper.Get(LanguageKeys.Report.NoConnectionBody), _languageHelper.Get(LanguageKeys.General.TryAgain), _languageHelper.Get(LanguageKeys.General.Continue)))
                {
                    // The leading slash makes this an absolute navigation that resets the stack to
                    // the start page, skipping the report page.
                    await _navigationService.NavigateAsync("/BaseNavigationPage/StartPage");
                    CanNavigate = true;
                    return;
                }
            }

            var reportPayload = new ReportPayload()
            {
                Report = CurrentReport,
                ReturnToStartPage = true
            };

            // The third argument requests modal navigation.
            await _navigationService.NavigateAsync("ReportPage", reportPayload, true);
            CanNavigate = true;
        }

        private void Save()
        {
            CurrentSite.Status = SiteStatusTypes.Done;
            _dataService.Save(CurrentReport);
        }

        private async void DisplayWarningInfo(object o)
        {
            CanNavigate = false;
            var item = o as Item;
            // Taps on null, non-Item or unflagged rows do nothing beyond toggling CanNavigate.
            if (item != null && item.Warning)
            {
                var assembly = typeof(FinalizeViewModel).GetTypeInfo().Assembly;
                var resource = "Ace.Files.FinalizeWarningLayout.html";
                // The HTML template is embedded in this assembly; if the resource name does not
                // resolve, navigation is re-enabled and nothing is shown.
                var stream = assembly.GetManifestResourceStream(resource);
                if (stream == null)
                {
                    CanNavigate = true;
                    return;
                }
                string result = null;
                using (var sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
                // Each warning becomes one list element, e.g. warnings A and B give
                // "<li>A</li>\n<li>B</li>", which replaces every {{Errors}} placeholder in the
                // template.
                var errorlist = item.Warnings.Select(x => $"<li>{x}</li>");
                var replacement = string.Join("\n", errorlist);
                result = result.Replace("{{Errors}}", replacement);
                // The item title and filled HTML go to the info page, opened modally inside a
                // navigation page.
                var parameters = new InfoViewPayload(item.Title, result);
                await _navigationService.NavigateAsync("BaseNavigationPage/InfoPage", parameters, true);
            }
            CanNavigate = true;
        }
    }
}
