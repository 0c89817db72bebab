/*
 * Base for the view models of a Bluetooth connection flow. Its three commands call the abstract
 * Connect, Cancel and Complete that subclasses supply, and State changes are applied on the main
 * thread.
 */
using Prism.Mvvm;
using Xamarin.Forms;

namespace Ace.ViewModel.Battery
{
    public abstract partial class BleViewModelBase : BindableBase
    {
        private DeviceState _state;

        public Command ConnectCommand
        {
            get
            {
                // A new Command is built on every read, so each binding gets its own instance.
                return new Command(Connect);
            }
        }

        public Command CancelCommand
        {
            get
            {
                return new Command(Cancel);
            }
        }

        public Command ContinueCommand
        {
            get
            {
                return new Command(Complete);
            }
        }

        public DeviceState State
        {
            get => _state;
            set
            {
                // The value is stored later on the main thread, so reading State right after
                // setting it may still return the old value.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetProperty(ref _state, value);
                });
            }
        }

        protected abstract void Connect();
        protected abstract void Cancel();
        protected abstract void Complete();

    }
}
