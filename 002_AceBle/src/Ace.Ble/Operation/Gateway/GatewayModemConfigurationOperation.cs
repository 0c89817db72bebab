/*
 * Runs modem configuration on a gateway as an observable. On subscription, a background task
 * connects, writes the modem configuration, then polls the modem settings every seven seconds
 * until the gateway reports a tested result. Progress steps go out through OnNext. A passing test
 * ends in OnCompleted, while a failing test or some not-acknowledged replies end in OnError. When
 * the device disconnects, a connection-state handler clears the shared gateway reference and
 * cancels a linked token, so the outer loop reconnects and resumes from the last state it reached.
 */
namespace Ace.Ble.Operation.Gateway
{
	using Common;
	using Ace.Common.Logging;
	using Ace.Ble.Gateway;
	using Ace.Ble.Gateway.Packet;
	using Manager;
	using ReactiveBluetooth.Core.Types;
	using Services;
	using System;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Carries the failure reason taken from a modem settings packet that was tested and failed.
	/// </summary>
	public class ModemConfigurationFailedException : Exception
	{
		public string FailedMessage { get; }

		public ModemConfigurationFailedException(string failedMessage) : base(failedMessage)
		{
			FailedMessage = failedMessage;
		}
	}

	public class GatewayModemConfigurationOperation : GatewayConfiguration, IGatewayModemConfigurationOperation
	{
		private readonly ModemConfigurationInfo _configurationInfo;

		public GatewayModemConfigurationOperation(
			IDeviceManager deviceManager,
			ILogWriter logWriter,
			ModemConfigurationInfo configurationInfo)
			: base(deviceManager, logWriter)
		{
			_configurationInfo = configurationInfo;
		}

		/// <summary>
		/// Each subscriber gets its own CancellationTokenSource. Disposing the returned
		/// CancellationDisposable cancels it, which stops both loops at their next check and
		/// cancels pending gateway calls through the linked token.
		/// </summary>
		public IObservable<GatewayModemConfigurationProgress> Create()
		{
			return Observable.Create<GatewayModemConfigurationProgress>(observer =>
			{
				var cancellationTokenSource = new CancellationTokenSource();

				// The token passed to Task.Run only keeps the task from starting if it is already
				// cancelled; the loop itself watches the source.
				Task.Run(async () =>
				{
					try
					{
						await PerformConfigurationLoop(observer, cancellationTokenSource);
					}
					catch (Exception e)
					{
						observer.OnError(e);
					}
					LogWriter.Log("GatewayModemConfigurationOperation Create Exit");
				}, cancellationTokenSource.Token);

				return new CancellationDisposable(cancellationTokenSource);
			});
		}

