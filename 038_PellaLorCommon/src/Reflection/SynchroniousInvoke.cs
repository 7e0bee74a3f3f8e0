/*
 * Turns an asynchronous delegate call into a blocking call with a deadline. It covers Func and
 * Action delegates with zero to seven inputs, plus delegate types with one or two out-parameters.
 * Each overload picks the state-object type that fits the delegate's shape. It gives BeginInvoke
 * that object's matching EndInvoke method as the completion callback and the delegate itself as
 * AsyncState, then calls the object's WaitForCompletion. The callback gets the delegate back from
 * AsyncState, ends the call, stores the result or exception in the object and signals.
 * WaitForCompletion must run before the using block disposes the object, because disposal closes
 * the wait event.
 */
using System;

namespace PellaLor.Common.Reflection
{
    /// <summary>
    /// Runs a delegate on a thread-pool thread through BeginInvoke and blocks the calling thread
    /// until the work ends or waitTimeMilliseconds runs out. Every overload follows the same steps:
    /// it creates a fresh state object, starts the work with a callback bound to that object and
    /// the delegate as async state, and then waits. The return value and out values reach the
    /// caller only through the state object. If the work threw, its exception is rethrown here. A
    /// timeout raises PellaLorUnresponsiveException, and nothing here stops the work, so it keeps
    /// running in the background.
    /// </summary>
    public static class SynchroniousInvoke
    {
        /// <summary>
        /// With no parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<TRETVAL>(
            Func<TRETVAL> del,
            int waitTimeMilliseconds)
        {
            // The using block disposes the state object on every exit, including a timeout throw.
            // A callback that fires later then finds the event gone, skips the signal, and its
            // result is dropped with the object.
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // Passing del as AsyncState is what lets EndInvokeNoParam cast it back to
                // Func<TRETVAL> and end the call on the same delegate. If AsyncState held anything
                // else, the as-cast would give null, and the NullReferenceException that follows
                // would be stored and rethrown by WaitForCompletion.
                var ar = del.BeginInvoke(
                    stateObject.EndInvokeNoParam,
                    del);
                // waitTimeMilliseconds follows WaitHandle.WaitOne. Timeout.Infinite (-1) waits
                // without limit, and 0 only checks whether the work has already finished. Any
                // other negative value throws ArgumentOutOfRangeException, after the work has
                // already been started. With 3000, the caller is held at most about three seconds
                // before PellaLorUnresponsiveException.
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With one parameter and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, TRETVAL>(
            Func<PARAM1, TRETVAL> del,
            PARAM1 p1,
            int waitTimeMilliseconds)
        {
            // Same steps with a single input. After a timeout the caller goes on while the
            // delegate may still be using p1, so a mutable object passed here can be touched by
            // both threads at once.
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // The callback's type argument must equal the delegate's parameter type, because
                // EndInvoke_1Param casts AsyncState to Func<PARAM1, TRETVAL>.
                var ar = del.BeginInvoke(
                    p1,
                    stateObject.EndInvoke_1Param<PARAM1>,
                    del);
                // Returns what EndInvoke_1Param stored in Retval. If the delegate threw, that
                // stored exception is thrown here instead of a value.
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With two parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, TRETVAL>(
            Func<PARAM1, PARAM2, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            int waitTimeMilliseconds)
        {
            // Only the callback's arity changes from the one-parameter form. The state object's
            // type depends on TRETVAL alone, not on the input types.
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // Arguments go to BeginInvoke in declared order, followed by the callback and the
                // AsyncState value, which are the two trailing parameters of every delegate
                // BeginInvoke.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    stateObject.EndInvoke_2Param<PARAM1, PARAM2>,
                    del);
                // Example: with waitTimeMilliseconds 500 and a delegate that needs two seconds,
                // this throws PellaLorUnresponsiveException after about half a second, while the
                // delegate still runs to its end on the pool thread.
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With three parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(
            Func<PARAM1, PARAM2, PARAM3, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // EndInvoke_3Param here is the member of SynchroniousStateObject<TRETVAL>, which
                // stores a return value. The member with the same name on
                // SynchroniousStateObjectVoid belongs to the Action overloads further down.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    stateObject.EndInvoke_3Param<PARAM1, PARAM2, PARAM3>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With four parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(
            Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // The wait below relies on the state object's event, which the callback sets, and
                // not on the handle of the returned IAsyncResult.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    stateObject.EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>,
                    del);
                // With 0 the event is checked once, so this succeeds only if the callback already
                // ran between BeginInvoke and this line.
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With five parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(
            Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            int waitTimeMilliseconds)
        {
            // A null del makes the BeginInvoke call throw NullReferenceException before any work
            // is queued, and the using block still disposes the state object.
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    stateObject.EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With six parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL>(
            Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            PARAM6 p6,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                // BeginInvoke queues the work and returns at once. The caller blocks only inside
                // WaitForCompletion.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    p6,
                    stateObject.EndInvoke_6Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With seven parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL>(
            Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            PARAM6 p6,
            PARAM7 p7,
            int waitTimeMilliseconds)
        {
            // Seven inputs is the widest Func form this class accepts; a Func with more parameters
            // matches none of these overloads.
            using (var stateObject = new SynchroniousStateObject<TRETVAL>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    p6,
                    p7,
                    stateObject.EndInvoke_7Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With no parameters, no output.
        /// </summary>
        public static void Invoke(
            Action del,
            int waitTimeMilliseconds)
        {
            // The Action overloads use SynchroniousStateObjectVoid, which keeps only an exception.
            // Success returns nothing, and failure rethrows what the action threw.
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                var ar = del.BeginInvoke(
                    stateObject.EndInvoke_NoParam,
                    del);
                // The void WaitForCompletion returns normally only when the callback has signalled
                // without storing an exception. Otherwise it throws.
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With one parameter, no output.
        /// </summary>
        public static void Invoke<PARAM1>(
            Action<PARAM1> del,
            PARAM1 p1,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                // EndInvoke_1Param on the void state object casts AsyncState to Action<PARAM1>, so
                // the type argument must match del's.
                var ar = del.BeginInvoke(
                    p1,
                    stateObject.EndInvoke_1Param<PARAM1>,
                    del);
                // Same contract as the Func forms: a timeout throws PellaLorUnresponsiveException
                // and leaves the action running in the background.
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With two parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2>(
            Action<PARAM1, PARAM2> del,
            PARAM1 p1,
            PARAM2 p2,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                // Both inputs are captured by BeginInvoke now. Changing a value-type variable
                // afterwards does not reach the running action.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    stateObject.EndInvoke_2Param<PARAM1, PARAM2>,
                    del);
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With three parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3>(
            Action<PARAM1, PARAM2, PARAM3> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    stateObject.EndInvoke_3Param<PARAM1, PARAM2, PARAM3>,
                    del);
                // The caller resumes either when the action ends or at the deadline, whichever
                // comes first.
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With four parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3, PARAM4>(
            Action<PARAM1, PARAM2, PARAM3, PARAM4> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    stateObject.EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>,
                    del);
                // An exception thrown inside the action reaches the caller from this line, not
                // from the pool thread.
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With five parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(
            Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                // The callback type arguments repeat the five parameter types in order, so that
                // the cast inside the callback finds Action<PARAM1, ..., PARAM5>.
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    stateObject.EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>,
                    del);
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With six parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>(
            Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            PARAM6 p6,
            int waitTimeMilliseconds)
        {
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    p6,
                    stateObject.EndInvoke_6Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>,
                    del);
                // Any negative value other than -1 throws ArgumentOutOfRangeException from the
                // wait, after the action has already been queued.
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With seven parameters, no output.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>(
            Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            PARAM5 p5,
            PARAM6 p6,
            PARAM7 p7,
            int waitTimeMilliseconds)
        {
            // Seven inputs is also the widest Action form handled here.
            using (var stateObject = new SynchroniousStateObjectVoid())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    p5,
                    p6,
                    p7,
                    stateObject.EndInvoke_7Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7>,
                    del);
                stateObject.WaitForCompletion(waitTimeMilliseconds);
            }
        }

        /// <summary>
        /// With two parameters, a return value and one out-parameter.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, TRETVAL>(
            FuncWithOutParam2<PARAM1, PARAM2, TRETVAL> del,
            PARAM1 p1,
            out PARAM2 p2,
            int waitTimeMilliseconds)
        {
            // SynchroniousStateObject<TRETVAL, PARAM2> carries the return value plus the single
            // out value, which EndInvokeRetvalWithOutParam_2Param receives from EndInvoke.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM2>())
            {
                // Whatever BeginInvoke writes to p2 is not the result. The value the caller sees
                // is the one WaitForCompletion later copies from the state object. The callback's
                // constraint PARAM2 : OUTPARAM1 holds because both are PARAM2 here.
                var ar = del.BeginInvoke(
                    p1,
                    out p2,
                    stateObject.EndInvokeRetvalWithOutParam_2Param<PARAM1, PARAM2>,
                    del);
                // On a timeout or a stored exception, the method throws before WaitForCompletion
                // assigns p2, so the caller gets no out value.
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p2);
            }
        }

        /// <summary>
        /// With two parameters, both out-parameters, and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, TRETVAL>(
            FuncWithOutParam<PARAM1, PARAM2, TRETVAL> del,
            out PARAM1 p1,
            out PARAM2 p2,
            int waitTimeMilliseconds)
        {
            // Both parameters are out, so the delegate takes no input. The two-out wait from
            // SynchroniousStateObjectBase<TRETVAL, OUTPARAM1, OUTPARAM2> copies OutParam1 and
            // OutParam2 into p1 and p2 only after the signal, and only when no exception is
            // stored.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM1, PARAM2>())
            {
                var ar = del.BeginInvoke(
                    out p1,
                    out p2,
                    stateObject.EndInvoke_2Param<PARAM1, PARAM2>,
                    del);
                // Out arguments come back in the delegate's own order: the first field to p1, the
                // second to p2.
                return stateObject.WaitForCompletion(
                    waitTimeMilliseconds,
                    out p1,
                    out p2);
            }
        }

        /// <summary>
        /// With three parameters, one out-parameter and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(
            FuncWithOutParam<PARAM1, PARAM2, PARAM3, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            out PARAM3 p3,
            int waitTimeMilliseconds)
        {
            // Only the last parameter is out, so the single-out state object is used.
            // EndInvokeRetvalWithOutParam_3Param casts AsyncState to a FuncWithOutParam with
            // PARAM3 as its out type.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM3>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    out p3,
                    stateObject.EndInvokeRetvalWithOutParam_3Param<PARAM1, PARAM2, PARAM3>,
                    del);
                // p3 holds the delegate's out value only when this returns normally.
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p3);
            }
        }

        /// <summary>
        /// With three parameters, with two out-parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(
            FuncWithOutParam2<PARAM1, PARAM2, PARAM3, TRETVAL> del,
            PARAM1 p1,
            out PARAM2 p2,
            out PARAM3 p3,
            int waitTimeMilliseconds)
        {
            // The last two parameters are out. They come back through the two-out
            // WaitForCompletion in the same order as in the delegate.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM2, PARAM3>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    out p2,
                    out p3,
                    stateObject.EndInvoke_3Param<PARAM1, PARAM2, PARAM3>,
                    del);
                return stateObject.WaitForCompletion(
                    waitTimeMilliseconds,
                    out p2,
                    out p3);
            }
        }

        /// <summary>
        /// With four parameters, one out-parameter and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(
            FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            out PARAM4 p4,
            int waitTimeMilliseconds)
        {
            // Same single-out pattern with four parameters: p1 to p3 are inputs and p4 comes back
            // through OutParam1.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM4>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    out p4,
                    stateObject.EndInvokeRetvalWithOutParam_4Param<PARAM1, PARAM2, PARAM3, PARAM4>,
                    del);
                // Returns Retval and sets p4 only after the callback signalled without a stored
                // exception.
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p4);
            }
        }

        /// <summary>
        /// With four parameters, two out-parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(
            FuncWithOutParam2<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            out PARAM3 p3,
            out PARAM4 p4,
            int waitTimeMilliseconds)
        {
            // Two inputs and two outputs. The two-out state object is typed on PARAM3 and PARAM4,
            // the out positions.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM3, PARAM4>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    out p3,
                    out p4,
                    stateObject.EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p3, out p4);
            }
        }

        /// <summary>
        /// With five parameters, one out-parameter and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(
            FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            PARAM4 p4,
            out PARAM5 p5,
            int waitTimeMilliseconds)
        {
            // Five-parameter single-out form. The callback's last type argument PARAM5 must
            // satisfy the constraint against OUTPARAM1, which is PARAM5 here.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM5>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    p4,
                    out p5,
                    stateObject.EndInvokeRetvalWithOutParam_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p5);
            }
        }

        /// <summary>
        /// With five parameters, two out-parameters and a return value.
        /// </summary>
        public static TRETVAL Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(
            FuncWithOutParam2<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del,
            PARAM1 p1,
            PARAM2 p2,
            PARAM3 p3,
            out PARAM4 p4,
            out PARAM5 p5,
            int waitTimeMilliseconds)
        {
            // Five-parameter two-out form. p4 and p5 are the out values, held by the state object
            // until the wait ends.
            using (var stateObject = new SynchroniousStateObject<TRETVAL, PARAM4, PARAM5>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    p3,
                    out p4,
                    out p5,
                    stateObject.EndInvoke_5Param<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>,
                    del);
                return stateObject.WaitForCompletion(waitTimeMilliseconds, out p4, out p5);
            }
        }

        /// <summary>
        /// With four parameters, two out-parameters and no return value.
        /// </summary>
        public static void Invoke<PARAM1, PARAM2, PARAM3, PARAM4>(
            ActionWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4> del,
            PARAM1 p1,
            PARAM2 p2,
            out PARAM3 p3,
            out PARAM4 p4,
            int waitTimeMilliseconds)
        {
            // The only void overload with out values. SynchroniousStateObjectVoid<PARAM3, PARAM4>
            // stores the two out values and any exception. Its EndInvoke_4Param casts AsyncState
            // to ActionWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4>.
            using (var stateObject = new SynchroniousStateObjectVoid<PARAM3, PARAM4>())
            {
                var ar = del.BeginInvoke(
                    p1,
                    p2,
                    out p3,
                    out p4,
                    stateObject.EndInvoke_4Param<PARAM1, PARAM2, PARAM3, PARAM4>,
                    del);
                // When this returns normally, p3 and p4 hold the values EndInvoke produced. A
                // timeout or failure throws instead.
                stateObject.WaitForCompletion(waitTimeMilliseconds, out p3, out p4);
            }
        }
    }
}
