/*
 * Builds the administrator-only diagnostics page and the localized text it uses. The request
 * callback only emits the default template. InitializeI18 fills a name/value collection from
 * shared resources and from phrases that derived product classes supply through the abstract
 * getters. The diagnostics tab entry is added only when the subclass provides one, and
 * InitializeProductSpecificI18 runs last. PostProcessContentTemplate fills the page template's
 * four positional placeholders, and the fourth becomes empty when no diagnostics panel is offered.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using PellaLor.Common;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Plugins.PluginServices.MicrosoftUpdateMonitor.Web;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;

namespace PellaLor.Enterprise.Administration.Pages.Help.Diagnostics
{
    /// <summary>
    /// A concrete product page must implement every abstract text getter, because both
    /// InitializeI18 and PostProcessContentTemplate call them on each use.
    /// </summary>
    public abstract class EnterpriseDiagnosticsPageHandler : EnterprisePageHandler
    {
        protected EnterpriseDiagnosticsPageHandler() : base("diagnostics")
        {

        }

        /// <summary>
        /// Together with RequiresAuthentication, this admits only signed-in users with the
        /// Administrator security type.
        /// </summary>
        public override SecurityTypeEnum RequiredSecurityType => SecurityTypeEnum.Administrator;

        public override bool RequiresAuthentication => true;

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
		    EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            var i18 = new NameValueCollection();
            // The update monitor's own entries go in first, so later Add calls with the same key
            // would append a comma-joined value rather than replace it.
            MicrosoftUpdateEntryTextManager.AddCustomI18(i18, languageID);
            i18.Add("DiagnosticsTabSendTestSpam", GetSendTestSpamEmailTabText(languageID));
            i18.Add("DiagnosticsTabMicrosoftUpdate", GetMicrosoftUpdateTabText(languageID));
            // "{0}" is passed as the first format argument, so the placeholder survives for the
            // client to fill with the count; for example, "Found {0} {1}" becomes "Found {0}
            // mailboxes".
            i18.Add("FoundNumberMailboxes", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.TextIDFoundNumberItems), "{0}", CommonPhrases.GetText(languageID, CommonPhrases.TextIDMailboxes).ToLowerInvariant()));
            i18.Add("MicrosoftUpdateNoUpdateEntriesPresent", WindowsUpdateMonitorServiceTextResource.GetText(languageID, 12));
            i18.Add("MicrosoftUpdateDiagnosticsHeader", WindowsUpdateMonitorServiceTextResource.GetText(languageID, 14));

            i18.Add("TestSpamEmailSendMessage", GetTestSpamEmailSendMessage(languageID));
            i18.Add("TestSpamEmailSendTitle", GetTestSpamEmailSendTitle(languageID));
            i18.Add("TestSpamEmailNotFilterEnabled", GetTestSpamEmailNotFilterEnabled(languageID));
            i18.Add("ChooseMailbox", MailboxSearchControlTextResource.GetText(languageID, 0));
            // The key exists only when the subclass returns true, so client code reading this
            // collection has to cope with its absence.
            if (TryGetExchangeDiagnosticsTabText(languageID, out var exchangeDiagnostics))
            {
                i18.Add("DiagnosticsTabExchangeDiagnostics", exchangeDiagnostics);
            }

            // Runs after all the shared entries. Because NameValueCollection.Add appends to an
            // existing key, a product hook cannot replace a base entry this way.
            InitializeProductSpecificI18(i18, languageID);

            return i18;
        }

        /// <summary>
        /// Empty by default; an override adds product-only entries to the same collection that is
        /// then returned.
        /// </summary>
        protected virtual void InitializeProductSpecificI18(NameValueCollection i18, int languageID)
        {
        }

        protected abstract string GetPageHeader(int languageID);

        protected abstract string GetSendTestSpamMailDescription(int languageID);

        protected abstract string GetChooseExistingUser(int languageID);

        protected abstract string GetSendTestSpamEmail(int languageID);

        protected abstract string GetTestSpamEmailSendMessage(int languageID);

        protected abstract string GetTestSpamEmailSendTitle(int languageID);

        protected abstract string GetTestSpamEmailNotFilterEnabled(int languageID);

        protected abstract string GetSendTestSpamEmailTabText(int languageID);

        private static string GetMicrosoftUpdateTabText(int languageID)
        {
            return WindowsUpdateMonitorServiceTextResource.GetText(languageID, 11);
        }

        protected abstract bool TryGetExchangeDiagnosticsTabText(int languageID, out string phrase);

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Arguments map in order to {0} through {3}. A template that uses a higher index
            // throws FormatException, and literal braces in the template must be doubled.
            return string.Format(dialogTemplate,
                GetSendTestSpamMailDescription(languageID),
                GetChooseExistingUser(languageID),
                GetSendTestSpamEmail(languageID),
                TryGetExchangeDiagnosticsPanel(languageID, out var content) ? content : "");
        }

        /// <summary>
        /// Returning false leaves placeholder {3} as an empty string, so the page renders without
        /// that panel.
        /// </summary>
        protected abstract bool TryGetExchangeDiagnosticsPanel(int languageID, out string content);
    }
}
