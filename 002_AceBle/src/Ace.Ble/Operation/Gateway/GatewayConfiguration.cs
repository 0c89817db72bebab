/*
 * Connects to a gateway by MAC address, initialises it and authenticates with a serial number. It
 * returns either the ready gateway or a failure result paired with null. Derived operations share
 * the device manager, the log writer and a connection-state subscription. Every failure after the
 * connection is opened disposes that subscription and disconnects the device before returning. A
 * null connect result throws ConnectionFailedException; the other failures come back as results
 * rather than exceptions.
 */
namespace Ace.Ble.Operation.Gateway
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Ace.Ble.Common;
	using Ace.Ble.Gateway;
	using Ace.Common.Logging;
	using Manager;

	public abstract class GatewayConfiguration
	{
		protected GatewayConfiguration(IDeviceManager deviceManager, ILogWriter logWriter)
		{
			DeviceManager = deviceManager;
			LogWriter = logWriter;
		}

		protected IDeviceManager DeviceManager { get; }
		protected ILogWriter LogWriter { get; }
		/// <summary>
		/// Subscription to the connected device's state changes, assigned by derived classes and
		/// disposed on every failure path here.
		/// </summary>
		protected IDisposable ConnectionStateDisposable { get; set; }

		/// <summary>
		/// Item2 is non-null only when connect, init and authentication all succeed; callers test
		/// Item1.Success before using it.
		/// </summary>
		protected async Task<Tuple<GatewayResult, IGateway>> Connect(
			string macAddress,
			string serialNumber,
			CancellationToken cancellationToken)
		{
			LogWriter?.Log("Connect");

			var connectResult = await DeviceManager.ConnectGateway(
					macAddress,
					cancellationToken);

			if (connectResult == null)
			{
				throw new ConnectionFailedException();
			}

			// Nothing was opened yet, so this path returns without disconnecting.
			if (!connectResult.Success)
			{
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(connectResult.Error), null);
			}

			var initResult = await connectResult.Data.Init(cancellationToken);

			// A null init result counts as a failure with no error detail.
			if (initResult == null)
			{
				Disconnect(connectResult);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}
			else if (!initResult.Success)
			{
				Disconnect(connectResult);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(initResult.Error), null);
			}

			GatewayResult authenticationResult;

			// Any exception from Authenticate is logged and turned into a plain failure result,
			// after the device is disconnected.
			try
			{
				authenticationResult = await connectResult.Data.Authenticate(serialNumber, cancellationToken);
			}
			catch (Exception e)
			{
				Disconnect(connectResult);
				LogWriter?.Log("Authentication failed", e, LogLevel.Error);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}

			if (authenticationResult == null)
			{
				Disconnect(connectResult);
				LogWriter?.Log("Authentication failed", LogLevel.Error);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}
			else if (!authenticationResult.Success)
			{
				Disconnect(connectResult);
				LogWriter?.Log("Authentication failed", LogLevel.Error);
				// The authentication packet is kept on the failure result so that callers can read
				// a not-acknowledged error code from it.
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false, authenticationResult.Packet), null);
			}

			return new Tuple<GatewayResult, IGateway>(authenticationResult, connectResult.Data);
		}

		/// <summary>
		/// The subscription is disposed before the device is disconnected, so the derived state
		/// handler is detached first.
		/// </summary>
		private void Disconnect(Result<IGateway> result)
		{
			ConnectionStateDisposable?.Dispose();
			DeviceManager.DisconnectDevice(result.Data);
		}
	}

	public class ConnectionFailedException : Exception
	{
		public ConnectionFailedException()
		{
		}
	}
}
