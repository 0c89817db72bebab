/*
 * Wraps one connected BLE device and its discovered characteristic lists. It reads temperature and
 * voltage, up-time, installation data and version strings, writes the installation date and
 * position, and runs a challenge-response authentication. Each operation finds its characteristic
 * by UUID and links the caller's token with a shared disconnect token and a per-call timeout.
 * Exceptions and null reads become a BattByteResult carrying an ErrorCode instead of propagating.
 * A connection-state subscription made in the constructor cancels the shared token on disconnect,
 * and Dispose ends that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.Common;
using Ace.Common.Logging;
using ReactiveBluetooth.Core;
using ReactiveBluetooth.Core.Central;
using ReactiveBluetooth.Core.Types;

namespace Ace.Ble.BattByte
{
    public sealed class BattByte : IBattByte
    {
        private readonly ILogWriter _logWriter;
        /// <summary>
        /// Cancelled by the connection-state handler on the first Disconnected state and never
        /// replaced. Every call made afterwards on this instance starts with a linked token that is
        /// already cancelled.
        /// </summary>
        private readonly CancellationTokenSource _disconnectedCancellationTokenSource;
        /// <summary>
        /// Handle for the connection-state subscription, released in Dispose.
        /// </summary>
        private readonly IDisposable _connectionStateDisposable;

        public BattByte(IDevice device, 
            IList<ICharacteristic> battByteCharacteristics, 
            IList<ICharacteristic> deviceInformationCharacteristics, 
            ILogWriter logWriter = null)
        {
            // The logger is optional: every log call goes through ?. so a null writer just means
            // nothing is logged.
            _logWriter = logWriter;
            Device = device;
            Characteristics = battByteCharacteristics;
            DeviceInformationCharacteristics = deviceInformationCharacteristics;
            _disconnectedCancellationTokenSource = new CancellationTokenSource();
            // Every operation links to this token, so a disconnect cancels any read, write or
            // authentication wait that is still pending.
            _connectionStateDisposable =
                device.ConnectionState.Subscribe(state =>
                {
                    if (state == ConnectionState.Disconnected)
                    {
                        _disconnectedCancellationTokenSource.Cancel();
                    }
                });
        }

        public IDevice Device { get; }
        /// <summary>
        /// Searched with FirstOrDefault by UUID in every operation, so if two entries share a UUID
        /// the first one is used.
        /// </summary>
        public IList<ICharacteristic> Characteristics { get; }
        /// <summary>
        /// Used only by ReadDeviceInformation for the three version strings.
        /// </summary>
        public IList<ICharacteristic> DeviceInformationCharacteristics { get; }

        /// <summary>
        /// On success Item1 holds the temperature and Item2 the voltage, in the order
        /// GetTemperaturVoltage builds the tuple.
        /// </summary>
        public async Task<BattByteResult<Tuple<float, float>>> ReadTemperatureAndVoltage(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            var tempVoltageCharacteristic =
                Characteristics.FirstOrDefault(characteristic => 
                    characteristic.Uuid == Specification.VoltageTemperatureGuid);

            if (tempVoltageCharacteristic == null) return new BattByteResult<Tuple<float, float>>(ErrorCode.TemperatureAndVoltageCharacteristicMissing);
            // The linked source cancels when the caller's token, the disconnect token or the
            // timeout below fires, and it is disposed when the using block ends.
            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                byte[] bytes = null;
                try
                {
                    bytes = await Device.ReadValue(tempVoltageCharacteristic, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    // Timeouts, disconnects and device errors all surface here as exceptions and
                    // collapse into one error code.
                    _logWriter?.Log("Read VoltageAndTemperature failed", e, LogLevel.Warning);
                    return new BattByteResult<Tuple<float, float>>(ErrorCode.ReadTemperatureAndVoltageFailed);
                }

                if (bytes == null) return new BattByteResult<Tuple<float, float>>(ErrorCode.ReadTemperatureAndVoltageFailed);

                // Returns null for payloads shorter than four bytes, which is reported the same
                // way as a failed read.
                var tempAndVoltage = GetTemperaturVoltage(bytes);
                if (tempAndVoltage == null) return new BattByteResult<Tuple<float, float>>(ErrorCode.ReadTemperatureAndVoltageFailed);
                return new BattByteResult<Tuple<float, float>>(tempAndVoltage);
            }
        }

        /// <summary>
        /// Reads the up-time characteristic and returns its first four bytes as an unsigned
        /// integer.
        /// </summary>
        public async Task<BattByteResult<uint>> ReadUpTime(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            var timeCharacteristic =
                Characteristics.FirstOrDefault(characteristic => characteristic.Uuid == Specification.TimeGuid);

            if (timeCharacteristic == null) return new BattByteResult<uint>(ErrorCode.TimeCharacteristicMissing);
            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                byte[] bytes = null;
                try
                {
                    bytes = await Device.ReadValue(timeCharacteristic, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logWriter?.Log("Read UpTime failed", e, LogLevel.Warning);
                    return new BattByteResult<uint>(ErrorCode.ReadTimeFailed);
                }

                if (bytes == null) return new BattByteResult<uint>(ErrorCode.ReadTimeNullResult);
                // BitConverter uses the host's byte order; on a little-endian host the bytes 10 00
                // 00 00 give 16.
                var upTime = BitConverter.ToUInt32(bytes, 0);
                return new BattByteResult<uint>(upTime);
            }
        }

        /// <summary>
        /// Returns the raw characteristic bytes wrapped in InstallationData, which does the
        /// parsing.
        /// </summary>
        public async Task<BattByteResult<InstallationData>> ReadInstallationData(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            var dataCharacteristic =
                Characteristics.FirstOrDefault(x => x.Uuid == Specification.InstallationDataGuid);

            if (dataCharacteristic == null) return new BattByteResult<InstallationData>(ErrorCode.InstallationDataCharacteristicMissing);
            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                byte[] result = null;
                try
                {
                    result = await Device.ReadValue(dataCharacteristic, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logWriter?.Log("Read Installation data failed", e, LogLevel.Error);
                    return new BattByteResult<InstallationData>(ErrorCode.ReadInstallationDataFailed);
                }

                if (result == null) return new BattByteResult<InstallationData>(ErrorCode.ReadInstallationNullResult);
                var installationData = new InstallationData(result);
                return new BattByteResult<InstallationData>(installationData);
            }
        }

        /// <summary>
        /// The three version readers differ only in the Device Information UUID, the log label and
        /// the error code they pass to ReadDeviceInformation.
        /// </summary>
        public async Task<BattByteResult<string>> ReadFirmwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            return await ReadDeviceInformation(Ace.Ble.Common.Specification.FirmwareRevisionStringCharacteristic, "ReadFirmwareVersion",
                ErrorCode.ReadFirmwareVersionFailed, cancellationToken, timeoutSeconds);
        }

        public async Task<BattByteResult<string>> ReadSoftwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            return await ReadDeviceInformation(Ace.Ble.Common.Specification.SoftwareRevisionStringCharacteristic, "ReadSoftwareVersion",
                ErrorCode.ReadSoftwareVersionFailed, cancellationToken, timeoutSeconds);
        }

        public async Task<BattByteResult<string>> ReadHardwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            return await ReadDeviceInformation(Ace.Ble.Common.Specification.HardwareRevisionStringCharacteristic, "ReadHardwareVersion",
                ErrorCode.ReadHardwareVersionFailed, cancellationToken, timeoutSeconds);
        }

        /// <summary>
        /// Writes a five-byte set/get frame: the installation-date parameter id, then the year high
        /// byte, the year low byte, the month and the day.
        /// </summary>
        public async Task<BattByteResult> WriteInstallationDate(DateTimeOffset installationDate, CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            // Casting cannot lose data here, because DateTimeOffset limits Year to 9999 (fits a
            // ushort) and month and day to values that fit a byte.
            var databytes = InstallationDataToBytes(
                (ushort)installationDate.Year, 
                (byte)installationDate.Month, 
                (byte)installationDate.Day);

            // Byte 0 selects which configuration parameter the set/get characteristic updates;
            // bytes 1 to 4 carry its value.
            var bytes = new byte[5];
            bytes[0] = Specification.ConfigurationParameters.InstallationDate;
            for (int i = 0; i < 4; i++)
            {
                bytes[i + 1] = databytes[i];
            }

            var dataCharacteristic =
                Characteristics.FirstOrDefault(x => x.Uuid == Specification.SetGetDataGuid);
            if (dataCharacteristic == null) return new BattByteResult(ErrorCode.SetGetDataCharacteristicMissing);
            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                bool result;
                try
                {
                    // A write with response, so the returned boolean reflects the device's
                    // acknowledgement as reported by the library.
                    result = await Device.WriteValue(dataCharacteristic, bytes, WriteType.WithResponse, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    // Any exception, cancellation included, becomes WriteInstallationDateFailed
                    // without being logged.
                    return new BattByteResult(ErrorCode.WriteInstallationDateFailed);
                }

                // The write's boolean is passed straight into the result.
                return new BattByteResult(result);
            }
        }

        /// <summary>
        /// Sends the same frame shape as WriteInstallationDate, with the position parameter id
        /// followed by the four position values as single bytes.
        /// </summary>
        public async Task<BattByteResult> WriteInstallationPosition(int shelf, int positionOnShelf, int stringNumber, int positionInString, CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            var dataBytes = new byte[5];
            dataBytes[0] = Specification.ConfigurationParameters.Postion; 
            var positionBytes = InstallationPositionToBytes(shelf, positionOnShelf, stringNumber, positionInString);
            // Copies the four position bytes into offsets 1 to 4, behind the parameter id.
            Array.Copy(positionBytes, 0, dataBytes, 1, 4);
            
            var dataCharacteristic =
                Characteristics.FirstOrDefault(x => x.Uuid == Specification.SetGetDataGuid);
            if (dataCharacteristic == null) return new BattByteResult(ErrorCode.SetGetDataCharacteristicMissing);
            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                bool result;
                try
                {
                    result = await Device.WriteValue(dataCharacteristic, dataBytes, WriteType.WithResponse, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    return new BattByteResult(ErrorCode.WriteInstallationPositionFailed);
                }

                return new BattByteResult(result);
            }
        }

        /// <summary>
        /// Runs the handshake. It subscribes to the auth characteristic's notifications and enables
        /// them, then writes the start byte. The device's 16-byte challenge is answered with an
        /// HMAC of the serial number, and a one-byte verdict settles the result.
        /// </summary>
        public async Task<BattByteResult> Authenticate(string serialNumber, CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            // Completed from three places: the notification handler, the write-timeout
            // registration and the wait timeout. The TrySet* calls mean whichever comes first
            // decides the outcome, and later attempts are ignored.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            var authCharacteristic =
                Characteristics.FirstOrDefault(x => x.Uuid == Specification.AuthenticateGuid);
            if (authCharacteristic == null) return new BattByteResult(ErrorCode.AuthenticationCharacteristicMissing);

            // Handle notification
            var disposable = Device.Notifications(authCharacteristic).Subscribe(async (bytes) =>
            {
                // A null notification payload fails the whole authentication with a dedicated
                // code.
                if (bytes == null)
                {
                    taskCompletionSource.TrySetException(new ErrorCodeException(ErrorCode.AuthenticationNotificationNoDataReceived));
                    return;
                }

                _logWriter?.Log($"AuthNotification data {bytes.Length}", LogLevel.Info);
                // A 16-byte payload is treated as the challenge; the response is written back to
                // the same characteristic.
                if (bytes.Length == 16)
                {
                    // write back the challenge response
                    var response = CreateAuthenticationResponse(bytes, serialNumber);
                    // The response write gets its own timeout of timeoutSeconds, linked to the
                    // caller's token and the disconnect token.
                    using (var writeCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
                    {
                        writeCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                        // If that token fires while the write is pending, the authentication fails
                        // with the write-timeout code. The registration is disposed with the
                        // block, so it covers only this write.
                        using (writeCancellationTokenSource.Token.Register(() =>
                        {
                            taskCompletionSource.TrySetException(
                                    new ErrorCodeException(ErrorCode.AuthenticationNotificationWriteTimeout));
                        }))
                        {
                            bool writeSuccess;
                            try
                            {
                                writeSuccess = await Device.WriteValue(authCharacteristic, response, WriteType.WithResponse, writeCancellationTokenSource.Token);
                            }
                            catch (Exception e)
                            {
                                _logWriter?.Log("Write failed", e, LogLevel.Error);
                                taskCompletionSource.TrySetException(new ErrorCodeException(ErrorCode.AuthenticationNotificationWriteFailed));
                                return;
                            }

                            // A write that completes but reports false fails with the same code as
                            // a thrown write error.
                            if (!writeSuccess)
                            {
                                _logWriter?.Log("Write failed", LogLevel.Error);
                                taskCompletionSource.TrySetException(new ErrorCodeException(ErrorCode.AuthenticationNotificationWriteFailed));
                            }
                        }
                    }
                }
                else if (bytes.Length == 1)
                {
                    // A one-byte payload is the verdict: only the value 1 counts as success, and
                    // any other byte leads to AuthenticationFailed at the end.
                    var authSuccess = bytes[0] == 1;
                    taskCompletionSource.TrySetResult(authSuccess);
                }
                else
                {
                    // Any other length is logged with its hex dump and fails the authentication.
                    _logWriter?.Log($"Invalid result length {bytes.Length} {BitConverter.ToString(bytes)}", LogLevel.Error);
                    taskCompletionSource.TrySetException(new ErrorCodeException(ErrorCode.AuthenticationNotificationInvalidResultLength));
                }
            });

            // The handler is already subscribed at this point, before notifications are enabled
            // and before the start byte goes out, so the challenge finds a listener.
            var notificationsSuccess = await StartNotifications(authCharacteristic, cancellationToken);
            if (!notificationsSuccess)
            {
                // Early exits drop the notification subscription so the handler cannot complete
                // the source later.
                disposable?.Dispose();
                return new BattByteResult(ErrorCode.AuthenticationStartNotificationsFailed);
            }

            // Writes the single byte 0x01; the handler above then expects a 16-byte challenge and
            // later a one-byte verdict.
            var startAuthProcessSuccess = await StartAuthProcess(authCharacteristic, cancellationToken);
            if (!startAuthProcessSuccess)
            {
                disposable?.Dispose();
                return new BattByteResult(ErrorCode.AuthenticationWriteFailed);
            }

            // This timeout starts only after the start byte is written. Enabling notifications and
            // the start write each have their own 30-second limit, so a full run can take well
            // over timeoutSeconds.
            using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));

                // On timeout, caller cancellation or disconnect, the source is cancelled. Awaiting
                // it then throws a plain cancellation exception, which maps to
                // AuthenticationFailed.
                var registrationToken = cancellationTokenSource.Token.Register(() =>
                {
                    _logWriter?.Log($"Authentication wait for result timeout", LogLevel.Error);
                    taskCompletionSource.TrySetCanceled();
                });

                bool result;
                try
                {
                    result = await taskCompletionSource.Task;
                }
                catch (Exception e)
                {
                    _logWriter?.Log($"Authentication failed", e, LogLevel.Error);
                    disposable?.Dispose();
                    registrationToken.Dispose();
                    // Errors raised by the handler carry their own ErrorCode, which is returned as
                    // is.
                    var exception = e as ErrorCodeException;
                    // Notifications are switched off on the failure path as well as after success.
                    StopNotfications(authCharacteristic, cancellationToken);

                    if (exception != null)
                    {
                        return new BattByteResult(exception.ErrorCode);
                    }

                    return new BattByteResult(ErrorCode.AuthenticationFailed);
                }

                registrationToken.Dispose();
                disposable?.Dispose();
                StopNotfications(authCharacteristic, cancellationToken);

                // A completed handshake becomes success only if the verdict byte was 1.
                return result ? new BattByteResult(true) : new BattByteResult(ErrorCode.AuthenticationFailed);
            }
        }

        /// <summary>
        /// Uses a fixed 30-second limit rather than the caller's timeoutSeconds. On failure it
        /// stops notifications itself, while Authenticate only drops the subscription.
        /// </summary>
        private async Task<bool> StartAuthProcess(ICharacteristic authCharacteristic, CancellationToken cancellationToken)
        {
            using (var writeCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                writeCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(30));

                bool writeSuccess;
                try
                {
                    writeSuccess = await Device.WriteValue(authCharacteristic, new byte[] { 0x01 }, WriteType.WithResponse, writeCancellationTokenSource.Token);
                    _logWriter?.Log("WriteValue", LogLevel.Info);
                }
                catch (Exception)
                {
                    _logWriter?.Log("Authentication write value failed", LogLevel.Error);
                    StopNotfications(authCharacteristic, cancellationToken);
                    return false;
                }

                if (!writeSuccess)
                {
                    StopNotfications(authCharacteristic, cancellationToken);
                }

                return writeSuccess;
            }
        }

        /// <summary>
        /// Only TaskCanceledException is caught and logged; any other exception from the library
        /// ends up in the returned task.
        /// </summary>
        private async Task StopNotfications(ICharacteristic authCharacteristic, CancellationToken cancellationToken)
        {
            using (var stopCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                stopCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(30));
                try
                {
                    await Device.StopNotifiations(authCharacteristic, stopCancellationTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    _logWriter?.Log("StopNotifications timeout", LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Returns false both when enabling throws and when the library reports failure. In the
        /// second case it also asks the device to stop notifications, using the same token.
        /// </summary>
        private async Task<bool> StartNotifications(ICharacteristic authCharacteristic, CancellationToken cancellationToken)
        {
            using (var notificationCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                notificationCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(30));

                bool notificationsSuccess;
                try
                {
                    notificationsSuccess = await Device.StartNotifications(authCharacteristic, notificationCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logWriter?.Log("Authentication start notifications failed", e, LogLevel.Error);
                    return false;
                }
                _logWriter?.Log("StartNotifications", LogLevel.Info);

                if (!notificationsSuccess)
                {
                    _logWriter?.Log("Authentication start notifications failed", LogLevel.Error);
                    await Device.StopNotifiations(authCharacteristic, notificationCancellationTokenSource.Token);
                }
                return notificationsSuccess;
            }
        }

        /// <summary>
        /// Bytes 0 to 1 are a signed 16-bit value scaled by 0.01, and bytes 2 to 3 an unsigned
        /// 16-bit value scaled by 0.001, both in host byte order. On a little-endian host, C4 09 30
        /// 0C gives 2500 × 0.01 = 25.0 and 3120 × 0.001 = 3.12; FF FF as the first pair gives
        /// -0.01.
        /// </summary>
        public Tuple<float, float> GetTemperaturVoltage(byte[] bytes)
        {
            // Null or short payloads return null instead of throwing, and callers treat that as a
            // failed read.
            if (bytes == null || bytes.Length < 4) return null;
            var voltage = BitConverter.ToUInt16(bytes, 2) * 0.001f;
            var temperature = BitConverter.ToInt16(bytes, 0) * 0.01f;
            return new Tuple<float, float>(temperature, voltage);
        }

        /// <summary>
        /// Formats the challenge as lowercase hex without separators (bytes 0A 1B become "0a1b")
        /// and uses that text's UTF-8 bytes as the HMAC key. The message is the serial number's
        /// UTF-8 bytes, hashed with the MD5 digest.
        /// </summary>
        public byte[] CreateAuthenticationResponse(byte[] key, string serialNumber)
        {
            string hexKeyString = BitConverter.ToString(key).Replace("-", "").ToLower();
            byte[] keyAsASCII = Encoding.UTF8.GetBytes(hexKeyString);
            byte[] serialNumberAsASCII = Encoding.UTF8.GetBytes(serialNumber);

            Hmac hmac = new Hmac(keyAsASCII, new Org.BouncyCastle.Crypto.Digests.MD5Digest());
            byte[] md5Response = hmac.ComputeHash(serialNumberAsASCII);
            return md5Response;
        } 

        /// <summary>
        /// Writes the year big-endian in bytes 0 to 1, then month and day. On a little-endian host,
        /// GetBytes(258) is 02 01, and reversing gives 01 02.
        /// </summary>
        public static byte[] InstallationDataToBytes(ushort year, byte month, byte day)
        {
            var bytes = new byte[4];
            // Reverse produces big-endian output only on a little-endian host, since GetBytes
            // follows the host's byte order.
            var array = BitConverter.GetBytes(year).Reverse().ToArray();
            array.CopyTo(bytes, 0);
            bytes[2] = month;
            bytes[3] = day;
            return bytes;
        }

        /// <summary>
        /// Each value is cast to a byte, so only its low eight bits are sent: 300 becomes 44 and -1
        /// becomes 255.
        /// </summary>
        public static byte[] InstallationPositionToBytes(int row, int column, int stringNumber, int positionInString)
        {
            var bytes = new byte[4];
            bytes[0] = (byte)row;
            bytes[1] = (byte)column;
            bytes[2] = (byte)stringNumber;
            bytes[3] = (byte)positionInString;
            return bytes;
        }

        /// <summary>
        /// Releases only the connection-state subscription, so after this a disconnect no longer
        /// cancels pending calls.
        /// </summary>
        public void Dispose()
        {
            _connectionStateDisposable?.Dispose();
        }

        /// <summary>
        /// Looks the UUID up in DeviceInformationCharacteristics, reads it under the linked timeout
        /// and decodes the bytes as UTF-8. Read failures, null results and decode errors all map to
        /// the single errorCode the caller supplies.
        /// </summary>
        private async Task<BattByteResult<string>> ReadDeviceInformation(Guid characteristic, string methodName,  ErrorCode errorCode,  CancellationToken cancellationToken, int timeoutSeconds = 30)
        {
            var characterisitic = DeviceInformationCharacteristics.FirstOrDefault(x => x.Uuid == characteristic);

            using (var timeoutCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disconnectedCancellationTokenSource.Token))
            {
                timeoutCancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));

                byte[] result;
                try
                {
                    result = await Device.ReadValue(characterisitic, timeoutCancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    _logWriter?.Log($"{methodName} failed", e, LogLevel.Error);
                    return new BattByteResult<string>(errorCode);
                }

                // An empty, non-null byte array decodes to an empty string and counts as success.
                if (result == null) return new BattByteResult<string>(errorCode);
                var information = "";
                try
                {
                    information = Encoding.UTF8.GetString(result, 0, result.Length);
                }
                catch (Exception e)
                {
                    _logWriter?.Log($"{methodName} parse value", e, LogLevel.Error);
                    return new BattByteResult<string>(errorCode);
                }
                return new BattByteResult<string>(information);
            }
        }
    }
}
