/*
 * An empty interface whose implementers only promise IDisposable's Dispose.
 */
using System;

namespace Ace.Ble
{
    public interface IStateContext : IDisposable
    {
    }
}
