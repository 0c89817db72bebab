/*
 * Bindable item pairing a gateway battery slot's index with its status; each setter raises a
 * change notification only when the value differs.
 */
using Prism.Mvvm;

namespace Ace.ViewModel.Install
{
    public class ConfigureGatewayBatterySlotViewModel : BindableBase
    {
        private int _index;

        private GatewayBatterySlotStatusTypes _status;

        public int Index
        {
            get { return _index; }
            set { SetProperty(ref _index, value); }
        }

        public GatewayBatterySlotStatusTypes Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
    }
}
