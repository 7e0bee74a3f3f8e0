/*
 * Supplies every localized piece of the configurecertificatesigningrequest dialog, each built for
 * the given languageID: a footer with Delete, Save and Cancel buttons, the title, the client
 * messages and the values for the numbered placeholders of the content template. The field texts
 * come from signing-request headers and descriptions with IDs 19 to 26 and 29. The connector,
 * export and upload dialogs follow the same pattern of overrides with their own texts.
 */
using System;
using System.Collections.Specialized;

using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Dialog.ConfigureCertificateSigningRequest
{
	public sealed class ConfigureCertificateSigningRequestDialog : EnterpriseDialogHandler
	{
		/// <summary>
		/// The base receives the dialog identifier. Each dialog here passes a different one.
		/// </summary>
		public ConfigureCertificateSigningRequestDialog() : base("configurecertificatesigningrequest") { }

		/// <summary>
		/// Asks for an authenticated user and SecurityTypeEnum.Any. Every dialog here returns this
		/// same pair.
		/// </summary>
		public override bool RequiresAuthentication { get { return true; } }

		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Any; } }

		protected override string InitializeFooterTemplate(int languageID)
		{
			// Delete sits on the left, and Save and Cancel sit on the right. data-dismiss='modal'
			// lets Bootstrap close the dialog on Cancel. Delete and Save carry only the
			// site-btn-delete and site-btn-save classes, so those class names are the only way to
			// find those buttons in the markup.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete'>" + CommonPhrases.GetText(languageID, CommonPhrases.Delete) + "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div></div>";
		}
		protected override string InitializeTitleTemplate(int languageID)
		{
			// Header 26 gives the title and also fills {0} and {24} of the content.
			return MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 26);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();

			// Text 27 is a format whose {0} takes a field header. Header 25 gives the e-mail
			// message and header 24 the country message, so one template produces both.
			i18.Add("EmailAddressValidationFailed", String.Format(MailGatewayAdministrationRoutingTextSection.GetText(languageID, 27), MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 25)));
			i18.Add("CountryValidationFailed", String.Format(MailGatewayAdministrationRoutingTextSection.GetText(languageID, 27), MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 24)));

			// SaveChanges reuses the Save phrase shown on the footer button.
			i18.Add("SaveChanges", CommonPhrases.GetText(languageID, CommonPhrases.Save));
			i18.Add("Export", CommonPhrases.GetText(languageID, CommonPhrases.Common_Export));
			// The upload error text is read by section name with an English literal passed after
			// the ID. The upload dialog makes the same call.
			i18.Add("UploadErrorMessage", TextResource.GetText(languageID, "CommonMailFilterContentFilter", 26, "Failed to upload file"));
			i18.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
			// The delete confirmation phrase is itself a format: {0} becomes two HTML line breaks,
			// and two more arguments fill {1} and {2}. A placeholder above {2} in that phrase
			// would make String.Format throw FormatException.
			i18.Add("DeleteAreYouSure", String.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));

			// The shared validation texts are added in ImmediatelyAttentionDependentOnValidation
			// mode, as in the export dialog. Because of how NameValueCollection.Add works, a key
			// that this call shares with an entry above would gain a second value instead of being
			// replaced.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.ImmediatelyAttentionDependentOnValidation);

			return i18;

		}

		/// <summary>
		/// The arguments bind to template placeholders by position, 28 in all, {0} to {27}. Adding
		/// or removing one shifts every later placeholder, and a template index above 27 makes
		/// String.Format throw. Literal braces in the template must be doubled.
		/// </summary>
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// {0} is header 26 and {1} and {2} are common phrases 213 and 190. IDs 19 to 25 then
			// take three slots each (header, header, description), so 19 fills {3} to {5} and 25
			// fills {21} to {23}. IDs 26 and 29 take only a header and a description, at {24} and
			// {25} and at {26} and {27}.
			return String.Format(dialogTemplate,
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 26),

                                CommonPhrases.GetText(languageID, 213),
								CommonPhrases.GetText(languageID, 190),

                                MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 19),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 19),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 19),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 20),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 20),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 20),


								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 21),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 21),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 21),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 22),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 22),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 22),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 23),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 23),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 23),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 24),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 24),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 24),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 25),
								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 25),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 25),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 26),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 26),

								MailGatewayAdministrationRoutingTextSection.GetCertificatesigningRequestHeader(languageID, 29),
								MailGatewayAdministrationRoutingTextSection.GetCertificateSigningRequestDescription(languageID, 29));
		}
	}
}
