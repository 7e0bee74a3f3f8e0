/*
 * Supplies the localized pieces of the uploadcertificate dialog: an upload and Cancel footer, a
 * title from the signing-request headers, a single upload-failure message and four values for the
 * content template.
 */
using System;
using System.Collections.Specialized;

using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Dialog.UploadCertificate
{
	public sealed class UploadCertificateDialog : EnterpriseDialogHandler
	{
		public UploadCertificateDialog() : base("uploadcertificate") { }

		public override bool RequiresAuthentication { get { return true; } }

		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Any; } }

		protected override string InitializeFooterTemplate(int languageID)
		{
			// The upload button's label is common phrase 190, the same text placed in {0} of the
			// content.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-upload'>" + CommonPhrases.GetText(languageID, 190) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div></div>";
		}
		protected override string InitializeTitleTemplate(int languageID)
		{
			// The title reuses signing-request header 9 rather than a plain routing text.
			return MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 9);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();
			// This is the only client message. Unlike the other dialogs here, this one adds no
			// form-validation texts.
			i18.Add("UploadErrorMessage", TextResource.GetText(languageID, "CommonMailFilterContentFilter", 26, "Failed to upload file"));

			return i18;

		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// {0} is common phrase 190, {1} and {3} are routing texts 11 and 12, and {2} is common
			// phrase 204, which the export dialog places twice.
			return String.Format(dialogTemplate,
                                CommonPhrases.GetText(languageID, 190),
                                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 11),
                                CommonPhrases.GetText(languageID, 204),
                                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 12));
		}
	}
}
