using System;
using System.Reflection;

using Microsoft.Exchange.Data.Transport;

using PellaLor.Common.Reflection;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Agents.Routing
{
    /// <summary>
    /// Stores asynchronous context method reference to avoid multiple Reflection
    /// </summary>
    internal static class RoutingAsyncResumeMethodHandler
    {
        /// <summary>
        /// Resolved once so that each Resume call avoids a new reflection lookup; it stays null
        /// when the method cannot be found.
        /// </summary>
        private static readonly FastInvokeHandler _resumeMethodInfo;

        /// <summary>
        /// Static constructor. Store the reference for Resume method.
        /// </summary>
        static RoutingAsyncResumeMethodHandler()
        {
            // Any failure leaves the invoker null, and Invoke then does nothing.
            try
            {
                var method = typeof(AgentAsyncContext).GetMethod("Resume");
                if (method != null)
                {
                    _resumeMethodInfo = FastInvoke.GetMethodInvoker(method);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Invoke Resume method of Async Context
        /// </summary>
        /// <param name="asyncContext">Async context object</param>
        internal static void Invoke(AgentAsyncContext asyncContext)
        {
            // Does nothing when the invoker or the context is null.
            if (_resumeMethodInfo != null)
            {
                if (asyncContext != null)
                {
                    _resumeMethodInfo.Invoke(asyncContext, null);
                }
            }
        }
    }
}