		private async Task PerformConfigurationLoop(
			IObserver<GatewayModemConfigurationProgress> observer,
			CancellationTokenSource cancellationTokenSource)
		{
			// Kept outside the loop so it survives reconnects. After a successful set, a reconnect
			// goes straight to polling.
			var configurationState = ModemConfigurationState.None;
			// Cancelled either by the subscriber's dispose or by the disconnect handler. It is
			// recreated on each connect so that a cancel caused by a disconnect does not carry
			// over to the next attempt.
			CancellationTokenSource linkedCancellationTokenSource = null;
			IGateway gateway = null;

			do
			{
				if (gateway == null)
				{
					linkedCancellationTokenSource =
						CancellationTokenSource.CreateLinkedTokenSource(cancellationTokenSource.Token);

					UpdateOperationState(observer, GatewayModemConfigurationProgress.Operation.Connect);

					gateway = await Connect(observer, linkedCancellationTokenSource);
				}

				// After a failed connect, continue re-checks cancellation and tries to connect
				// again at once, with no delay.
				if (gateway == null)
				{
					continue;
				}

				// The previous subscription is disposed first, so only one handler watches the
				// current device.
				ConnectionStateDisposable?.Dispose();
				ConnectionStateDisposable =
					gateway.Device.ConnectionState.Subscribe(state =>
					{
						LogWriter?.Log($"Connection Changed: {state.ToString()}");

						// Clearing gateway and cancelling the linked token aborts a pending
						// GetModemConfiguration or Task.Delay. The inner loop then breaks and the
						// outer loop reconnects.
						if (state == ConnectionState.Disconnected)
						{
							gateway = null;

							ConnectionStateDisposable?.Dispose();
							linkedCancellationTokenSource?.Cancel();
						}
					});

				if (configurationState == ModemConfigurationState.None)
				{
					configurationState = ModemConfigurationState.SetModemConfiguration;
				}

				UpdateOperationState(observer, GatewayModemConfigurationProgress.Operation.SetConfiguration);

				if (configurationState == ModemConfigurationState.SetModemConfiguration)
				{
					var success = await TrySetModemConfiguration(
						_configurationInfo,
						gateway,
						linkedCancellationTokenSource.Token,
						observer);

					// The state stays SetModemConfiguration, so the next pass reconnects and
					// writes the configuration again.
					if (!success)
					{
						await Disconnect(gateway);
						gateway = null;
						continue;
					}

					configurationState = ModemConfigurationState.GetModemConfiguration;
				}

				UpdateOperationState(observer, GatewayModemConfigurationProgress.Operation.GetConfiguration);

				if (configurationState == ModemConfigurationState.GetModemConfiguration)
				{
					LogWriter?.Log("Enter loop");

					do
					{
						observer.OnNext(new GatewayModemConfigurationProgress(GatewayModemConfigurationProgress.Operation.GetConfiguration));

						GatewayResult readResult;

						try
						{
							readResult = await gateway.GetModemConfiguration(
								linkedCancellationTokenSource.Token);
						}
						catch (TaskCanceledException)
						{
							break;
						}

						if (!readResult.Success)
						{
							// A null gateway means the disconnect handler already ran, so the
							// failure is handled as a reconnect and not reported.
							if (gateway == null)
							{
								break;
							}

							var getModemConfigurationException = new GetModemConfigurationException();

							// Only a not-acknowledged packet produces OnError here; any other
							// failed read just disconnects, and the outer loop reconnects.
							if (readResult.Packet is NotAcknowledgedPacket packet)
							{
								getModemConfigurationException = new GetModemConfigurationException(
									packet.Description);
								observer.OnError(getModemConfigurationException);
							}

							LogWriter?.Log("readResult.Success ===> OnError");
							Disconnect(gateway);
							gateway = null;

							break;
						}

						var modemSettings = readResult.GetPacket<ModemSettingsPacket>();

						if (modemSettings == null)
						{
							LogWriter?.Log("ModemSettingsPacket null", LogLevel.Error);
							ConnectionStateDisposable?.Dispose();
							Disconnect(gateway);
							gateway = null;

							break;
						}

						// Until TestStatus reads Tested, the gateway is still testing, so the loop
						// waits and asks again.
						if (modemSettings.TestStatus == ModemSettingsPacket.Tested)
						{
							LogWriter?.Log($"TestStatus => {modemSettings.TestStatus}");

							var progressResult = new GatewayModemConfigurationProgress();

							// A Result that is neither StatusOk nor StatusFail emits a progress
							// with the default operation and leaves the state unchanged. The outer
							// loop then polls again on the same connection.
							if (modemSettings.Result == ModemSettingsPacket.StatusOk)
							{
								configurationState = ModemConfigurationState.Complete;
								progressResult.CurrentOperation = GatewayModemConfigurationProgress.Operation.Success;
							}
							else if (modemSettings.Result == ModemSettingsPacket.StatusFail)
							{
								ConnectionStateDisposable?.Dispose();
								Disconnect(gateway);
								// Returning here skips the cancellation disconnect after the
								// loops; the device was already disconnected on the line above.
								observer.OnError(new ModemConfigurationFailedException(modemSettings.FailedReason));
								return;
							}

							observer.OnNext(progressResult);
							break; //break do
						}

						observer.OnNext(new GatewayModemConfigurationProgress(GatewayModemConfigurationProgress.Operation.Waiting));

						try
						{
							// A disconnect or a dispose cancels this wait, and any exception ends
							// the inner loop.
							await Task.Delay(TimeSpan.FromSeconds(7), linkedCancellationTokenSource.Token);
						}
						catch (Exception)
						{
							break;
						}
					} while (!cancellationTokenSource.IsCancellationRequested);

					LogWriter?.Log("Exit loop");
				}

				if (configurationState == ModemConfigurationState.Complete)
				{
					ConnectionStateDisposable?.Dispose();
					Disconnect(gateway);
					gateway = null;
					observer.OnCompleted();
					break;
				}
			} while (!cancellationTokenSource.IsCancellationRequested);

			if (cancellationTokenSource.IsCancellationRequested && gateway != null)
				await Disconnect(gateway); // cancelled: release the link, else the next operation finds it busy
		}

