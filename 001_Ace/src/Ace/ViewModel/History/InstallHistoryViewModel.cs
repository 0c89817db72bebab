/*
 * Report history screen fixed to install reports: it passes ReportType.Install and its services to
 * HistoryViewModel, which does all loading and navigation.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Logging;
using Prism.Events;
using Prism.Navigation;

namespace Ace.ViewModel.History
{
   public class InstallHistoryViewModel : HistoryViewModel
   {
      #region Constructors

      public InstallHistoryViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IDataService dataService, ILogWriter logWriter) : base(ReportType.Install, navigationService, eventAggregator, dataService, logWriter) {}

      #endregion Constructors
   }
}
