/*
 * Shared context that check states report into. It receives device updates, errors and state
 * completion, and it exposes the device list and a stream of updated devices.
 */
using System;
using System.Collections.Generic;

namespace Ace.Ble.Check
{
    public interface ICheckStateContext : IStateContext
    {
        void UpdateDevice(ICheckDevice checkDevice);
        void Error(Exception exception);
        void StateComplete(IState state);
        void Start();
        void Stop();
        IObservable<ICheckDevice> DeviceUpdated { get; }
        IReadOnlyList<ICheckDevice> Devices { get; }
    }
}
