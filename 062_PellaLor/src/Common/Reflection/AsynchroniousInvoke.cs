using System;

namespace PellaLor.Common.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AsynchroniousInvoke
    {
        /// <summary>
        /// Runs del on a thread-pool thread and returns at once. The delegate travels as the async
        /// state so the callback can call EndInvoke on it.
        /// </summary>
        public static void FireAndForget(Action del)
        {
            del.BeginInvoke(EndInvoke, del);
        }

        private static void EndInvoke(IAsyncResult ar)
        {
            var del = ar.AsyncState as Action;
            if (del != null)
            {
                // EndInvoke is always called to finish the async call. Any exception from del is
                // discarded here.
                try
                {
                    del.EndInvoke(ar);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
