/*
 * Builds the photo review step of an install by turning the site, each power domain and each
 * cabinet into titled sections of photo slots. The sections are built from the setup payload when
 * the page is navigated to. Taking or deleting a photo edits the model's Pictures dictionary,
 * which is keyed by step view Id, so the report changes in memory straight away. All four commands
 * observe CanNavigate, and each async handler clears it until its await returns. The report is
 * only written to storage by Save when the page is destroyed.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload;
using Ace.Payload.Install;
using Ace.ViewModel.Install.PhotoSummary;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Ace.Common.Utils;

namespace Ace.ViewModel.Install
{
    public class PhotoSummaryViewModel : AceInstallViewModelBase, INavigationAware, IDestructible
    {
        private readonly INavigationService _navigationService;
        private ObservableCollection<Section> _sections;

        private readonly IPageDialogService _pageDialogService;
        private readonly ILanguageHelper _languageHelper;
        private readonly IDataService _dataService;

        public PhotoSummaryViewModel(INavigationService navigationService, IPageDialogService pageDialogService, ILanguageHelper languageHelper,
                                     IDataService dataService, ILogWriter logWriter)
        : base(AceViews.PhotoSummary, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _languageHelper = languageHelper;
            _dataService = dataService;

            // Each command takes the tapped slot as its parameter. ObservesCanExecute re-evaluates
            // CanExecute whenever CanNavigate raises a change, so this one flag enables or
            // disables all four commands.
            SelectPhotoCommand = new DelegateCommand<PhotoViewModel>(SelectPhoto)
                .ObservesCanExecute(() => CanNavigate);

            DeletePhotoCommand = new DelegateCommand<PhotoViewModel>(DeletePhoto)
                .ObservesCanExecute(() => CanNavigate);

            TakePhotoCommand = new DelegateCommand<PhotoViewModel>(TakePhoto)
                .ObservesCanExecute(() => CanNavigate);

            InfoCommand = new DelegateCommand<PhotoViewModel>(DisplayInfo)
                .ObservesCanExecute(() => CanNavigate);
        }

        public ObservableCollection<Section> Sections
        {
            get { return _sections; }
            set { SetProperty(ref _sections, value); }
        }

        public DelegateCommand<PhotoViewModel> SelectPhotoCommand { get; }

        public DelegateCommand<PhotoViewModel> TakePhotoCommand { get; }

        public DelegateCommand<PhotoViewModel> DeletePhotoCommand { get; }

        public DelegateCommand<PhotoViewModel> InfoCommand { get; }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Without a SetupPayload nothing happens, and Sections keeps its previous value, which
            // is null on a first visit.
            var payload = parameters.GetPayload<SetupPayload>();

            if (payload != null)
            {
                // UpdateData runs before the sections are built, so base-class state comes from
                // the same payload.
                UpdateData(payload);
                Sections = CreateSections(payload);
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        { }

        public void OnNavigatedTo(NavigationParameters parameters)
        { }

        /// <summary>
        /// Sections come out in this order: the site, then for each power domain its gateway
        /// section followed by one section per cabinet. For example, one domain with two cabinets
        /// gives four sections: site, domain, cabinet one, cabinet two.
        /// </summary>
        private ObservableCollection<Section> CreateSections(SetupPayload setupPayload)
        {
            // A missing dictionary entry leaves the picture null, but the slot is still created,
            // just without a picture.
            Picture sitePicture = null;

            if (setupPayload.Site.Pictures.ContainsKey(AceViews.SiteSetup.Id))
            {
                sitePicture = setupPayload.Site.Pictures[AceViews.SiteSetup.Id];
            }

            var siteSetupPhotoVm = new PhotoViewModel(AceViews.SiteSetup, sitePicture, setupPayload.Site);
            var sections = new ObservableCollection<Section>();

            sections.Add(new Section(setupPayload.Site.Name, siteSetupPhotoVm));

            foreach (PowerDomain powerDomain in setupPayload.Site.PowerDomains)
            {
                Picture powerDomainPicture = null;

                if (powerDomain.Pictures.ContainsKey(AceViews.PowerDomainSetup.Id))
                {
                    powerDomainPicture = powerDomain.Pictures[AceViews.PowerDomainSetup.Id];
                }

                // Only the gateway slot gets an extra localized label from the language helper;
                // the other slots are built without one.
                var gatewayPhotoVm = new PhotoViewModel(AceViews.PowerDomainSetup, powerDomainPicture, powerDomain, _languageHelper.Get(LanguageKeys.PhotoSummary.Gateway));
                var powerDomainSection = new Section($"{powerDomain.Name}", gatewayPhotoVm);

                sections.Add(powerDomainSection);

                foreach (Cabinet cabinet in powerDomain.Cabinets)
                {
                    Picture cabinetPicture = null;
                    // The ventilation tube picture is looked up for every cabinet but is only used
                    // when tubes are installed.
                    Picture ventTubesPicture = null;
                    Picture tempSensorPicture = null;
                    Picture electricalPicture = null;

                    if (cabinet.Pictures.ContainsKey(AceViews.Cabinet.Id))
                    {
                        cabinetPicture = cabinet.Pictures[AceViews.Cabinet.Id];
                    }

                    if (cabinet.Pictures.ContainsKey(AceViews.VentilationTubes.Id))
                    {
                        ventTubesPicture = cabinet.Pictures[AceViews.VentilationTubes.Id];
                    }

                    if (cabinet.Pictures.ContainsKey(AceViews.PlaceTempSensor.Id))
                    {
                        tempSensorPicture = cabinet.Pictures[AceViews.PlaceTempSensor.Id];
                    }

                    if (cabinet.Pictures.ContainsKey(AceViews.ElectricalSetup.Id))
                    {
                        electricalPicture = cabinet.Pictures[AceViews.ElectricalSetup.Id];
                    }

                    var cabinetPhotoVm= new PhotoViewModel(AceViews.Cabinet, cabinetPicture, cabinet);
                    var tempSensorPhotoVm = new PhotoViewModel(AceViews.PlaceTempSensor, tempSensorPicture, cabinet);
                    var electricalPhotoVm = new PhotoViewModel(AceViews.ElectricalSetup, electricalPicture, cabinet);
                    // A cabinet section always starts with three slots in this order: cabinet,
                    // temperature sensor, electrical. For example, domain "North" and cabinet "C1"
                    // give the title "North: C1".
                    var cabinetSection = new Section($"{powerDomain.Name}: {cabinet.Name}", new[] { cabinetPhotoVm, tempSensorPhotoVm, electricalPhotoVm });

                    // The ventilation slot is appended as a fourth slot only when tubes are
                    // installed, so a stored tube picture is not shown otherwise.
                    if (cabinet.VentilationTubesInstalled)
                    {
                        var ventTubesPhotoVm = new PhotoViewModel(AceViews.VentilationTubes, ventTubesPicture, cabinet);
                        cabinetSection.Add(ventTubesPhotoVm);
                    }

                    sections.Add(cabinetSection);
                }
            }

            return sections;
        }

        /// <summary>
        /// Forwards the slot's step view to the base DisplayInfo overload.
        /// </summary>
        public void DisplayInfo(PhotoViewModel obj)
        {
            DisplayInfo(obj.AceView);
        }

        /// <summary>
        /// Opens the image viewer modally inside a navigation page, pointed at the local file named
        /// from the photo's Id. The slot must already hold a photo.
        /// </summary>
        private async void SelectPhoto(PhotoViewModel photoVm)
        {
            CanNavigate = false;

            await _navigationService.NavigateAsync($"{AceNavigation.NavigationPage}/{AceNavigation.ImageViewerPage}",
                                                    new ImageViewerPayload(showPhoto: true, filename: ImageHelper.PhotoLocalFilename(photoVm.Photo.Id)), useModalNavigation: true);
            CanNavigate = true;
        }

        /// <summary>
        /// Removes the stored picture from the owning model's dictionary by its view Id. HasPhoto
        /// is cleared even when the slot held no photo or has no owning model.
        /// </summary>
        private void DeletePhoto(PhotoViewModel photoVm)
        {
            if (photoVm.Photo != null)
            {
                photoVm.PictureDictionaryModel?.Pictures.Remove(photoVm.Photo.ViewId);
            }

            photoVm.HasPhoto = false;
        }

        private async void TakePhoto(PhotoViewModel photoVm)
        {
            // Slots without a step Id are ignored, and CanNavigate is left as it was.
            if (string.IsNullOrWhiteSpace(photoVm.StepId))
            {
                return;
            }

            CanNavigate = false;

            // A new Picture is created for the slot's view before shooting. The camera writes to
            // the local file derived from that new picture's Id.
            var photo = new Picture(photoVm.AceView);
            var hasPhoto = await AceApi.Instance.CameraService.TakePicture(ImageHelper.PhotoLocalFilename(photo.Id));

            // If the camera reports no picture, the model and the slot are left unchanged and any
            // earlier photo stays.
            if (hasPhoto)
            {
                if (photoVm.PictureDictionaryModel != null)
                {
                    // The indexer adds or replaces the entry under the view Id, so a retake
                    // overwrites the previous picture for that step.
                    photoVm.PictureDictionaryModel.Pictures[photo.ViewId] = photo;
                }

                photoVm.Photo = photo;
                photoVm.HasPhoto = true;
                photoVm.StepId = photoVm.StepId; // hack to get ProgressTable name to update on label
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Moves on to the finalize page with the current setup payload; nothing is saved here.
        /// </summary>
        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            await _navigationService.NavigateAsync($"{AceNavigation.FinalizePage}", GetSetupPayload());

            CanNavigate = true;
        }

        /// <summary>
        /// Prism calls this when the page is removed, and it is where photo additions and deletions
        /// reach storage.
        /// </summary>
        public void Destroy()
        {
            Save();
        }

        private void Save()
        {
            _dataService.Save(CurrentReport);
        }
    }
}
