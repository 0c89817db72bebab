/*
 * Handles the temperature sensor step for the current cabinet. The bound Installed string
 * ("Yes"/"No") is written through to the cabinet's InstalledTempSensor flag. Moving on runs Save,
 * which asks for confirmation when the sensor is not installed, or is installed but has no photos.
 * Only after that does it store the report and open the battery installation page. Commands and
 * navigation are gated by CanNavigate, which each async handler clears until its await completes.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Ace.Common.Utils;

namespace Ace.ViewModel.Install
{
    public class PlaceTempSensorViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDataService _dataService;
        private readonly ILanguageHelper _languageHelper;

        public PlaceTempSensorViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter)
            : base(AceViews.PlaceTempSensor, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _dataService = dataService;
            _languageHelper = languageHelper;

            ImageTappedCommand = new DelegateCommand<string>(DisplayImageViewer)
                .ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand<string> ImageTappedCommand { get; }

        /// <summary>
        /// Only the exact string "Yes" maps to true; "No", null or any other value sets the cabinet
        /// flag to false.
        /// </summary>
        private string _installed;
        public string Installed
        {
            get { return _installed; }
            set
            {
                SetProperty(ref _installed, value);

                // While no cabinet is loaded the write-through is skipped, so setting Installed
                // only changes the bound value.
                if (CurrentCabinet != null)
                {
                    CurrentCabinet.InstalledTempSensor = Installed == "Yes";
                }
            }
        }

        /// <summary>
        /// Returns false, and saves nothing, when the user answers No to a prompt. The two prompts
        /// never both show: the first needs the sensor not installed, the second needs it installed
        /// with no photos. CurrentCabinet is expected to be set.
        /// </summary>
        public async Task<bool> Save()
        {
            if (!CurrentCabinet.InstalledTempSensor)
            {
                var response = await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.PlaceTempSensor.NotInstalledTitle),
                                                    _languageHelper.Get(LanguageKeys.PlaceTempSensor.NotInstalledText),
                                                    _languageHelper.Get(LanguageKeys.General.Yes),
                                                    _languageHelper.Get(LanguageKeys.General.No));
                if (!response)
                {
                    return false;
                }
            }
            
            if (CurrentCabinet.InstalledTempSensor && !HasPhotos)
            {
                var response = await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.PlaceTempSensor.MissingPhotoTitle),
                                                    _languageHelper.Get(LanguageKeys.PlaceTempSensor.MissingPhotoText),
                                                    _languageHelper.Get(LanguageKeys.General.Yes),
                                                    _languageHelper.Get(LanguageKeys.General.No));
                if (!response)
                {
                    return false;
                }
            }

            // Reached only when no prompt was shown or the user answered Yes.
            _dataService.Save(CurrentReport);
            return true;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var payload = parameters.GetPayload<SetupPayload>();

            if (payload != null)
            {
                UpdateData(payload);
                // Seeds the bound value from the model; through the setter, the same value is also
                // written back to the cabinet.
                Installed = (CurrentCabinet.InstalledTempSensor) ? "Yes" : "No";
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        { }

        /// <summary>
        /// Prism calls this after OnNavigatingTo, so any setup payload has already been applied
        /// when photos are checked.
        /// </summary>
        public void OnNavigatedTo(NavigationParameters parameters)
        {
            CheckForPhotos(CurrentCabinet);
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentCabinet);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            var isValid = await Save();

            // After a declined prompt the page stays put and CanNavigate is restored, so the user
            // can change the answer or add a photo.
            if (!isValid)
            {
                CanNavigate = true;
                return;
            }

            await _navigationService.NavigateAsync(AceViews.InstallBatteriesPage.Page, GetSetupPayload());
            CanNavigate = true;
        }

        /// <summary>
        /// Shows the tapped image by name in a modal image viewer wrapped in a navigation page.
        /// </summary>
        private async void DisplayImageViewer(string imageName)
        {
            CanNavigate = false;
            await _navigationService.NavigateAsync($"{AceNavigation.NavigationPage}/{AceNavigation.ImageViewerPage}",
                                                    new ImageViewerPayload(imageName), useModalNavigation: true);
            CanNavigate = true;
        }
    }
}
