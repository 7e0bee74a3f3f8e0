/*
 * Supplies the localized front-page texts of the administration console. Each text ID constant
 * indexes a built-in default in TEXT, and GetText passes the section name, the ID and that default
 * to TextResource, which resolves the text for the requested language. The pipe-delimited tokens
 * in the defaults, such as |SOLUTION NAME| and |BR|, get no substitution from this class.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	internal sealed class MailGatewayFrontPageTextResources : IMailGatewayTextSection
	{
		/// <summary>
		/// Section name passed with every lookup, so it ties these text IDs to their stored
		/// translations.
		/// </summary>
		private const string TEXT_SECTION = "MailGatewayFrontpage";

		// Text IDs 0-99 are reserved for texts unique for this section of the application.
		internal const int TextIDSolutionDescription = 0;
		internal const int TextIDVisitPellaLorOnline = 1;
		internal const int TextIDMicrosoftGoldPartner = 2;
		internal const int TextIDMicrosoftNETConnected = 3;
		internal const int TextIDPageTitle = 4;
		internal const int TextIDPageDescription = 5;
		internal const int TextIDDetailedStatistics = 6;
		internal const int TextIDRegisteredTo = 7;
		internal const int TextIDVisitSMGOnline = 8;

        /// <summary>
        /// Defaults are positional: entry n is the text for text ID n, so a new ID must be appended
        /// at its matching index. For example, TextIDVisitSMGOnline = 8 reads the ninth entry.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            @"|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries.|BR|If enough PellaLors report the same spam message, it is instantly removed from all PellaLors and |SOLUTION NAME| users. That means instant spam protection with no configuration or maintenance - perfect for all types of SMTP mail servers.|BR||SOLUTION NAME| is developed by PellaLor, Europe's leading anti spam company.",
            "Visit PellaLor online",
            "PellaLor is a Microsoft® Gold Certified Partner. Click here for more info",
            "|SOLUTION NAME| is Microsoft® .Net Connected certified by VeriTest®. Click here for more info",
            "Frontpage", 
            "Provides basic information about the |SOLUTION NAME| installation",
            "Detailed statistics",
            @"|BOLD|Registered to:|/BOLD|Company: |COMPANY NAME|Contact: |COMPANY CONTACT|Email: |COMPANY EMAIL|",
            "Visit PellaLor Mail Gateway online"};
        /// <summary>Please call <see cref="TextResource.GetText(int, string, int, string)"/>.</summary>
        internal static string GetText(int languageID, int textID)
        {
            // The default is read from TEXT before TextResource is reached, so an ID outside 0–8
            // throws IndexOutOfRangeException here.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
	}
}
