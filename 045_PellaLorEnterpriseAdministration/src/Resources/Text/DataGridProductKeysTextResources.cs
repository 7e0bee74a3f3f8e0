namespace PellaLor.Enterprise.Administration.Resources.Text
{
	using PellaLor.Common.Resources.Text;

	/// <summary>
	/// Contains resource strings for use in data grids
	/// </summary>
	public sealed class DataGridProductKeysTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
	{

        /// <summary>
        /// Section name passed to TextResource so translations for this class are looked up under
        /// their own key; renaming it detaches every existing translation.
        /// </summary>
        private const string TEXT_SECTION = "EnterpriseDataGridProductKeys";

		/// <summary>
		/// Built-in English fallback, indexed by the TextID constants below; each entry's position
		/// must match its constant's value.
		/// </summary>
		private static readonly string[] TEXT = new string[] 
		{
			"Status",			// TextIDStatus
			"Type",				// TextIDType 
			"Product key",		// TextIDProductKey
			"Mailboxes",		// TextIDMailboxes
			"Valid from",		// TextIDValidFrom
			"Valid to",			// TextIDValidTo
			"Expires in",		// TextIDExpiresIn
			"In use",			// TextIDStatusInUse
			"Reserved for future use",	// TextIDStatusReservedForFutureUse
			"Expired",			// TextIDStatusExpired
			"|number of| days"	// TextIDExpiresInDays
		};

        public const int TextIDStatus = 0;
		public const int TextIDType = 1;
		public const int TextIDProductKey = 2;
		public const int TextIDMailboxes = 3;
		public const int TextIDValidFrom = 4;
		public const int TextIDValidTo = 5;
		public const int TextIDExpiresIn = 6;
		public const int TextIDStatusInUse = 7;
		public const int TextIDStatusReservedForFutureUse = 8;
		public const int TextIDStatusExpired = 9;
		public const int TextIDExpiresInDays = 10;
        /// <summary>
        /// Int32.MinValue keeps this ID outside the array range so it can only reach the redirect
        /// branch in GetText, never TEXT.
        /// </summary>
        public const int TextIDUsergroup = System.Int32.MinValue;


		/// <summary>
		/// Get a text resource
		/// </summary>
		/// <param name="languageID">Language ID to retrieve resource from</param>
		/// <param name="textID">Text ID to retieve resource from</param>		
		/// <returns></returns>
        public static string GetText(int languageID, int textID)
        {
            // Any textID other than TextIDUsergroup indexes TEXT directly, so a value below 0 or
            // above 10 throws IndexOutOfRangeException.
            switch (textID)
            {
                case TextIDUsergroup:
                    // The "usergroup" caption is borrowed from the usergroup configuration
                    // section, entry 2, rather than duplicated here.
                    return EnterpriseConfigureUsergroupTextResources.GetText(languageID, 2);

                default:
                    return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            }
        }
	}
}
