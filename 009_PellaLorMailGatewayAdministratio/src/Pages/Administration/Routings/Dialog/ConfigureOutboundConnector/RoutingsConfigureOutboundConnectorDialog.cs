/*
 * Builds the localized parts of the routingsconfigureoutboundconnector dialog: a Delete, Save and
 * Cancel footer, a title from route text 2, the client messages for the connection states and
 * address checks, and 28 placeholder values for its content template. It follows the inbound
 * dialog's structure. Its template is longer and repeats several texts.
 */
using System;
using System.Collections.Specialized;

using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web.Controls.FormValidation;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Dialog.ConfigureOutboundConnector
{
	public sealed class RoutingsConfigureOutboundConnectorDialog : EnterpriseDialogHandler
	{
		public RoutingsConfigureOutboundConnectorDialog() : base("routingsconfigureoutboundconnector") { }

		public override bool RequiresAuthentication { get { return true; } }

		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Any; } }

		protected override string InitializeFooterTemplate(int languageID)
		{
			// This is the same footer as the inbound dialog, so the same site-btn-delete and
			// site-btn-save class names apply.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'><div class='pull-left text-left'><button type='button' class='btn btn-default site-btn-delete'>" + CommonPhrases.GetText(languageID, CommonPhrases.Delete) + "</button></div><div class='pull-right text-right'><button type='button' class='btn btn-primary site-btn-save'>" + CommonPhrases.GetText(languageID, CommonPhrases.Save) + "</button><button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button></div></div>";
		}
		protected override string InitializeTitleTemplate(int languageID)
		{
			// The title is route text 2, which sets it apart from the inbound dialog's text 1.
			return MailGatewayConfigureRouteTextResource.GetText(languageID, 2);
		}

		protected override NameValueCollection InitializeI18(int languageID)
		{
			var i18 = new NameValueCollection();

			// Checking connection
			i18.Add("ConnectionStateUnknown", MailGatewayConfigureRouteTextResource.GetText(languageID, 26));
			// The connection states are route IDs 26 to 28, under the same keys as in the inbound
			// dialog.
			i18.Add("ConnectionStateSuccessfull", MailGatewayConfigureRouteTextResource.GetText(languageID, 27));
			i18.Add("ConnectionStateErrorInConnector", MailGatewayConfigureRouteTextResource.GetText(languageID, 28));
			// ID 41 is the only message here that the inbound dialog lacks. In turn, this dialog
			// has no AllNetworkInterfaces, greeting or interface-selection messages.
			i18.Add("DataIsNotAValidIPAddress", MailGatewayConfigureRouteTextResource.GetText(languageID, 41));
			i18.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
			i18.Add("DeleteAreYouSure", String.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", "", ""));

			// InvalidImmediately mode, which the connector dialogs share.
			FormValidationTextManager.AddCustomI18(i18, languageID, FormValidationFieldValidatorTypeEnum.InvalidImmediately);

			return i18;

		}

		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// The 28 positional arguments fill {0} to {27}. Several texts repeat: route 30 at {8}
			// and {9}, route 5 at {15}, {16} and {19}, the common Add phrase at {12} and {25}, and
			// common phrase 34 at {13} and {21}. {23} and {24} use IDs Int32.MinValue and
			// Int32.MinValue + 1. Route texts 40 and 13 close the list, and text 13 is also the
			// grid's dgroutings_checkconnection label.
			return String.Format(dialogTemplate,
								MailGatewayConfigureRouteTextResource.GetText(languageID, 3),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 36),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 6),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 17),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 7),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 16),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 8),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 15),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 30),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 30),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 4),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 21),
								CommonPhrases.GetText(languageID, CommonPhrases.Add),
								CommonPhrases.GetText(languageID, 34),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 24),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 5),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 5),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 14),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 37),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 5),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 38),
								CommonPhrases.GetText(languageID, 34),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 39),
								MailGatewayConfigureRouteTextResource.GetText(languageID, Int32.MinValue),
								MailGatewayConfigureRouteTextResource.GetText(languageID, Int32.MinValue + 1),
								CommonPhrases.GetText(languageID, CommonPhrases.Add),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 40),
								MailGatewayConfigureRouteTextResource.GetText(languageID, 13)
								);
		}
	}
}
