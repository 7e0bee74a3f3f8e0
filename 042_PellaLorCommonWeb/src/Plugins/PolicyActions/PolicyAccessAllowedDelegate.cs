/*
 * Takes a request context, policy call data and a user-filter flag, returns a boolean, and sets an
 * administration flag.
 */
using PellaLor.Common.Web.Plugins.JSON;

namespace PellaLor.Common.Web.Plugins.PolicyActions
{
	public delegate bool PolicyAccessAllowedDelegate<TREQUESTCONTEXT>(TREQUESTCONTEXT handlerContext, PolicyPluginMethodCallRequestData requestData, bool isUserFilter, out bool administrationAllowed)
		where TREQUESTCONTEXT : RequestHandlerContext;
}
