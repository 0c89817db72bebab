/*
 * Simulates a battery device for display: one hundred updates, each 1 to 9 seconds apart, cycle
 * the signal strength through 0, 0.2, 0.4, 0.6 and 0.8 on the creating synchronization context.
 * The device-based constructor adds no simulation.
 */
using System;
using System.Threading;
using Ace.Ble.Services;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Peripheral;
using System.Reactive.Linq;
using Plugin.DeviceInfo;
using System.Reactive;

namespace Ace.ViewModel.Battery
{
	public class RandomSignalStrengthBleDeviceModel : BleDeviceViewModel
	{
		public RandomSignalStrengthBleDeviceModel(Guid id, string name, double signalStrength) : base(id, name, signalStrength)
		{
			var random = new Random();
			Observable.Generate(0,
					(x) => x < 100,
					(x) => x + 1,
					(i) => i % 5,
					_ => TimeSpan.FromMilliseconds(random.Next(1, 10) * 1000))
				.ObserveOn(SynchronizationContext.Current)
				.Subscribe(i =>
				{
					SignalStrength = i / 5d;
				});

			// A coin flip sets either a random OCV in [0, 15) or a random refreshing flag, never
			// both.
			if (random.Next(2) == 1)
			{
				Ocv = random.NextDouble() * 15;
			}
			else
			{
				Refreshing = random.Next(2) == 1;
			}
		}

		public RandomSignalStrengthBleDeviceModel(IDevice device) : base(device)
		{
		}
	}
}
