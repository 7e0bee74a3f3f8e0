/*
 * Fills a caller-supplied name/value collection with localized strings for the notifications
 * datagrid. Each string is keyed by a "dgnotifications_" name and fetched from one of several text
 * resource classes by language ID and a numeric text index. The notifications page handler calls
 * this while building its I18 collection, then adds its own entries to the same collection.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Notifications.Datagrid
{
    /// <summary>
    /// Manages the text resources required to instantiate and use the notifications datagrid in JavaScript
    /// </summary>
    public class NotificationsDatagridTextManager
    {
        /// <summary>
        /// Adds the custom I18.
        /// </summary>
        /// <param name="i18">The i18.</param>
        /// <param name="languageID">The language ID.</param>
        public static void AddCustomI18(NameValueCollection i18, int languageID)
        {
            // The email column label comes from the mailbox search control's resource, not from
            // the notification resource used by most of the keys below.
            i18.Add("dgnotifications_EmailAddress", MailboxSearchControlTextResource.GetText(languageID, 3));
            // Each notification type contributes a title and a description key.
            // NameValueCollection.Add appends rather than replaces, so calling this method twice
            // on one collection would leave each key holding two comma-joined values.
            i18.Add("dgnotifications_DailyStatisticsTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 4));
            i18.Add("dgnotifications_DailyStatisticsDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 10));

            i18.Add("dgnotifications_WeeklyStatisticsTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 5));
            i18.Add("dgnotifications_WeeklyStatisticsDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 11));
            
            i18.Add("dgnotifications_MonthlyStatisticsTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 6));
            i18.Add("dgnotifications_MonthlyStatisticsDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 12));
            
            i18.Add("dgnotifications_UpdateAvailableTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 7));
            i18.Add("dgnotifications_UpdateAvailableDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 13));

            i18.Add("dgnotifications_ImportantInfoTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 8));
            i18.Add("dgnotifications_ImportantInfoDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 14));

            i18.Add("dgnotifications_LatestNewsTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 9));
            i18.Add("dgnotifications_LatestNewsDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 15));

            // The usergroup title is a common phrase, while its description still comes from the
            // notification resource.
            i18.Add("dgnotifications_UsergroupTitle", CommonPhrases.GetText(languageID, 62));
            i18.Add("dgnotifications_UsergroupDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 21));

            i18.Add("dgnotifications_QuarantineCountTitle", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 23));
            i18.Add("dgnotifications_QuarantineCountDescription", EnterpriseAdministrationNotificationTextResources.GetText(languageID, 22));

            // Delete is looked up through a named CommonPhrases constant instead of a bare index.
            i18.Add("dgnotifications_Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
            // The label for the all-usergroups choice is borrowed from the usergroup selector's
            // resource.
            i18.Add("dgnotifications_AllUsergroups", EnterpriseUsergroupSelectorTextResources.GetText(languageID, 1));
        }
    }
}
