/*
 * Base for typed proxies around a remote IPC object. IPCClientInteraction creates a subclass
 * through its parameterless constructor and stores the remote object in
 * IPCClientInteractionRemoteObject. Subclasses then call remote methods through the protected
 * RemoteInvoke overloads. Most overloads hand the delegate and its arguments to SynchroniousInvoke
 * with the wait limit RemoteInvokeWaitTime. The Delegate form takes its own limit and unwraps
 * reflection exceptions. The one- and two-argument Action forms call one-way methods directly, and
 * RemoteInvokeFireAndForget does not wait.
 */
using System;
using PellaLor.Common.Reflection;
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
    /// <summary>
    /// IPC interaction implementation pass 'IIPCClientInteractionObject' callee in to the constructor of the implementation.
    /// </summary>
    [ComVisible(false)]
    public class IPCClientInteractionObjectWrapper<TInteraction>
        where TInteraction : IIPCClientInteractionObject
    {
        /// <summary>
        /// 120000 ms, two minutes. This is the limit every typed overload passes when it waits; the
        /// Delegate overload uses its own argument instead.
        /// </summary>
        private const int RemoteInvokeWaitTime = 120000;

        /// <summary>
        /// Stays at its default value until IPCClientInteraction.InteractionObject assigns the
        /// proxy through the property below.
        /// </summary>
        private TInteraction _wrappedObject;

        /// <summary>
        /// An empty constructor is required to dynamically create an instance at runtime.
        /// </summary>
        public IPCClientInteractionObjectWrapper()
        {
        }

        /// <summary>
        /// IPCClientInteraction sets this right after Activator.CreateInstance&lt;W&gt;(), and only
        /// with a proxy that differs from default(T).
        /// </summary>
        public TInteraction IPCClientInteractionRemoteObject
        {
            get
            {
                return this._wrappedObject;
            }
            set
            {
                this._wrappedObject = value;
            }
        }

        /// <summary>
        /// The older generation's form: calls a method of the remote object through a delegate of its own signature with
        /// the arguments in <paramref name="parameters"/> (null for none), waiting at most <paramref name="waitTimeMilliseconds"/>.
        /// Out and ref arguments are written back into <paramref name="parameters"/>; an exception of the remote method is
        /// thrown as itself.
        /// </summary>
        protected object RemoteInvoke(Delegate del, object[] parameters, int waitTimeMilliseconds)
        {
            // The call is wrapped in a Func<object> so the general
            // SynchroniousInvoke.Invoke<object> can run it with the caller's wait limit.
            return SynchroniousInvoke.Invoke<object>(() =>
            {
                try
                {
                    // DynamicInvoke wraps any exception of the target in
                    // TargetInvocationException. For example, a remote ArgumentException arrives
                    // here as a TargetInvocationException whose InnerException is that
                    // ArgumentException.
                    return del.DynamicInvoke(parameters);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    // Capture(...).Throw() rethrows the inner exception with its original stack
                    // trace kept. When InnerException is null, the wrapper exception itself is
                    // rethrown.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                    // The language cannot tell that Throw never returns, so this rethrow ends the
                    // catch block on every path.
                    throw;
                }
            }, waitTimeMilliseconds);
        }

        /// <summary>
        /// This overload and those up to seven parameters differ only in arity. Each passes the
        /// typed delegate and its arguments, not a closure, together with RemoteInvokeWaitTime, and
        /// returns SynchroniousInvoke's result.
        /// </summary>
        protected TRETVAL RemoteInvoke<TRETVAL>
            (Func<TRETVAL> del)
        {
            return SynchroniousInvoke.Invoke<TRETVAL>(del, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, TRETVAL>
            (Func<PARAM1, TRETVAL> del, PARAM1 p1)
        {
            return SynchroniousInvoke.Invoke<PARAM1, TRETVAL>(del, p1, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, TRETVAL>
            (Func<PARAM1, PARAM2, TRETVAL> del, PARAM1 p1, PARAM2 p2)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, TRETVAL>(del, p1, p2, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(del, p1, p2, p3, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del
            , PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(del, p1, p2, p3, p4, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, PARAM5 p5)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(del, p1, p2, p3, p4, p5, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, PARAM5 p5, PARAM6 p6)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, TRETVAL>(del, p1, p2, p3, p4, p5, p6, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL>
            (Func<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, PARAM5 p5, PARAM6 p6, PARAM7 p7)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6, PARAM7, TRETVAL>(del, p1, p2, p3, p4, p5, p6, p7, RemoteInvokeWaitTime);
        }

        /// <summary>
        /// Calls the remote method on a pool thread and does not wait for it (an error of the call is not seen).
        /// </summary>
        protected void RemoteInvokeFireAndForget<PARAM1>
            (Action<PARAM1> del, PARAM1 p1)
        {
            // An unhandled exception on a pool thread ends the process in .NET, so the lambda
            // catches every exception of the remote call.
            PellaLor.Common.Reflection.AsynchroniousInvoke.FireAndForget<PARAM1>(p => { try { del(p); } catch (Exception) { } }, p1);
        }

        protected void RemoteInvoke
            (Action del)
        {
            // The parameterless Action form waits like the Func forms and makes no one-way check.
            SynchroniousInvoke.Invoke(del, RemoteInvokeWaitTime);
        }

        /// <summary>
        /// Whether the remote method is one-way: on Mono the method of a delegate of a remote object is a wrapper without
        /// the attributes, so the method is found again on its type by its name and parameters.
        /// </summary>
        private static bool IsOneWay(Delegate del)
        {
            // The parameter types are copied out so that GetMethod picks the overload with exactly
            // the delegate's signature, not just any method with that name.
            System.Reflection.MethodInfo method = del.Method.DeclaringType.GetMethod(del.Method.Name, Array.ConvertAll(del.Method.GetParameters(), parameter => parameter.ParameterType));
            // A method that cannot be found counts as not one-way, so the call falls back to the
            // waiting path.
            return method != null && method.IsDefined(typeof(System.Runtime.Remoting.Messaging.OneWayAttribute), true);
        }

        protected void RemoteInvoke<PARAM1>
            (Action<PARAM1> del, PARAM1 p1)
        {
            // a one-way call has no reply to wait for (Mono's remoting never completes it when it is made asynchronously)
            if (IsOneWay(del)) { del(p1); return; }
            // Calls that are not one-way wait up to RemoteInvokeWaitTime, like the Func forms.
            SynchroniousInvoke.Invoke<PARAM1>(del, p1, RemoteInvokeWaitTime);
        }

        protected void RemoteInvoke<PARAM1, PARAM2>
            (Action<PARAM1, PARAM2> del, PARAM1 p1, PARAM2 p2)
        {
            if (IsOneWay(del)) { del(p1, p2); return; }
            // Same one-way check as the one-argument form, with two arguments passed straight
            // through.
            SynchroniousInvoke.Invoke<PARAM1, PARAM2>(del, p1, p2, RemoteInvokeWaitTime);
        }

        protected void RemoteInvoke<PARAM1, PARAM2, PARAM3>
            (Action<PARAM1, PARAM2, PARAM3> del, PARAM1 p1, PARAM2 p2, PARAM3 p3)
        {
            // From three parameters on, the Action forms go straight to SynchroniousInvoke with no
            // one-way check, so a one-way method with three or more arguments is waited for like
            // any other.
            SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3>(del, p1, p2, p3, RemoteInvokeWaitTime);
        }

        protected void RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4>
            (Action<PARAM1, PARAM2, PARAM3, PARAM4> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4)
        {
            SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4>(del, p1, p2, p3, p4, RemoteInvokeWaitTime);
        }

        protected void RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>
            (Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, PARAM5 p5)
        {
            SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5>(del, p1, p2, p3, p4, p5, RemoteInvokeWaitTime);
        }

        protected void RemoteInvoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>
            (Action<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, PARAM5 p5, PARAM6 p6)
        {
            SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, PARAM6>(del, p1, p2, p3, p4, p5, p6, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, TRETVAL>
            (FuncWithOutParam<PARAM1, PARAM2, PARAM3, TRETVAL> del, PARAM1 p1, PARAM2 p2, out PARAM3 p3)
        {
            // The trailing out argument is forwarded as out to SynchroniousInvoke, which must
            // assign it before returning. The result is the remote method's return value.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(del, p1, p2, out p3, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, TRETVAL>
            (FuncWithOutParam2<PARAM1, PARAM2, PARAM3, TRETVAL> del, PARAM1 p1, out PARAM2 p2, out PARAM3 p3)
        {
            // Here the last two arguments are out, and both are forwarded as out.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, TRETVAL>(del, p1, out p2, out p3, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>
            (FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, out PARAM4 p4)
        {
            // Four arguments, with only the last one out.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(del, p1, p2, p3, out p4, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>
            (FuncWithOutParam2<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL> del, PARAM1 p1, PARAM2 p2, out PARAM3 p3, out PARAM4 p4)
        {
            // Four arguments, with the last two out.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, TRETVAL>(del, p1, p2, out p3, out p4, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>
            (FuncWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, PARAM4 p4, out PARAM5 p5)
        {
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(del, p1, p2, p3, p4, out p5, RemoteInvokeWaitTime);
        }

        protected TRETVAL RemoteInvokeRetvalWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>
            (FuncWithOutParam2<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL> del, PARAM1 p1, PARAM2 p2, PARAM3 p3, out PARAM4 p4, out PARAM5 p5)
        {
            // Five arguments, with the last two out.
            return SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4, PARAM5, TRETVAL>(del, p1, p2, p3, out p4, out p5, RemoteInvokeWaitTime);
        }

        protected void RemoteInvokeVoidWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4>
            (ActionWithOutParam<PARAM1, PARAM2, PARAM3, PARAM4> del, PARAM1 p1, PARAM2 p2, out PARAM3 p3, out PARAM4 p4)
        {
            // The void form with two trailing out arguments. It waits up to RemoteInvokeWaitTime
            // like the others and returns nothing but the out values.
            SynchroniousInvoke.Invoke<PARAM1, PARAM2, PARAM3, PARAM4>(del, p1, p2, out p3, out p4, RemoteInvokeWaitTime);
        }
    }
}
