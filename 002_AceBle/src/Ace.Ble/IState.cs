/*
 * One step of a state machine, run through Execute and released through Dispose.
 */
using System;
using System.Threading.Tasks;

namespace Ace.Ble
{
    public interface IState : IDisposable
    {
        Task Execute();
    }
}
