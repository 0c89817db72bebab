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
		protected IDisposable ConnectionStateDisposable { get; set; }

		protected async Task<Tuple<GatewayResult, IGateway>> Connect(
			string macAddress,
			string serialNumber,
			CancellationToken cancellationToken)
		{
			LogWriter?.Log("Connect");

			var r = await DeviceManager.ConnectGateway(
					macAddress,
					cancellationToken);

			if (r == null)
			{
				throw new ConnectionFailedException();
			}

			if (!r.Success)
			{
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(r.Error), null);
			}

			var initResult = await r.Data.Init(cancellationToken);

			if (initResult == null)
			{
				Disconnect(r);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}
			else if (!initResult.Success)
			{
				Disconnect(r);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(initResult.Error), null);
			}

			GatewayResult authenticationResult;

			try
			{
				authenticationResult = await r.Data.Authenticate(serialNumber, cancellationToken);
			}
			catch (Exception e)
			{
				Disconnect(r);
				LogWriter?.Log("Authentication failed", e, LogLevel.Error);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}

			if (authenticationResult == null)
			{
				Disconnect(r);
				LogWriter?.Log("Authentication failed", LogLevel.Error);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false), null);
			}
			else if (!authenticationResult.Success)
			{
				Disconnect(r);
				LogWriter?.Log("Authentication failed", LogLevel.Error);
				return new Tuple<GatewayResult, IGateway>(new GatewayResult(false, authenticationResult.Packet), null);
			}

			return new Tuple<GatewayResult, IGateway>(authenticationResult, r.Data);
		}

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
