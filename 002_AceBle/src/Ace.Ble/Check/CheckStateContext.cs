/*
 * Runs the check as an alternating cycle. A scan state collects devices into a list keyed by Uuid,
 * then a get-OCV state reads values for devices still lacking one, then scanning resumes. Each
 * state calls StateComplete, which disposes it, picks the next state, drops devices not seen for
 * more than three scan rounds and runs the next state. When no tracked device lacks an OCV, the
 * DeviceUpdated stream completes and the cycle stops.
 */
using System;
using System.Reactive.Subjects;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ace.Ble.Services;
using System.Reactive.Linq;

namespace Ace.Ble.Check
{
    public class CheckStateContext : ICheckStateContext
    {
        private readonly ICheckStateFactory _factory;
        private Subject<ICheckDevice> _deviceUpdatedSubject;
        private readonly List<ICheckDevice> _devices = new List<ICheckDevice>();
        private IState _currentState;
        private int _currentScanRound = 0;
        private int _maxStaleScanRounds = 3;

        public CheckStateContext(ICheckStateFactory factory)
        {
            _factory = factory;
            _deviceUpdatedSubject = new Subject<ICheckDevice>();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Merges by Uuid: the first sighting becomes the stored instance and later ones update it
        /// in place. Stamping the current round is what keeps the device from being cleared as
        /// stale.
        /// </summary>
        public async void UpdateDevice(ICheckDevice checkDevice)
        {
            ICheckDevice currentDevice = _devices.FirstOrDefault(x => x.Uuid.Equals(checkDevice.Uuid));
            if (currentDevice == null)
            {
                currentDevice = checkDevice;
                _devices.Add(checkDevice);
            }

            await currentDevice.Update(checkDevice);
            currentDevice.ScanRound = _currentScanRound;

            _deviceUpdatedSubject.OnNext(currentDevice);
        }

        public void Error(Exception exception)
        {
        }

        public void StateComplete(IState state)
        {
            // Disposes the finished state first, so its timer and subscriptions stop before the
            // next state starts.
            Stop();

            if (typeof (IScanState).GetTypeInfo().IsAssignableFrom(state.GetType().GetTypeInfo()))
            {
                //completed after scanning
                _currentState = CreateGetOcvState();
            }
            else if (typeof (IGetOcvState).GetTypeInfo().IsAssignableFrom(state.GetType().GetTypeInfo()))
            {
                //completed after getting ocv
                _currentState = CreateScanState();
            }

            // If no next state was chosen, _currentState is null here and TryExecuteState does
            // nothing.
            ClearStaleDevices();
            TryExecuteState();
        }

        /// <summary>
        /// Example: at round 7, a device stamped in round 3 has a gap of 4, which is above 3, so it
        /// is stale; a device stamped in round 4 is kept.
        /// </summary>
        private bool tooOld(ICheckDevice x) => _currentScanRound - x.ScanRound > _maxStaleScanRounds;

        private void ClearStaleDevices()
        {
            var staleDevices = _devices.Where(tooOld).ToList();

            // Each stale device is flagged and published once more, so subscribers see Stale set
            // before it leaves the list.
            foreach (var staleDevice in staleDevices)
            {
                staleDevice.Stale = true;
                _deviceUpdatedSubject.OnNext(staleDevice);

                _devices.Remove(staleDevice);
            }
        }

        public IReadOnlyList<ICheckDevice> Devices => _devices;

        public void Start()
        {
            if (_currentState != null) return;
            _currentState = CreateScanState();
            TryExecuteState();
        }

        private async void TryExecuteState()
        {
            try
            {
                await ExecuteState();
            }
            catch (Exception)
            {
                
            }
        }

        private async Task ExecuteState()
        {
            if (_currentState != null)
                await _currentState?.Execute();
        }

        private IState CreateScanState()
        {
            // The round count rises only when a scan state is created, so staleness is counted in
            // scan cycles.
            _currentScanRound++;
            return _factory.CreateScanState(TimeSpan.FromSeconds(10), this);
        }

        private IState CreateGetOcvState()
        {
            List<ICheckDevice> devicesWithoutOcv = _devices.Where(x => x.Ocv < 0.1).ToList();

            if (devicesWithoutOcv.Any() == false)
            {
                // Completing the subject ends current subscriptions; a fresh subject serves later
                // DeviceUpdated reads, and returning null leaves no next state.
                _deviceUpdatedSubject.OnCompleted();
                _deviceUpdatedSubject = new Subject<ICheckDevice>();
                return null;
            }
            else
            {
                var foundDevices = devicesWithoutOcv.Where(x => x.Device != null).ToList();

                return _factory.CreateGetOcvState(foundDevices, TimeSpan.FromSeconds(20), this);
            }
        }

        public void Stop()
        {
            _currentState?.Dispose();
            _currentState = null;
        }

        /// <summary>
        /// Each read wraps whichever subject is current, so a subscription made earlier stays on
        /// the completed subject.
        /// </summary>
        public IObservable<ICheckDevice> DeviceUpdated => _deviceUpdatedSubject.AsObservable();
    }
}
