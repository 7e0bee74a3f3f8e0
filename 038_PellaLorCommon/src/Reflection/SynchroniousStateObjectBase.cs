/*
 * Provides the state objects that carry a delegate's outcome from a thread-pool callback back to a
 * waiting thread. Each object owns one ManualResetEvent, created unsignalled. An EndInvoke
 * callback ends the call, writes the return value, out values or caught exception into fields, and
 * then sets the event in a finally block, so the waiter wakes on success and on failure alike.
 * WaitForCompletion blocks on that event, throws PellaLorUnresponsiveException on timeout,
 * rethrows a stored exception, and otherwise hands back the stored values. Dispose closes the
 * event, so it has to come after the wait.
 */
using System;
using System.Threading;

namespace PellaLor.Common.Reflection
{
    /// <summary>
    /// For mem management.
    /// Used with 'using' in client code.
    /// There are subclasses, instantiation using these
    /// subclasses happen in SynchroniousInvoke.cs:
    /// - SynchroniousStateObject<TRETVAL>
    /// - SynchroniousStateObjectVoid
    /// - SynchroniousStateObject<TRETVAL, OUTPARAM1>
    /// - SynchroniousStateObject<TRETVAL, OUTPARAM1, OUTPARAM2>
    /// </summary>
    public abstract class SynchroniousStateObjectBase: IDisposable
    {
        /// <summary>
        /// Set by a callback when EndInvoke throws, including a NullReferenceException from a
        /// failed AsyncState cast. Each WaitForCompletion reads it only after the event is
        /// signalled, and the callbacks write it before SetDone.
        /// </summary>
        protected Exception Exception;

        // don't want to create a public method for the next
        // one, because to be sure to use this class properly,
        // WaitForCompletion() contains Wait and Close() should
        // always be called before first getting out of scope.
        protected ManualResetEvent _done = new ManualResetEvent(false);

        /// <summary>
        /// Closes the event at most once; the null check makes a second Dispose do nothing. A
        /// WaitForCompletion after this would find _done null, so the wait must come first, as the
        /// using blocks in SynchroniousInvoke arrange.
        /// </summary>
        public void Dispose()
        {
            if (_done != null)
            {
                _done.Close();
                // Clearing the field tells a late SetDone that the waiter is gone, so it skips the
                // Set.
                _done = null;
            }
        }

        /// <summary>
        /// Signals the waiter. A callback that ends after the waiter gave up and disposed this
        /// object finds the event closed or cleared, and does nothing.
        /// </summary>
        protected void SetDone()
        {
            // Reading _done once into a local means Dispose on the waiting thread can null the
            // field between the check and Set without causing a null reference here.
            var done = _done;
            if (done != null)
            {
                // If Dispose closed the event after the local copy was taken, Set throws
                // ObjectDisposedException. It is swallowed, since the waiter has already left.
                try { done.Set(); } catch (ObjectDisposedException) { }
            }
        }
    }

    /// <summary>
    /// These ones are for client code having Action<...> (no return value (void)
    /// </summary>
    public abstract class SynchroniousStateObjectVoidBase : SynchroniousStateObjectBase
    {
        /// <summary>
        /// WaitOne returns false at the deadline, and that becomes PellaLorUnresponsiveException.
        /// The false argument is exitContext, which keeps the caller in its synchronization domain
        /// during the wait.
        /// </summary>
        public void WaitForCompletion(int waitTimeMilliseconds)
        {
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            // Checked only after the signal, because the callback stores Exception before SetDone.
            if (this.Exception != null)
            {
                // The failure the callback caught on the pool thread is thrown again on the
                // waiting thread, so the caller sees it here.
                throw this.Exception;
            }
        }
    }
    /// <summary>
    /// Holds only an Action call's exception. One object serves a single call, since its event is
    /// set once and never reset.
    /// </summary>
    public sealed class SynchroniousStateObjectVoid : SynchroniousStateObjectVoidBase
    {
        /// <summary>
        /// AsyncState must be the Action started by BeginInvoke. EndInvoke then brings out any
        /// exception the action threw, and the catch stores it.
        /// </summary>
        public void EndInvoke_NoParam(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action;
                // If the cast above gave null, this line throws NullReferenceException, which is
                // stored like any other failure and rethrown to the waiter.
                strongTypedDelegate.EndInvoke(ar);
            }
            catch(Exception e)
            {
                this.Exception=e;
            }
            finally
            {
                // Kept in finally so the waiter is released even when EndInvoke threw; otherwise a
                // failing action would look like a timeout.
                SetDone();
            }
        }

