/*
 * Supplies the localized strings for the usergroup data checker service, taking them from the
 * shared text resource by language and index, with the built-in English text as fallback.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
	internal sealed class UsergroupDataCheckerTextSection : PellaLor.SMTP.Resources.Text.ISMTPTextSection
	{
		private const string TEXT_SECTION="SMTPUsergroupDataCheckerTextSection";

		private static readonly string[] TEXT={
			"PellaLor Usergroup Data Checker Service",
			"Handles verification of various data for usergroups",
			"Server domains",
			"Notification addresses"};

		/// <summary>
		/// Each TextID constant is an index into TEXT, so the two must keep the same order.
		/// </summary>
		internal const int TextIDModuleFullName=0;

		internal const int TextIDModuleDescription=1;

		internal const int TextIDServerDomains=2;

		internal const int TextIDNotificationAddresses=3;

		private UsergroupDataCheckerTextSection()
		{
		}

		internal static string GetText(int languageID, int textID)
		{
			// An ID outside 0–3 throws when indexing TEXT, before the lookup runs.
			string text=PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			return text;
		}
	}
}
