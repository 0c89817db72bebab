/*
 * Replace-flow version of the battery installation screen that overrides three steps of
 * InstallBatteriesViewModelBase. Tapping a slot either shows its errors or opens battery
 * configuration for empty or warning slots. When a configuration result arrives,
 * UpdateBatteryStatus records the new battery in the slot and marks the battery it replaces as
 * Removed, keeping both entries in CurrentCabinet.Batteries. Moving on to gateway setup waits
 * until no BattByte configurations are running and at least one slot is not empty.
 */
using System;
using System.Linq;
using System.Reactive.Threading.Tasks;
using Ace.Api;
using Ace.Ble.BattByte;
using Ace.Ble.Manager;
using Ace.Ble.Services;
using Ace.Common;
using Ace.Common.Extensions;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Model;
using Ace.Payload.Battery;
using Ace.ViewModel.Install;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Replace
{
   using Battery = Ace.Model.Battery;
   public class ReplaceBatteriesViewModel : InstallBatteriesViewModelBase
   {
      public ReplaceBatteriesViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IBattByteService battByteService, ILogWriter logWriter, IEventAggregator eventAggregator, IDataService dataService, ILanguageHelper languageHelper)
         : base(navigationService, pageDialogService, battByteService, logWriter, eventAggregator, dataService, AceViews.ReplaceBattery, languageHelper) {}

      protected override async void BatteryCellSelected(InstallBatterySlotViewModel batterySlotViewModel)
      {
         CanNavigate = false;

         // Error codes take priority over status: a slot with any BattByte or manager error opens
         // the error page whatever its status.
         if (batterySlotViewModel.BattByteErrorCodes.Any() || batterySlotViewModel.ManagerErrorCodes.Any())
         {
            var payload = new BatteryErrorPayload(batterySlotViewModel.ShelfNumber, batterySlotViewModel.PositionOnShelf, batterySlotViewModel.BattByteErrorCodes, batterySlotViewModel.ManagerErrorCodes);

            await NavigationService.NavigateAsync("BatteryErrorPage", payload, true);

            CanNavigate = true;

            return;
         }

         if (batterySlotViewModel.Status == CabinetBatterySlotStatusTypes.InProgress)
         {
            CanNavigate = true;

            return;
         }

         // Only Empty and Warning slots can be configured. In-progress slots and every other
         // status only re-enable navigation.
         if (batterySlotViewModel.Status != CabinetBatterySlotStatusTypes.Empty && batterySlotViewModel.Status != CabinetBatterySlotStatusTypes.Warning)
         {
            CanNavigate = true;

            return;
         }

         // Entries marked Previous stand for the battery being replaced, so they are skipped. If
         // the slot has no other entry, a new battery with only its shelf and position set is
         // passed on.
         var batt = CurrentCabinet.Batteries.FirstOrDefault(x => x.ShelfNumber == batterySlotViewModel.ShelfNumber && x.PositionOnShelf == batterySlotViewModel.PositionOnShelf && !(x.InstallStatus == InstallStatus.Previous)) ?? new Battery
         {
            PositionOnShelf = batterySlotViewModel.PositionOnShelf,
            ShelfNumber = batterySlotViewModel.ShelfNumber
         };

         // Batteries per string is the total slot count divided by the string count. For example,
         // 4 per shelf on 6 shelves over 2 strings gives 12.
         var battsPerString = CurrentCabinet.BatteriesPerShelf * CurrentCabinet.Shelves / CurrentCabinet.Strings;
         var param = new BatteryConfigurationPayload(CurrentCabinet.Strings, batt.MacAddress, batt.SerialNumber, batt.ShelfNumber, batt.PositionOnShelf, batt.StringNumber, batt.PositionInString, battsPerString, CurrentCabinet.Batteries);
         await NavigationService.NavigateAsync("NavigationPage/BatteryConfigurationPage", param, true);

         CanNavigate = true;
      }

      protected override void UpdateBatteryStatus(InstallStatus status, string macAddress, int shelf, int positionOnShelf, string serialNumber, int stringNumber, int positionInString, DateTimeOffset installationDate, float temperature, float voltage, string firmware)
      {
         // A MAC address may appear in only one current entry. Any non-Previous battery already
         // holding it, for example one configured earlier in another slot, is reset first. ToList
         // copies the matches before Reset runs.
         foreach (var battery in CurrentCabinet.Batteries.Where(x => x.MacAddress == macAddress && !(x.InstallStatus == InstallStatus.Previous)).ToList())
         {
            battery.Reset();
         }

         // The target is the current entry for this slot, one that is neither Previous nor
         // Removed. If none exists, one is created and added so the result is not lost.
         var replacedBattery = CurrentCabinet.Batteries.FirstOrDefault(x => x.ShelfNumber == shelf && x.PositionOnShelf == positionOnShelf && x.InstallStatus != InstallStatus.Previous && !(x.InstallStatus == InstallStatus.Removed));
         if (replacedBattery == null)
         {
            replacedBattery = new Battery
            {
               ShelfNumber = shelf,
               PositionOnShelf = positionOnShelf
            };

            CurrentCabinet.Batteries.Add(replacedBattery);
         }

         replacedBattery.InstallStatus = status;
         replacedBattery.MacAddress = macAddress;
         replacedBattery.SerialNumber = serialNumber;
         replacedBattery.StringNumber = stringNumber;
         replacedBattery.PositionInString = positionInString;
         replacedBattery.InstallationDate = installationDate;
         replacedBattery.Temperature = temperature;
         replacedBattery.OCV = voltage;
         replacedBattery.FirmwareVersion = firmware;

         // The entry that held the slot before the replacement changes from Previous to Removed,
         // which keeps it out of later slot lookups.
         var previousBattery = CurrentCabinet.Batteries.FirstOrDefault(x => x.ShelfNumber == shelf && x.PositionOnShelf == positionOnShelf && x.InstallStatus == InstallStatus.Previous);
         if (previousBattery != null)
         {
            previousBattery.InstallStatus = InstallStatus.Removed;
         }

         UpdateBatterySlot(replacedBattery);
      }

      protected override async void NextStepNavigation()
      {
         CanNavigate = false;

         var batteries = Batteries.SelectMany(x => x).ToList();

         if (BattByteService.RunningConfigurations)
         {
            await PageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.InstallBatteries.CannotContinue), LanguageHelper.Get(LanguageKeys.InstallBatteries.PendingConfigurations), LanguageHelper.Get(LanguageKeys.General.Ok));
            CanNavigate = true;

            return;
         }

         // The flattened list holds every slot across all shelves. Continuing needs at least one
         // slot whose status is not Empty.
         if (batteries == null || batteries.Count == 0 || batteries.All(x => x.Status == CabinetBatterySlotStatusTypes.Empty))
         {
            await PageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.InstallBatteries.CannotContinue), LanguageHelper.Get(LanguageKeys.InstallBatteries.NoBatteriesConfigured), LanguageHelper.Get(LanguageKeys.General.Ok));
            CanNavigate = true;

            return;
         }

         StopBackgrounConfiguration();
         await NavigationService.NavigateAsync("ReplaceConfigureGatewayPage", GetSetupPayload(1));

         CanNavigate = true;
      }
   }
}
