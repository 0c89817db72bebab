/*
 * Fetches the replace report for one battery serial from the cloud and hands the converted site
 * back to the page that opened it. The auth code and serial arrive in a GetReportPayload before
 * navigation completes. On arrival the fetch starts, or the PIN page opens if no auth code is
 * known. The fetch sets Status to InProgress and, on most paths, then to Complete, Error, NotFound
 * or InvalidReport. Only a complete fetch stores the site that CloseCommand returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ace.Api.Services;
using Ace.Common;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Model;
using Ace.Page.Common;
using Ace.Payload;
using Ace.Payload.Common;
using Ace.Payload.Replace;
using Prism.Commands;
using Prism.Navigation;
using Site = Ace.Model.CloudReport.Site;

namespace Ace.ViewModel.Replace
{
	public class GetReportViewModel : AceViewModelBase, INavigationAware
	{
		private readonly ICloudService _cloudService;
		private readonly IReportService _reportService;
		private Status _status;
        private Task _getReportTask;
		private string _authCode;
		private string _serialNumber;
	    private Ace.Model.Site _serverSite;

        public GetReportViewModel(ICloudService cloudService, IReportService reportService, INavigationService navigationService, ILogWriter logWriter) : base(navigationService, logWriter)
		{
			_cloudService = cloudService;
			_reportService = reportService;
			// Cancel goes back without a site and Close goes back with the last fetched one; both
			// are disabled while CanNavigate is false.
			CancelCommand = new DelegateCommand(() => Close(null)).ObservesCanExecute(() => CanNavigate);
			CloseCommand = new DelegateCommand(() => Close(_serverSite)).ObservesCanExecute(() => CanNavigate);
			TryAgainCommand = new DelegateCommand(GetReport);
			SetStatusCommand = new DelegateCommand<Status?>(SetStatus);
		}

		public DelegateCommand CloseCommand { get; }
		public DelegateCommand TryAgainCommand { get; }
        public DelegateCommand CancelCommand { get; set; }
		public DelegateCommand<Status?> SetStatusCommand { get; }

		public Status Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}

	    public void GetReport()
	    {
	        // A fetch starts only when none exists or the previous one has finished, so repeated
	        // TryAgain taps during a request are ignored.
	        if (_getReportTask?.IsCompleted ?? true)
	        {
	            _getReportTask = GetReportTask();
	        }
	    }

	    private async Task GetReportTask()
		{
			Status = Status.InProgress;

	        if(_serialNumber == null)
	        {
	            Status = Status.Error;
	           return;
	        }

		    var timeSpan = TimeSpan.FromSeconds(30);
			var cancellationTokenSource = new System.Threading.CancellationTokenSource();
		    Ace.Model.Site serverSite = null;
			// The cloud request is cancelled after 30 seconds. The resulting TaskCanceledException
			// is the only exception caught below, and it turns into Error.
			cancellationTokenSource.CancelAfter(timeSpan);

			try
			{
				Status = Status.InProgress;

				var report = await _cloudService.GetReport(_authCode, _serialNumber, cancellationTokenSource.Token);

				// A 401 status sends the user back to PIN entry in replace mode; any code other
				// than 200 is reported as an error.
				if ((int) report.Item2 == 401)
				{
					await NavigationService.NavigateAsync(nameof(PinCodePage), new PinCodePayload(Mode.Replace, true));
				    return;
                }

				if ((int) report.Item2 != 200)
				{
					Status = Status.Error;
				    return;
				}

				Site ret = null;

				// Only the first site in the response is used.
				if (report.Item1.Count > 0)
				{
					ret = report.Item1.FirstOrDefault();
				}

                if (ret != null)
				{
				    try
				    {
						 // Conversion failures are swallowed and leave serverSite null, which then
						 // reports InvalidReport.
						 serverSite = _reportService.GenerateSite(ret);
					}
                    catch (Exception)
                    {
                        // ignored
                    }

					if (serverSite == null)
					{
						Status = Status.InvalidReport;
						return;
					}

					serverSite.ReportType = ReportType.Replace;
				}
				else
				{
					Status = Status.NotFound;
					return;
				}
			}
			catch (System.Threading.Tasks.TaskCanceledException)
			{
				Status = Status.Error;
				return;
			}

			Status = Status.Complete;
		    // The site is stored only after a complete fetch; until then Close passes null and
		    // goes back just like Cancel.
		    _serverSite = serverSite;
		}

		private async void Close(Ace.Model.Site serverSite)
		{
            CanNavigate = false;

		    if (serverSite == null)
		    {
		        await NavigationService.GoBackAsync(null, true);
                CanNavigate = true;

                return;
            }

		    // ConfigureReplaceViewModel reads this payload in its OnNavigatedTo.
		    await NavigationService.GoBackAsync(new GetReportResultPayload(serverSite), true);

            CanNavigate = true;
        }

		public static string AuthCodeParameter = "AuthCode";
		public static string SerialNumberParameter = "SerialNumber";
	    public void OnNavigatingTo(NavigationParameters parameters)
		{
		    GetReportPayload payload = parameters.GetPayload<GetReportPayload>();

		    if (payload == null) return;

		    _authCode = payload.AuthCode;
		    _serialNumber = payload.SerialNumber;
		}

		private void SetStatus(Status? obj)
		{
			// A null status maps to the enum value 0.
			Status = obj ?? 0;
		}

		public void OnNavigatedFrom(NavigationParameters parameters)
		{
			return;
		}

	    public async void OnNavigatedTo(NavigationParameters parameters)
		{
			// Without an auth code no request is made; the PIN page opens in report mode instead.
			if (string.IsNullOrEmpty(_authCode))
			{
                 await NavigationService.NavigateAsync(nameof(PinCodePage), new PinCodePayload(Mode.Report));
            }
			else
			{
				GetReport();
			}
		}
	}
}
