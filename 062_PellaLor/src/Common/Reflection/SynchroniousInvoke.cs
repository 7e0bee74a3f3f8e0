using System;

namespace PellaLor.Common.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SynchroniousInvoke
    {
        /// <summary>
        /// Runs del on a thread-pool thread and blocks the caller for up to waitTimeMilliseconds.
        /// Throws PellaLorUnresponsiveException on timeout, or rethrows the delegate's own
        /// exception.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del,
                                                                              PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, int waitTimeMilliseconds)
        {
            using (var state = new SynchroniousStateObject<TRETVAL>())
            {
                del.BeginInvoke(p1, p2, p3, p4, state.EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>, del);

                return state.WaitForCompletion(waitTimeMilliseconds);
            }
        }
    }
}
