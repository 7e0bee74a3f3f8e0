/*
 * Serves as the base for web method handlers tied to one plugin page control. The constructor
 * stores the Guid it is given once, and ModuleGuids reports that Guid as its only entry.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Web;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Plugins;
using PellaLor.Common.Web.Plugins.JSON;

namespace PellaLor.Common.Web.Plugins.PageControl
{
	public abstract class PluginPageControlWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
			where TREQUESTCONTEXT: RequestHandlerContext
			where TADMININTERACTION: PellaLor.Common.Web.Administration.IAdminInteraction
	{
		private readonly Guid _pluginServiceGuid;

		protected PluginPageControlWebMethodHandler(Guid pluginServiceGuid)
		{
			_pluginServiceGuid = pluginServiceGuid;
		}

		public override Guid[] ModuleGuids
		{
			// A new one-element array is built on each read, so a caller that changes the array
			// does not change the stored Guid.
			get { return new Guid[]{_pluginServiceGuid}; }
		}
	}
}
