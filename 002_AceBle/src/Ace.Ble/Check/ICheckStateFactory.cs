/*
 * Builds check-run states bound to a context and limited by a duration: one to scan and one to
 * read OCV.
 */
using System;
using System.Collections.Generic;

namespace Ace.Ble.Check
{
    public interface ICheckStateFactory
    {
        IState CreateScanState(TimeSpan duration, ICheckStateContext scanContext);

        IState CreateGetOcvState(List<ICheckDevice> devices, TimeSpan duration, ICheckStateContext scanContext);
    }
}
