/*
 * Serves the "notifications" page, and only to authenticated users. Processing a request just
 * emits the default template. The base class's overridable hooks supply the page's I18 strings
 * (the datagrid set plus a mailbox prompt) and fill the content template's four numbered
 * placeholders with localized text.
 */
using System.Collections.Specialized;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Pages.Notifications.Datagrid;
using PellaLor.Enterprise.Administration.Resources.Text;

namespace PellaLor.Enterprise.Administration.Pages.Notifications
{
    /// <summary>
    /// Enterprise notifications page
    /// </summary>
    internal sealed class EnterpriseNotificationsPageHandler : EnterprisePageHandler
    {
        /// <summary>
        /// "notifications" is the page name handed to the base handler.
        /// </summary>
        internal EnterpriseNotificationsPageHandler()
            : base("notifications")
        {
        }

        /// <summary>
        /// Gets a value if the handler requires an authenticated user
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// Process the request
        /// </summary>
        /// <param name="handlerContext">Context</param>
        /// <returns>
        /// An valid http error code enumeration value
        /// </returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            // Custom html output
            EmitDefaultTemplate(handlerContext);
            // The page is built entirely from the default template, so a processed request always
            // reports OK.
            return HttpErrorCodeEnum.OK;
        }

        /// <summary>
        /// A new collection is built on every call: the datagrid strings go in first, then
        /// "ChooseMailbox".
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection nvc = new NameValueCollection();

            // Custom I18
            NotificationsDatagridTextManager.AddCustomI18(nvc, languageID);
            nvc.Add("ChooseMailbox", MailboxSearchControlTextResource.GetText(languageID, 0));

            return nvc;
        }

        /// <summary>
        /// The template may use placeholders {0} to {3} only. string.Format throws FormatException
        /// on a higher index, and any literal braces in the template must be doubled.
        /// </summary>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            return string.Format(dialogTemplate, 
                EnterpriseAdministrationNotificationTextResources.GetText(languageID, 1), //0                
                EnterpriseAdministrationNotificationTextResources.GetText(languageID, 18), // 1
                CommonPhrases.GetText(languageID, CommonPhrases.Add), //2
                EnterpriseAdministrationNotificationTextResources.GetText(languageID, 17)); // 3
        }

    }
}
