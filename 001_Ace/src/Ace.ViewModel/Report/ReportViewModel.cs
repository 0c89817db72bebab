/*
 * Sends a site report to the cloud and shows its progress through Status. OnNavigatingTo takes the
 * report and the close target from a ReportPayload, and an auth code from a ModeInfoPayload.
 * OnNavigatedTo then checks connectivity, and either sends the user to the PIN code page when no
 * auth code is held or starts SendReport. For ULTIMATE reports, the site, power domain and cabinet
 * pictures not yet uploaded go first, and any picture failure stops the send before the report
 * JSON is uploaded. A successful report upload marks the site Uploaded and saves it. Close returns
 * either to the start page or back out of the modal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ace.Api;
using Ace.Api.Services;
using Ace.Common;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Payload.Common;
using Ace.Payload.Report;
using Plugin.Connectivity.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace Ace.ViewModel.Report
{
    public class ReportViewModel : AceViewModelBase, INavigationAware
    {
        private readonly ICloudService _cloudService;
        private readonly IReportService _reportService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IConnectivity _connectivity;
        private readonly ILanguageHelper _languageHelper;
        private readonly IDataService _dataService;
        private Status _status;
        /// <summary>
        /// Taken from the ReportPayload; decides whether Close resets to the start page or just
        /// pops the modal.
        /// </summary>
        private bool _returnToStartPage;
        /// <summary>
        /// The running send, if any, so SendReport can refuse to start a second one; null until the
        /// first send.
        /// </summary>
        private Task _sendReportTask;
        private Model.Report _report;

        public ReportViewModel(ICloudService cloudService, IReportService reportService, INavigationService navigationService,
            IPageDialogService pageDialogService, IConnectivity connectivity, ILanguageHelper languageHelper, IDataService dataService, ILogWriter logWriter) : base(navigationService, logWriter)
        {
            _cloudService = cloudService;
            _reportService = reportService;
            _pageDialogService = pageDialogService;
            _connectivity = connectivity;
            _languageHelper = languageHelper;
            _dataService = dataService;

            // Cancel and Close run the same Close method and can only execute while CanNavigate is
            // true; Prism re-evaluates this whenever CanNavigate raises a property change.
            CancelCommand = new DelegateCommand(Close).ObservesCanExecute(() => CanNavigate);
            CloseCommand = new DelegateCommand(Close).ObservesCanExecute(() => CanNavigate);
            // Try Again has no can-execute guard; repeated taps are absorbed by the running-task
            // check in SendReport.
            TryAgainCommand = new DelegateCommand(SendReport);
            SetStatusCommand = new DelegateCommand<Status?>(SetStatus);
        }

        public DelegateCommand CloseCommand { get; }
        public DelegateCommand TryAgainCommand { get; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand<Status?> SetStatusCommand { get; }

        public Status Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public void SendReport()
        {
            // A new send starts only when none has run yet (null gives true) or the previous one
            // has finished; calls made while a send is in progress are ignored.
            if (_sendReportTask?.IsCompleted ?? true)
            {
                _sendReportTask = SendReportTask();
            }
        }

        private async Task SendReportTask()
        {
            // Status is set to InProgress before any check, so a missing report moves it straight
            // from InProgress to Error.
            Status = Status.InProgress;

            if (_report == null)
            {
                Status = Status.Error;
                return;
            }

            // The 30-second limit applies only to the report upload, because CancelAfter is
            // started just before that call.
            var timeout = TimeSpan.FromSeconds(30);
            var timeOutCancellationSource = new CancellationTokenSource();
            var imageErrors = false;

            // Only ULTIMATE reports upload pictures; for other types imageErrors stays false.
            if (_report.Site.ReportType == SiteReportType.ULTIMATE)
            {
                // Upload pictures if any
                var sitePictures = GetSitePicturesFromReport();
                var powerDomainPictures = GetPowerDomainPicturesFromrReport();
                var cabinetPictures = GetCabinetPicturesFromReport();
                var pictures = CreatePictureList(sitePictures, powerDomainPictures, cabinetPictures);
                // True if any picture failed. The remaining pictures are still tried, and
                // successes are saved as Uploaded, so a retry sends only the ones still missing.
                imageErrors = await UploadPictures(pictures);
            }

            if (imageErrors)
            {
                Status = Status.Error;
                return;
            }

            // A site already marked Uploaded goes straight to Complete, so retrying after a
            // successful report upload never sends the report twice.
            if (_report.Site.Status != SiteStatusTypes.Uploaded)
            {
                var siteReport = _reportService.CreateSiteReport(_report.Site, _report.Site.Id);
                var reportJson = _reportService.GenerateReport(siteReport);
                LogWriter.Log(reportJson, LogLevel.Debug);

                timeOutCancellationSource.CancelAfter(timeout);

                try
                {
                    // Only Item3, the HTTP status, of the returned tuple is used here.
                    var updloadResult = await _cloudService.UploadReport(_report.AuthCode, reportJson, timeOutCancellationSource.Token);

                    // If invalid token, navigate to Pin Code
                    if (updloadResult.Item3 == HttpStatusCode.Unauthorized)
                    {
                        CanNavigate = false;
                        await NavigationService.NavigateAsync("PinCodePage", new PinCodePayload(Mode.Report, forceAuthentication:true));
                        CanNavigate = true;
                        return;
                    }

                    // Check for upload error other than invalid token
                    if (updloadResult.Item3 != HttpStatusCode.OK)
                    {
                        Status = Status.Error;
                        return;
                    }
                }
                catch (TaskCanceledException)
                {
                    Status = Status.Error;
                    return;
                }

                // The site is marked and saved only after the server answered OK.
                _report.Site.Status = SiteStatusTypes.Uploaded;
                _dataService.Save(_report);
            }

            Status = Status.Complete;
        }

        /// <summary>
        /// Uploads all the pictures in the given list.
        /// </summary>
        private async Task<bool> UploadPictures(List<PictureUpload> pictures)
        {
            // Both the caught exception and the status are cleared after each picture, so one
            // failure never spills into the next picture's result.
            Exception exception = null;
            var imageErrors = false; // used to determine a success

            foreach (var picture in pictures)
            {
                // Each picture gets its own 120-second token. Its clock starts here, before the
                // stream is loaded.
                var imageUploadTimeOutCancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(120));

                var imageStream = ImageHelper.GetPhotoStream(picture.Picture.Id);

                // A picture without a stored stream is skipped silently. It is not counted as an
                // error, keeps Uploaded false, and so is tried again on the next send.
                if (imageStream == null)
                {
                    continue;
                }

                HttpStatusCode? status = null;
                try
                {
                    status = await _cloudService.UploadPhoto(_report.AuthCode, _report.Site.Id, picture.Title, imageStream, imageUploadTimeOutCancellationSource.Token);
                }
                catch (Exception exc)
                {
                    exception = exc;
                }

                // A thrown exception counts as a failure, and a timeout adds an extra line to the
                // alert. Each alert is awaited, so the user dismisses every failure before the
                // next picture is tried.
                if (exception != null)
                {
                    var alertBody = _languageHelper.Get(LanguageKeys.ReportUpload.ImageUploadFailedText);
                    if (exception is TaskCanceledException)
                    {
                        alertBody += $"\n{_languageHelper.Get(LanguageKeys.ReportUpload.ImageUploadFailedTimeoutText)}";
                    }
                    imageErrors = true;
                    await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.ReportUpload.ImageUploadFailedTitle), alertBody, _languageHelper.Get(LanguageKeys.General.Ok));
                    exception = null;
                }
                else
                {
                    exception = null;

                    // Only an OK status marks the picture uploaded. Any other status counts as a
                    // failure, and 500 adds a server-error line.
                    if (status != null && status.HasValue && status.Value == HttpStatusCode.OK)
                    {
                        picture.Picture.Uploaded = true;
                    }
                    else
                    {
                        var alertBody = _languageHelper.Get(LanguageKeys.ReportUpload.ImageUploadFailedText);

                        imageErrors = true;

                        if (status != null && status.HasValue && status.Value == HttpStatusCode.InternalServerError)
                        {
                            alertBody += $"\n{_languageHelper.Get(LanguageKeys.ReportUpload.InternalServerError)}";
                        }

                        await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.ReportUpload.ImageUploadFailedTitle), alertBody, _languageHelper.Get(LanguageKeys.General.Ok));
                    }
                    status = null;
                }
            }

            // Saved even when failures occurred, so the Uploaded flags of the pictures that
            // succeeded are kept.
            _dataService.Save(_report);

            return imageErrors;
        }

        /// <summary>
        /// Combines all the picture objects into one list.
        /// </summary>
        private static List<PictureUpload> CreatePictureList(List<PictureUpload> sitePictures, List<PictureUpload> powerDomainPictures, List<PictureUpload> cabinetPictures)
        {
            // Pictures are uploaded in this order: site pictures first, then power domain
            // pictures, then cabinet pictures.
            var pictureList = new List<PictureUpload>();

            // Combine all pictures into one list
            pictureList.AddRange(sitePictures);
            pictureList.AddRange(powerDomainPictures);
            pictureList.AddRange(cabinetPictures);
            return pictureList;
        }

        /// <summary>
        /// Returns a list of all the Cabinet Pictures in the current report
        /// </summary>
        private List<PictureUpload> GetCabinetPicturesFromReport()
        {
            // Title example: power domain "PD1", cabinet "C2" and view title "Front" give "PD1,
            // C2, Front"; pictures already Uploaded are left out.
            return _report.Site.PowerDomains.
                SelectMany(powerDomain =>
                            powerDomain.Cabinets.
                                SelectMany(cabinet =>
                                        cabinet.Pictures.
                                            Where(pictureKeyValuePair => !pictureKeyValuePair.Value.Uploaded).
                                            Select(pictureKeyValuePair => new PictureUpload(pictureKeyValuePair.Value,
                                                $"{powerDomain.Name}, {cabinet.Name}, {pictureKeyValuePair.Value.ViewTitle}"))))
                .ToList();
        }

        /// <summary>
        /// Returns a list of all the Power domain Pictures in the current report.
        /// </summary>
        private List<PictureUpload> GetPowerDomainPicturesFromrReport()
        {
            // Title example: power domain "PD1" and view title "Front" give "PD1, Front"; pictures
            // already Uploaded are left out.
            return _report.Site.PowerDomains.
                  SelectMany(powerDomain =>
                              powerDomain.Pictures.
                                  Where(pictureKeyValuePair => !pictureKeyValuePair.Value.Uploaded).
                                  Select(pictureKeyValuePair => new PictureUpload(pictureKeyValuePair.Value, $"{powerDomain.Name}, {pictureKeyValuePair.Value.ViewTitle}"))).
                  ToList();
        }

        /// <summary>
        /// Returns a list of all the Site Pictures in the current report.
        /// </summary>
        private List<PictureUpload> GetSitePicturesFromReport()
        {
            // Site pictures are titled by their view title alone; pictures already Uploaded are
            // left out.
            return _report.Site.Pictures.
                Where(pictureKeyValuePair => !pictureKeyValuePair.Value.Uploaded).
                Select(x => new PictureUpload(x.Value, $"{x.Value.ViewTitle}"))
                .ToList();
        }

        private async void Close()
        {
            // The absolute URI replaces the whole navigation stack with the base navigation page
            // and the start page; the other branch only leaves the modal.
            if (_returnToStartPage)
            {
                CanNavigate = false;
                await NavigationService.NavigateAsync($"/{Constants.BaseNavigationPage}/{Constants.StartPage}");
                CanNavigate = true;
            }
            else
            {
                CanNavigate = false;
                await NavigationService.GoBackAsync(useModalNavigation: true);
                CanNavigate = true;
            }
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // When no ReportPayload is passed, the report and close target from an earlier arrival
            // are kept.
            var reportPayload = parameters.GetPayload<ReportPayload>();

            if (reportPayload != null)
            {
                _returnToStartPage = reportPayload.ReturnToStartPage;
                _report = reportPayload.Report;
            }

            // A ModeInfoPayload, such as one arriving back from the PIN page, overwrites the auth
            // code, but only when a report is already held.
            var authCodePayload = parameters.GetPayload<ModeInfoPayload>();

            if ((authCodePayload != null) && (_report != null))
            {
                _report.AuthCode = authCodePayload.AuthCode;
            }
        }

        /// <summary>
        /// Runs on every arrival, including the return from the PIN page. Without a connection it
        /// shows an alert and leaves the page without sending.
        /// </summary>
        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            if (!_connectivity.IsConnected)
            {
                await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.General.NoConnection), _languageHelper.Get(LanguageKeys.Report.NoConnectionBody), _languageHelper.Get(LanguageKeys.General.GoBack));
                CanNavigate = false;
                await NavigationService.GoBackAsync(useModalNavigation: true);
                CanNavigate = true;
                return;
            }

            var modeInfoPayload = parameters.GetPayload<ModeInfoPayload>();

            // A ModeInfoPayload whose AuthCode is null makes the page go back without sending.
            if ((modeInfoPayload != null) && modeInfoPayload.AuthCode == null)
            {
                CanNavigate = false;
                NavigationService.GoBackAsync(useModalNavigation: true);
                CanNavigate = true;
                return;
            }

            // With no auth code, the user is sent to the PIN page. If navigation later returns
            // with a ModeInfoPayload holding a code, OnNavigatingTo stores it and this check leads
            // to SendReport.
            if (string.IsNullOrEmpty(_report.AuthCode))
            {
                CanNavigate = false;
                await NavigationService.NavigateAsync("PinCodePage", new PinCodePayload(Mode.Report));
                CanNavigate = true;
            }
            else
            {
                SendReport();
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        private void SetStatus(Status? obj)
        {
            // A null parameter from the command is treated as InProgress.
            Status = obj ?? Status.InProgress;
        }
    }
}
