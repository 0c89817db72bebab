/*
 * Records the electrical setup of the current cabinet: tool type, whether the torque was verified,
 * and comments. The string properties are bound to the view, and each setter converts its value
 * and writes it straight into the current cabinet. OnNavigatingTo loads them back from the cabinet
 * after UpdateData has taken the setup payload. NextStepNavigation saves the report and routes, in
 * order of precedence, to ventilation tubes, gateway configuration, the next cabinet or the photo
 * summary.
 */
using System;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Ace.Api;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload.Install;

namespace Ace.ViewModel.Install
{
    public class ElectricalSetupViewModel : AceInstallViewModelBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IDataService _dataService;

        private string _toolType;
        private string _comments;
        /// <summary>
        /// Unlike the string properties, torque lives only in the view model and is never written
        /// to the cabinet.
        /// </summary>
        private int _torque;
        private string _torqueVerified;
        public ElectricalSetupViewModel(INavigationService navigationService,
            IDataService dataService,
            ILogWriter logWriter) : base(AceViews.ElectricalSetup, navigationService, logWriter)
        {
            _navigationService = navigationService;
            _dataService = dataService;

            // Every new instance starts with torque 8.
            Torque = 8;
        }

        public int Torque
        {
            get { return _torque; }
            set
            {
                SetProperty(ref _torque, value);
            }
        }

        public string TorqueVerified
        {
            get { return _torqueVerified; }
            set
            {
                SetProperty(ref _torqueVerified, value);
                // A setter may run before UpdateData has set a cabinet; then only the view-model
                // field changes.
                if (CurrentCabinet != null)
                {
                    // Requires an exact match, so any other text, including "Not verified" or
                    // null, stores false.
                    CurrentCabinet.ElectricalSetupVerifiedTorque = TorqueVerified == "Verified";
                }
            }
        }

        public string ToolType
        {
            get { return _toolType; }
            set
            {
                SetProperty(ref _toolType, value);
                if (CurrentCabinet != null)
                {
                    // Any value other than "Torque tool", including null, maps to Manual.
                    CurrentCabinet.ElectricalSetupToolType = ToolType == "Torque tool"
                                                                 ? CabinetToolTypes.TorqueTool
                                                                 : CabinetToolTypes.Manual;
                }
            }
        }

        public string Comments
        {
            get { return _comments; }
            set
            {
                SetProperty(ref _comments, value);
                if (CurrentCabinet != null)
                {
                    CurrentCabinet.ElectricalSetupComment = _comments;
                }
            }
        }

        public void Save()
        {
            _dataService.Save(CurrentReport);
        }

        protected override async void NextStepNavigation()
        {
            CanNavigate = false;
            // Saved before routing so the values the setters wrote into the cabinet are persisted.
            Save();

            var currentSetupData = GetSetupPayload(1);

            // A cabinet with ventilation tubes always goes to that page first; the gateway and
            // cabinet checks below are skipped.
            if (CurrentCabinet.VentilationTubes)
            {
                await
                    _navigationService.NavigateAsync("VentilationTubesPage", currentSetupData);
                CanNavigate = true;
                return;
            }

            // One past the current cabinet's position. For example, the second of three cabinets
            // gives 2.
            var nextIndex = CurrentPowerDomain.Cabinets.FindIndex(x => x.Id == CurrentCabinet.Id) + 1;
            // An unconfigured gateway takes priority over moving to the next cabinet; the gateway
            // page then advances through the cabinets itself.
            if (!CurrentCabinet.GatewayConfigured)
            {
                //Gateway is not configured.  navigate to the gateway configuration page
                await _navigationService.NavigateAsync("InstallConfigureGatewayPage", currentSetupData); 
            }
            else if (nextIndex < CurrentPowerDomain.Cabinets.Count)
            {
                //Not all cabinets are full, and the current one needs to be updated.
                currentSetupData.Cabinet = CurrentPowerDomain.Cabinets[nextIndex];

                await _navigationService.NavigateAsync("CabinetSetupPage", currentSetupData);
            }
            else
            {
                //The last cabinet is the current one, so have the user verify data / pictures
                await
                    _navigationService.NavigateAsync("PhotoSummaryPage", currentSetupData);
            }

            CanNavigate = true;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            var setupPayload = parameters.GetPayload<SetupPayload>();

            if (setupPayload != null)
            {
                UpdateData(setupPayload);

                // Because each setter writes back to the cabinet, loading these strings
                // round-trips the same stored values into it.
                TorqueVerified = CurrentCabinet.ElectricalSetupVerifiedTorque ? "Verified" : "Not verified";
                ToolType = CurrentCabinet.ElectricalSetupToolType == CabinetToolTypes.TorqueTool ? "Torque tool" : "Manual";
                Comments = CurrentCabinet.ElectricalSetupComment;
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // Runs on every arrival, using the cabinet set during OnNavigatingTo.
            CheckForPhotos(CurrentCabinet);
        }

        protected override async void TakePhoto()
        {
            await TakePhoto(CurrentCabinet);
        }
    }
}
