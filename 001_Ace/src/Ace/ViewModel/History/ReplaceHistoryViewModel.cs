/*
 * Report history screen fixed to replace reports: it passes ReportType.Replace and its services to
 * HistoryViewModel, which does all loading and navigation.
 */
using Ace.Api;
using Ace.Common;
using Ace.Common.Logging;
using Prism.Events;
using Prism.Navigation;

namespace Ace.ViewModel.History
{
   public class ReplaceHistoryViewModel : HistoryViewModel
   {
      #region Constructors

      public ReplaceHistoryViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IDataService dataService, ILogWriter logWriter) : base(ReportType.Replace, navigationService, eventAggregator, dataService, logWriter) {}

      #endregion Constructors
   }
}
