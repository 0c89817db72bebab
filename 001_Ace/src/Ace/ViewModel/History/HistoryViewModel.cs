/*
 * Lists saved reports of one report type and sends a tapped report to the page that continues or
 * shows it. The report type is fixed by the constructor, and subclasses supply it. Each time the
 * page appears, UpdateReports reloads the list from the data service and replaces the Reports
 * collection. ReportSelected clears CanNavigate while a navigation is awaited, which also disables
 * ReportSelectedCommand through ObservesCanExecute, so a second tap cannot start another
 * navigation. RemoveReport deletes from storage and from the shown list together.
 */
using System;
using System.Linq;
using Ace.Api;
using Ace.Common;
using Ace.Common.Behaviors;
using Ace.Common.Extensions;
using Ace.Common.Logging;
using Ace.Model;
using Ace.Payload.Report;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace Ace.ViewModel.History
{
   using Report = Ace.Model.Report;
   public class DisplayInstallEvent : PubSubEvent<ReportPayload> { }

   public class DisplayReplaceEvent : PubSubEvent<ReportPayload>{ }

   public class HistoryViewModel : AceViewModelBase, IPageApperaingAware
   {
      #region Fields

      private readonly IEventAggregator _eventAggregator;
      private readonly IDataService _dataService;
      private System.Collections.ObjectModel.ObservableCollection<Report> _reports;
      private readonly ReportType _reportType;

      #endregion Fields

      #region Constructors

      public HistoryViewModel(ReportType reportType, INavigationService navigationService, IEventAggregator eventAggregator, IDataService dataService, ILogWriter logWriter) : base(navigationService, logWriter)
      {
         _reportType = reportType;
         _eventAggregator = eventAggregator;
         _dataService = dataService;

         RemoveReportCommand = new DelegateCommand<Report>(RemoveReport);
         ReportSelectedCommand = new DelegateCommand<Report>(ReportSelected).ObservesCanExecute(() => CanNavigate);
      }

      #endregion Constructors

      #region Properties

      public System.Collections.ObjectModel.ObservableCollection<Report> Reports
      {
         get { return _reports; }
         set { SetProperty(ref _reports, value); }
      }

      public DelegateCommand<Report> ReportSelectedCommand { get; }

      public DelegateCommand<Report> RemoveReportCommand { get; }

      #endregion Properties

      #region Methods

      private void UpdateReports()
      {
         // Records are sorted newest first before they are grouped, and Where keeps that order, so
         // each status group stays newest first.
         var records = _dataService.LoadReports().OrderByDescending(s => s.Site.Created).Where(x => x.Site.ReportType == _reportType).ToList();
         // Groups come out as Done, then InProgress, then Uploaded, and reports with any other
         // status are left out. Example: an uploaded report from Monday, an in-progress one from
         // Tuesday and a done one from Sunday are shown as done, in-progress, uploaded.
         var newRecords = records.Where(x => x.Site.Status == SiteStatusTypes.Done).Concat(records.Where(x => x.Site.Status == SiteStatusTypes.InProgress)).Concat(records.Where(x => x.Site.Status == SiteStatusTypes.Uploaded));
         this.Reports = newRecords.ToObservableCollection();
      }

      private void RemoveReport(Report report)
      {
         _dataService.DeleteReport(report);
         // Matching by Id rather than by reference removes the entry even when the passed object
         // is a different instance, so the list updates without a reload.
         this.Reports.RemoveAll(x => x.Id == report.Id);
      }

      private async void ReportSelected(Report report)
      {
         if (report == null)
         {
            return;
         }

         // Null and uploaded reports return before CanNavigate is cleared, so tapping them changes
         // nothing.
         if (report.Site.Status == SiteStatusTypes.Uploaded)
         {
            return;
         }

         CanNavigate = false;

         var payload = new ReportPayload { Report = report };
         switch (report.Site.Status)
         {
            case SiteStatusTypes.InProgress:
            {
               // An in-progress report resumes its own flow: install reports open SiteSetupPage
               // and replace reports open ConfigureReplacePage.
               switch (report.Site.ReportType)
               {
                  case ReportType.Install:
                     await NavigationService.NavigateAsync("SiteSetupPage", payload, false, true);
                     CanNavigate = true;

                     break;

                  case ReportType.Replace:
                     await NavigationService.NavigateAsync("ConfigureReplacePage", payload, false, true);
                     CanNavigate = true;

                     break;

                  default:
                     throw new ArgumentOutOfRangeException();
               }

            }

               break;

            case SiteStatusTypes.Done:
            {
               await NavigationService.NavigateAsync("NavigationPage/ReportPage", payload, true);
               CanNavigate = true;
            }

               break;
         }
      }

      public void OnPageAppearing()
      {
         UpdateReports();
      }

      public void OnPageDisappearing()
      {
      }

      #endregion Methods
   }
}