        /// <summary>
        /// Same steps as EndInvoke_NoParam, with AsyncState cast to Action&lt;PARAM1&gt;.
        /// </summary>
        public void EndInvoke_1Param<PARAM1>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_2Param<PARAM1, PARAM2>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_3Param<PARAM1, PARAM2, PARAM3>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2, PARAM3>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2, PARAM3, PARAM4>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        /// <summary>
        /// The type arguments must repeat the action's five parameter types exactly, or the cast
        /// gives null.
        /// </summary>
        public void EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_6Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_7Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>;
                strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }
    }

    /// <summary>
    /// These ones are for client code having Func<..,TRETVAL>  (i.e. a return value)
    /// </summary>
    public abstract class SynchroniousStateObjectBase<TRETVAL> : SynchroniousStateObjectBase
    {
        /// <summary>
        /// Written by a callback before SetDone. It keeps default(TRETVAL) when the delegate threw,
        /// but WaitForCompletion then throws rather than return it.
        /// </summary>
        public TRETVAL Retval;

        /// <summary>
        /// The order matters: timeout first, then a stored exception, then Retval. This way a
        /// default Retval is never returned for a failed or unfinished call.
        /// </summary>
        public TRETVAL WaitForCompletion(int waitTimeMilliseconds)
        {
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            if (this.Exception != null)
            {
                throw this.Exception;
            }

            return Retval;
        }
    }

    /// <summary>
    /// No params
    /// </summary>
    public sealed class SynchroniousStateObject<TRETVAL> : SynchroniousStateObjectBase<TRETVAL>
    {
        /// <summary>
        /// Retval is assigned only if EndInvoke returns. If EndInvoke throws, Retval stays default
        /// and Exception is set instead.
        /// </summary>
        public void EndInvokeNoParam(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                // In finally so that success and failure both wake the waiter.
                SetDone();
            }
        }

        public void EndInvoke_1Param<PARAM1>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_2Param<PARAM1, PARAM2>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_3Param<PARAM1, PARAM2, PARAM3>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        public void EndInvoke_6Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        /// <summary>
        /// The widest Func callback, with AsyncState cast to Func with seven inputs and TRETVAL.
        /// </summary>
        public void EndInvoke_7Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>(IAsyncResult ar)
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }
    }

    /// <summary>
    /// Has a return value, plus one out parameter
    /// </summary>
    public abstract class SynchroniousStateObjectBase<TRETVAL, OUTPARAM1> : SynchroniousStateObjectBase<TRETVAL>
    {
        /// <summary>
        /// Receives the delegate's out value through EndInvoke's out argument in the derived
        /// callbacks, and is copied to the caller by the WaitForCompletion overloads that take out
        /// arguments.
        /// </summary>
        protected OUTPARAM1 OutParam1;

        protected SynchroniousStateObjectBase()
        {
            // Starts at default(OUTPARAM1) until a callback writes it.
            OutParam1 = default(OUTPARAM1);
        }
    }

    /// <summary>
    /// Has a return value, plus two out-parameters
    /// </summary>
    public abstract class SynchroniousStateObjectBase<TRETVAL, OUTPARAM1, OUTPARAM2> : SynchroniousStateObjectBase<TRETVAL, OUTPARAM1>
    {
        /// <summary>
        /// Second out value, copied to the caller's second out argument after a successful wait.
        /// </summary>
        protected OUTPARAM2 OutParam2;

        protected SynchroniousStateObjectBase()
        {
            OutParam2 = default(OUTPARAM2);
        }

        /// <summary>
        /// Same checks as the one-value wait. p1 and p2 are assigned only on success; the two throw
        /// paths leave the method first.
        /// </summary>
        public TRETVAL WaitForCompletion(int waitTimeMilliseconds, out OUTPARAM1 p1, out OUTPARAM2 p2)
        {
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            if (this.Exception != null)
            {
                throw this.Exception;
            }

            // Copies in field order, OutParam1 to p1 and OutParam2 to p2, matching the delegate's
            // out-parameter order.
            p1 = OutParam1;
            p2 = OutParam2;
            return Retval;
        }
    }

    /// <summary>
    /// Has a return value, plus one out parameter
    /// </summary>
    public sealed class SynchroniousStateObject<TRETVAL, OUTPARAM1> : SynchroniousStateObjectBase<TRETVAL, OUTPARAM1>
    {
        /// <summary>
        /// Adds an overload with one out argument next to the inherited WaitForCompletion(int). The
        /// single-out Func overloads in SynchroniousInvoke call this one.
        /// </summary>
        public TRETVAL WaitForCompletion(int waitTimeMilliseconds, out OUTPARAM1 p1)
        {
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            if (this.Exception != null)
            {
                throw this.Exception;
            }

            p1 = OutParam1;
            return Retval;
        }

        /// <summary>
        /// The constraint ties the callback's out type to the stored field, but the cast uses
        /// OUTPARAM1 itself. So it matches when the delegate's out type is exactly OUTPARAM1, as in
        /// SynchroniousInvoke, where both come from the same type argument.
        /// </summary>
        public void EndInvokeRetvalWithOutParam_2Param<PARAM1, PARAM2>(IAsyncResult ar) where PARAM2 : OUTPARAM1
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam2<PARAM1, OUTPARAM1, TRETVAL>;
                // EndInvoke takes the out argument before the IAsyncResult, and it delivers the
                // delegate's out value into OutParam1 along with the return value.
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        /// <summary>
        /// Same steps for three parameters with the third one out; AsyncState is cast to
        /// FuncWithOutParam with OUTPARAM1 last.
        /// </summary>
        public void EndInvokeRetvalWithOutParam_3Param<PARAM1, PARAM2, PARAM3>(IAsyncResult ar) where PARAM3 : OUTPARAM1
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam<PARAM1, PARAM2, OUTPARAM1, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        /// <summary>
        /// Four-parameter version; only the fourth parameter is out.
        /// </summary>
        public void EndInvokeRetvalWithOutParam_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar) where PARAM4 : OUTPARAM1
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam<PARAM1, PARAM2, PARAM3, OUTPARAM1, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }

        /// <summary>
        /// Five-parameter version; only the fifth parameter is out.
        /// </summary>
        public void EndInvokeRetvalWithOutParam_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(IAsyncResult ar) where PARAM5 : OUTPARAM1
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, OUTPARAM1, TRETVAL>;
                Retval = strongTypedDelegate.EndInvoke(out OutParam1, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                SetDone();
            }
        }
    }

    /// <summary>
    /// Has no return value, but two out-parameters
    /// </summary>
    public sealed class SynchroniousStateObjectVoid<OUTPARAM1, OUTPARAM2> : SynchroniousStateObjectVoidBase
    {
        /// <summary>
        /// Private here, unlike the protected fields of the Func state objects, since this sealed
        /// class is the only one that fills and reads them.
        /// </summary>
        private OUTPARAM1 OutParam1;
        private OUTPARAM2 OutParam2;

        public SynchroniousStateObjectVoid()
        {
            OutParam1 = default(OUTPARAM1);
            OutParam2 = default(OUTPARAM2);
        }

        /// <summary>
        /// Same order as the other waits: the deadline, then the stored exception, then the copy of
        /// both out values.
        /// </summary>
        public void WaitForCompletion(int waitTimeMilliseconds, out OUTPARAM1 p1, out OUTPARAM2 p2)
        {
            if (!_done.WaitOne(waitTimeMilliseconds, false))
            {
                throw new PellaLorUnresponsiveException();
            }

            if (this.Exception != null)
            {
                throw this.Exception;
            }

            p1 = OutParam1;
            p2 = OutParam2;
        }

        /// <summary>
        /// Both constraints tie the callback's out types to the stored fields, while the cast uses
        /// OUTPARAM1 and OUTPARAM2 directly.
        /// </summary>
        public void EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>(IAsyncResult ar) where PARAM3 : OUTPARAM1 where PARAM4 : OUTPARAM2
        {
            try
            {
                var strongTypedDelegate = ar.AsyncState as ActionWithOutParam<PARAM1, PARAM2, OUTPARAM1, OUTPARAM2>;
                // Out arguments come before the IAsyncResult in EndInvoke's parameter list, and
                // both fields receive the action's out values.
                strongTypedDelegate.EndInvoke(out OutParam1, out OutParam2, ar);
            }
            catch (Exception e)
            {
                this.Exception = e;
            }
            finally
            {
                // Releases the waiter on success and failure alike.
                SetDone();
            }
        }
    }
}
