/*
 * Declares an abstract base with no members for mail filter web method handlers. Everything it
 * offers comes from PolicyPluginWebMethodHandler, including the helper that invokes a policy
 * plugin method.
 */
using PellaLor.Common.Plugin;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins;

namespace PellaLor.Common.Web.Plugins.Filters
{
	public abstract class MailFilterWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PolicyPluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
			where TREQUESTCONTEXT: RequestHandlerContext
			where TADMININTERACTION: IAdminInteraction
	{
	}
}
