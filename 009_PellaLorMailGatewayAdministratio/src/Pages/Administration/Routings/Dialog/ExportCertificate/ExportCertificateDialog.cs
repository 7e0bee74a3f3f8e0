/*
 * Supplies the localized pieces of the exportcertificate dialog: an Export and Cancel footer with
 * no Delete button, a title, the shared form-validation texts and four placeholder values for the
 * content template.
 */
using System;
using System.Collections.Specialized;

using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Dialog.ExportCertificate
{
	public sealed class ExportCertificateDialog : EnterpriseDialogHandler
	{
		public ExportCertificateDialog() : base("exportcertificate") { }

		public override bool RequiresAuthentication { get { return true; } }

		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Any; } }

		protected override string InitializeFooterTemplate(int languageID)
		{
			// There is only a right-hand group, holding the site-btn-export button and a Cancel
			// that Bootstrap closes through data-dismiss.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-export'>" + CommonPhrases.GetText(languageID, CommonPhrases.Common_Export) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div></div>";
		}
		protected override string InitializeTitleTemplate(int languageID)
		{
			// The title ID is a negative constant in the routing section, while the body uses
			// small positive IDs from the same section.
			return MailGatewayAdministrationRoutingTextSection.GetText(languageID, -2147483641);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();

			// The collection holds only the shared validation texts, in the same mode as the
			// signing-request dialog.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.ImmediatelyAttentionDependentOnValidation);

			return i18;

		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// {0} is common phrase 70, the grids' configure label. {1} is routing text 18, and
			// common phrase 204 fills both {2} and {3}.
			return String.Format(dialogTemplate,
                                CommonPhrases.GetText(languageID, 70),
                                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 18),
                                CommonPhrases.GetText(languageID, 204),
                                CommonPhrases.GetText(languageID, 204));
		}
	}
}
