/*
 * Builds gateway configuration operations that all share one device manager and log writer. Each
 * call creates a new operation from its info object and returns that operation's observable.
 */
namespace Ace.Ble.Operation.Gateway
{
	using Ace.Common.Logging;
	using Ace.Ble.Gateway;
	using Manager;
	using System;

	public class GatewayConfigurationFactory : IGatewayConfigurationFactory
	{
		private readonly IDeviceManager _deviceManager;
		private readonly ILogWriter _logWriter;

		public GatewayConfigurationFactory(
			IDeviceManager deviceManager,
			ILogWriter logWriter)
		{
			_deviceManager = deviceManager;
			_logWriter = logWriter;
		}

		/// <summary>
		/// Each subscription to the returned observable runs its own connect, configure and poll
		/// cycle, because Observable.Create runs its delegate once per subscriber.
		/// </summary>
		public IObservable<GatewayModemConfigurationProgress> CreateModemConfiguration(
			ModemConfigurationInfo configurationInfo)
		{
			return new GatewayModemConfigurationOperation(
				_deviceManager, _logWriter, configurationInfo)
				.Create();
		}

		public IObservable<GatewayConfigurationProgress> CreateGatewayBattByteConfiguration(
			BattByteConfigurationInfo battByteConfiguration)
		{
			return new GatewayBattByteConfiguration(
				_deviceManager, _logWriter, battByteConfiguration)
				.Create();
		}
	}
}
