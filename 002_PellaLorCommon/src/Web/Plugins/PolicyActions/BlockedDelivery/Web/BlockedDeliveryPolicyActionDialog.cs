/*
 * Configuration dialog for the blocked-delivery action. It passes "blockeddelivery" to the base
 * dialog, takes its title from the module's full name, and fills four texts into its content
 * template.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Policy.PolicyAction.BlockedDelivery;

namespace PellaLor.Common.Web.Plugins.PolicyActions.BlockedDelivery.Web
{
	public sealed class BlockedDeliveryPolicyActionDialog<TREQUESTCONTEXT>
		: PolicyActionConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructors

		public BlockedDeliveryPolicyActionDialog() : base("blockeddelivery")
		{
		}

		#endregion

		#region Overrides

		public override Guid[] ModuleGuids
		{
			get
			{
				// These must equal the SW_MODULE_GUID values of the Internal and Outbound
				// BlockedDeliveryPolicyAction classes; no inbound action is listed.
				return new Guid[]
				{
				new Guid("{7F824AFC-DDCA-4000-BC5A-06D847B87363}"),	// internal
				new Guid("{5AC3A79D-640A-44D7-95F2-FBB75CA91120}"),	// outbound
				};
			}
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return BlockedDeliveryPolicyActionTextResource.GetText(languageID,
				BlockedDeliveryPolicyActionTextResource.TextIDModuleFullName);
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Fills template slots {0} to {3} in this order: CommonPhrases entry 37, the
			// description header, the description body and the delete-original label. A template
			// slot past {3} makes string.Format throw.
			return string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
				BlockedDeliveryPolicyActionTextResource.GetText(languageID,
					BlockedDeliveryPolicyActionTextResource.TextIDDescriptionHeader),
				BlockedDeliveryPolicyActionTextResource.GetText(languageID,
					BlockedDeliveryPolicyActionTextResource.TextIDDescription),
				BlockedDeliveryPolicyActionTextResource.GetText(languageID,
					BlockedDeliveryPolicyActionTextResource.TextIDDeleteOriginalEmail));
		}

		#endregion
	}
}
