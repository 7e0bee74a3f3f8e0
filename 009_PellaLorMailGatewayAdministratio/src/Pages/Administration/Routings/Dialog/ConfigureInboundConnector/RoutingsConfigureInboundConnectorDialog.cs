/*
 * Builds the localized parts of the routingsconfigureinboundconnector dialog: a Delete, Save and
 * Cancel footer, a title from route text 1, the client messages for the connection states and
 * field checks, and twelve values for the content template's placeholders. The outbound dialog
 * shares the footer markup and the connection-state messages. It has its own title, messages and a
 * longer template.
 */
using System;
using System.Collections.Specialized;

using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Dialog.ConfigureInboundConnector
{
	public sealed class RoutingsConfigureInboundConnectorDialog : EnterpriseDialogHandler
	{
		public RoutingsConfigureInboundConnectorDialog() : base("routingsconfigureinboundconnector") { }

		public override bool RequiresAuthentication { get { return true; } }

		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Any; } }

		protected override string InitializeFooterTemplate(int languageID)
		{
			// This markup is the same as in the signing-request and outbound dialogs, but each
			// dialog builds its own string, so a change here affects only this footer.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete'>" + CommonPhrases.GetText(languageID, CommonPhrases.Delete) + "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div></div>";
		}
		protected override string InitializeTitleTemplate(int languageID)
		{
			// The title is route text 1. The outbound dialog uses text 2.
			return MailGatewayConfigureRouteTextResource.GetText(languageID, 1);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();

			// Test connection
			i18.Add("ConnectionStateUnknown", MailGatewayConfigureRouteTextResource.GetText(languageID, 26));
			// The connection states are route IDs 26 to 28, under the same keys and IDs as in the
			// outbound dialog.
			i18.Add("ConnectionStateSuccessfull", MailGatewayConfigureRouteTextResource.GetText(languageID, 27));
			i18.Add("ConnectionStateErrorInConnector", MailGatewayConfigureRouteTextResource.GetText(languageID, 28));

			i18.Add("AllNetworkInterfaces", MailGatewayConfigureRouteTextResource.GetText(languageID, 9));
			// Route texts 35 and 29 are the two field messages that only this dialog sends.
			i18.Add("InvalidSMTPGreetingPhrase", MailGatewayConfigureRouteTextResource.GetText(languageID, 35));
			i18.Add("PleaseSelectANetworkInterface", MailGatewayConfigureRouteTextResource.GetText(languageID, 29));
			i18.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
			// The delete confirmation is built exactly as in the other dialogs with a Delete
			// button: {0} gets two HTML line breaks.
			i18.Add("DeleteAreYouSure", String.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));

			// Validation texts use InvalidImmediately mode, the same as the outbound dialog.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.InvalidImmediately);

			return i18;

		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Twelve arguments fill {0} to {11} in order. {0} is the common Configuration phrase
			// and {1} to {6} are route texts 6, 17, 7, 8, 15 and 34. Route text 5 appears twice,
			// at {7} and {8}, before texts 14, 32 and 33.
			return String.Format(dialogTemplate,
								CommonPhrases.GetText(languageID, CommonPhrases.Configuration),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 6),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 17),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 7),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 8),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 15),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 34),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 5),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 5),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 14),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 32),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 33));
		}
	}
}
