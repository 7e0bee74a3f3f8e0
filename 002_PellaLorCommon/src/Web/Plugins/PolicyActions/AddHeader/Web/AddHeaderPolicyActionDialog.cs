using System;
using PellaLor.Common.Data;
using PellaLor.Common.Policy.PolicyAction.AddHeader;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using InboundAddHeaderPolicyAction = PellaLor.Common.Policy.PolicyAction.AddHeader.Inbound.AddHeaderPolicyAction;
using InternalAddHeaderPolicyAction = PellaLor.Common.Policy.PolicyAction.AddHeader.Internal.AddHeaderPolicyAction;
using OutboundAddHeaderPolicyAction = PellaLor.Common.Policy.PolicyAction.AddHeader.Outbound.AddHeaderPolicyAction;

namespace PellaLor.Common.Web.Plugins.PolicyActions.AddHeader.Web
{
	/// <summary>
	/// A class containing functions for displaying a PellaLor interface configuration dialog.
	/// </summary>
	public sealed class AddHeaderPolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AddHeaderPolicyActionDialog&lt;TREQUESTCONTEXT&gt;"/> class.
		/// </summary>
		public AddHeaderPolicyActionDialog()
			: base("addheader")
		{
		}

		/// <summary>
		/// Gets or sets the GUIDs of the policy action modules this configuration dialog applies for. The user
		/// interface will only allow the user to configure the settings of the items in the collection when using
		/// this configuration dialog.
		/// </summary>
		/// <value>The GUIDs of the policy action modules.</value>
		public override Guid[] ModuleGuids
		{
			get
			{
				// All three direction variants share this one dialog, so a new direction variant
				// must be added here to be configurable.
				return new Guid[]
				{
					new Guid(InboundAddHeaderPolicyAction.SW_MODULE_GUID),
					new Guid(InternalAddHeaderPolicyAction.SW_MODULE_GUID),
					new Guid(OutboundAddHeaderPolicyAction.SW_MODULE_GUID),
				};
			}
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDModuleFullName);
		}

		/// <summary>
		/// Sets the dialog content.
		/// </summary>
		/// <param name="dialogTemplate">The dialog template.</param>
		/// <param name="languageID">The language ID.</param>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The argument order must match the numbered placeholders in the dialog template: {0}
			// common phrase, {1} title, {2} description, {3} to {5} field labels.
			return string.Format(
				dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
				AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDAddHeaderPolicy),
				AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDAddHeaderDescription),
				AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDHeaderName),
				AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDHeaderValue),
				AddHeaderPolicyActionTextResource.GetText(languageID, AddHeaderPolicyActionTextResource.TextIDApplyHeadersAddedByFilters));
		}
	}
}
