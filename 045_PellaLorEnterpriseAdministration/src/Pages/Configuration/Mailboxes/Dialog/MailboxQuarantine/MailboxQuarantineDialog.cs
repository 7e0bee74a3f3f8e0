/*
 * Supplies the mailbox quarantine dialog, which requires authentication: a footer with a single
 * close button, the quarantine page control's texts as the client text collection, and the
 * quarantine caption as the title.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web.Plugins.PageControl.Quarantine;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Datagrid;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.Dialogs;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Dialog.MailboxQuarantine
{
    public sealed class MailboxQuarantineDialog : EnterpriseDialogHandler
    {
        public MailboxQuarantineDialog()
            : base("mailboxquarantine")
        { }

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        protected override string InitializeFooterTemplate(int languageID)
        {
            return "<div class='modal-footer'><button type='button' class='btn btn-primary site-btn-close' data-dismiss='modal'>" +
                   CommonPhrases.GetText(languageID, CommonPhrases.Close) +
                   "</button></div>";
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection i18 = new NameValueCollection();
            // Every text comes from the quarantine page control's manager, so this dialog adds no
            // keys of its own.
            QuarantinePageControlTextManager.AddCustomI18(i18, languageID);
            return i18;
        }

        protected override string InitializeTitleTemplate(int languageID)
        {
            return EnterpriseMailboxesTextResources.GetText(languageID, 37);
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The content template is returned unchanged, so it must not depend on placeholders
            // being filled here.
            return dialogTemplate;
        }
    }
}
