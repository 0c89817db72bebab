/*
 * Base for timed check states: Execute starts a one-shot Rx timer of the given duration, and when
 * the timer fires the state reports itself to the context through StateComplete. Disposing marks
 * the state as disposed and cancels the timer, so a pending timer no longer reports.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveBluetooth.Core.Central;

namespace Ace.Ble.Check
{
    public abstract class BaseState: IState
    {
        private readonly TimeSpan _duration;
        protected ICheckStateContext ScanContext { get; }

        private IDisposable _timerDisposable;

        protected bool Disposed { get; private set; }

        protected BaseState(TimeSpan duration, ICheckStateContext scanContext)
        {
            ScanContext = scanContext;
            _duration = duration;
        }

        public virtual Task Execute()
        {
            return Task.Run(() =>
            {
                // Stops a repeated Execute from starting a second timer, and stops a disposed
                // state from starting one.
                if (_timerDisposable != null || Disposed) return;
                _timerDisposable = Observable.Timer(_duration)
                    .Subscribe(_ => { }, () =>
                    {
                        ScanContext.StateComplete(this);
                    });
            });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disposed = true;
                _timerDisposable?.Dispose();
                _timerDisposable = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
