/*
 * Supplies the localized texts for the combined spam score filter. Plain IDs 0 to 10 are looked up
 * through TextResource in one section, with the matching English string from the TEXT array passed
 * along. The two negative composite IDs are cut out of the threshold heading text at runtime.
 * GetText calls itself for the pieces it needs, so composite and formatted texts start from the
 * same lookup the plain IDs use.
 */
using System;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
namespace PellaLor.Common.Policy.Filter.CombinedSpamScore
{
	internal static class CombinedSpamScoreFilterTextResource
	{
		/// <summary>
		/// Section name passed to every TextResource.GetText lookup in this class.
		/// </summary>
		private const string TEXT_SECTION = "CommonMailFilterCombinedSpamScoreFilter";
		// --- Text IDs for named texts ------
		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDDisabled = 2;
		internal const int TextIDVeryLow = 3;
		internal const int TextIDLow = 4;
		internal const int TextIDMedium = 5;
		internal const int TextIDHigh = 6;
		internal const int TextIDVeryHigh = 7;
		internal const int TextIDCustom = 8;
		internal const int TextFilterThresholdHeading = 9;
		// --- Text IDs for composite texts -------
		internal const int TextIDAboutDescription = 10;
		/// <summary>
		/// Composite IDs are negative so they never collide with TEXT indexes; -2147483648 and
		/// -2147483647 differ by one and stay distinct.
		/// </summary>
		internal const int TextIDFilterThreshold = Int32.MinValue;
		internal const int TextIDFilterThresholdDescription = 0 - Int32.MaxValue;
		/// <summary>
		/// The names the filter's administration control gives the texts above.
		/// </summary>
		internal enum TextMessageEnum
		{
			ModuleFullName = TextIDModuleFullName,
			ModuleDescription = TextIDModuleDescription,
			FilterThresholdNone = TextIDDisabled,
			FilterThresholdVeryLow = TextIDVeryLow,
			FilterThresholdLow = TextIDLow,
			FilterThresholdMedium = TextIDMedium,
			FilterThresholdHigh = TextIDHigh,
			FilterThresholdVeryHigh = TextIDVeryHigh,
			FilterThreshold = TextFilterThresholdHeading,
			FilterThresholdConfigurationIntroduction = TextIDFilterThresholdDescription,
			About = TextIDAboutDescription
		}
		// ---- Texts ---------------------------------
		private static readonly string[] TEXT = {
			"PellaLor Combined Spam Score Filter",
			"Filters e-mails based on the combined spam score.",
			"Disabled - Combined Spam Score filter is disabled, and no spam will be blocked",
			"Very low",
			"Low - the most common setting",
			"Medium",
			"High",
			"Very high",
			"Custom : Block e-mails with a spam score between |TEXTBOX| and 100",
			"|STRONG|Filter threshold|/STRONG|Set the filter threshold for when a message is considered a spam e-mail. The higher you set the threshold the more e-mails will be marked as spam:",
			"In certain cases an e-mail is considered suspicious by a filter but does not receive a high enough spam score to mark it as unwanted. However if multiple filters each marks the e-mail as suspicious then the combined spam score will often indicate that the e-mail is in fact spam. The |FILTERNAME| combines the spam score of all other filters and can block the e-mail if the combined spam score is above a defined threshold.|STRONG|Filter threshold|/STRONG|Specifies the threshold level, i.e. how \"strict\" should the filter be. Note that the higher the threshold, the more e-mails will be considered as SPAM. We suggest you choose a Low threshold, as this is the most common level.|BR|You could also choose the custom threshold level, and specify your own sensitivity setting. This is especially useful if you wish to \"fine-tune\" the threshold level. The setting must be a number between 0 and 99. The higher the number, the greater the sensitivity level.",
		};
		// ---- Method to grab text from string table ------
		internal static string GetText(int languageID, int textID)
		{
			String returnText;
			// Only the two negative composite IDs avoid TEXT. Any other ID outside 0 to 10 throws
			// IndexOutOfRangeException when TEXT[textID] is evaluated.
			switch(textID)
			{
				case TextIDFilterThreshold:
					// Formats the heading text with an empty {0} and "|" as {1}, then keeps what
					// comes before the first '|'. The text must contain one, because an IndexOf
					// result of -1 makes Substring throw.
					returnText = String.Format(GetText(languageID, TextFilterThresholdHeading), String.Empty, "|");// BOLD_TAG
					int firstBoldTag = returnText.IndexOf('|');
					returnText = returnText.Substring(0, firstBoldTag);
					break;
				case TextIDFilterThresholdDescription:
					returnText = String.Format(GetText(languageID, TextFilterThresholdHeading), String.Empty, "|");// BOLD_TAG
					int secondBoldTag = returnText.IndexOf('|');
					// Keeps what follows the first '|'; with no '|' the index is -1, so the whole
					// text is returned.
					returnText = returnText.Substring(secondBoldTag+1);
					break;
				case TextIDDisabled:
					// For language ID 1036 the Disabled label comes from CommonPhrases entry 36
					// rather than from this section.
					if(languageID==1036)
					{
						returnText = CommonPhrases.GetText(languageID, 36);
					}
					else
					{
						returnText = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
					}
					break;
				default:
					returnText = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
					// The about text gets the module name, fetched by a recursive GetText with ID
					// 0, as {0}, and HTML fragments as {1} to {3}.
					if( textID == TextIDAboutDescription )
					{
						returnText = String.Format(
							returnText,
							GetText(languageID, TextIDModuleFullName),// SOFTWARE_NAME
							"<br/><br/><b>", // BOLD_START
							"</b><br/>", // BOLD_END
							"<br/><br/>"); // LINE_BREAK
					}
					break;
			}
			return returnText;
		}
	}
}
