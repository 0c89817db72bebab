/*
 * A byte channel over the gateway UART. Incoming data arrives as an observable, and setup and
 * writes report success as a bool within a timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ace.Ble.Gateway.TerminalIO
{
    public interface ITerminalIO : IDisposable
    {
        IObservable<byte[]> UartData { get; }
        Task<bool> Init(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<bool> WriteUartData(byte[] data, CancellationToken cancellationToken, int timeoutSeconds = 30);
    }
}
