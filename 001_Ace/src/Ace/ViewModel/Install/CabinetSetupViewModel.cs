/*
 * Edits a cabinet's layout (shelves, batteries per shelf, strings) and its attributes. Ventilation
 * tubes and cooling are held as "Yes"/"No" strings, and placement as "Indoor"/"Outdoor". The
 * values are loaded from the SetupPayload in OnNavigatingTo. Changing shelves or batteries per
 * shelf asks for confirmation when the cabinet already has installed batteries. NextStepNavigation
 * checks that the batteries split evenly across strings and rebuilds the battery list when needed.
 * It then writes the values back to CurrentCabinet, recomputes the total steps, saves the report
 * and moves to the temperature sensor page.
 */
using System.Linq;
using System.Threading.Tasks;
using Ace.Api;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Install;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    using Battery = Ace.Model.Battery;
    public class CabinetSetupViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDataService _dataService;
        private readonly ILanguageHelper _languageHelper;
        private string _activeCooling;
        private bool _hasBatteriesConfigured;
        private string _name;
        private string _placement;
        /// <summary>
        /// All three layout values start at 1, so CabinetStrings is never 0 before the payload
        /// loads.
        /// </summary>
        private int _cabinetBatteriesPerShelf = 1;
        private int _cabinetShelves = 1;
        private int _cabinetStrings = 1;
        private string _ventilationTubes;

        public CabinetSetupViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter)
            : base(AceViews.Cabinet, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dataService = dataService;
            _languageHelper = languageHelper;
        }

        public string VentilationTubes
        {
            get { return _ventilationTubes; }
            set { SetProperty(ref _ventilationTubes, value); }
        }

        public string ActiveCooling
        {
            get { return _activeCooling; }
            set { SetProperty(ref _activeCooling, value); }
        }

        public string Placement
        {
            get { return _placement; }
            set { SetProperty(ref _placement, value); }
        }

        public int CabinetShelves
        {
            get { return _cabinetShelves; }
            // The setter does not assign directly. The value is applied only after any
            // confirmation completes, and a declined prompt leaves the value and notifications
            // unchanged.
            set { UpdateCabinteShelves(value); }
        }

        public int CabinetBatteriesPerShelf
        {
            get { return _cabinetBatteriesPerShelf; }
            set { UpdateBatteriesPerShelf(value); }
        }

        private async void UpdateBatteriesPerShelf(int value)
        {
            var update = true;
            // Setting the same value skips the dialog and just reapplies it.
            if (value != _cabinetBatteriesPerShelf)
            {
                update = await DisplayBatteryClearWarning();
            }

            if (update)
            {
                SetProperty(ref _cabinetBatteriesPerShelf, value, nameof(CabinetBatteriesPerShelf));
            }
        }

        private async void UpdateCabinteShelves(int value)
        {
            var update = true;
            if (value != _cabinetShelves)
            {
                update = await DisplayBatteryClearWarning();
            }

            if (update)
            {
                SetProperty(ref _cabinetShelves, value, nameof(CabinetShelves));
            }
        }

        private async Task<bool> DisplayBatteryClearWarning()
        {
            // Without installed batteries no prompt is shown and the change is accepted.
            if (!_hasBatteriesConfigured)
            {
                return true;
            }

            // The result is true when the user picks Ok, which is the accept button, and false for
            // Cancel.
            return await _pageDialogService.DisplayAlertAsync(
                _languageHelper.Get(LanguageKeys.CabinetSetup.BatteriesInstalledTitle),
                _languageHelper.Get(LanguageKeys.CabinetSetup.BatteriesInstalledBody),
                _languageHelper.Get(LanguageKeys.General.Ok),
                _languageHelper.Get(LanguageKeys.General.Cancel));
        }

        public int CabinetStrings
        {
            get { return _cabinetStrings; }
            set { SetProperty(ref _cabinetStrings, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<SetupPayload>();
            if (payload != null)
            {
                // These strings must match the ones compared in NextStepNavigation, or the saved
                // flags come out false or Outdoor.
                VentilationTubes = payload.Cabinet.VentilationTubes ? "Yes" : "No";
                ActiveCooling = payload.Cabinet.ActiveCooling ? "Yes" : "No";
                Placement = payload.Cabinet.Placement == PlacementTypes.Indoor ? "Indoor" : "Outdoor";
                // These run before the installed-battery flag is computed below, so they use its
                // earlier value. On a new instance that value is false, and loading does not
                // prompt.
                CabinetShelves = payload.Cabinet.Shelves;
                CabinetBatteriesPerShelf = payload.Cabinet.BatteriesPerShelf;
                CabinetStrings = payload.Cabinet.Strings;
                Name = payload.Cabinet.Name;
                // True when any battery of the cabinet has InstallStatus.Installed; a null cabinet
                // or a null battery list gives false.
                _hasBatteriesConfigured = payload.Cabinet?.Batteries?.Any(battery => battery.InstallStatus == InstallStatus.Installed) ?? false;
                UpdateData(payload);
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // CurrentCabinet acts as the picture model, so HasPhotos reflects whether the cabinet
            // has a photo for this view.
            CheckForPhotos(CurrentCabinet);
        }

        public void Save()
        {
            // The step count is recomputed before saving because the cabinet's ventilation setting
            // changes how many steps a cabinet needs.
            TotalSteps = CalculateNumberOfSteps();
            _dataService.Save(CurrentReport);
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentCabinet);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;

            // For example, 3 shelves × 4 = 12 batteries: 5 strings gives 2.4, which has a fraction
            // and is rejected, while 3 strings gives exactly 4 and is accepted.
            var totalBatteries = CabinetShelves * CabinetBatteriesPerShelf;
            var batteriesPerString = totalBatteries / (float)CabinetStrings;
            if(batteriesPerString > System.Math.Truncate(batteriesPerString))
            {
                await _pageDialogService.DisplayAlertAsync("Invalid configuration", "Cabinet configuration is not allowed", "Ok");
                CanNavigate = true;
                return;
            }

            // The list is rebuilt only when shelves or batteries per shelf differ from the saved
            // cabinet, or when no batteries exist. Otherwise the existing batteries and their
            // install status are kept, and a change of strings alone does not rebuild it.
            if (CurrentCabinet.BatteriesPerShelf != CabinetBatteriesPerShelf || CurrentCabinet.Shelves != CabinetShelves || CurrentCabinet.Batteries == null || CurrentCabinet.Batteries.Count == 0)
            {
                var batteries = new System.Collections.Generic.List<Battery>();

                // Numbering starts at 1 and runs shelf by shelf. For 2 shelves of 2 batteries this
                // gives (1,1), (1,2), (2,1), (2,2).
                for (var shelf = 1; shelf <= CabinetShelves; shelf++)
                {
                    for (var shelfPosition = 1; shelfPosition <= CabinetBatteriesPerShelf; shelfPosition++)
                    {
                        var battery = new Battery
                        {
                            ShelfNumber = shelf,
                            PositionOnShelf = shelfPosition
                        };

                        batteries.Add(battery);
                    }
                }

                CurrentCabinet.Batteries = batteries;
            }

            // Truncation is exact here because the check above has already rejected any fraction.
            CurrentCabinet.BatteriesPerString = (int)batteriesPerString;
            CurrentCabinet.VentilationTubes = VentilationTubes == "Yes";
            CurrentCabinet.ActiveCooling = ActiveCooling == "Yes";
            CurrentCabinet.Placement = Placement == "Indoor" ? PlacementTypes.Indoor : PlacementTypes.Outdoor;
            CurrentCabinet.Shelves = CabinetShelves;
            CurrentCabinet.BatteriesPerShelf = CabinetBatteriesPerShelf;
            CurrentCabinet.Strings = CabinetStrings;

            Save();

            // The default offset passes CurrentStep + 1 to the next page.
            await _navigationService.NavigateAsync("PlaceTempSensorPage", GetSetupPayload());
            CanNavigate = true;
        }

        /// <summary>
        /// Counts 4 base steps, plus 3 for each power domain, plus 4 for each cabinet with
        /// ventilation tubes or 3 without. For example, one domain with two cabinets, one with
        /// tubes, gives 4 + 3 + 4 + 3 = 14.
        /// </summary>
        private int CalculateNumberOfSteps()
        {
            var site = CurrentSite;
            var totalSteps = 4;

            foreach (var powerDomain in site.PowerDomains)
            {
                var powerDomainSteps = 3;

                foreach (var cabinet in powerDomain.Cabinets)
                {
                    var cabinetSteps = cabinet.VentilationTubes ? 4 : 3; 
                    powerDomainSteps += cabinetSteps;
                }

                totalSteps += powerDomainSteps;
            }
            
            return totalSteps;

        }
    }
}
