/*
 * Serves as the base for policy action web method handlers and adds an access check. The check is
 * a delegate held in a static field and set through SetPolicyAccessAllowed. Each closed generic
 * type has its own copy of that field. Both PolicyAccessAllowed overloads forward to the delegate,
 * and the shorter one passes isUserFilter as false.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.JSON;

namespace PellaLor.Common.Web.Plugins.PolicyActions
{
	public abstract class PolicyActionWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PolicyPluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
			where TREQUESTCONTEXT: RequestHandlerContext
			where TADMININTERACTION: IAdminInteraction
	{
		private static PolicyAccessAllowedDelegate<TREQUESTCONTEXT> _policyAccessAllowed = null;

		internal static void SetPolicyAccessAllowed(PolicyAccessAllowedDelegate<TREQUESTCONTEXT> del)
		{
			_policyAccessAllowed = del;
		}

		protected static bool PolicyAccessAllowed(TREQUESTCONTEXT handlerContext, PolicyPluginMethodCallRequestData requestData,
					out bool administrationAllowed)
		{
			return PolicyAccessAllowed(handlerContext, requestData, false, out administrationAllowed);
		}

		protected static bool PolicyAccessAllowed(TREQUESTCONTEXT handlerContext, PolicyPluginMethodCallRequestData requestData,
					bool isUserFilter, out bool administrationAllowed)
		{
			// SetPolicyAccessAllowed must have been called first for this TREQUESTCONTEXT; while
			// the field is null, this call throws NullReferenceException.
			return _policyAccessAllowed(handlerContext, requestData, isUserFilter, out administrationAllowed);
		}
	}
}
