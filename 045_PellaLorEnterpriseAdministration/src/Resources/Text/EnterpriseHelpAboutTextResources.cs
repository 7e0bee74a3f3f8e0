namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Resources.Text;

    #endregion


    /// <summary>
    /// Default English texts for the about page, plus the copyright block that is never
    /// translated.
    /// </summary>
    internal sealed class EnterpriseHelpAboutTextResources : IEnterpriseTextSection
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseHelpAbout";
#endregion TEXT_SECTION

#region TEXT Ids
        /// <summary>
        /// Text ids of the about page; each is an index into TEXT.
        /// </summary>
        internal static class Resource
        {
            internal const int AboutTitle_PellaLor = 1;
        }

        /// <summary>
        /// Lies outside TEXT: the copyright block is not looked up in the language files.
        /// </summary>
        private const int TextIDCopyright = int.MaxValue;
#endregion TEXT Ids

        private EnterpriseHelpAboutTextResources()
        {
        }

        /// <summary>
        /// For TextIDCopyright the bar-delimited names become the placeholders {0} to {5}: year,
        /// company, two breaks, partner logo, trailing breaks. Any other textID must be a valid
        /// index into TEXT.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            if (textID == TextIDCopyright)
            {
                return TextResource.PrepareText(TEXT_NO_TRANSLATION);
            }

            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }

        private static readonly string[] TEXT = new string[] 
        {           
	/* 0 */
		"",

	/* 1 - Resource.AboutTitle_PellaLor */
		"About |SOLUTION NAME|"
        };

        private const string TEXT_NO_TRANSLATION =
            "(c) 2008-|CURRENTYEAR| |COMPANY| - All rights reserved|BR|" +
            "Microsoft is a registered trademark of Microsoft Corporation in the United States and/or other countries|BR|" +
            "|MICROSOFT GOLD PARTNER||BR|";
    }
}
