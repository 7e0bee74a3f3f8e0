/*
 * Supplies the merge-multiple-mailboxes dialog to the enterprise dialog base class as a stepped
 * dialog. The footer holds Back, Next and Cancel buttons. The title and the four content
 * placeholders come from the merge text section, and a set of named texts is handed over through
 * InitializeI18. All text is resolved for the caller's languageID on each call, and only
 * authenticated local administrators may open the dialog.
 */
using System;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes.Dialog.MergeMultipleMailboxes
{
    #region class MergeMultipleMailboxesDialog

    /// <summary>
    /// Class implementing the MergeMultipleMailboxesDialog dialog handler.
    /// </summary>
    /// <remarks>This class cannot be inherited.</remarks>
    /// <seealso cref="PellaLor.Enterprise.Administration.Dialogs.EnterpriseDialogHandler"/>
    public sealed class MergeMultipleMailboxesDialog
        :
            EnterpriseDialogHandler
    {
        #region class constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MergeMultipleMailboxesDialog"/> class.
        /// </summary>
        public MergeMultipleMailboxesDialog()
            :
            base("mergemultiplemailboxes")
        {
        }

        #endregion

        #region class protected methods

        /// <summary>
        /// The button labelled Next carries the site-btn-save class, while Back starts with the
        /// disabled class. Cancel closes the modal on the client through data-dismiss.
        /// </summary>
        protected override string InitializeFooterTemplate(int languageID)
        {
            return "<div class='modal-footer site_modal_dialog_footer_bothsides_buttons'>" +
                    "<div class='pull-right text-right'>" +
                    "<button type='button' class='btn btn-default site-btn-back disabled'>"+PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.PHRASE_ID_BACK) + "</button>" +
                    "<button type='button' class='btn btn-default site-btn-save'>"+PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.PHRASE_ID_NEXT) + "</button>" +
                    "<button type='button' class='btn btn-default site-btn-cancel site-btn-margin-left' data-dismiss='modal'>"+PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.Cancel) + "</button>" +
                    "</div>" +
                    "</div>";
        }

        /// <summary>
        /// Builds a fresh collection on every call, so entries never carry over between languages.
        /// NameValueCollection.Add on an existing key joins the values with a comma instead of
        /// replacing them, so the keys must stay distinct.
        /// </summary>
        protected override System.Collections.Specialized.NameValueCollection InitializeI18(int languageID)
        {
            System.Collections.Specialized.NameValueCollection i18Collection = new System.Collections.Specialized.NameValueCollection();

            // Merge uses entry 1 of the merge text section. Next uses the same common phrase as
            // the footer's Next button, so both show the same word.
            i18Collection.Add("Merge", PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 1));
            i18Collection.Add("Next", PellaLor.Common.Resources.Text.CommonPhrases.GetText(languageID, PellaLor.Common.Resources.Text.CommonPhrases.PHRASE_ID_NEXT));
            i18Collection.Add("NotEnoughMailboxesSelected", "Not enough mailboxes selected, please select at least 2 mailboxes.");
            i18Collection.Add("NoMailboxSelected", "No mailbox selected, please select 1 mailbox.");

            return i18Collection;
        }

        /// <summary>
        /// Entry 0 of the merge text section is the title; entry 1 is the Merge text and entries 2
        /// to 5 fill the content.
        /// </summary>
        protected override string InitializeTitleTemplate(int languageID)
        {
            return PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 0);
        }

        /// <summary>
        /// Maps merge section entries 2 to 5 onto placeholders {0} to {3}; an index above 3 in the
        /// template makes String.Format throw.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return String.Format(
                dialogTemplate,
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 2),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 3),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 4),
                PellaLor.MailGateway.Administration.Resources.Text.MailGatewayMergeMultipleMailboxesTextSection.GetText(languageID, 5));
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
            // Always true, so the dialog is refused to sessions that have not signed in.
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
