/*
 * Builds the localized text and markup for each section of the Advanced administration page. The
 * enterprise base supplies an HTML body template per section, and each override fills that
 * template's numbered placeholders with phrases from the edition's text section for the requested
 * language. Each override also returns a title and an icon CSS class. Try-methods report through
 * their result whether the edition fills that section, and the user directory section is the only
 * one answered with false. The installation platform section first widens its template with three
 * more fields. Client-side phrase keys are added to a shared collection at the end.
 */
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Exchange.Administration.Pages.Administration.Advanced;
using PellaLor.Exchange.Administration.Resources.Text;

namespace PellaLor.Exchange.Administration.Pages.Administration.Advanced
{
    internal sealed class ExchangeAdvancedPageHandler : EnterpriseAdvancedPageHandler
    {
        internal ExchangeAdvancedPageHandler()
            : base()
        {

        }

        protected override string GetPageTitle(int languageID)
        {
            return ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPageTitle);
        }

        /// <summary>
        /// All three tab names come from the same text section, so a missing language entry affects
        /// each tab the same way.
        /// </summary>
        protected override void GetTabPhrases(
            int languageID,
            out string advanced,
            out string installation,
            out string security)
        {
            advanced = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDAdvanced);
            installation = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallation);
            security = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurity);
        }

        /// <summary>
        /// Fills placeholders {0} to {4} with five labels only; the template's own markup decides
        /// where each label lands. Returns true in every case.
        /// </summary>
        protected override bool TryGetVersionDetails(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDVersionInfo);
            iconCss = "site-icon-version";

            // string.Format throws FormatException if the template uses an index above {4}; unused
            // arguments are simply ignored.
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDProductEngineVersion),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDProductCoreVersion),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusEngineVersion),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusDefinitionVersion),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDAntivirusDefinitionDate));

            return true;
        }

        protected override bool TryGetInstallationPlatform(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallationPlatform);
            iconCss = "site-icon-platform";
            // Finds the last "</div>" in the template; adding 6, its length, places the new markup
            // just after it. With no "</div>" present, nPos is -1 and the insertion index becomes
            // 5.
            int nPos = bodyTemplate.LastIndexOf("</div>", System.StringComparison.InvariantCulture);
            // Three form groups are added for server version, server name and integration status.
            // Each holds an empty div with a fixed id and a label bound to placeholders {2}, {3}
            // and {4}. The insertion must happen before string.Format so that these placeholders
            // get filled.
            bodyTemplate = bodyTemplate.Insert( nPos + 6,
                "<div class='form-group'><label for='exchangeServerVersion' class='control-label'>{2}</label><div id='exchangeServerVersion'></div></div>" +
                "<div class='form-group'><label for='exchangeServerName' class='control-label'>{3}</label><div id='exchangeServerName'></div></div>" +
                "<div class='form-group'><label for='exchangeServerIntegrationStatus' class='control-label'>{4}</label><div id='exchangeServerIntegrationStatus'></div></div>");
            // Arguments map as {0} platform name, {1} platform type, then {2}–{4} for the three
            // inserted labels. A template with its own {2} or higher would receive these same
            // texts.
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPlatformName),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPlatformType),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerVersion),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerName),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDExchangeServerIntegrationStatus));

            return true;
        }

        protected override bool TryGetProductRegistration(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDProductRegistration);
            iconCss = "site-icon-registration";

            // Six arguments, {0} to {5}; the last two are common phrases taken by number rather
            // than from the edition's section.
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyHeader),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyContact),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDCompanyEmail),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDInstallationID),
                CommonPhrases.GetText(languageID, 196),
                CommonPhrases.GetText(languageID, 0));

            return true;
        }

        /// <summary>
        /// The only Try-method here that returns false; its outputs are set to null to satisfy the
        /// out parameters.
        /// </summary>
        protected override bool TryGetUserDirectoryContent(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = null;
            iconCss = null;
            contentBody = null;
            return false;
        }

        /// <summary>
        /// Void, unlike the Try-methods, so the base always receives this section; the template
        /// takes status, restart and manual-restart texts as {0}, {1} and {2}.
        /// </summary>
        protected override void GetServiceContent(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDServiceHeading);
            iconCss = "site-icon-service";

            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDServiceStatus),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDRestartPellaLorService),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDRestartServiceManuallyDescription));
        }

        /// <summary>
        /// The template takes two labels, {0} and {1}.
        /// </summary>
        protected override void GetPerformanceContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPerformanceSettings);
            iconCss = "site-icon-performance";
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPublishPerformanceCounters),
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDKeepAdministrationModuleAlive));
        }

        /// <summary>
        /// Only {0} is supplied, so the template must use no higher index.
        /// </summary>
        protected override void GetLanguageContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDDefaultLanguage);
            iconCss = "site-icon-globe";
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDDefaultLanguageDescription));
        }

        /// <summary>
        /// {0} receives the description and {1} the clear-cache label.
        /// </summary>
        protected override void GetCacheContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDCacheSettings);
            iconCss = "site-icon-cache";
            contentBody = string.Format(bodyTemplate,
                    ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDCacheSettingsDescription),
                    ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDClearCache));
        }

        /// <summary>
        /// Returns true, so a title and message for changing the user directory type are always
        /// provided.
        /// </summary>
        protected override bool TryGetUserDirectoryTypeChangeWarning(int languageID, out string title, out string message)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDChangeUserDirectoryType);
            message = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDChangeUserDirectoryTypeWarningDescription);
            return true;
        }

        /// <summary>
        /// Supplies three titles without a template: the directory group list and the two
        /// group-membership defaults for solution and user group administration.
        /// </summary>
        protected override bool TryGetSecurityDetailsTitles(
            int languageID, 
            out string activeDirectoryGroupsTitle, 
            out string solutionAdministratorGroupsTitle, 
            out string usergroupAdministratorGroupsTitle)
        {
            activeDirectoryGroupsTitle = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDActiveDirectoryUserGroups);
            solutionAdministratorGroupsTitle = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDGroupMembershipsThatDefaultsToSolutionAdministrationSecurity);
            usergroupAdministratorGroupsTitle = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDGroupMembershipsThatDefaultsToUsergroupAdministrationSecurity);
            return true;
        }

        /// <summary>
        /// Unlike the other sections, the icon class is null; the template receives one description
        /// at {0}.
        /// </summary>
        protected override bool TryGetSecurityDetails(
            int languageID, 
            string bodyTemplate, 
            out string title, 
            out string iconCss, 
            out string contentBody)
        {
            title = ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurityHeader);
            iconCss = null;
            contentBody = string.Format(
                bodyTemplate,
                ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDSecurityDescription));

            return true;
        }

        /// <summary>
        /// NameValueCollection.Add appends to an existing key instead of replacing it. A key the
        /// base already added would therefore end up with two comma-joined values.
        /// </summary>
        protected override void InitializeProductSpecificI18(NameValueCollection i18, int languageID)
        {
            // GetMultipleEntryText is called once per key and indexed at 0 and 1. The multi-entry
            // text must hold at least two entries, success first and failure second.
            i18.Add(
                "ExchangeIntegrationSuccessfull",
                ExchangeAdministrationAdvancedTextSection.GetMultipleEntryText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDIntegrationStatusText)[0]);
            i18.Add(
                "ExchangeIntegrationFailed",
                ExchangeAdministrationAdvancedTextSection.GetMultipleEntryText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDIntegrationStatusText)[1]);
            // "Unknown" is read from the common phrase table by number, not from the edition's
            // section.
            i18.Add(
                "Unknown",
                CommonPhrases.GetText(languageID, 23));
        }
    }
}
