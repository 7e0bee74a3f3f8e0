/*
 * Returns the localized front-page texts of the "ExchangeFrontpage" section, passing the TEXT
 * entry of the same index along as the built-in English text and returning the lookup result
 * unchanged.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// Summary description for ExchangeFrontPageTextResources.
	/// </summary>
    internal sealed class ExchangeFrontPageTextResources : IExchangeTextSection
	{
		#region Text section
		/// <summary>
		/// Section name used for every lookup in this class.
		/// </summary>
		private const string TEXT_SECTION = "ExchangeFrontpage";
		#endregion

		#region Text IDs
		/// <summary>
		/// IDs 0..8 are consecutive and index TEXT, so a new ID takes 9 and its string is appended
		/// at the end of TEXT.
		/// </summary>
		internal const int TextIDSolutionDescription = 0;
		internal const int TextIDVisitPellaLorOnline = 1;
		internal const int TextIDMicrosoftGoldPartner = 2;
		internal const int TextIDMicrosoftNETConnected = 3;
		internal const int TextIDPageTitle = 4;
		internal const int TextIDPageDescription = 5;
		internal const int TextIDDetailedStatistics = 6;
		internal const int TextIDRegisteredTo = 7;
		internal const int TextIDVisitSEMOnline = 8;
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
			string text = null;

			// TEXT[textID] throws IndexOutOfRangeException for any ID outside 0..8. Unlike the
			// other text sections, no String.Format is applied here, so values such as the company
			// name or user counts are not inserted by this method.
			text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			return text;
		}
		#endregion

		#endregion

		#region Constructors

		#region public ExchangeFrontPageTextResources()
		/// <summary>
		/// There is no instance state; the constructor only lets an instance exist, for example as
		/// an IExchangeTextSection.
		/// </summary>
		public ExchangeFrontPageTextResources()
		{
		}
		#endregion

		#endregion

		#region Private static constants
		/// <summary>
		/// English texts in ID order, one entry per ID; GetText itself fills none of the |...|
		/// markers.
		/// </summary>
		private static readonly string[] TEXT = {
												   "|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries.|BR|If enough PellaLors report the same spam message, it is instantly removed from all PellaLors and |SOLUTION NAME| users. That means instant spam protection with no configuration or maintenance - perfect for all types of SMTP mail servers.|BR||SOLUTION NAME| is developed by PellaLor, Europe's leading anti spam company.", //TextIDSolutionDescription
												   "Visit PellaLor online", //TextIDVisitPellaLorOnline
												   "PellaLor is a Microsoft® Gold Certified Partner. Click here for more info", //TextIDMicrosoftGoldPartner
												   "|SOLUTION NAME| is Microsoft® .Net Connected certified by VeriTest®. Click here for more info", //TextIDMicrosoftNETConnected
												   "Frontpage", //TextIDPageTitle
												   "Provides basic information about the |SOLUTION NAME| installation", //TextIDPageDescription
												   "Detailed statistics", //TextIDDetailedStatistics
												   "|BOLD|Registered to:|/BOLD|Company: |COMPANY NAME|Contact: |COMPANY CONTACT|Email: |COMPANY EMAIL|", //TextIDRegisteredTo
												   "Visit PellaLor Exchange Module online", //TextIDVisitSEMOnline
		};
		#endregion
	}
}
