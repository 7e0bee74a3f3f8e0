/*
 * Builds the configuration dialog of the inbound combined spam score filter. ModuleGuids ties the
 * dialog to that filter's GUID, and the title is the filter's full name.
 * PostProcessContentTemplate fills the template's numbered placeholders with localized texts and
 * the preset threshold values.
 */
using System;
using PellaLor.Common.Policy.Filter.Community;
using PellaLor.Common.Policy.Filter.CombinedSpamScore;
using PellaLor.Common.Policy.Filter.CombinedSpamScore.Inbound;
using PellaLor.Common.Resources.Text;
namespace PellaLor.Common.Web.Plugins.Filters.CombinedSpamScore.Web
{
	/// <summary>
	/// Handles Javascripting operations requested from the full version of the application interface.
	/// </summary>
	public sealed class CombinedSpamScoreFilterDialog<TREQUESTCONTEXT> : MailFilterConfigurationDialog<TREQUESTCONTEXT>
		where TREQUESTCONTEXT : RequestHandlerContext
	{
		// ---- Constructor -------------
		public CombinedSpamScoreFilterDialog()
			: base("combinedspamscorefilter", "combinedspamscorefilter")
		{}
		// ---- Properties --------------
		// Inherited
		public override Guid[] ModuleGuids
		{
			get { return new Guid[]{CombinedSpamScoreFilter.MODULE_GUID}; }
		}
		// ---- Methods -----------------
		protected override string InitializeTitleTemplate(int languageID)
		{
			return CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDModuleFullName);
		}
		// Inherited
		protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
		{
			// Replace tags in advanced settings
			String aboutDescription = String.Format(CommunityFilterTextResource.GetText(languageID, 14), "|");//BOLD_TAG
			int boldTag = aboutDescription.IndexOf('|');
			// Arguments fill the template by position: {0} and {1} button texts, {2} and {3}
			// heading and introduction, {4} to {9} level names, {10} to {15} thresholds, {16} and
			// {17} name and about text, {18} and {19} the split community text. Reordering one
			// shifts all later slots. The thresholds equal the Threshold_ constants of
			// CommunityFilterSettings but are literals, so changing those constants does not reach
			// the dialog.
			return String.Format(
				dialogTemplate,
				// Advanced filter settings button
				CommonPhrases.GetText(languageID, 37),
				CommonPhrases.GetText(languageID, 31),
				// Settings
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDFilterThreshold),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDFilterThresholdDescription),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDDisabled),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDVeryLow),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDLow),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDMedium),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDHigh),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDVeryHigh),
				// Threshold values: disabled, very low, low, medium, high, very high
				0u, 90u, 70u, 51u, 30u, 10u,
				// Information
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDModuleFullName),
				CombinedSpamScoreFilterTextResource.GetText(languageID, CombinedSpamScoreFilterTextResource.TextIDAboutDescription),
				aboutDescription.Substring(0, boldTag), aboutDescription.Substring(boldTag+1));
		}
	}
}
