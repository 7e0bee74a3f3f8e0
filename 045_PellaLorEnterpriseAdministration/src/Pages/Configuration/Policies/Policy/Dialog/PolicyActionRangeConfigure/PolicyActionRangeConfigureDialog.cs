/*
 * Serves the modal dialog, registered under "policyactionrangeconfigure", for creating or
 * configuring a spam score range. Through its overrides it supplies the pieces
 * EnterpriseDialogHandler asks for: footer markup, an empty title, named localized strings and the
 * filled content template. The title template is left empty, and both possible titles, create and
 * configure, are handed over as named strings. Viewing rights are enough to open it, unlike the
 * create and advanced-configuration dialogs, which ask for Modify.
 */
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies.Policy.Dialog.PolicyActionRangeConfigure
{
	public sealed class PolicyActionRangeConfigureDialog : EnterpriseDialogHandler
	{
		public PolicyActionRangeConfigureDialog()
			: base("policyactionrangeconfigure")
		{
		}

		/// <summary>
		/// Delete sits on the left and Save and Cancel on the right; only Cancel carries
		/// Bootstrap's data-dismiss, so Delete and Save leave the dialog open.
		/// </summary>
		protected override string InitializeFooterTemplate(int languageID)
		{
			return
				"<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'>" +
					"<button type='button' class='btn btn-default site-btn-delete'>" +
					Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Delete) +
					"</button></div><div class='pull-right text-right'>" +
					"<button type='button' class='btn btn-primary site-btn-save'>" +
					Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Save) +
					"</button>" +
					"<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" +
					Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Cancel) +
					"</button></div></div>";
		}

		public override bool RequiresAuthentication
		{
			get { return true; }
		}

		public override SecurityTypeEnum RequiredSecurityType
		{
			get { return SecurityTypeEnum.View; }
		}

		/// <summary>
		/// Each key pairs a client-side name with text from the policies resource set in the
		/// requested language.
		/// </summary>
		protected override NameValueCollection InitializeI18(int languageID)
		{
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("CreateRangeTitle", EnterprisePoliciesTextResources.GetText(languageID, 25));
			nvc.Add("ConfigureRangeTitle", EnterprisePoliciesTextResources.GetText(languageID, 38));
			nvc.Add("SpamScoreRangeMinMax", EnterprisePoliciesTextResources.GetText(languageID, 39));
			nvc.Add("ApplyToAllFilters", EnterprisePoliciesTextResources.GetText(languageID, 36));
			return nvc;
		}

		protected override string InitializeTitleTemplate(int languageID)
		{
			return string.Empty;
		}

		/// <summary>
		/// The ten arguments fill placeholders {0} to {9} by position, so reordering them moves
		/// text to other spots. A template that references {10} or higher makes string.Format throw
		/// FormatException.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			return string.Format(
				dialogTemplate,
				Common.Resources.Text.CommonPhrases.GetText(languageID, Common.Resources.Text.CommonPhrases.Configuration),
				EnterprisePoliciesTextResources.GetText(languageID, 32),
				EnterprisePoliciesTextResources.GetText(languageID, 29),
				EnterprisePoliciesTextResources.GetText(languageID, 30),
				EnterprisePoliciesTextResources.GetText(languageID, 31),
				EnterprisePoliciesTextResources.GetText(languageID, 33),
				EnterprisePoliciesTextResources.GetText(languageID, 26),
				EnterprisePoliciesTextResources.GetText(languageID, 27),
				EnterprisePoliciesTextResources.GetText(languageID, 28),
				EnterprisePoliciesTextResources.GetText(languageID, 35)
				);
		}
	}
}
