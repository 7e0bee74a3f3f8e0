/*
 * Serves the authenticated statistics page and prepares all of its localized text; requests
 * themselves only emit the default template. InitializeI18 builds the client-side string table
 * from form-validation and mail-direction captions plus statistics, policy and mailbox-ranking
 * phrases. PostProcessContentTemplate fills twenty-four positional placeholders in the page
 * template. The class derives from the plugin-info emitter handler and reports PolicyPlugins as
 * its plugin detail type.
 */
namespace PellaLor.Enterprise.Administration.Pages.Statistics {
    using System;
    using System.Collections.Specialized;
	using PellaLor.Common.Net.Http;
	using PellaLor.Common.Resources.Text;
	using PellaLor.Common.Web.Controls.FormValidation;
	using PellaLor.Common.Web.Controls.MailDirectionPanel;
	using PellaLor.Enterprise.Administration.Pages.Configuration.Plugins;
    using PellaLor.Enterprise.Administration.Pages.Statistics.Chart;
	using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;
	using PellaLor.Enterprise.Resources.Text;
	using DataGridMailboxesStatisticsT=PellaLor.Enterprise.Administration.Resources.Text.DataGridMailboxesStatisticsTextResources;
	using E=PellaLor.Enterprise.Administration.Resources.Text.EnterpriseStatisticsTextResources;

    internal sealed class EnterpriseStatisticsPageHandler : EnterprisePluginInfoEmitterPageHandler {

        internal EnterpriseStatisticsPageHandler()
            : base("statistics") {
        }

        public override Boolean RequiresAuthentication {
            get {
                return true;
            }
        }

        /// <summary>
        /// Every request returns OK after emitting the template; no request parameters are read
        /// here.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext) {
            this.EmitDefaultTemplate(handlerContext);
            return HttpErrorCodeEnum.OK;
        }

        /// <summary>
        /// The two text managers write into the same collection first. Because
        /// NameValueCollection.Add appends, any key they add that is also added here would end up
        /// holding comma-joined values.
        /// </summary>
        protected override NameValueCollection InitializeI18(Int32 languageID) {
            NameValueCollection result = new NameValueCollection();
            FormValidationTextManager.AddCustomI18(result, languageID,
                FormValidationFieldValidatorTypeEnum.EmailSenderFilter);
            MailDirectionPanelTextManager.AddCustomI18(result, languageID);
            result.Add("StatisticsFromDateToDate", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDDialog_Statistics));
            result.Add("TotalStatistics", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDHeader_StatisticsTotal));
            result.Add("GlobalStatistics", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDHeader_StatisticsGlobal));
            // The Number* keys receive the bare unit words from the TextIDWord_* entries; no count
            // is formatted into them here.
            result.Add("NumberYears", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Year));
            result.Add("NumberMonths", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Month));
            result.Add("NumberDays", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Day));
            result.Add("NumberHours", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Hour));
            result.Add("NumberMinutes", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Minute));
            result.Add("NumberSeconds", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Second));
            result.Add("AllPolicies", CommonPhrases.GetText(languageID, CommonPhrases.TextIDAllPolicies));
            result.Add("DefaultPolicy", CommonPhrases.GetText(languageID, CommonPhrases.TextIDDefaultPolicy));
            // The Top10* and Top* pairs give the client captions for both the ten-item view and
            // the full view of each of the three mailbox rankings, alongside the ShowTop10 and
            // ShowAll texts added below.
            result.Add("Top10ProcessingMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTop10ProcessingMailboxes));
            result.Add("TopProcessingMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTopProcessingMailboxes));
            result.Add("Top10BlockingMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTop10BlockingMailboxes));
            result.Add("TopBlockingMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTopBlockingMailboxes));
            result.Add("Top10IgnoringMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTop10IgnoringMailboxes));
            result.Add("TopIgnoringMailboxes", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDTopIgnoringMailboxes));
            result.Add("UnknownUser", DataGridMailboxesStatisticsT.GetText(languageID, DataGridMailboxesStatisticsT.TextIDUnknownUser));
            result.Add("ShowTop10", E.GetText(languageID, E.TextIDShowTop10));
            result.Add("ShowAll", E.GetText(languageID, E.TextIDShowAll));
            result.Add("Last24", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Last24));
            result.Add("LastWeek", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_LastWeek));
            result.Add("LastMonth", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_LastMonth));
            // The found-items phrase is formatted with a literal "{0}" as its first argument. The
            // result keeps a {0} for the client-side count, while the second placeholder receives
            // the lowercased mailbox word.
            result.Add("FoundNumberMailboxes", String.Format(
                CommonPhrases.GetText(languageID, CommonPhrases.TextIDFoundNumberItems),
                "{0}", CommonPhrases.GetText(languageID, CommonPhrases.TextIDMailboxes).ToLowerInvariant()));
            // Upper-casing uses the invariant culture, so the result does not depend on the
            // server's current culture.
            result.Add("SpamRatio", StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDTrending_SpamRatio).ToUpperInvariant());
            return result;
        }

        /// <summary>
        /// Overrides the emitter base's plugin detail type with PolicyPlugins; the string table
        /// above also carries the policy captions AllPolicies and DefaultPolicy.
        /// </summary>
        protected override PluginDetailsData.PluginDetailsTypeEnum PluginDetailsTypes {
            get {
                return PluginDetailsData.PluginDetailsTypeEnum.PolicyPlugins;
            }
        }

        /// <summary>
        /// Fills the template by position: argument N goes into {N}, from {0} (yesterday button)
        /// through {23} (plain Total text). Inserting, removing or reordering an argument shifts
        /// every later placeholder, and a template index of 24 or more makes String.Format throw.
        /// Several texts appear twice, once upper-cased (Total {5}, Today {6}, Last week {7},
        /// Blocked {8}) and once as is ({23}, {22}, part of {14}, {16}). {14} joins the last-week
        /// and processed texts with " / ".
        /// </summary>
        protected override String PostProcessContentTemplate(String dialogTemplate, Int32 languageID) {
            return String.Format(dialogTemplate,
                            E.GetText(languageID, E.TextIDButtonYesterday),
                            E.GetText(languageID, E.TextIDButtonMonth),
                            E.GetText(languageID, E.TextIDButtonToday),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDPanel_Day),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDPanel_Year),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDColumn_Total).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetToday).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetLastWeek).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Blocked).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetLastMonth).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetLast24).ToUpperInvariant(),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetMax),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDExportTable),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetHelpVideo),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetLastWeek) + " / " + StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Processed),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDTableGraphSpamRatio),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Blocked),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Ignored),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDTableGraphMailboxTable),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDTableGraphMailboxExport),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDTableGraphMailboxTableHelp),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDWord_Ratio),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDSetToday),
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.TextIDColumn_Total));
        }
    }
}
