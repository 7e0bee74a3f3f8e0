/*
 * Serves the modal dialog, registered under "policychooseaddfilter", for picking a filter to add
 * to a policy. Its footer has Add and Cancel buttons and its title comes from the policies
 * resource set. It requires authentication but does not override RequiredSecurityType, so the base
 * class's setting applies.
 */
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.Policy.Dialog.PolicyChooseAddFilter
{
	public sealed class PolicyChooseAddFilterDialog : EnterpriseDialogHandler
	{
		public PolicyChooseAddFilterDialog()
			: base("policychooseaddfilter")
		{
		}

		/// <summary>
		/// Both buttons close the modal; the Add button reuses the save button's class.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return
				"<div class='modal-footer'>" +
					"<button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Add) + "</button>" +
					"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Cancel) + "</button>" +
					"</div>";
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterprisePoliciesTextResources.GetText(languageID, 19);
		}
		public override bool RequiresAuthentication
		{
			get { return true; }
		}
	}
}
