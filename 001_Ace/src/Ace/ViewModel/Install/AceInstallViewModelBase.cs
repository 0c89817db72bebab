/*
 * Base for the install wizard steps. It holds the current report, site, cabinet and power domain,
 * with a step counter, and passes them between pages in a SetupPayload. UpdateData loads them, and
 * GetSetupPayload builds the payload for the next page. NextStepCommand calls the abstract
 * NextStepNavigation, and every command is gated on CanNavigate. Photo capture first validates,
 * through reflection, every property whose type implements IValidableProperty. It then takes a
 * picture and stores it in the model under the view's id, and HasPhotos is refreshed from that
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ace.Api;
using Ace.Api.Services;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Common.Validation;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Install
{
    using Report = Ace.Model.Report;
    public abstract class AceInstallViewModelBase : AceViewModelBase
    {
        private int _currentStep;
        private int _totalSteps;
        private bool _hasPhotos;
        private string _errorMessage;
        private bool _isValid;

        protected abstract void NextStepNavigation();

        /// <summary>
        /// Chains to the other constructor so the commands exist, then sets AceView. Without
        /// AceView, photo capture and CheckForPhotos return early.
        /// </summary>
        public AceInstallViewModelBase(AceView aceView, INavigationService navigationService, ILogWriter logWriter)
            : this(navigationService, logWriter)
        {
            AceView = aceView;
        }

        public AceInstallViewModelBase(INavigationService navigationService, ILogWriter logWriter)
            : base(navigationService, logWriter)
        {
            NextStepCommand = new DelegateCommand(NextStep).ObservesCanExecute(() => CanNavigate);
            NavigateHomeCommand = new DelegateCommand(NavigateHome).ObservesCanExecute(() => CanNavigate);
            TakePhotoCommand = new DelegateCommand(TakePhoto).ObservesCanExecute(() => CanNavigate);
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public int TotalSteps
        {
            get { return _totalSteps; }
            set { SetProperty(ref _totalSteps, value); }
        }

        public int CurrentStep
        {
            get { return _currentStep; }
            set { SetProperty(ref _currentStep, value); }
        }

        public bool HasPhotos
        {
            get { return _hasPhotos; }
            set { SetProperty(ref _hasPhotos, value); }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        public DelegateCommand NavigateHomeCommand { get; }

        public Report CurrentReport { get; set; }

        public Site CurrentSite { get; set; }

        public Cabinet CurrentCabinet { get; set; }

        public PowerDomain CurrentPowerDomain { get; set; }

        public AceView AceView { get; protected set; }

        public void UpdateData(SetupPayload setupPayload)
        {
            CurrentReport = setupPayload.Report;
            CurrentSite = setupPayload.Site;
            CurrentCabinet = setupPayload.Cabinet;
            CurrentPowerDomain = setupPayload.PowerDomain;
            CurrentStep = setupPayload.CurrentStep;
            TotalSteps = setupPayload.TotalSteps;
        }

        /// <summary>
        /// With CurrentStep 3, the default offset gives 4 for the next page, and an offset of 0
        /// keeps the step at 3. TotalSteps is passed on unchanged.
        /// </summary>
        public SetupPayload GetSetupPayload(int stepOffset = 1)
        {
            return new SetupPayload
            {
                Report = CurrentReport,
                Site = CurrentSite,
                Cabinet = CurrentCabinet,
                PowerDomain = CurrentPowerDomain,
                CurrentStep = CurrentStep + stepOffset,
                TotalSteps = TotalSteps
            };
        }

        protected void NextStep()
        {
            NextStepNavigation();
        }

        protected async void NavigateHome()
        {
            CanNavigate = false;
            await NavigationService.NavigateAsync($"/{Constants.BaseNavigationPage}/{Constants.StartPage}");
            CanNavigate = true;
        }

        public DelegateCommand TakePhotoCommand { get; }
        public DelegateCommand NextStepCommand { get; }

        protected virtual void TakePhoto()
        {}

        /// <summary>
        /// CanNavigate is restored on every return path, including a failed validation and a
        /// cancelled or failed capture.
        /// </summary>
        protected async Task TakePhoto(IPictureDictionaryModel pictureDictionaryModel)
        {
            CanNavigate = false;

            if (!Validate() || AceView == null)
            {
                CanNavigate = true;
                return;
            }

            var photo = new Picture(AceView);
            // The local filename comes from the new picture's id. A false result leaves the
            // model's pictures unchanged.
            var takePhotoSuccess = await AceApi.Instance.CameraService.TakePicture(photo.Id.PhotoLocalFilename());
            if (!takePhotoSuccess)
            {
                CanNavigate = true;
                return;
            }
            
            // Stored under the view's id, which is the same key CheckForPhotos looks for.
            pictureDictionaryModel.Pictures[AceView.Id] = photo;

            CheckForPhotos(pictureDictionaryModel);
            CanNavigate = true;
        }

        protected void CheckForPhotos(IPictureDictionaryModel pictureDictionaryModel)
        {
            if (AceView == null)
            {
                return;
            }

            // HasPhotos is true only when the model holds a picture under this view's id.
            HasPhotos = pictureDictionaryModel.Pictures.ContainsKey(AceView.Id);
        }

        /// <summary>
        /// Every validable property is checked without stopping at the first failure. ErrorMessage
        /// is cleared first and ends up holding the message of the last failing property. IsValid
        /// is true when none fail, including when there are none.
        /// </summary>
        public bool Validate()
        {
            ErrorMessage = string.Empty;

            var validableProperties = from p in GetValidableProperties()
                                      select p.GetValue(this) as IValidableProperty;

            var validated = true;
            foreach (var validableProperty in validableProperties)
            {
                if (!validableProperty.Validate())
                {
                    ErrorMessage = validableProperty.ErrorMessage;
                    validated = false;
                }
            }

            IsValid = validated;

            return IsValid;
        }

        /// <summary>
        /// GetRuntimeProperties also returns inherited and non-public properties, so any such
        /// property whose type implements IValidableProperty takes part in validation.
        /// </summary>
        private IEnumerable<PropertyInfo> GetValidableProperties()
        {
            return (from t in GetType().GetRuntimeProperties()
                    where typeof(IValidableProperty).GetTypeInfo().IsAssignableFrom(t.PropertyType.GetTypeInfo())
                    select t);
        }
    }
}
