/*
 * Starts delegates on thread-pool threads with BeginInvoke and never waits for them to finish.
 * Each begin call passes the delegate itself as the async state. The matching EndInvoke callback
 * recovers it from that state, completes the call and discards any exception the delegate threw.
 * The overloads with three, four and five arguments capture their arguments in a parameterless
 * closure and go through the Action path.
 */
using System;

namespace PellaLor.Common.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class AsynchroniousInvoke
    {
        public static void FireAndForget(Action del)
        {
            // The delegate travels as AsyncState so that EndInvoke can cast it back to Action and
            // end the call.
            del.BeginInvoke(EndInvoke, del);
        }

        /// <summary>
        /// As FireAndForget(Action), with the argument handed to del on the pool thread.
        /// </summary>
        public static void FireAndForget<T1>(Action<T1> del, T1 arg1)
        {
            del.BeginInvoke(arg1, EndInvoke<T1>, del);
        }

        public static void FireAndForget<T1, T2, T3>(Action<T1, T2, T3> del, T1 arg1, T2 arg2, T3 arg3)
        {
            // In this path the closure, not del, is the state that EndInvoke(IAsyncResult)
            // recovers, and the arguments are fixed at the time of the call.
            FireAndForget(() => del(arg1, arg2, arg3));
        }

        public static void FireAndForget<T1, T2, T3, T4>(Action<T1, T2, T3, T4> del, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            FireAndForget(() => del(arg1, arg2, arg3, arg4));
        }

        public static void FireAndForget<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> del, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            FireAndForget(() => del(arg1, arg2, arg3, arg4, arg5));
        }

        public static void FireAndForget<T1, T2>(Action<T1, T2> del, T1 arg1, T2 arg2)
        {
            del.BeginInvoke(arg1, arg2, EndInvoke<T1, T2>, del);
        }

        /// <summary>
        /// Calling EndInvoke is what surfaces an exception thrown by the delegate. The empty catch
        /// swallows it so that nothing escapes on the pool thread.
        /// </summary>
        private static void EndInvoke<T1>(IAsyncResult ar)
        {
            var del = ar.AsyncState as Action<T1>;
            if (del != null)
            {
                try
                {
                    del.EndInvoke(ar);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void EndInvoke<T1, T2>(IAsyncResult ar)
        {
            var del = ar.AsyncState as Action<T1, T2>;
            if (del != null)
            {
                try
                {
                    del.EndInvoke(ar);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void EndInvoke(IAsyncResult ar)
        {
            var del = ar.AsyncState as Action;
            if (del != null)
            {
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
