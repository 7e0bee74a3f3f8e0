using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
    /// <summary>
    /// Shared error phrases for the administration web services, looked up by the TextID constants.
    /// </summary>
    public sealed class WebserviceCommonPhrases : SMTP.Resources.Text.ISMTPTextSection, ITextSection
    {
        #region String definitions
		internal const string TEXT_SECTION = "WebserviceCommonPhrases";

		internal const int TextIDUnauthorizedAccess = 0;
        internal const int TextIDInvalidEmailAddress = 1;
        internal const int TextIDUsergroupNotFound = 2;

        /// <summary>
        /// Indexed by the TextID constants, so the order must stay aligned with them.
        /// |EMAILADDRESS| is a literal marker inside the text.
        /// </summary>
        internal static readonly string[] TEXT = new string[] 
        {
            "Unauthorized access",
            "Invalid email: |EMAILADDRESS|",
            "Usergroup not found",
        };
		#endregion

		private WebserviceCommonPhrases()
		{
		}

		#region Text retrieval methods
		/// <summary>
		/// Returns the text with the given text id for the default language. Should only be used if an exception is thrown before the language of the request has determined
		/// </summary>
		/// <param name="textID"></param>
		/// <returns></returns>
		public static string GetText(int textID)
		{
			// Reads the default-language array directly, with no translation lookup.
			return TEXT[textID];
		}

        /// <summary>
        /// Returns the text with the given text id for the language with the given language id
        /// </summary>
        /// <param name="textID"></param>
        /// <param name="languageID"></param>
        /// <returns></returns>
        public static string GetText(int textID, int languageID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }


        /// <summary>
        /// The text is passed through String.Format, so braces in a translation are treated as
        /// format items.
        /// </summary>
        public static string GetTextWithParamater(int textID,string paramater)
        {
            return String.Format(GetText(textID),paramater);
        }


        #endregion

		#region ITextSection Members

		/// <summary>
		/// Should ONLY be used in DEBUG mode because it returns pointers to translated texts ARRAYS and THIS'S A "NO-NO"
		/// </summary>
		/// <param name="textSection"></param>
		/// <param name="text"></param>
		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			textSection = TEXT_SECTION;
			text = TEXT;
		}

		#endregion
    }
}
