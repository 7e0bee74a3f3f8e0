/*
 * Serves as the base for handlers that call a method on a policy plugin instance.
 * PolicyPluginMethodInvocation takes the policy Guid, module Guid and mail direction from the
 * request data. It passes them to ServerInteraction together with the method name and the
 * arguments, and returns the result.
 */
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.JSON;

namespace PellaLor.Common.Web.Plugins
{
	public abstract class PolicyPluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>, IPolicyPluginWebMethodHandler
			where TREQUESTCONTEXT: RequestHandlerContext
			where TADMININTERACTION: IAdminInteraction
	{
		protected static object PolicyPluginMethodInvocation(PolicyPluginMethodCallRequestData requestData, string methodName, params object[] parameters)
		{
			// Null arguments stay null; otherwise they are copied into a new array before being
			// passed on.
			object[] objParameters = null;
			if (parameters != null)
			{
				objParameters = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					objParameters[i] = parameters[i];
				}
			}

			// requestData must not be null, because its three properties are read here.
			return ServerInteraction.PolicyPluginMethodInvocation(
					requestData.PolicyGuid,
					requestData.ModuleGuid,
					requestData.MailDirection,
					methodName,
					objParameters);
		}
	}
}
