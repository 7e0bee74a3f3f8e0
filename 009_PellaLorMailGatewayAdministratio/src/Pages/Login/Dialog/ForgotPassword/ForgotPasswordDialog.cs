/*
 * Builds the forgot password dialog registered under the name "forgotpassword", the same string
 * the login web method handler accepts as a method name. The base dialog handler calls these
 * overrides per language to get the footer buttons, title, i18n texts and filled content template.
 * The dialog can be opened without authentication, at the Logon security level.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Controls.FormValidation;
using PellaLor.Enterprise.Administration.Dialogs;
using PellaLor.MailGateway.Administration.Resources.Text;

namespace PellaLor.MailGateway.Administration.Pages.Login.Dialog.ForgotPassword {
	/// <summary>Implements the forgot password dialog.</summary>
	public sealed class ForgotPasswordDialog : EnterpriseDialogHandler {
		#region Constructors

		/// <summary>Create an instance of this class.</summary>
		public ForgotPasswordDialog() : base("forgotpassword") {}

		#endregion

		#region Methods and Properties - Abstract Implementations

		/// <summary>Initializes the footer template.</summary>
		/// <param name="languageID">The language ID.</param>
		protected override String InitializeFooterTemplate(Int32 languageID) {
			// The primary button uses text 1 of the forgot password resources instead of the
			// common Save phrase. The cancel button closes the modal through data-dismiss.
			return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>"
				+ "<div class='pull-right text-right'>"
				+ "<button type='button' class='btn btn-primary site-btn-save'>" + MailGatewayForgotPasswordTextResource.GetText(languageID, 1) + "</button>"
				+ "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + CommonPhrases.GetText(languageID, CommonPhrases.Cancel) + "</button>"
				+ "</div>"
				+ "</div>";
		}

		/// <summary>Initialize i18n.</summary>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the dialog i18n.</returns>
		protected override NameValueCollection InitializeI18(Int32 languageID) {
			NameValueCollection texts = new NameValueCollection();
			// Adds the e-mail address validator texts, because the matching request carries only
			// an e-mail address.
			FormValidationTextManager.AddCustomI18(texts, languageID, FormValidationFieldValidatorTypeEnum.EmailAddress);

			// Entries 6 and 2 are stored under keys describing a sent e-mail. Entry 2 also serves
			// as the dialog title in InitializeTitleTemplate.
			texts.Add("AnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials", MailGatewayForgotPasswordTextResource.GetText(languageID, 6));
			texts.Add("AnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentialsTitle", MailGatewayForgotPasswordTextResource.GetText(languageID, 2));

			return texts;
		}

		/// <summary>Initializes the title template.</summary>
		/// <param name="languageID">The language ID.</param>
		protected override String InitializeTitleTemplate(Int32 languageID) {
			// This is the same resource entry used for the sent-e-mail title key, so both show one
			// text.
			return MailGatewayForgotPasswordTextResource.GetText(languageID, 2);
		}

		/// <summary>Gets a boolean value determining if the login level requires authentication.</summary>
		/// <value>The requires authentication.</value>
		public override Boolean RequiresAuthentication { get { return false; } }

		/// <summary>Gets the required security type.</summary>
		/// <value>The required security type.</value>
		public override SecurityTypeEnum RequiredSecurityType { get { return SecurityTypeEnum.Logon; } }
		
		/// <summary>Post processes the content template.</summary>
		/// <param name="dialogTemplate">The dialog template.</param>
		/// <param name="languageID">The language ID.</param>
		/// <returns>Returns the post-processed content template.</returns>
		protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID) {
			// The template must use only placeholders 0 to 3, and text 4 fills both 2 and 3. A
			// template with a higher placeholder index makes String.Format throw a
			// FormatException.
			return String.Format(dialogTemplate,
				CommonPhrases.GetText(languageID, 70),
				MailGatewayForgotPasswordTextResource.GetText(languageID, 3),
				MailGatewayForgotPasswordTextResource.GetText(languageID, 4),
				MailGatewayForgotPasswordTextResource.GetText(languageID, 4));
		}

		#endregion
	}
}
