/*
 * Replace-flow version of the gateway configuration step. It reuses the install-flow view model
 * and changes only what happens when the user moves on. If the current cabinet's gateway is not
 * configured, a localized warning lets the user cancel. Otherwise, or when the user chooses
 * Continue, it builds a setup payload for the Finalize step and opens the replace finalize page.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Model.Replace;
using Ace.Payload.Install;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;


namespace Ace.ViewModel.Replace
{
    public class ConfigureGatewayViewModel : Install.ConfigureGatewayViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;

        public ConfigureGatewayViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator, IDataService dataService, ILanguageHelper languageHelper, ILogWriter logWriter) : base(navigationService, pageDialogService, eventAggregator, dataService, languageHelper, logWriter)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
        }

        /// <summary>
        /// CanNavigate stays false for the whole step, covering both the dialog and the navigation.
        /// It is set back to true on both exits: when the user cancels the warning, and after
        /// navigation completes.
        /// </summary>
        protected override async void NextStepNavigation()
        {
            CanNavigate = false;

            if (!CurrentCabinet.GatewayConfigured)
            {
                var response = await _pageDialogService.DisplayAlertAsync(LanguageHelper.Get(LanguageKeys.ConfigureGateway.WarningTitle),
                    LanguageHelper.Get(LanguageKeys.ConfigureGateway.WarningText),
                    LanguageHelper.Get(LanguageKeys.General.Continue),
                    LanguageHelper.Get(LanguageKeys.General.Cancel));

                if (!response)
                {
                    CanNavigate = true;
                    return;
                }
            }

            var payload = GetSetupPayload(ReplaceSteps.Finalize);
            await _navigationService.NavigateAsync("ReplaceFinalizePage", payload);

            CanNavigate = true;
        }
    }
}
