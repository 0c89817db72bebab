/*
 * Edits where one battery sits in a cabinet: its MAC address, serial number, string number and
 * position in that string. OnNavigatingTo fills the fields first from a ScanPayload and then from
 * a BatteryConfigurationPayload. The configuration load clears the dirty flag, so only later edits
 * count. Every field setter flags a change, and string or position changes rerun the conflict
 * check against the cabinet's current batteries. When a MAC is present, Done validates it and the
 * position, then goes back and returns a new payload only if something changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload;
using Ace.Payload.Battery;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Battery
{
    public class BatteryConfigurationViewModel : AceViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;

        private int _stringNumberMax;
        private int _stringNumber;
        private int _positionInString;
        private int _positionInStringMax;
        private string _serialNumber;
        private string _macAddress;
        /// <summary>
        /// Set by any setter whose value changes and cleared only at the end of
        /// UpdateFromConfigurationPayload. It decides whether Done sends a payload back.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Batteries already in the cabinet, taken from the configuration payload. Until one
        /// arrives this is null, and the position check then finds no conflict.
        /// </summary>
        private List<Model.Battery> _currentBatteries;
        private bool _positionValid;
        private string _validationMessage;

        public BatteryConfigurationViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            // These assignments go through the setters, so moving off the 0 defaults already sets
            // _dirty. The position check also runs here with no battery list.
            StringNumberMax = 1;
            StringNumber = 1;
            PositionInString = 1;
            StringNumber = 1;
            PositionOnShelf = 0;
            Shelf = 0;

            // ObservesCanExecute ties each command to CanNavigate, so setting CanNavigate false in
            // Done or StartScan disables all three commands until it is restored.
            DoneCommand = new DelegateCommand(Done).ObservesCanExecute((() => CanNavigate));
            StartScanCommand = new DelegateCommand(StartScan).ObservesCanExecute((() => CanNavigate));
            ClearCommand = new DelegateCommand(Clear).ObservesCanExecute((() => CanNavigate));
            PositionValid = false;
        }

        public DelegateCommand DoneCommand { get; }

        public DelegateCommand ClearCommand { get; }

        public DelegateCommand StartScanCommand { get; }

        public int PositionOnShelf { get; set; }

        public int Shelf { get; set; }

        public int StringNumber
        {
            get => _stringNumber;
            set
            {
                // The dirty flag is raised before the range check. A value of zero or less still
                // sets _dirty, while the stored number stays unchanged.
                if (value != _stringNumber)
                {
                    _dirty = true;
                }

                if (value <= 0)
                {
                    return;
                }

                SetProperty(ref _stringNumber, value);

                UpdateValidatePosition();
            }
        }

        public int StringNumberMax
        {
            get => _stringNumberMax;
            set
            {
                if (value != _stringNumberMax)
                {
                    _dirty = true;
                }

                SetProperty(ref _stringNumberMax, value);
            }
        }

        public int PositionInString
        {
            get => _positionInString;
            set
            {
                if (_positionInString != value)
                {
                    _dirty = true;
                }
                SetProperty(ref _positionInString, value);

                UpdateValidatePosition();
            }
        }

        public int PositionInStringMax
        {
            get => _positionInStringMax;
            set
            {
                if (_positionInStringMax != value)
                {
                    _dirty = true;
                }
                SetProperty(ref _positionInStringMax, value);
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                // The value is stored upper-cased and compared upper-cased, so entering "ab12"
                // over "AB12" does not set _dirty. A null value stays null.
                string serial = value?.ToUpper();
                if (_serialNumber != serial)
                {
                    _dirty = true;
                }
                SetProperty(ref _serialNumber, serial);
            }
        }

        public string MacAddress
        {
            get => _macAddress;
            set
            {
                if (_macAddress != value)
                {
                    _dirty = true;
                }
                SetProperty(ref _macAddress, value);
            }
        }

        public bool PositionValid
        {
            get => _positionValid;
            set => SetProperty(ref _positionValid, value);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Scan data is applied first. When a configuration payload is also present, it
            // overwrites the MAC and serial and resets _dirty to false.
            UpdateFromScanPayload(parameters);
            UpdateFromConfigurationPayload(parameters);
        }

        private bool IsMacAddressEmpty()
        {
            if (string.IsNullOrWhiteSpace(MacAddress))
            {
                return true;
            }
            return false;
        }

        private void UpdateFromConfigurationPayload(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<BatteryConfigurationPayload>();

            if (payload == null)
            {
                return;
            }

            MacAddress = payload.MacAddress;
            SerialNumber = payload.SerialNumber;
            Shelf = payload.Shelf;
            PositionOnShelf = payload.PositionOnShelf;
            StringNumber = payload.String;
            // A position in string of 0 means none was set, so the shelf position is used instead.
            // For example, PositionInString 0 with PositionOnShelf 3 gives 3.
            PositionInString = payload.PositionInString == 0 ? PositionOnShelf : payload.PositionInString;
            StringNumberMax = payload.CurrentCabinetStrings;
            PositionInStringMax = payload.StringLength;
            _currentBatteries = payload.CurrentCabinetBatteries;
            // Runs again after _currentBatteries is assigned, because the checks fired by the
            // setters above used the previous list.
            UpdateValidatePosition();
            // Reset last so the assignments above, which all go through dirty-flagging setters, do
            // not count as user edits.
            _dirty = false;
        }

        private void UpdateFromScanPayload(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<ScanPayload>();

            if (payload == null)
            {
                return;
            }

            MacAddress = payload.MacAddress;
            SerialNumber = payload.SerialNumber;
        }

        private async void Done()
        {
            // Disables the commands so a second tap cannot start another validation or navigation
            // while this one is awaiting.
            CanNavigate = false;
            // With no MAC address entered, both checks are skipped and the page closes straight
            // away.
            if (!IsMacAddressEmpty())
            {
                // ValidateMacAddress rewrites MacAddress into its normalized form as a side
                // effect, and that rewrite can itself set _dirty.
                var macAddressValidation = ValidateMacAddress();
                if (!macAddressValidation.Item1)
                {
                    await DisplayValidationErrorMessage("Invalid MAC address", macAddressValidation.Item2);
                    CanNavigate = true;
                    return; //Do not exit if nothing valid
                }

                var positionValidation = ValidateBatteryStringData();
                if (!positionValidation.Item1)
                {
                    await DisplayValidationErrorMessage("Position taken", positionValidation.Item2);
                    CanNavigate = true;
                    return;
                }

            }

            // Stays null unless something was changed after loading, so an unchanged page returns
            // without a new configuration.
            BatteryConfigurationPayload payload = null;
            if (_dirty)
            {
                payload = new BatteryConfigurationPayload(MacAddress, SerialNumber, Shelf, PositionOnShelf, StringNumber, PositionInString, PositionInStringMax);
            }

            await _navigationService.GoBackAsync(payload);
            CanNavigate = true;
        }

        private async Task DisplayValidationErrorMessage(string title, string message)
        {
            // A null message means there is nothing to report, so no alert is shown. Both
            // validators return a null message only on success.
            if (message == null)
            {
                return;
            }
            await _pageDialogService.DisplayAlertAsync(title, message, "OK");
        }

        private Tuple<bool, string> ValidateBatteryStringData()
        {
            // FirstOrDefault returns the first conflicting battery or null. A null list also
            // yields null, through the null-conditional operator.
            var resultBattery = _currentBatteries?.FirstOrDefault(BatteryInPositionQuery);
 
            if (resultBattery == null)
            {
                return new Tuple<bool, string>(true, null);
            }

            string message = $"BattByte {resultBattery.SerialNumber} is already in string {StringNumber} with position {PositionInString}";
            return new Tuple<bool, string>(false, message);

        }

        private bool BatteryInPositionQuery(Model.Battery battery)
        {
            // A conflict needs the same string and position, a MAC and a serial that both differ
            // from the ones being edited, and an install status other than Empty, Previous or
            // Removed. A battery that matches either identifier is therefore treated as this one.
            return battery.StringNumber == StringNumber && battery.PositionInString == PositionInString &&
                battery.MacAddress != MacAddress && battery.SerialNumber != SerialNumber && InstallStatus(battery);
        }

        private static bool InstallStatus(Model.Battery battery)
        {
            return battery.InstallStatus != Model.InstallStatus.Empty && battery.InstallStatus != Model.InstallStatus.Previous &&
                   battery.InstallStatus != Model.InstallStatus.Removed;
        }

        private Tuple<bool, string> ValidateMacAddress()
        {
            // Normalizes first: "aa:bb:cc:dd:ee:ff" becomes "AABBCCDDEEFF", which is twelve
            // characters and passes. Done calls this only with a non-blank MacAddress.
            FormatMacAddress();
            if (MacAddress.Length == 12)
            {
                return new Tuple<bool, string>(true, null);
            }

            string message = "";
            if (MacAddress.Length > 12)
            {
                message = "MacAddress is too long";
            } 
            else if (MacAddress.Length < 12)
            {
                message = "MacAddress is too short";
            }

            return new Tuple<bool, string>(false, message);
        }

        private void FormatMacAddress()
        {
            MacAddress = MacAddress?.ToUpper().Replace(":", "");
        }

        private async void StartScan()
        {
            CanNavigate = false;

            await _navigationService.NavigateAsync("NavigationPage/BatteryScanPage");

            CanNavigate = true;
        }

        private void Clear()
        {
            // Uses empty strings, which IsMacAddressEmpty treats as no MAC, so Done then skips
            // validation. Each assignment sets _dirty if the old value differed.
            MacAddress = "";
            SerialNumber = "";
        }

        private void UpdateValidatePosition()
        {
            var validateResult = ValidateBatteryStringData();
            // PositionValid is set to the negation of the check result, so it is true when a
            // conflicting battery was found, and ValidationMessage then holds that battery's text.
            // With no conflict, the message becomes null.
            PositionValid = !validateResult.Item1;
            ValidationMessage = validateResult.Item2;
        }

    }
}
