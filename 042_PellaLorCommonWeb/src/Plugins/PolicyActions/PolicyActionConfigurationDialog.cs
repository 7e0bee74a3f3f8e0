/*
 * Serves as the base for policy action configuration dialogs, built on the policy plugin dialog
 * with the policy action dialog template type. It always requires authentication and leaves
 * ModuleGuids to subclasses. The one-argument constructor uses the dialog name as the template
 * name.
 */
using System;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Web.Plugins;

namespace PellaLor.Common.Web.Plugins.PolicyActions
{
	public abstract class PolicyActionConfigurationDialog<TREQUESTCONTEXT>: PolicyPluginConfigurationDialog<TREQUESTCONTEXT>, IPolicyActionDialog
			where TREQUESTCONTEXT : RequestHandlerContext
	{
		protected PolicyActionConfigurationDialog(string dialogName) : this(dialogName, dialogName) { }

		protected PolicyActionConfigurationDialog(string dialogName, string templateName) :
				base(dialogName, templateName, TemplateTypeEnum.PolicyActionDialog) { }

		public abstract Guid[] ModuleGuids { get; }

		public override bool RequiresAuthentication
		{
			get { return true; }
		}
	}
}
