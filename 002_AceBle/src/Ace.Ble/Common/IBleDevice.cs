/*
 * Common base for connected device wrappers: exposes the underlying IDevice and is disposable.
 */
using System;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Common
{
    public interface IBleDevice : IDisposable
    {
        IDevice Device { get; }
    }
}
