/*
 * Shows the stored data of one battery, read over Bluetooth through the BattByte service.
 * Navigation delivers a MAC address or a scanned serial number, and either one starts a read. Each
 * read owns a fresh cancellation token kept in a shared field, so a new read, leaving the page or
 * opening the battery finder cancels the one in flight. On success the result is copied into
 * bindable properties and DataUpdated is set.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Input;
using Ace.Ble.BattByte;
using Ace.Ble.Services;
using Ace.Common.Behaviors;
using Ace.Common.Logging;
using Ace.Extensions;
using Ace.Payload;
using Ace.Payload.Battery;
using Ace.Payload.Check;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Ace.ViewModel.Check
{
	public class BatteryDataViewModel : AceViewModelBase, INavigationAware, IPageApperaingAware
	{
		private readonly IPageDialogService _pageDialogService;
		private readonly IBattByteService _battByteService;

		/// <summary>
		/// Belongs to the most recent read; Disconnect nulls it, and the next read replaces it.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;
		private ConnectionState _connectionState;
		private string _macAddress;
		private string _serialNumber;
		private double _voltage;
		private double _temperature;
		private DateTime _installationDate;
		private int _shelf;
		private int _positionOnShelf;
		private int _string;
		private int _positionInString;
		private string _firmwareRevision;
		private string _hardwareRevision;
		private string _softwareRevision;
		private bool _dataUpdated;

		public BatteryDataViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IBattByteService battByteService, ILogWriter logWriter) : base(navigationService, logWriter)
		{
			_pageDialogService = pageDialogService;
			_battByteService = battByteService;
			_cancellationTokenSource = new CancellationTokenSource();
			RefreshData = new DelegateCommand(ReadData);
			// Both navigation commands are disabled while CanNavigate is false, which blocks
			// double taps during an awaited navigation.
			FindBatteryCommand = new DelegateCommand(FindBattery).ObservesCanExecute(() => CanNavigate);
			DoneCommand = new DelegateCommand(Done).ObservesCanExecute(() => CanNavigate);
		}

		public string MacAddress
		{
			get { return _macAddress; }
			set { SetProperty(ref _macAddress, value); }
		}

		public double Voltage
		{
			get { return _voltage; }
			set { SetProperty(ref _voltage, value); }
		}

		public double Temperature
		{
			get { return _temperature; }
			set { SetProperty(ref _temperature, value); }
		}

		public DateTime InstallationDate
		{
			get { return _installationDate; }
			set { SetProperty(ref _installationDate, value); }
		}

		public int Shelf
		{
			get { return _shelf; }
			set { SetProperty(ref _shelf, value); }
		}

		public int PositionOnShelf
		{
			get { return _positionOnShelf; }
			set { SetProperty(ref _positionOnShelf, value); }
		}

		public int String
		{
			get { return _string; }
			set { SetProperty(ref _string, value); }
		}

		public int PositionInString
		{
			get { return _positionInString; }
			set { SetProperty(ref _positionInString, value); }
		}

		public ConnectionState ConnectionState
		{
			get { return _connectionState; }
			set { SetProperty(ref _connectionState, value); }
		}

		public DelegateCommand DoneCommand { get; set; }

		public string SerialNumber
		{
			get
			{
				return _serialNumber;
			}
			set
			{
				_serialNumber = value;
				// CanAuthenticate is derived from the serial number, so its change is raised here.
				RaisePropertyChanged("CanAuthenticate");
			}
		}

		public bool DataUpdated
		{
			get { return _dataUpdated; }
			set { SetProperty(ref _dataUpdated, value); }
		}

		public bool CanAuthenticate => SerialNumber != null;

		public string FirmwareRevision
		{
			get { return _firmwareRevision; }
			set { SetProperty(ref _firmwareRevision, value); }
		}

		public string HardwareRevision
		{
			get { return _hardwareRevision; }
			set { SetProperty(ref _hardwareRevision, value); }
		}

		public string SoftwareRevision
		{
			get { return _softwareRevision; }
			set { SetProperty(ref _softwareRevision, value); }
		}

		public ICommand RefreshData { get; }

		public ICommand FindBatteryCommand { get; }

		public void OnNavigatingTo(NavigationParameters parameters)
		{
		}

		public void OnNavigatedFrom(NavigationParameters parameters)
		{
		}

		/// <summary>
		/// If both payloads are present, ReadData runs twice, and the second call cancels the first
		/// call's token.
		/// </summary>
		public void OnNavigatedTo(NavigationParameters parameters)
		{
			BatteryDataPayload batteryDataPayload = parameters.GetPayload<BatteryDataPayload>();
			if (batteryDataPayload != null)
			{
				MacAddress = batteryDataPayload.MacAddress;
				if (MacAddress != null)
				{
					ReadData();
				}
			}

			ScanPayload scannerPayload = parameters.GetPayload<ScanPayload>();
			if (scannerPayload != null)
			{
				SerialNumber = scannerPayload.SerialNumber;
				if (SerialNumber != null)
				{
					ReadData();
				}
			}
		}

		public void OnPageAppearing()
		{
		}

		public void OnPageDisappearing()
		{
			// Leaving the page cancels any pending read so that it does not keep the Bluetooth
			// connection busy.
			Disconnect();
		}

		public void Disconnect()
		{
			// Cancelling signals the read awaiting this token; nulling the field lets a later
			// ReadData start cleanly through its null-conditional cancel.
			_cancellationTokenSource?.Cancel();
			_cancellationTokenSource = null;
			ConnectionState = ConnectionState.Disconnected;
		}

		private async void FindBattery()
		{
			CanNavigate = false;
			// The read is cancelled before the modal scan page opens, which hands over the MAC
			// address.
			Disconnect();
			await NavigationService.NavigateAsync("NavigationPage/FindBatteryScanPage", new FindBatteryScanQrPayload
			{
				MacAddress = MacAddress
			}, useModalNavigation: true, animated: true);
			CanNavigate = true;
		}

		private async void Done()
		{
			CanNavigate = false;
			await NavigationService.GoBackAsync(null, null, true);
			CanNavigate = true;
		}

		/// <summary>
		/// Retries in a loop for as long as the user picks "Try again" after a failed read. A
		/// cancelled read fails without showing a dialog and ends the loop, so data from a stale
		/// read is never applied.
		/// </summary>
		private async void ReadData()
		{
			var tryAgain = false;
			BattByteResult<BattByteData> battByteResult;
			do
			{
				tryAgain = false;
				// Cancels any earlier read before starting this one, so only the latest read can
				// set the properties.
				_cancellationTokenSource?.Cancel();
				// The local copy keeps this attempt's token source, because Disconnect or a newer
				// ReadData may replace the field during the await.
				var cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();
				battByteResult = await _battByteService.GetBattByteData(MacAddress, SerialNumber, _cancellationTokenSource.Token);
				if (!battByteResult.Success && !cancellationTokenSource.IsCancellationRequested)
				{
					tryAgain = await _pageDialogService.DisplayAlertAsync("Error fetching data", $"Could no fetch data {battByteResult.Error}", "Try again", "Cancel");
				}
			} while (tryAgain);

			// After a failure the existing property values stay as they are.
			if (battByteResult.Success)
			{
				Voltage = battByteResult.Data.Voltage;
				Temperature = battByteResult.Data.Temperature;
				InstallationDate = battByteResult.Data.InstallationDate.DateTime;
				Shelf = battByteResult.Data.Shelf;
				PositionOnShelf = battByteResult.Data.PositionOnShelf;
				String = battByteResult.Data.String;
				PositionInString = battByteResult.Data.PositionInString;
				FirmwareRevision = battByteResult.Data.FirmwareRevision;
				SoftwareRevision = battByteResult.Data.SoftwareRevision;
				HardwareRevision = battByteResult.Data.HardwareRevision;

				// Set only after every field has been copied, so the view sees a complete data
				// set.
				DataUpdated = true;
			}
		}
	}
}
