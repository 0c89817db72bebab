/*
 * Moves bytes between the app and a BLE gateway over four characteristics, using credit-based flow
 * control. Init finds the characteristics, subscribes to the two notification streams, enables
 * them and grants the peer its first batch of receive credits; it also sets the characteristic
 * that writes use, so it must run first. WriteUartData splits outgoing data into 20-byte writes
 * and spends one remote credit on each, waiting whenever none remain. UartTxCreditsValueUpdated
 * adds remote credits from notifications and wakes that wait. Incoming data is published on
 * UartData, each notification spends one local credit, and GrantLocalUartCredits tops local
 * credits up once they fall to 32.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ace.Common.Logging;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Types;

namespace Ace.Ble.Gateway.TerminalIO
{
    public class TerminalIO : ITerminalIO, IDisposable
    {
        private readonly IList<ICharacteristic> _characteristics;
        private readonly ILogWriter _logWriter;
        private IDisposable _connectionStateDisposable;
        private readonly IDevice _device;
        private readonly object _writeLock = new object();
        private ICharacteristic _uartRxCharacteristic;
        private ICharacteristic _uartRxCreditsCharacteristic;
        private IDisposable _uartTxCreditsDisposable;
        private IDisposable _uartTxDisposable;
        /// <summary>
        /// Largest payload of a single write; WriteUartData sends data in blocks of at most this
        /// many bytes.
        /// </summary>
        private static readonly int TioMaxUartDataSize = 20;
        /// <summary>
        /// Credit ceiling of 255, the largest value one byte can carry. Grants top local credits up
        /// to it, and remote credits are clamped to it.
        /// </summary>
        private static readonly byte TioMaxUartCreditsCount = 255;
        /// <summary>
        /// Once local credits fall to this value or below, UartTxValueUpdated requests a new grant.
        /// </summary>
        private static readonly int MinUartCreditsCount = 32;
        /// <summary>
        /// Completed when a remote credit notification arrives. AwaitRemoteCreditUpdate replaces it
        /// for each wait and clears it afterwards, so it is null when no writer is waiting.
        /// </summary>
        private TaskCompletionSource<bool> _remoteCreditUpdateCompletionSource;
        private Subject<byte[]> _valueUpdated;
        /// <summary>
        /// Number of writes the peer still allows: each write spends one, and credit notifications
        /// add more.
        /// </summary>
        private int _remoteUartCreditsCount;
        /// <summary>
        /// Number of data notifications the peer may still send before it needs a new grant.
        /// </summary>
        private byte _localUartCreditsCount;
        /// <summary>
        /// Nonzero only while a grant write is in flight; GrantLocalUartCredits refuses to start a
        /// second grant during that time.
        /// </summary>
        private byte _pendingLocalUartCreditsCount;

        public TerminalIO(IDevice device, IList<ICharacteristic> characteristics, ILogWriter logWriter)
        {
            _logWriter = logWriter;
            _valueUpdated = new Subject<byte[]>();
            UartData = _valueUpdated.AsObservable();
            MaxLocalUartCreditsCount = TioMaxUartCreditsCount;
            MinLocalUartCreditsCount = MinUartCreditsCount;
            var disconnectCancellationTokenSource = new CancellationTokenSource();

            _remoteCreditUpdateCompletionSource = new TaskCompletionSource<bool>();
            _device = device;
            _characteristics = characteristics;
            // Logs a disconnect when it happens; the subscription stays active until Dispose.
            _connectionStateDisposable = _device.ConnectionState.Subscribe(state =>
            {
                if (state == ConnectionState.Disconnected)
                {
                    _logWriter?.Log("Disconnected from gateway", LogLevel.Info);
                    disconnectCancellationTokenSource?.Cancel();
                }
            });
        }

        public IObservable<byte[]> UartData { get; }

        /// <summary>
        /// The setters are private and log each change at Verbose level. This class changes the
        /// remote count only while holding _writeLock.
        /// </summary>
        public int RemoteUartCreditsCount
        {
            get => _remoteUartCreditsCount;
            private set
            {
                _remoteUartCreditsCount = value;
                _logWriter?.Log($"Remote credits {RemoteUartCreditsCount}", LogLevel.Verbose);
            }
        }

        public byte LocalUartCreditsCount
        {
            get => _localUartCreditsCount;
            private set
            {
                _localUartCreditsCount = value;
                _logWriter?.Log($"LocalUartCreditsCount {LocalUartCreditsCount}", LogLevel.Verbose);
            }
        }

        public byte MaxLocalUartCreditsCount { get; }

        public int MinLocalUartCreditsCount { get; }

        public byte PendingLocalUartCreditsCount
        {
            get => _pendingLocalUartCreditsCount;
            private set
            {
                _pendingLocalUartCreditsCount = value;
                _logWriter?.Log($"PendingLocalUartCreditsCount {PendingLocalUartCreditsCount}", LogLevel.Verbose);
            }
        }

        /// <summary>
        ///     Subscribes to TioUartTxUuid notifications and TioUartTxCreditsUuid notifications
        /// </summary>
        /// <param name="timeoutSeconds">timeout (seconds)</param>
        public async Task<bool> Init(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            _logWriter?.Log("TerminalIO: Init", LogLevel.Info);
            // Each lookup takes the first characteristic with the matching UUID. If any of the
            // four is missing, Init returns false before subscribing to anything.
            var uartTxCharacteristic = _characteristics.FirstOrDefault(x => x.Uuid == Ble.Gateway.Specification.TioUartTxUuid);
            var uartTxCreditsCharacteristic = _characteristics.FirstOrDefault(x => x.Uuid == Ble.Gateway.Specification.TioUartTxCreditsUuid);
            _uartRxCharacteristic = _characteristics.FirstOrDefault(x => x.Uuid == Ble.Gateway.Specification.TioUartRxUuid);
            _uartRxCreditsCharacteristic = _characteristics.FirstOrDefault(x => x.Uuid == Ble.Gateway.Specification.TioUartRxCreditsUuid);

            if (_uartRxCreditsCharacteristic == null
                || uartTxCharacteristic == null
                || uartTxCreditsCharacteristic == null
                || _uartRxCharacteristic == null)
            {
                return false;
            }

            // The handlers are attached before notifications are enabled on the device.
            _uartTxDisposable = _device.Notifications(uartTxCharacteristic).Subscribe(UartTxValueUpdated);
            _uartTxCreditsDisposable = _device.Notifications(uartTxCreditsCharacteristic).Subscribe(UartTxCreditsValueUpdated);

            // Linked to the caller's token, so either the caller or the timeout can abort the
            // steps below.
            var cancellationTokenSource = TimeoutCancellationTokenSource(cancellationToken, timeoutSeconds);

            var result = false;
            try
            {
                result = await _device.StartNotifications(uartTxCharacteristic, cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("TX Notification Start failed", e, LogLevel.Exception);
                return false;
            }

            if (result == false)
                return false;

            // CancelAfter restarts the timer, so each step gets its own full timeoutSeconds window
            // instead of sharing one; with the default of 30, each step has 30 seconds.
            cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            try
            {
                result = await _device.StartNotifications(uartTxCreditsCharacteristic, cancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log("TXCredits Notification Start failed", e, LogLevel.Exception);
                return false;
            }

            if (result == false)
                return false;

            cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            // Local credits start at zero, so this first grant offers 255. Init returns the result
            // of this write.
            result = await GrantLocalUartCredits(cancellationTokenSource.Token);

            _logWriter?.Log("TerminalIO: Init complete", LogLevel.Info);

            return result;
        }

        /// <param name="timeoutSeconds">timeout (seconds)</param>
        public async Task<bool> WriteUartData(byte[] data, CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            // Works on a copy of data and consumes it from the front, block by block. Because the
            // loop body runs before the count is checked, an empty array still makes one
            // zero-length write and spends one credit.
            var uartDataToBeWritten = data.ToList();
            do
            {
                // Read without the lock. AwaitRemoteCreditUpdate checks again under the lock, so
                // credits that arrive between the two checks are not missed.
                if (RemoteUartCreditsCount == 0)
                {
                    try
                    {
                        // A timeout, a cancellation or Dispose during the wait ends the call with
                        // false, and any remaining bytes are not sent.
                        await AwaitRemoteCreditUpdate(timeoutSeconds, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        _logWriter?.Log("Waiting for remote credits failed", e, LogLevel.Error);
                        return false;
                    }
                }
                // For example, 45 bytes go out as blocks of 20, 20 and 5, each costing one credit.
                var length = GetNextDataBlockLength(uartDataToBeWritten);

                var buffer = GetBytesFromWriteBuffer(uartDataToBeWritten, length);

                // Bytes leave the buffer before they are written, so on failure the caller gets
                // false with no record of how much was already sent.
                RemoveDataFromWriteBuffer(uartDataToBeWritten, length);

                _logWriter?.Log($"Writing {buffer.Length} bytes", LogLevel.Verbose);

                bool writeResult = await WriteBufferToCharacterisitic(buffer, timeoutSeconds, cancellationToken);

                if (writeResult == false)
                {
                    _logWriter?.Log($"Writing {buffer.Length} bytes failed", LogLevel.Verbose);
                    return false;
                }

                _logWriter?.Log($"Writing {buffer.Length} bytes completed", LogLevel.Verbose);

                // Locked because UartTxCreditsValueUpdated adds credits from the notification
                // callback.
                lock (_writeLock)
                {
                    RemoteUartCreditsCount -= 1;
                }
            } while (uartDataToBeWritten.Count > 0);

            return true;
        }

        private async Task<bool> WriteBufferToCharacterisitic(byte[] buffer, int timeoutSeconds, CancellationToken cancellationToken)
        {
            var timeoutCancellationTokenSource = TimeoutCancellationTokenSource(cancellationToken, timeoutSeconds);
            // This 10-second CancelAfter replaces the timeoutSeconds timer just set, so each block
            // write is limited to 10 seconds unless the caller's token fires first.
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(10));
            var writeResult = await TryWriteBufferToCharacteristic(buffer, timeoutCancellationTokenSource);
            return writeResult;
        }

        private async Task<bool> TryWriteBufferToCharacteristic(byte[] buffer, CancellationTokenSource timeoutCancellationTokenSource)
        {
            var sw = Stopwatch.StartNew();
            bool writeResult = false;

            try
            {
                // Write without response. Any exception, including cancellation, is logged and
                // reported as false.
                writeResult = await _device.WriteValue(_uartRxCharacteristic, buffer, WriteType.WithoutResponse, timeoutCancellationTokenSource.Token);
            }
            catch (Exception e)
            {
                _logWriter?.Log($"WriteValue failed ({sw.Elapsed.Seconds} Seconds)", e, LogLevel.Exception);
            }
            sw.Stop();
            return writeResult;
        }

        private static byte[] GetBytesFromWriteBuffer(List<byte> uartDataToBeWritten, int length)
        {
            var buffer = uartDataToBeWritten.GetRange(0, length).ToArray();
            return buffer;
        }

        private static void RemoveDataFromWriteBuffer(List<byte> uartDataToBeWritten, int length)
        {
            uartDataToBeWritten.RemoveRange(0, length);
        }

        private static int GetNextDataBlockLength(List<byte> uartDataToBeWritten)
        {
            // Returns the smaller of the remaining count and 20, for example 5 when 5 bytes are
            // left and 20 when 45 are left.
            var length = uartDataToBeWritten.Count > TioMaxUartDataSize ? TioMaxUartDataSize : uartDataToBeWritten.Count;
            return length;
        }

        /// <summary>
        /// Waits until a credit notification completes a fresh completion source. It throws
        /// TimeoutException when the timeout or the caller's token fires, and TaskCanceledException
        /// if Dispose cancels the wait.
        /// </summary>
        private async Task AwaitRemoteCreditUpdate(int timeoutSeconds, CancellationToken cancellationToken)
        {
            _logWriter?.Log("Starting wait for remote credits update", LogLevel.Verbose);

            lock (_writeLock)
            {
                // A new source is made for each wait, so a result left from an earlier wait cannot
                // satisfy this one.
                _remoteCreditUpdateCompletionSource = new TaskCompletionSource<bool>();
                if (RemoteUartCreditsCount != 0) _remoteCreditUpdateCompletionSource.TrySetResult(true); // credits came after the caller's check
            }

            var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));

            // Both kinds of cancellation surface as TimeoutException, not as
            // OperationCanceledException.
            var registrationToken = timeoutCancellationTokenSource.Token.Register(() =>
            {
                _remoteCreditUpdateCompletionSource?.TrySetException(new TimeoutException());
            });

            try
            {
                await _remoteCreditUpdateCompletionSource.Task;
            }
            finally
            {
                registrationToken.Dispose();
                timeoutCancellationTokenSource.Dispose();
            }

            // Cleared under the lock so that credit notifications arriving after the wait find no
            // source to complete.
            lock (_writeLock)
            {
                _remoteCreditUpdateCompletionSource = null;
            }

            _logWriter?.Log("Remote credits update completed", LogLevel.Verbose);
        }

        /// <summary>
        /// Returns a linked source that cancels when the caller's token does or after
        /// timeoutSeconds, converted to milliseconds (30 becomes 30000).
        /// </summary>
        private CancellationTokenSource TimeoutCancellationTokenSource(CancellationToken cancellationToken, int timeoutSeconds)
        {
            var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cancellationTokenSource.CancelAfter(timeoutSeconds * 1000);
            return cancellationTokenSource;
        }

        /// <summary>
        /// Tops local credits up to 255 by writing the difference as a single byte, with response,
        /// to the RX credits characteristic.
        /// </summary>
        public async Task<bool> GrantLocalUartCredits(CancellationToken cancellationToken)
        {
            _logWriter?.Log("TerminalIO: GrantLocalUartCredits", LogLevel.Verbose);

            // Returns false at once while another grant is pending, so overlapping triggers from
            // UartTxValueUpdated send only one grant.
            if (PendingLocalUartCreditsCount != 0) return false;

            // For example, with 32 local credits left, 255 - 32 = 223 credits are offered.
            PendingLocalUartCreditsCount = (byte)(MaxLocalUartCreditsCount - LocalUartCreditsCount);
            var byteData = new byte[] { PendingLocalUartCreditsCount };
            var result = false;

            try
            {
                _logWriter?.Log("TerminalIO: GrantLocalUartCredits: Write", LogLevel.Verbose);

                    result = await _device.WriteValue(_uartRxCreditsCharacteristic, byteData, WriteType.WithResponse, cancellationToken);
            }
            catch (Exception e)
            {
                _logWriter?.Log("GrantLocalUartCredits write failed", e, LogLevel.Exception);
            }

            // Credits are added only if the write succeeded. On failure or an exception the local
            // count stays as it was, and the pending count is cleared either way so that a later
            // grant can try again.
            if (result)
            {
                LocalUartCreditsCount += PendingLocalUartCreditsCount;
            }
            PendingLocalUartCreditsCount = 0;

            _logWriter?.Log("TerminalIO: GrantLocalUartCredits: complete", LogLevel.Verbose);
            return result;
        }

        /// <summary>
        /// Handles a credit notification; only the first byte is read, as the number of writes the
        /// peer newly allows.
        /// </summary>
        private void UartTxCreditsValueUpdated(byte[] bytes)
        {
            var credit = bytes[0];

            lock (_writeLock)
            {
                RemoteUartCreditsCount += credit;

                // For example, 250 credits held plus 10 granted gives 260, which is logged and
                // clamped to 255.
                if (RemoteUartCreditsCount > TioMaxUartCreditsCount)
                {
                    _logWriter?.Log($"Invalid Remote UART credit count {RemoteUartCreditsCount}", LogLevel.Error);
                    RemoteUartCreditsCount = TioMaxUartCreditsCount;
                }

                // Wakes a writer blocked in AwaitRemoteCreditUpdate; it does nothing when no wait
                // is active.
                _remoteCreditUpdateCompletionSource?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Handles incoming data: subscribers of UartData see the bytes first, and then one local
        /// credit is spent.
        /// </summary>
        private async void UartTxValueUpdated(byte[] bytes)
        {
            _valueUpdated.OnNext(bytes);

            LocalUartCreditsCount -= 1;

            // For example, starting from 255, the count reaches 32 after 223 notifications, and a
            // grant restores it to 255. The grant gets its own 30-second timeout, unrelated to any
            // caller's token.
            if (LocalUartCreditsCount <= MinLocalUartCreditsCount)
            {
                await GrantLocalUartCredits(TimeoutCancellationTokenSource(CancellationToken.None, 30).Token);
            }
        }

        /// <summary>
        /// Unsubscribes from the connection state and both notification streams, cancels any
        /// pending credit wait so that a blocked WriteUartData returns false, and disposes the
        /// subject behind UartData. The fields are set to null, so a repeated call does nothing
        /// further.
        /// </summary>
        public void Dispose()
        {
            _connectionStateDisposable?.Dispose();
            _connectionStateDisposable = null;
            _uartTxCreditsDisposable?.Dispose();
            _uartTxCreditsDisposable = null;
            _uartTxDisposable?.Dispose();
            _uartTxDisposable = null;
            _remoteCreditUpdateCompletionSource?.TrySetCanceled();
            _remoteCreditUpdateCompletionSource = null;
            _valueUpdated?.Dispose();
            _valueUpdated = null;
        }
    }
}
