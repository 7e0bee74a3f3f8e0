/*
 * Provides the diagnostics help texts for sending a test spam message, looked up per language
 * through TextResource with the TEXT entries as defaults. GetText fills placeholders in two of the
 * texts after the lookup. GetMultipleText builds on GetText, splitting a semicolon-separated text
 * into trimmed parts.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	/// <summary>Guides the user on using the system, trouble shooting, etc.</summary>
	internal sealed class MailGatewayHelpDiagnosticsTextResources : IMailGatewayTextSection
	{
        private const string TEXT_SECTION = "MailGatewayAdministrationDiagnostics";

        internal const int TextIDSendTestSpam = 0;
        internal const int TextIDChooseExistingUser = 1;
        internal const int TextIDSendTestSpamEmail = 2;
        internal const int TextIDSendTestSpamDescription = 3;
        internal const int TextIDPleaseChooseAValidMailbox = 4;
        internal const int TextIDSendTestSpamNotFilterEnabled = 5;
        internal const int TextIDTestSPAMEmailSentToEmailAddress = 6;

		/// <summary>
		/// Entry order must match the TextID constants, because the ID is used directly as the
		/// index.
		/// </summary>
		private static readonly string[] TEXT = new string[] { "Send test SPAM",
            "Choose existing user",
            "Send test spam e-mail",
            @"You can test the integration by sending a test spam mail to a filter enabled mailbox.|BR|If the integration is successfull, the test spam mail will be blocked per the user's policy settings (default settings dictate that the e-mail is moved to a |PARTNERNAME| folder in the user's mailbox).",
            "Please choose a valid mailbox",
            @"The chosen mailbox is not marked for spam filtering|BR|Send test spam e-mail anyway?",
            "Test SPAM e-mail sent to |EMAILADDRESS|"};

        internal static string GetText(int languageID, int textID)
        {
            // The default is read from TEXT before the lookup, so an ID outside 0–6 throws
            // IndexOutOfRangeException.
            String ret = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            switch (textID)
            {
                // Argument {0} becomes a double line break, and {1} becomes the configured
                // partner's common phrase with ID 0, wrapped in double quotes.
                case TextIDSendTestSpamDescription: ret = String.Format(ret, "<br/><br/>", "\"" + CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 0) + "\""); break;
                case TextIDSendTestSpamNotFilterEnabled: ret = String.Format(ret, "<br/><br/>"); break;
            }

            return ret;
        }

        internal static string[] GetMultipleText(int languageID, int textID)
        {
            String text = GetText(languageID, textID);
            // Empty pieces are dropped before trimming, not after. So "a; ;b" yields "a", "" and
            // "b": the space-only piece survives the split and is then trimmed to empty.
            String[] ret = text.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i != ret.Length; i++)
            {
                ret[i] = ret[i].Trim();
            }

            return ret;
        }
	}
}
