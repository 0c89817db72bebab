/*
 * Generic gateway operation whose Create returns an observable stream of T.
 */
using System;

namespace Ace.Ble.Operation.Gateway
{
    public interface IGatewayOperation<T>
    {
        IObservable<T> Create();
    }
}
