/*
 * Install battery slot view model that also holds the battery it replaces.
 */
using Ace.Ble.Manager;
using Ace.Model;
using Ace.ViewModel.Install;

namespace Ace.ViewModel.Replace
{
   using Battery = Ace.Model.Battery;
   public class ReplaceBatterySlotViewModel : InstallBatterySlotViewModel
   {
      public Battery ReplacedBattery { get; set; }
   }
}
