/*
 * Serves the modal dialog, registered under "policyadvancedconfiguration", for a policy's advanced
 * settings. Its overrides give footer markup with Save and Cancel, a localized title, and content
 * filled from common phrases and the policy-settings resource set. Opening it needs authentication
 * and Modify rights.
 */
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.Policy.Dialog.PolicyAdvancedConfiguration
{
	public sealed class PolicyAdvancedConfigurationDialog : EnterpriseDialogHandler
	{
		public PolicyAdvancedConfigurationDialog()
			: base("policyadvancedconfiguration")
		{
		}

		/// <summary>
		/// Both buttons carry data-dismiss, so Save closes the dialog as well as Cancel.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return
				"<div class='modal-footer'>" +
					"<button type='button' class='btn btn-primary site-btn-save' data-dismiss='modal'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Save) + "</button>" +
					"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Cancel) + "</button>" +
					"</div>";
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 0);
		}

		/// <summary>
		/// Ten arguments fill {0} to {9}. The first three are entries 0, 1 and 2 of one multi-entry
		/// phrase, looked up three separate times, so that phrase must yield at least three entries
		/// or the indexing throws IndexOutOfRangeException. {8} repeats the dialog title by calling
		/// InitializeTitleTemplate again.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return
				string.Format(
					dialogTemplate,
					Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[0],
					Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[1],
					Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[2],
					Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Help),
					EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 1),
					EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 9),
					EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 3),
					EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 2),
					InitializeTitleTemplate(languageID),
					EnterpriseModalDialogConfigurePolicySettingsTextResources.GetText(languageID, 8)
					);
		}

		public override SecurityTypeEnum RequiredSecurityType
		{
			get { return SecurityTypeEnum.Modify; }
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}
	}
}
