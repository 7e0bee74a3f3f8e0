/*
 * Serves the modal dialog, registered under "policycreate", for creating a policy. Its overrides
 * give a Save and Cancel footer, a title from the create-policy resource set, validation text for
 * a name field, and content filled with five localized strings. Opening it needs authentication
 * and Modify rights.
 */
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.Policy.Dialog.PolicyCreate
{
	public sealed class PolicyCreateDialog : EnterpriseDialogHandler
	{
		public PolicyCreateDialog()
			: base("policycreate")
		{
		}

		/// <summary>
		/// Only Cancel has data-dismiss, so clicking Save leaves the dialog open.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return
				"<div class='modal-footer'>" +
					"<button type='button' class='btn btn-primary site-btn-save'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Save) + "</button>" +
					"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Cancel) + "</button>" +
					"</div>";
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		public override SecurityTypeEnum RequiredSecurityType
		{
			get { return SecurityTypeEnum.Modify; }
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseModalDialogCreatePolicyTextResources.GetText(languageID, 0);
		}

		/// <summary>
		/// FormValidationTextManager adds the validator messages for the Name field type to the
		/// collection in the requested language.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection nvc = new NameValueCollection();
			FormValidationTextManager.AddCustomI18(nvc, languageID, FormValidationFieldValidatorTypeEnum.Name);
			return nvc;
		}

		/// <summary>
		/// Five arguments fill {0} to {4} by position; the common Configuration phrase is {2}, and
		/// the rest come from the create-policy resource set.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return string.Format(
				dialogTemplate,
				EnterpriseModalDialogCreatePolicyTextResources.GetText(languageID, 1),
				EnterpriseModalDialogCreatePolicyTextResources.GetText(languageID, 2),
				Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Configuration),
				EnterpriseModalDialogCreatePolicyTextResources.GetText(languageID, 3),
				EnterpriseModalDialogCreatePolicyTextResources.GetText(languageID, 4)
				);
		}
	}
}
