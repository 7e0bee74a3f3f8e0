/*
 * Adds user-type labels from one multi-entry text resource to a text collection, under keys
 * usertype_0 to usertype_14.
 */
using System.Collections.Specialized;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.Datagrid
{
    public static class UserTypeTextManager
    {
        public static void AddCustomI18(NameValueCollection i18, int languageID)
        {
            const byte entryCount = 14;

            // The bound is inclusive, so entries 0 to 14 are read. Empty entries are skipped,
            // which can leave gaps in the key numbers.
            for (byte entryID = 0; entryID <= entryCount; entryID++)
            {
                var i18Value = EnterpriseConfigureUsergroupTextResources.GetMultipleEntryText(53, entryID, languageID);
                if (!string.IsNullOrEmpty(i18Value))
                {
                    i18.Add("usertype_" + entryID, i18Value);
                }
            }
        }
    }
}
