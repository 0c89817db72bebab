/*
 * Lists nearby batteries found by a Bluetooth check scan and lets the user open one for details. A
 * check-state context publishes device updates. StartScan subscribes to them once on the UI
 * context and starts the context. When the stream completes, refresh is re-enabled and the
 * subscription is cleared so the next scan subscribes again. Updates are matched to list entries
 * by name: unknown, live devices are added, stale ones removed, and the rest get new OCV,
 * refreshing state and signal strength. Scanning stops when the page disappears, unless the detail
 * page is opening, and when the app goes to the background. It restarts when the page appears or
 * the app returns to the foreground.
 */
using System;
using System.Linq;
using System.Threading;
using Ace.Ble.BattByte;
using Ace.Ble.Check;
using Ace.Ble.Services;
using Ace.Common.Behaviors;
using Ace.Common.Languages;
using Ace.Common.Logging;
using Ace.ViewModel.Battery;
using Ace.Api.Services;
using Ace.Payload;
using Plugin.DeviceInfo;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Peripheral;
using Ace.Payload.Check;
using System.Reactive.Linq;
using Xamarin.Forms;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Ace.ViewModel.Check
{
	public class BatteryListViewModel : AceViewModelBase, IPageApperaingAware, IDestructible
	{
		private readonly IPageDialogService _pageDialogService;

		private readonly ILanguageHelper _languageHelper;

		private readonly SubscriptionToken _pausedEventSubscription;
		private readonly SubscriptionToken _resumedEventSubscription;

		private ObservableCollection<BleDeviceViewModel> _batteries;

		/// <summary>
		/// Keeps track of changes to the _batteries.
		/// </summary>
		private readonly IDisposable _batteriesChangeSubscription;

		private bool _displayOcv;
		private bool _isRefreshing;
		private bool _refreshEnabled;

		private ICheckStateContext _checkStateContext;

		/// <summary>
		/// Null when no subscription to device updates exists; StartScan checks this to avoid
		/// subscribing twice.
		/// </summary>
		private IDisposable _deviceUpdateDisposable;

		/// <summary>
		/// True while the detail page is opening, so the disappearing page keeps its scan state;
		/// OnPageAppearing resets it.
		/// </summary>
		private bool _navigatingToDetailPage;

		public BatteryListViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IBattByteService battByteService, ISettingsService settingsService, IPageDialogService pageDialogService, ILanguageHelper languageHelper, ILogWriter logWriter) : base(navigationService, logWriter)
		{

			ICheckStateFactory checkStateFactory = new CheckStateFactory(battByteService);
			_checkStateContext = new CheckStateContext(checkStateFactory);
			_pageDialogService = pageDialogService;
			_languageHelper = languageHelper;
			Batteries = new ObservableCollection<BleDeviceViewModel>();
			SelectBatteryCommand = new DelegateCommand<BleDeviceViewModel>(SelectBattery).ObservesCanExecute(() => CanNavigate);
			DoneCommand = new DelegateCommand(Done).ObservesCanExecute(()=> CanNavigate);
			DisplayOnlineManualCommand = new DelegateCommand(DisplayOnlineManual).ObservesCanExecute(()=> CanNavigate);
			_pausedEventSubscription = eventAggregator.GetEvent<OnApplicationPausedEvent>().Subscribe(AppEnterBackground);
			_resumedEventSubscription = eventAggregator.GetEvent<OnApplicationResumedEvent>().Subscribe(AppEnterForeground);
			RefreshCommand = new DelegateCommand(Refresh);

			DisplayOcv = settingsService.DisplayOCV;

			_batteriesChangeSubscription = Observable
				.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
					eh => Batteries.CollectionChanged += eh,
					eh => Batteries.CollectionChanged -= eh)
				.Subscribe(pattern =>
				{
					RaisePropertyChanged(nameof(TotalBatteries));
				});
		}

		public ObservableCollection<BleDeviceViewModel> Batteries
		{
			get { return _batteries; }
			set { SetProperty(ref _batteries, value); }
		}

		public int TotalBatteries => _batteries.Count;

		public DelegateCommand<BleDeviceViewModel> SelectBatteryCommand { get; }
		public DelegateCommand DoneCommand { get; }

		public DelegateCommand DisplayOnlineManualCommand { get; }

		public bool RefreshEnabled
		{
			get { return _refreshEnabled; }
			set { SetProperty(ref _refreshEnabled, value); }
		}

		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set { SetProperty(ref _isRefreshing, value); }
		}

		public DelegateCommand RefreshCommand { get; }

		public bool DisplayOcv
		{
			get { return _displayOcv; }
			set { SetProperty(ref _displayOcv, value); }
		}

		public void OnPageAppearing()
		{
			_navigatingToDetailPage = false;
			StartScan();
		}

		public void OnPageDisappearing()
		{
			if (!_navigatingToDetailPage)
			{
				StopBluetoothServices();
				_navigatingToDetailPage = false;
			}
		}

		private void Refresh()
		{
			// Stays disabled until the device update stream completes.
			RefreshEnabled = false;
			StartScan();
		}

		private void AppEnterForeground()
		{
			StartScan();
		}

		private void AppEnterBackground()
		{
			StopBluetoothServices();
		}

		public void StartScan()
		{
			// Subscribing before Start ensures no update sent by the starting context is missed.
			if (_deviceUpdateDisposable == null)
			{
				_deviceUpdateDisposable = _checkStateContext.DeviceUpdated
					.ObserveOn(SynchronizationContext.Current)
					.Subscribe(
						DeviceUpdated,
						() => DeviceUpdateOnCompleted());
			}

			_checkStateContext.Start();
		}

		public void StopBluetoothServices()
		{
			_checkStateContext.Stop();
		}

		private async void SelectBattery(BleDeviceViewModel device)
		{
			if (device == null)
			{
				return;
			}
			CanNavigate = false;
			//This flag is set so that the Bluetooth services are not stopped again when the view disappears while navigating to the detail view.
			_navigatingToDetailPage = true;
			StopBluetoothServices();
			await NavigationService.NavigateAsync("BatteryDataPage", new BatteryDataPayload()
			{
				MacAddress = device.MacAddress
			}, useModalNavigation: false, animated:true);
			CanNavigate = true;
		}

		private async void Done()
		{
			CanNavigate = false;
			// Hands this view model back to the previous page under the key
			// "BatteryListViewModel".
			await NavigationService.GoBackAsync(new NavigationParameters
			{
				{ nameof(BatteryListViewModel), this }
			}, useModalNavigation: true, animated: true);
			CanNavigate = true;
		}

		/// <summary>
		/// Disposes of subscriptions.
		/// </summary>
		public void Destroy()
		{
			// Stops the context first, then releases the event and collection subscriptions.
			StopBluetoothServices();
			_pausedEventSubscription.Dispose();
			_resumedEventSubscription.Dispose();
			_batteriesChangeSubscription?.Dispose();
		}

		private async void DisplayOnlineManual()
		{
			var answer = await _pageDialogService.DisplayAlertAsync(_languageHelper.Get(LanguageKeys.Check.OpenPage), _languageHelper.Get(LanguageKeys.Check.OnlineManualText), _languageHelper.Get(LanguageKeys.General.Open), _languageHelper.Get(LanguageKeys.General.No));
			if (answer)
			{
				Device.OpenUri(new Uri(Constants.OnlineManuals));
			}
		}

		/// <summary>
		/// Runs on the UI context, so the bound collection is changed on the thread that displays
		/// it.
		/// </summary>
		private void DeviceUpdated(ICheckDevice checkDevice)
		{
			try
			{
				var viewModel = GetBatteryViewModel(checkDevice);

				// A stale device that is not in the list is never added, so it is never shown.
				if (viewModel == null && !checkDevice.Stale)
				{
					viewModel = CreateBatteryViewModel(checkDevice);
					_batteries.Add(viewModel);
				}

				// A stale device is removed and not updated, whether it was just found or listed
				// earlier.
				if (checkDevice.Stale)
				{
					RemoveBatteryViewModel(viewModel);
					return;
				}
				UpdateDevice(checkDevice, viewModel);
			}
			catch (System.Exception e)
			{
				LogWriter?.Log("Device update failed", e);
			}
		}

		private void DeviceUpdateOnCompleted()
		{
			RefreshEnabled = true;
			_deviceUpdateDisposable?.Dispose();
			_deviceUpdateDisposable = null;
		}

		private BleDeviceViewModel CreateBatteryViewModel(ICheckDevice checkDevice)
		{
			return new BleDeviceViewModel(checkDevice.Device);
		}

		private static void UpdateDevice(ICheckDevice checkDevice, BleDeviceViewModel viewModel)
		{
			viewModel.Ocv = checkDevice.Ocv;
			viewModel.Refreshing = checkDevice.Refreshing;
			// The raw RSSI reading is turned into the signal strength value that the view model
			// displays.
			viewModel.SignalStrength = new Rssi(checkDevice.Rssi).ToSignalStrength();
		}

		private BleDeviceViewModel GetBatteryViewModel(ICheckDevice checkDevice)
		{
			// Matches by name, so two devices with the same name share one entry, the first in the
			// list.
			return Batteries.FirstOrDefault(x => x.Name == checkDevice.Name);
		}

		private void RemoveBatteryViewModel(BleDeviceViewModel batteryViewModel)
		{
			_batteries.Remove(batteryViewModel);
		}
	}
}
