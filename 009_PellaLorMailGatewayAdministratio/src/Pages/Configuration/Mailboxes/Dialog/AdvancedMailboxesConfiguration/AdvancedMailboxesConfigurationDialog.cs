/*
 * Builds the parts of the advanced mailbox configuration dialog that the enterprise dialog base
 * class asks for: a localized title, a footer with Save and Cancel buttons, and a content template
 * filled with four localized texts. The base constructor receives the dialog key. Each overridden
 * template method takes the caller's languageID, so every string is resolved in the request's
 * language. The two property overrides limit the dialog to authenticated users with the
 * LocalAdministrator right.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes.Dialog.AdvancedMailboxesConfiguration
{
    #region class AdvancedMailboxesConfigurationDialog

    /// <summary>
    /// Class implementing the AdvancedMailboxesConfigurationDialog dialog handler.
    /// </summary>
    /// <remarks>This class cannot be inherited.</remarks>
    /// <seealso cref="PellaLor.Enterprise.Administration.Dialogs.EnterpriseDialogHandler"/>
    public sealed class AdvancedMailboxesConfigurationDialog
        :
            EnterpriseDialogHandler
    {
        #region class constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedMailboxesConfigurationDialog"/> class.
        /// </summary>
        public AdvancedMailboxesConfigurationDialog()
            :
            base("advancedmailboxesconfiguration")
        {
        }

        #endregion

        #region class protected methods

        /// <summary>
        /// Returns fixed footer markup with the button labels looked up for languageID. Cancel
        /// carries data-dismiss='modal', so it closes the dialog on the client by itself; Save has
        /// no such attribute and is distinguished only by its site-btn-save class.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID)
        {
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>" +
                    "<div class='pull-right text-right'>" +
                    "<button type='button' class='btn btn-primary site-btn-save'>" + PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Save) + "</button>" +
                    "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>" + PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel) + "</button>" +
                    "</div>" +
                    "</div>";
        }

        /// <summary>
        /// Uses common phrase 175, the same phrase that fills placeholder {0} of the content, so
        /// the title and that placeholder always show the same text.
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID)
        {
            return PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, 175);
        }

        /// <summary>
        /// Fills placeholders {0} to {3} in argument order: common phrase 175, then mailbox texts
        /// 13, 14 and 11. String.Format throws FormatException if the template uses an index above
        /// 3 or contains a single brace, so literal braces in the template must be doubled.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(
                dialogTemplate,
                PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, 175),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMailboxesTextResources.GetText(languageID, 13),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMailboxesTextResources.GetText(languageID, 14),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMailboxesTextResources.GetText(languageID, 11)
                );
        }

        #endregion

        #region class properties

        /// <summary>
        /// Gets the value idicating if the user has to be authenticated to display this dialog.
        /// <remarks>If this property returns true the dialog cannot be displayed on the general login page.</remarks>
        /// </summary>
        /// <value><c>true</c> if user authentication is required, otherwise <c>false</c>.</value>
        public override bool RequiresAuthentication
        {
            // Always true, so the dialog is never served to a session that has not signed in.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the required security type for this dialog. If this value is <see cref="SecurityTypeEnum.Default"/>,
        /// no specific security right is required.
        /// </summary>
        /// <value>The required security type for this dialog.</value>
        public override SecurityTypeEnum RequiredSecurityType
        {
            // Demands the LocalAdministrator right instead of Default.
            get { return SecurityTypeEnum.LocalAdministrator; }
        }

        #endregion
    }

    #endregion
}
