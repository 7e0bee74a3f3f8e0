/*
 * Carries the outcome of an asynchronous delegate call back to a thread that waits for it. The
 * completion callback EndInvoke_4Param stores either the return value or the exception, then sets
 * a manual-reset event. WaitForCompletion blocks on that event and then returns the value or
 * rethrows the exception. If the wait times out, it throws PellaLorUnresponsiveException. Dispose
 * closes the event and clears the field, so a callback that finishes after the waiter has given up
 * either skips the signal or ignores the ObjectDisposedException.
 */
using System;
using System.Threading;

namespace PellaLor.Common.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SynchroniousStateObjectBase : IDisposable
    {
        protected Exception Exception;
        /// <summary>
        /// The event starts unsignalled and is set by the completion callback whether the call
        /// succeeded or failed.
        /// </summary>
        protected ManualResetEvent _done = new ManualResetEvent(false);

        protected SynchroniousStateObjectBase()
        {
        }

        public void Dispose()
        {
            if (_done != null)
            {
                _done.Close();
                _done = null;
            }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class SynchroniousStateObjectBase<TRETVAL> : SynchroniousStateObjectBase
    {
        public TRETVAL Retval;

        protected SynchroniousStateObjectBase()
        {
        }

        /// <summary>
        /// A timeout throws PellaLorUnresponsiveException. An exception from the delegate is
        /// rethrown on the waiting thread, and the throw statement resets its stack trace.
        /// </summary>
        public TRETVAL WaitForCompletion(int waitTimeMilliseconds)
        {
            // Passing false as the second argument means no synchronization context is exited
            // before the wait.
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            if (Exception != null)
            {
                throw Exception;
            }
            return Retval;
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class SynchroniousStateObject<TRETVAL> : SynchroniousStateObjectBase<TRETVAL>
    {
        public SynchroniousStateObject()
        {
        }

        public void EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar)
        {
            try
            {
                // The delegate comes back from AsyncState. If the cast fails, the resulting null
                // dereference is caught and stored like any exception from the delegate.
                var del = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>;
                Retval = del.EndInvoke(ar);
            }
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                // The field is read once into a local because Dispose may set it to null
                // concurrently. The catch covers the event being closed between the null check and
                // Set.
                var done = _done;
                if (done != null)
                {
                    try { done.Set(); } catch (ObjectDisposedException) { }
                }
            }
        }
    }
}
