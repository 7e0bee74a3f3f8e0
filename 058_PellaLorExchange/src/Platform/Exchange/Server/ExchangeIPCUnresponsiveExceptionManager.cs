/*
 * Tallies unresponsive-engine reports in a shared static counter, changed atomically via
 * Interlocked, and restarts the service once enough pile up while the remote engine still runs.
 */
using System;
using System.Threading;
using PellaLor.Common.Platform.Service;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    public static class ExchangeIPCUnresponsiveExceptionManager
    {
        private const int MAX_UNRESPONSIVE_COUNT = 5;

        private static int _unresponsiveCount = 0;

        public static void ResetUnresponsiveCount()
        {
            Interlocked.Exchange(ref _unresponsiveCount, 0);
        }

        public static void HandleUnresponsiveException(Func<bool> isRemoteEngineRunning)
        {
            if (isRemoteEngineRunning())
            {
                // Reports one to four only count; the fifth triggers a restart, then the tally
                // returns to zero.
                if (Interlocked.Increment(ref _unresponsiveCount) >= MAX_UNRESPONSIVE_COUNT)
                {
                    SolutionServiceHelper.RestartPellaLorService();
                    ResetUnresponsiveCount();
                }
            }
            else
            {
                // A stopped engine clears the tally instead of adding to it.
                ResetUnresponsiveCount();
            }
        }
    }
}
