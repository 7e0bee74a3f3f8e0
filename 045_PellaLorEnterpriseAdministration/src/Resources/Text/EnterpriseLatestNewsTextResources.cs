namespace PellaLor.Enterprise.Administration.Resources.Text
{
    using PellaLor.Common.Resources.Text;

	/// <summary>
	/// Resources from EnterpriseLatestNews text section
	/// </summary>
    internal sealed class EnterpriseLatestNewsTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
	{
		/// <summary>
		/// Section key for the latest-news page texts.
		/// </summary>
		private const string TEXT_SECTION = "EnterpriseLatestNews";
		
		/// <summary>
		/// English fallback texts; the position of each entry must equal the value of its TextID
		/// constant.
		/// </summary>
		private static readonly string[] TEXT = new string[] 
		{
			"Latest news",											// TextIDPageTitle
			"Provides up-to-date information about |SOLUTION NAME| through a RSS feed",// TextIDPageDescription
			"Release",												// TextIDRelease
			"Beta",													// TextIDBeta
			"Development",											// TextIDDevelopment
			"Toolbar",												// TextIDToolbar
			"Bugs",													// TextIDBugs
			"Filter news:",											// TextIDFilterNews
			"Subscribe to this feed:",								// TextIDSubscribe
			"|SOLUTION NAME| News",									// TextIDProductTitleNews
			"General"												//TextIDGeneral
		};

		internal const int TextIDPageTitle			= 0;
		internal const int TextIDPageDescription	= 1;
		internal const int TextIDRelease			= 2;
		internal const int TextIDBeta				= 3;
		internal const int TextIDDevelopment		= 4;
		internal const int TextIDToolbar			= 5;
		internal const int TextIDBugs				= 6;
		internal const int TextIDFilterNews			= 7;
		internal const int TextIDSubscribe			= 8;
		internal const int TextIDProductTitleNews	= 9;
		internal const int TextIDGeneral			= 10;

		/// <summary>
		/// Get text resource for a specified text ID and plain format is default
		/// </summary>
		/// <param name="languageID">Language ID to retrieve resource from</param>
		/// <param name="textID">Text ID to retieve resource from</param>				
		/// <returns>Text resource</returns>
        internal static string GetText(int languageID, int textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
	}
}
