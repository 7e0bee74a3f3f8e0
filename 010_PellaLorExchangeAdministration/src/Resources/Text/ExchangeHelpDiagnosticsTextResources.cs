/*
 * Provides the localized texts for the Exchange diagnostics help page, including the
 * send-test-spam dialog and the Exchange update information. GetText looks each ID up in the
 * "ExchangeAdministrationDiagnostics" section with the TEXT entry as built-in text. It then
 * formats three IDs, one of them by calling itself for a heading. GetMultipleText runs GetText and
 * splits the result on semicolons, which suits the semicolon-separated column headers of
 * TextIDExchangeVersionInfoHeaders.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// Summary description for ExchangeHelpDiagnosticsTextResources.
	/// </summary>
    internal sealed class ExchangeHelpDiagnosticsTextResources : IExchangeTextSection
	{
		#region Text section
		private const string TEXT_SECTION = "ExchangeAdministrationDiagnostics";
		#endregion

		#region Text IDs
		/// <summary>
		/// IDs 0..18 are consecutive and index TEXT; a new ID takes 19 and its string goes at the
		/// end of TEXT.
		/// </summary>
		internal const int TextIDSendTestSpam = 0;
		internal const int TextIDChooseExistingUser = 1;
		internal const int TextIDSendTestSpamEmail = 2;
		internal const int TextIDSendTestSpamDescription = 3;
		internal const int TextIDPleaseChooseAValidMailbox = 4;
		internal const int TextIDSendTestSpamNotFilterEnabled = 5;
		internal const int TextIDTestSPAMEmailSentToEmailAddress = 6;
		internal const int TextIDExchangeDiagnostics = 7;
		internal const int TextIDMicrosoftExchangeVersionUpdateInfo = 8;
		internal const int TextIDVersionInformation = 9;
		internal const int TextIDExchangeVersionInfoHeaders = 10;
		internal const int TextIDRecommendedActions = 11;
		internal const int TextIDStepNumberOfNumber = 12;
		internal const int TextIDReleaseHistory = 13;
		internal const int TextIDNoActionsRequired = 14;
		internal const int TextIDDownloadAndInstallTheFollowingUpdate = 15;
		internal const int TextIDRequiresManualDownloadAndInstallation = 16;
		internal const int TextIDCanBeUpdatedUsingMicrosoftUpdate = 17;
		internal const int TextIDRecommendedActionsDescription = 18;
		#endregion

		#region Methods

		#region internal static string GetText(int languageID, int textID)
		/// <summary>
		/// Gets the specified text based on language ID.
		/// </summary>
		/// <param name="languageID">The requested langauge ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>A text according to the specified language.</returns>
		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] throws IndexOutOfRangeException for any ID outside 0..18 before the
			// lookup runs.
			string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			if (textID == TextIDSendTestSpamDescription)
			{
				// Two arguments in marker order. A double break fills |BR|, and |PARTNERNAME| gets
				// the partner phrase with index 0 from CommonPartnerPhrases, for the configured
				// partner and the requested language, wrapped in double quotes.
				text = String.Format(text, "<br/><br/>", "\"" + CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0) + "\"");
			}
			else if (textID == TextIDSendTestSpamNotFilterEnabled)
			{
				text = String.Format(text, "<br/><br/>");
			}
			else if (textID == TextIDMicrosoftExchangeVersionUpdateInfo)
			{
				// Prepends an <h5> heading built from a recursive call for
				// TextIDExchangeDiagnostics; that ID has no branch here, so the recursion stops
				// after one level. The arguments "{0}" and "{1}" put those placeholders back at
				// the link start and end, so the result can be passed to String.Format once more.
				text = "<h5>" + GetText(languageID, TextIDExchangeDiagnostics) + "</h5>"
					+ String.Format(text, "<br/>", "{0}", "{1}");
			}

			return text;
		}
		#endregion

		#region internal static string[] GetMultipleText(int languageID, int textID)
		/// <summary>
		/// Returns GetText's result split on ';', with empty pieces removed and every piece
		/// trimmed. For example, TextIDExchangeVersionInfoHeaders gives six headers, "Name" through
		/// "Update type". A text with no ';' comes back as a one-element array, and an empty text
		/// as an empty array.
		/// </summary>
		internal static string[] GetMultipleText(int languageID, int textID)
		{
			string text = GetText(languageID, textID);
			string[] result = text.Split(new char[] { ';' },
										 StringSplitOptions.RemoveEmptyEntries);

			// Trimming happens after splitting, so a piece of only spaces, as in "A; ;B", survives
			// as an empty string.
			for (int i = 0, iLength = result.Length; i < iLength; i++)
			{
				result[i] = result[i].Trim();
			}

			return result;
		}
		#endregion

		#endregion

		#region Constructors

		#region public ExchangeHelpDiagnosticsTextResources()
		/// <summary>
		/// There is no instance state; the constructor only lets an instance exist, for example as
		/// an IExchangeTextSection.
		/// </summary>
		public ExchangeHelpDiagnosticsTextResources()
		{
		}
		#endregion

		#endregion

		#region Private static constants
		/// <summary>
		/// English texts in ID order, 19 entries for IDs 0..18.
		/// </summary>
		private static readonly string[] TEXT = {
													"Send test SPAM", //TextIDSendTestSpam
													"Choose existing user", //TextIDChooseExistingUser
													"Send test spam e-mail", //TextIDSendTestSpamEmail
													"You can test the integration by sending a test spam mail to a filter enabled mailbox.|BR|If the integration is successfull, the test spam mail will be blocked per the user's policy settings (default settings dictate that the e-mail is moved to a |PARTNERNAME| folder in the user's mailbox).", //TextIDSendTestSpamDescription
													"Please choose a valid mailbox", //TextIDPleaseChooseAValidMailbox
													"The chosen mailbox is not marked for spam filtering|BR|Send test spam e-mail anyway?", //TextIDSendTestSpamNotFilterEnabled
													"Test SPAM e-mail sent to |EMAILADDRESS|", //TextIDTestSPAMEmailSentToEmailAddress
													"Exchange diagnostics", //TextIDExchangeDiagnostics
                                                    "An update for your Exchange installation exists|BR||LINK|Click here for detailed information|/LINK|", //TextIDMicrosoftExchangeVersionUpdateInfo
													"Version information", //TextIDVersionInformation
													"Name;Version;Release date;Read more;Download;Update type", //TextIDExchangeVersionInfoHeaders
													"Recommended actions", //TextIDRecommendedActions
													"Step |NUMBER| of |NUMBER|", //TextIDStepNumberOfNumber
													"Release history", //TextIDReleaseHistory
													"No actions required - your Exchange server is already up-to-date", //TextIDNoActionsRequired
													"Download and install the following update", //TextIDDownloadAndInstallTheFollowingUpdate
													"Requires manual download and installation", //TextIDRequiresManualDownloadAndInstallation
													"Can be updated using Microsoft Update", //TextIDCanBeUpdatedUsingMicrosoftUpdate
													"The above mentioned Exchange server are missing one or more updates. It is strongly recommended to make sure the system is fully updated in order to maintain the highest level of security and service availability. Below are listed the recommended actions needed to ensure a fully updated system.", //TextIDRecommendedActionsDescription
		};
		#endregion
	}
}
