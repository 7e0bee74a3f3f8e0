using System;
using System.Threading;

namespace PellaLor.Common.Threading
{
    /// <summary>
    /// The unnamed wait event used by the framework's locks and service loops; it is set, reset,
    /// waited on and closed like any EventWaitHandle.
    /// </summary>
    public sealed class EventWaitHandleEx : EventWaitHandle
    {
        public EventWaitHandleEx(Boolean initialState, EventResetMode mode)
            : base(initialState, mode)
        {
        }
    }
}
