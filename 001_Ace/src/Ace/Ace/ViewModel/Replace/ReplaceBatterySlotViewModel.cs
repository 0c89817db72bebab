using Ace.Ble.Manager;
using Ace.Model;
using Ace.ViewModel.Install;

namespace Ace.ViewModel.Replace
{
   public class ReplaceBatterySlotViewModel : InstallBatterySlotViewModel
   {
      public Battery ReplacedBattery { get; set; }
   }
}
