/*
 * Shared base for QR scanning screens. It restricts the scanner to QR codes, tracks a scan status
 * and a torch flag, and forwards every decoded result to the subclass's ScanResult through
 * ScanResultCommand.
 */
using System.Collections.Generic;
using Ace.Common.Logging;
using Prism.Commands;
using Prism.Navigation;
using ZXing;
using ZXing.Mobile;

namespace Ace.ViewModel
{
	public abstract class ScanQrViewModel : AceViewModelBase
	{
		private StatusTypes _status;
		private MobileBarcodeScanningOptions _scanOptions;
		private bool _isTorchOn;
		private DelegateCommand toggelTorchCommand;

		public ScanQrViewModel(INavigationService navigationService, ILogWriter logWriter) : base(navigationService, logWriter)
		{
            Status = StatusTypes.Default;
			ScanResultCommand = new DelegateCommand<Result>(ScanResult);
			// Limiting PossibleFormats to QR_CODE makes the scanner ignore every other barcode
			// type.
			ScanOptions = new MobileBarcodeScanningOptions()
			{
				PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE }
			};
		}

		/// <summary>
		/// Called through ScanResultCommand with each decoded result; subclasses decide what a scan
		/// means.
		/// </summary>
		public abstract void ScanResult(Result result);

		public StatusTypes Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}

		public MobileBarcodeScanningOptions ScanOptions
		{
			get => _scanOptions;
			set => SetProperty(ref _scanOptions, value);
		}

		public bool IsTorchOn
		{
			get => _isTorchOn;
			set => SetProperty(ref _isTorchOn, value);
		}

		public DelegateCommand<Result> ScanResultCommand { get; }

		public DelegateCommand ToggelTorchCommand
		{
			// The command is created on first access and reused afterwards.
			get { return toggelTorchCommand ?? (toggelTorchCommand = new DelegateCommand(ToggelTorch)); }
		}

	
		/// <summary>
		/// Flipping the flag raises a property change, so anything bound to IsTorchOn sees the new
		/// state.
		/// </summary>
		private void ToggelTorch()
		{
			IsTorchOn = !IsTorchOn;
		}
	}
}
