/*
 * Runs a delegate on a thread pool thread without waiting: FireAndForget packs the delegate and
 * its arguments into a TargetInfo, and the shared shim unpacks and invokes it later. Exceptions
 * from the call are swallowed, so the caller never learns of failure.
 */
using System;
using System.Threading;

namespace PellaLor.Enterprise.Tools
{
    public sealed class AsyncHelper
    {
        /// <summary>
        /// Created once and reused for every queued call.
        /// </summary>
        private static WaitCallback dynamicInvokeShim = new WaitCallback(DynamicInvokeShim);
        
        /// <summary>
        /// Constructor, this class shouldn't be instantiated.
        /// </summary>
        private AsyncHelper()
        {
        }
        
        public static void FireAndForget(Delegate d, params object[] args)
        {
            // The args array is stored by reference, so changing it after this returns can change
            // what the delegate receives.
            ThreadPool.QueueUserWorkItem(dynamicInvokeShim, new TargetInfo(d, args));
        }

        private static void DynamicInvokeShim(object o)
        {
            try
            {
                TargetInfo ti = (TargetInfo)o;
                ti.Target.DynamicInvoke(ti.Args);
            }
            catch
            {
            }
        }

        private class TargetInfo
        {
            internal readonly Delegate Target;
       
            internal readonly object[] Args;
            
            internal TargetInfo(Delegate d, object[] args)
            {
                this.Target = d;
                this.Args = args;
            }
        }
    }
}
