/*
 * Shows the error codes reported for a battery and its manager, then returns the user's choice to
 * the previous page. OnNavigatingTo reads a BatteryErrorPayload, turns both code lists into
 * strings for display, and keeps the shelf and position. Each of the three commands goes back with
 * a BatteryErrorResultPayload. That payload names one action together with the same shelf and
 * position, so the caller can tell which battery the answer belongs to.
 */
using System.Collections.Generic;
using System.Linq;
using Ace.Payload.Battery;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Ace.Extensions;

namespace Ace.ViewModel.Battery
{
    public class BatteryErrorViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private List<string> _battByteErrorCodes;
        private List<string> _managerErrorCodes;

        public BatteryErrorViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            ContinueCommand = new DelegateCommand(Continue);
            RemoveCommand = new DelegateCommand(Remove);
            AddAnywayCommand = new DelegateCommand(AddAnyway);
        }

        public List<string> BattByteErrorCodes
        {
            get => _battByteErrorCodes;
            set => SetProperty(ref _battByteErrorCodes, value);
        }

        public List<string> ManagerErrorCodes
        {
            get => _managerErrorCodes;
            set => SetProperty(ref _managerErrorCodes, value);
        }

        public DelegateCommand ContinueCommand { get; }

        public DelegateCommand RemoveCommand { get; }

        public DelegateCommand AddAnywayCommand { get; }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Without a payload, both lists stay as they were and Shelf and PositionOnShelf keep
            // their values.
            var payload = parameters.GetPayload<BatteryErrorPayload>();
            if (payload == null)
            {
                return;
            }

            // Each code is shown through its ToString form. Both lists in the payload must be
            // non-null, or Select throws.
            BattByteErrorCodes = payload.BattByteErrorCodes.Select(x => x.ToString()).ToList();
            ManagerErrorCodes = payload.ManagerErrorCodes.Select(x => x.ToString()).ToList();
            Shelf = payload.Shelf;
            PositionOnShelf = payload.PositionOnShelf;
        }

        public int Shelf { get; set; }

        public int PositionOnShelf { get; set; }

        /// <summary>
        /// AddAnyway, Remove and Continue differ only in the action they send back. None of them
        /// disables a command while its navigation is pending.
        /// </summary>
        private async void AddAnyway()
        {
            var payload = new BatteryErrorResultPayload(BatteryErrorResultPayload.ActionOption.AddAnyway, Shelf, PositionOnShelf);
            await _navigationService.GoBackAsync(payload);
        }

        private async void Remove()
        {
            var payload = new BatteryErrorResultPayload(BatteryErrorResultPayload.ActionOption.Remove, Shelf, PositionOnShelf);
            await _navigationService.GoBackAsync(payload);
        }

        private async void Continue()
        {
            var payload = new BatteryErrorResultPayload(BatteryErrorResultPayload.ActionOption.Continue, Shelf, PositionOnShelf);
            await _navigationService.GoBackAsync(payload);
        }
    }
}
