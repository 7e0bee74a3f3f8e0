/*
 * Supplies the Exchange-specific text and markup for the help diagnostics page by overriding hooks
 * of the enterprise diagnostics handler. Most overrides look up one localized string by language
 * ID. The panel override builds an HTML fragment whose labels come from the same version-info
 * header array that the i18 override publishes under fixed keys. Each of those two overrides
 * fetches that array itself and reads it through the shared header index constants, so the
 * constants must match the order of the resource entries.
 */
using System;
using System.Collections.Specialized;
using PellaLor.Exchange.Administration.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Pages.Help.Diagnostics
{
    internal sealed class ExchangeDiagnosticsPageHandler : PellaLor.Enterprise.Administration.Pages.Help.Diagnostics.EnterpriseDiagnosticsPageHandler
    {
        /// <summary>
        /// Positions within the string array returned for TextIDExchangeVersionInfoHeaders; the
        /// array must hold at least six entries, or indexing with the larger constants throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const Int32 HEADER_NAME = 0;

        private const Int32 HEADER_VERSION = 1;

        private const Int32 HEADER_RELEASE_DATE = 2;

        /// <summary>
        /// The read-more, download and update-type headers are used only by the i18 override, not
        /// in the panel markup.
        /// </summary>
        private const Int32 HEADER_READ_MORE = 3;

        /// <summary>
        /// Download sits at index 4 and update type at 5, while the i18 override adds them in the
        /// opposite order; only the index decides which text a key gets, not the order of the Add
        /// calls.
        /// </summary>
        private const Int32 HEADER_DOWNLOAD = 4;

        private const Int32 HEADER_UPDATE_TYPE = 5;

        internal ExchangeDiagnosticsPageHandler()
        {
        }

        protected override String GetSendTestSpamEmailTabText(Int32 languageID)
        {
            return ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpam);
        }

        protected override String GetSendTestSpamMailDescription(Int32 languageID)
        {
            return ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamDescription);
        }

        protected override String GetChooseExistingUser(Int32 languageID)
        {
            return ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDChooseExistingUser);
        }

        protected override String GetSendTestSpamEmail(Int32 languageID)
        {
            return ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamEmail);
        }

        protected override string GetTestSpamEmailSendMessage(int languageID)
        {
            return PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDTestSPAMEmailSentToEmailAddress);
        }

        /// <summary>
        /// Reuses the TextIDSendTestSpam entry, so the title shown after sending reads the same as
        /// the send-test-spam tab label.
        /// </summary>
        protected override string GetTestSpamEmailSendTitle(int languageID)
        {
            return PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpam);
        }

        protected override String GetTestSpamEmailNotFilterEnabled(Int32 languageID)
        {
            return ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDSendTestSpamNotFilterEnabled);
        }

        /// <summary>
        /// Taken from the menu definition resources rather than the diagnostics ones, so the page
        /// header matches the Diagnostics menu entry text.
        /// </summary>
        protected override String GetPageHeader(Int32 languageID)
        {
            return ExchangeMenuDefinitionTextResources.GetTextStatic(languageID, ExchangeMenuDefinitionTextResources.TextIDDiagnostics);
        }

        /// <summary>
        /// Always sets the phrase and returns true, so this handler always offers the Exchange
        /// diagnostics tab.
        /// </summary>
        protected override Boolean TryGetExchangeDiagnosticsTabText(Int32 languageID, out String phrase)
        {
            phrase = ExchangeHelpDiagnosticsTextResources.GetText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDExchangeDiagnostics);

            return true;
        }

        /// <summary>
        /// Always returns true after filling content; the base class receives finished HTML rather
        /// than data.
        /// </summary>
        protected override Boolean TryGetExchangeDiagnosticsPanel(Int32 languageID, out String content)
        {
            // Indexes 0 to 2 of this array label the platform name, version and release date
            // fields.
            String[] headerTexts = ExchangeHelpDiagnosticsTextResources.GetMultipleText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDExchangeVersionInfoHeaders);

            // The format string uses single quotes and no literal braces; any brace added to the
            // markup must be doubled or String.Format throws FormatException. The value divs with
            // ids platformTypeName, platformVersion and platformReleaseDate, the hidden
            // recommended-actions panel and the release-history panel are emitted empty; this
            // method supplies only the labels and titles for {0} to {5}, in that order.
            content = String.Format(
                "<div class='col-xs-12 col-md-6'><div><div class='site-panel-outer-site-panel-full-width'><div class='site-content-panel site-panel-inner site-full-width-block'><div class='row site-panel-header'><div class='site-panel-title site-panel-title-no-icon'>{0}</div></div><div class='site-panel-data-panel row'><div class='form-group'><label for='platformTypeName' class='control-label'>{1}</label><div id='platformTypeName'></div></div><div class='form-group'><label for='platformVersion' class='control-label'>{2}</label><div id='platformVersion'></div></div><div class='form-group'><label for='platformReleaseDate' class='control-label'>{3}</label><div id='platformReleaseDate'></div></div></div></div></div><div class='site-panel-outer-site-panel-full-width'><div class='site-content-panel site-panel-inner site-full-width-block'><div class='row site-panel-header'><div class='site-panel-title site-panel-title-no-icon'>{4}</div></div><div class='site-panel-data-panel row'><p id='exchangeDiagnosticsRecommendedActionsDescription'></p><div class='diagnostics-exchange-recommended-actions-panel hidden'></div></div></div></div></div></div><div class='col-xs-12 col-md-6'><div class='site-panel-outer-site-panel-full-width'><div class='site-content-panel site-panel-inner site-full-width-block'><div class='row site-panel-header'><div class='site-panel-title site-panel-title-no-icon'>{5}</div></div><div class='site-panel-data-panel row'><div class='diagnostics-exchange-release-history-panel'></div></div></div></div></div>",
                    ExchangeAdministrationAdvancedTextSection.GetText(languageID, ExchangeAdministrationAdvancedTextSection.TextIDPlatformType),
                    headerTexts[ExchangeDiagnosticsPageHandler.HEADER_NAME],
                    headerTexts[ExchangeDiagnosticsPageHandler.HEADER_VERSION],
                    headerTexts[ExchangeDiagnosticsPageHandler.HEADER_RELEASE_DATE],
                    PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDRecommendedActions),
                    PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDReleaseHistory));

            return true;
        }

        /// <summary>
        /// Publishes column headers and status phrases under fixed keys in the i18 collection.
        /// NameValueCollection.Add appends rather than replaces, so a key that already exists ends
        /// up holding both values joined by a comma.
        /// </summary>
        protected override void InitializeProductSpecificI18(NameValueCollection i18, Int32 languageID)
        {
            // Fetched again here rather than shared with the panel override; this override reads
            // all six entries, indexes 0 to 5.
            String[] headerTexts = ExchangeHelpDiagnosticsTextResources.GetMultipleText(languageID, ExchangeHelpDiagnosticsTextResources.TextIDExchangeVersionInfoHeaders);

            i18.Add("Name", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_NAME]);
            i18.Add("Version", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_VERSION]);
            i18.Add("ReleaseDate", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_RELEASE_DATE]);
            i18.Add("ReadMore", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_READ_MORE]);
            i18.Add("UpdateType", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_UPDATE_TYPE]);
            i18.Add("Download", headerTexts[ExchangeDiagnosticsPageHandler.HEADER_DOWNLOAD]);
            // Each remaining entry maps one single-value text resource to its key, covering the
            // update-type wording, step numbering and recommended-actions messages.
            i18.Add("RequiresManualDownloadAndInstallation", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDRequiresManualDownloadAndInstallation));
            i18.Add("CanBeUpdatedUsingMicrosoftUpdate", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDCanBeUpdatedUsingMicrosoftUpdate));
            i18.Add("StepNumberOfNumber", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDStepNumberOfNumber));
            i18.Add("DownloadAndInstallTheFollowingUpdate", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDDownloadAndInstallTheFollowingUpdate));
            i18.Add("ExchangeRecommendedActionsDescription", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDRecommendedActionsDescription));
            i18.Add("ExchangeNoRecommendedActions", PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.GetText(languageID, PellaLor.Exchange.Administration.Resources.Text.ExchangeHelpDiagnosticsTextResources.TextIDNoActionsRequired));
        }
    }
}
