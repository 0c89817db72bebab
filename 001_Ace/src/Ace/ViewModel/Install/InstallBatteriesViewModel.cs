/*
 * Lets the installer inspect each battery slot of the current cabinet and decides when
 * installation may move on. Moving on is refused while background configurations run or while
 * every slot is empty; otherwise background configuration is stopped and the electrical setup page
 * opens. Tapping a slot opens its error page if it reports error codes, ignores it while it is
 * being configured, and otherwise opens the configuration page with the string and position to
 * use. CanNavigate is cleared at the start of each handler and restored before each return or
 * throw.
 */
using System;
using System.Linq;
using Ace.Api;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Model;
using Ace.Payload.Battery;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    public class InstallBatteriesViewModel : InstallBatteriesViewModelBase
    {
        public InstallBatteriesViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IBattByteService battByteService,
            ILogWriter logWriter,
            IEventAggregator eventAggregator,
            IDataService dataService,
            ILanguageHelper languageHelper)
            : base(navigationService, pageDialogService, battByteService, logWriter, eventAggregator, dataService, AceViews.InstallBatteries, languageHelper)
        {
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            // Batteries holds nested groups of slots; flattening them lets the checks below see
            // every slot at once.
            var batteries = Batteries.SelectMany(x => x).ToList();

            // Pending background configurations block moving on; the user must wait and tap again.
            if (BattByteService.RunningConfigurations)
            {
                await PageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.InstallBatteries.CannotContinue), LanguageHelper.Get(LanguageKeys.InstallBatteries.PendingConfigurations), LanguageHelper.Get(LanguageKeys.General.Ok));
                CanNavigate = true;
                return;
            }

            if (batteries == null || batteries.Count == 0 || batteries.All(x => x.Status == CabinetBatterySlotStatusTypes.Empty))
            {
                await PageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.InstallBatteries.CannotContinue), LanguageHelper.Get(LanguageKeys.InstallBatteries.NoBatteriesConfigured), LanguageHelper.Get(LanguageKeys.General.Ok));
                CanNavigate = true;
                return;
            }

            // Background configuration is stopped only after both checks pass, so a refused
            // attempt leaves it running.
            StopBackgrounConfiguration();

            var setupPayload = GetSetupPayload(1);
            await NavigationService.NavigateAsync("ElectricalSetupPage", setupPayload);

            CanNavigate = true;
        }

        protected override async void BatteryCellSelected(InstallBatterySlotViewModel batterySlotViewModel)
        {
            CanNavigate = false;

            // Error codes take precedence: a slot with any BattByte or manager error opens the
            // error page even while it is in progress.
            if (batterySlotViewModel.BattByteErrorCodes.Any() || batterySlotViewModel.ManagerErrorCodes.Any())
            {
                var errorPayload = new BatteryErrorPayload(batterySlotViewModel.ShelfNumber, batterySlotViewModel.PositionOnShelf, batterySlotViewModel.BattByteErrorCodes, batterySlotViewModel.ManagerErrorCodes);
                await NavigationService.NavigateAsync("BatteryErrorPage", errorPayload, true);
                CanNavigate = true;
                return;
            }
            //Wait for any background configuration
            if (batterySlotViewModel.InProgress)
            {
                CanNavigate = true;
                return;
            }

            // The slot is matched to the cabinet's battery by shelf number and position on shelf;
            // no match throws after navigation is re-enabled.
            var battery = CurrentCabinet.Batteries.FirstOrDefault(x => x.ShelfNumber == batterySlotViewModel.ShelfNumber && x.PositionOnShelf == batterySlotViewModel.PositionOnShelf);
            if (battery == null)
            {
                CanNavigate = true;
                throw new NullReferenceException($"No battery found for Shelf:{batterySlotViewModel.ShelfNumber} Postion:{batterySlotViewModel.PositionOnShelf}");
            }

            var stringNumber = battery.StringNumber;
            var positionInString = battery.PositionInString;
            // For an empty slot the cabinet proposes the next free string and position; if either
            // lookup throws, the battery's stored value is kept for that field.
            if (battery.InstallStatus == InstallStatus.Empty)
            {
                try { stringNumber = CurrentCabinet.GetNextAvailableString(); } catch (Exception e) { }
                try { positionInString = CurrentCabinet.GetNextAvailablePositionInString(stringNumber); } catch (Exception e) { }
            }

            // Multiplication happens before division, e.g. 8 per shelf times 3 shelves divided by
            // 2 strings gives 12 batteries per string.
            var numberOfBatteriesPerString = CurrentCabinet.BatteriesPerShelf * CurrentCabinet.Shelves / CurrentCabinet.Strings;
            var payload = new BatteryConfigurationPayload(CurrentCabinet.Strings, battery.MacAddress, battery.SerialNumber, battery.ShelfNumber, battery.PositionOnShelf, stringNumber, positionInString, numberOfBatteriesPerString, CurrentCabinet.Batteries);
            // Opens the configuration page modally inside a navigation page, also passing the
            // cabinet's full battery list.
            await NavigationService.NavigateAsync("NavigationPage/BatteryConfigurationPage", payload, true);
            CanNavigate = true;
        }
    }
}
