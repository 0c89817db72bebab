/*
 * Operations on a connected BattByte device. Through IBleDevice it is disposable and exposes the
 * underlying IDevice. Reads return BattByteResult wrapping a value, and writes return the
 * non-generic BattByteResult. Every call takes a cancellation token and a timeout in seconds that
 * defaults to 30.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ace.Ble.Common;

namespace Ace.Ble.BattByte
{
    public interface IBattByte : IBleDevice
    {
        Task<BattByteResult<Tuple<float, float>>> ReadTemperatureAndVoltage(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult<uint>> ReadUpTime(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult<InstallationData>> ReadInstallationData(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult<string>> ReadFirmwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult<string>> ReadSoftwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult<string>> ReadHardwareVersion(CancellationToken cancellationToken, int timeoutSeconds = 30);
        /// <summary>
        /// The serial number is passed in by the caller rather than read from the device.
        /// </summary>
        Task<BattByteResult> Authenticate(string serialNumber, CancellationToken cancellationToken, int timeoutSeconds = 30);
        Task<BattByteResult> WriteInstallationDate(DateTimeOffset installationDate, CancellationToken cancellationToken, int timeoutSeconds = 30);
        /// <summary>
        /// When read back through InstallationData, each of these four values is stored as one
        /// byte, so only 0 to 255 are reported.
        /// </summary>
        Task<BattByteResult> WriteInstallationPosition(int shelf, int positionOnShelf, int stringNumber, int positionInString, CancellationToken cancellationToken, int timeoutSeconds = 30);
    }
}