		/// <summary>
		/// Runs on the thread pool so the caller can await the disconnect; the subscription is
		/// disposed before the device is released.
		/// </summary>
		private Task Disconnect(IGateway gateway)
		{
			return Task.Run(() =>
			{
				ConnectionStateDisposable?.Dispose();
				DeviceManager.DisconnectDevice(gateway);
			});
		}

		private static void UpdateOperationState(
			IObserver<GatewayModemConfigurationProgress> observer,
			GatewayModemConfigurationProgress.Operation currentOperation,
			string message = null)
		{
			observer.OnNext(new GatewayModemConfigurationProgress(currentOperation));
		}

		/// <summary>
		/// Turns the base Connect result into a gateway or null. Only a not-acknowledged reply with
		/// AuthenticationFailed raises AuthenticationFailedException.
		/// </summary>
		private async Task<IGateway> Connect(
			IObserver<GatewayModemConfigurationProgress> observer,
			CancellationTokenSource cancellationTokenSource)
		{
			var connectionResult = await Connect(_configurationInfo.MacAddress, _configurationInfo.SerialNumber, cancellationTokenSource.Token);

			if (!connectionResult.Item1.Success)
			{
				var packet = connectionResult.Item1?.Packet as NotAcknowledgedPacket;

				if (packet?.ErrorCode == GatewayError.AuthenticationFailed)
				{
					observer.OnError(
						new AuthenticationFailedException());
				}

				return null;
			}

			var gateway = connectionResult.Item2;
			return gateway;
		}

		/// <summary>
		/// Returns true only on success. An exception is logged and gives false, and a
		/// not-acknowledged reply is also reported through OnError with its description.
		/// </summary>
		private async Task<bool> TrySetModemConfiguration(
			ModemConfigurationInfo configurationInfo,
			IGateway gateway,
			CancellationToken cancellationToken,
			IObserver<GatewayModemConfigurationProgress> observer)
		{
			GatewayResult configurationResult;

			try
			{
				configurationResult = await SetModemConfiguration(configurationInfo, gateway, cancellationToken);
			}
			catch (Exception e)
			{
				LogWriter.Log("Set modem configuration failed", e, LogLevel.Error);
				return false;
			}

			if(!configurationResult.Success)
			{
				var nakPacket = configurationResult.Packet as NotAcknowledgedPacket;

				if (nakPacket != null)
				{
					observer.OnError(new SetModemConfigurationException(nakPacket.Description));
					return false;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Passes the configuration straight to the gateway and returns its result unchanged; any
		/// exceptions are caught by the caller.
		/// </summary>
		private async Task<GatewayResult> SetModemConfiguration(
			ModemConfigurationInfo configurationInfo,
			IGateway gateway,
			CancellationToken cancellationToken)
		{
			var configurationResult =
				await gateway.SetModemConfiguration(
					configurationInfo,
					cancellationToken);

			return configurationResult;
		}
	}
}
