/*
 * Serves as the base for web method handlers that call methods on one plugin service, identified
 * by the Guid passed to the constructor. Subclasses call PluginServiceMethodInvocation with a
 * method name, a flag saying whether a return value is expected, and the arguments. The method
 * forwards all of these together with the stored Guid to ServerInteraction.PluginMethodInvocation
 * and returns its result unchanged.
 */
using System;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.JSON;

namespace PellaLor.Common.Web.Plugins.PluginServices
{
	public abstract class PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
			where TREQUESTCONTEXT: RequestHandlerContext
			where TADMININTERACTION: IAdminInteraction
	{
		private readonly Guid _pluginServiceGuid;

		protected PluginServiceWebMethodHandler(Guid pluginServiceGuid)
		{
			_pluginServiceGuid = pluginServiceGuid;
		}

		public override Guid[] ModuleGuids
		{
			get { return new Guid[]{_pluginServiceGuid}; }
		}

		protected object PluginServiceMethodInvocation(string methodName, bool returnValueExpected, params object[] parameters)
		{
			// A null params array stays null rather than becoming empty. Otherwise the arguments
			// are copied one by one into a new array, so the array passed on is not the caller's
			// own.
			object[] objParameters = null;
			if (parameters != null)
			{
				objParameters = new object[parameters.Length];
				for (int i = 0; i < parameters.Length; i++)
				{
					objParameters[i] = parameters[i];
				}
			}

			return ServerInteraction.PluginMethodInvocation(
					_pluginServiceGuid,
					methodName,
					objParameters,
					returnValueExpected);
		}
	}
}
