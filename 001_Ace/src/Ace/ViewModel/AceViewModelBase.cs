/*
 * Base for view models that exposes a logger, the navigation service and an info command.
 * CanNavigate doubles as a navigation lock: commands that observe it are disabled while a
 * navigation is running.
 */
using System.Linq.Expressions;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Page;
using Ace.Page.Common;
using Ace.Payload.Info;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace Ace.ViewModel
{
    public abstract class AceViewModelBase : BindableBase
    {
        public ILogWriter LogWriter { get; }
        protected readonly INavigationService NavigationService;
        private bool _canNavigate;

        protected AceViewModelBase(INavigationService navigationService, ILogWriter logWriter)
        {
            _canNavigate = true;
            LogWriter = logWriter;
            NavigationService = navigationService;
            // ObservesCanExecute re-evaluates the command whenever CanNavigate changes, so the
            // info command is disabled while any navigation guarded by the flag runs.
            DisplayInfoCommand = new DelegateCommand<AceView>(DisplayInfo).ObservesCanExecute(() => CanNavigate);
        }

        public DelegateCommand<AceView> DisplayInfoCommand { get; }

        public bool CanNavigate
        {
            get { return _canNavigate; }
            set { SetProperty(ref _canNavigate, value); }
        }

        /// <summary>
        /// Clearing the flag first blocks repeated taps; the third argument makes Prism open the
        /// info page modally, and the flag is only restored after navigation completes.
        /// </summary>
        protected async void DisplayInfo(AceView aceView)
        {
            CanNavigate = false;
            await NavigationService.NavigateAsync(string.Format("{0}/{1}", nameof(BaseNavigationPage), nameof(InfoPage)), new InfoViewPayload(aceView), true);
            CanNavigate = true;
        }
    }
}
