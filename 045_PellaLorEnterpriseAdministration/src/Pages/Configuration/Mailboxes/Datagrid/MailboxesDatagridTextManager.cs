/*
 * Adds the mailboxes datagrid's localized column captions, configure label and found-count message
 * to a shared text collection, each key prefixed dgmailboxes_.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Datagrid
{
    public static class MailboxesDatagridTextManager
    {
        public static void AddCustomI18(NameValueCollection i18, int languageID)
        {
            i18.Add("dgmailboxes_username", CommonPhrases.GetText(languageID, CommonPhrases.USERNAME));
            i18.Add("dgmailboxes_fullname", DataGridMailboxesTextResources.GetText(languageID, 2));
            i18.Add("dgmailboxes_emailaddresses", DataGridMailboxesTextResources.GetText(languageID, 1));
            i18.Add("dgmailboxes_configure", CommonPhrases.GetText(languageID, 70));
            // The count template gets a literal "{0}" as its first argument, so that placeholder
            // is kept for the count to be filled in later, while its second placeholder receives
            // the lowercased mailboxes word.
            i18.Add("dgmailboxes_foundnumbermailboxes", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.TextIDFoundNumberItems), "{0}", CommonPhrases.GetText(languageID, CommonPhrases.TextIDMailboxes).ToLowerInvariant()));
        }
    }
}
