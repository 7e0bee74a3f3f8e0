/*
 * Configuration dialog for the delete action. It passes "delete" to the base, covers the inbound,
 * internal and outbound delete GUIDs, and fills a common phrase plus the description split into
 * header and body into its template.
 */
using System;
using PellaLor.Common.Web;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy.PolicyAction.Delete;

namespace PellaLor.Common.Web.Plugins.PolicyActions.Delete.Web
{
	public sealed class DeletePolicyActionDialog<TREQUESTCONTEXT> : PolicyActionConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		#region Constructors

		public DeletePolicyActionDialog() : base("delete")
		{
		}

		#endregion

		#region Overrides

		public override Guid[] ModuleGuids
		{
			get
			{
				return new Guid[]
				{
				new Guid("{B6D085B0-8DF7-4676-9E9D-5E3508084651}"),	// delete inbound
				new Guid("{628C94A8-4C19-4276-A69E-F0D4BFAC1D19}"),	// delete internal
				new Guid("{328F5172-542B-441C-B13C-A99D4B026CF0}"),	// delete outbound
				};
			}
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return DeletePolicyActionTextResource.GetText(languageID,
				DeletePolicyActionTextResource.TextIDModuleFullName);
		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Slots {0} to {2} receive CommonPhrases entry 37, the header and the body. The two
			// synthetic IDs make DeletePolicyActionTextResource split the administration
			// description instead of indexing TEXT.
			return string.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 37),
				DeletePolicyActionTextResource.GetText(languageID, 
					DeletePolicyActionTextResource.TextIDDeleteHeader),
				DeletePolicyActionTextResource.GetText(languageID, 
					DeletePolicyActionTextResource.TextIDDeleteDescription));
		}

		#endregion
	}
}
