/*
 * Base for HTTP handlers that reach the server through a process-wide factory.
 * InitializeInteraction stores a delegate, and every ServerInteraction access calls it again.
 * Static fields belong to each closed generic type, so each TADMININTERACTION argument needs its
 * own InitializeInteraction call.
 */
using System;
using System.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web.HttpHandler
{
    public abstract class SolutionHttpHandlerBase<TADMININTERACTION> : ISolutionHttpHandler where TADMININTERACTION : IAdminInteraction
    {
        #region Other Members

        protected static TADMININTERACTION ServerInteraction
        {
            get
            {
                // Throws NullReferenceException until InitializeInteraction has run for this type
                // argument.
                return _adminInteractionFunc();
            }
        }

        public static void InitializeInteraction(Func<TADMININTERACTION> adminInteractionFunc)
        {
            _adminInteractionFunc = adminInteractionFunc;
        }

        protected static object PluginMethodInvocation(Guid moduleGUID, String methodName, Boolean returnValueExpected, params object[] parameters)
        {
            // The arguments are copied into a new array, so the callee does not share the caller's
            // params array. A null array is passed on as null. returnValueExpected moves to the
            // last position.
            object[] rgParameters = null;
            if (parameters != null)
            {
                int length = parameters.Length;
                rgParameters = new object[length];
                for (int i = 0; i != length; ++i)
                {
                    rgParameters[i] = parameters[i];
                }
            }
            return ServerInteraction.PluginMethodInvocation(moduleGUID, methodName, rgParameters, returnValueExpected);
        }

        #endregion Other Members

        #region Abstract Members

        public abstract void ProcessRequest(HttpContext context);

        public abstract String Url
        {
            get;
        }

        #endregion

        #region Static members

        private static Func<TADMININTERACTION> _adminInteractionFunc;

        #endregion
    }
}
