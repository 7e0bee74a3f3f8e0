/*
 * Supplies the localized texts of the administration login page from the
 * "ExchangeAdministrationSecureLogin" section, with the TEXT entry of the same index as built-in
 * text. Some IDs are then formatted with the product name, registered-trademark signs or HTML
 * breaks. The help description is a special ID outside the array. Its text embeds the formatted
 * solution description, fetched through a second call to GetText.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Administration.Resources.Text
{
    /// <summary>
    /// Summary description for ExchangeSecureLoginTextResources.
    /// </summary>
    internal static class ExchangeSecureLoginTextResources
    {
        #region Text section
        /// <summary>
        /// Section name used for every lookup, including the help description.
        /// </summary>
        private const string TEXT_SECTION = "ExchangeAdministrationSecureLogin";
        #endregion

        #region Text IDs
        /// <summary>
        /// IDs 0..11 are consecutive and index TEXT; a new one takes 12 and its string goes at the
        /// end of TEXT.
        /// </summary>
        internal const int TextIDPageTitle = 0;
        internal const int TextIDPageDescription = 1;
        internal const int TextIDSolutionDescription = 2;
        internal const int TextIDVisitPellaLorOnline = 3;
        internal const int TextIDMicrosoftGoldPartner = 4;
        internal const int TextIDMicrosoftNETConnected = 5;
        internal const int TextIDUsername = 6;
        internal const int TextIDPassword = 7;
        internal const int TextIDLogin = 8;
        internal const int TextIDEncryptingUsernamePassword = 9;
        internal const int TextIDLoginFailed = 10;
        internal const int TextIDForgotPassword = 11;
        /// <summary>
        /// Int32.MinValue keeps this ID clear of the TEXT indexes 0..11. It has no TEXT entry, so
        /// GetText never indexes TEXT with it.
        /// </summary>
        internal const int TextIDPageHelpDescription = Int32.MinValue;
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
			// For the help description, String.Empty is passed instead of a TEXT entry and the
			// last argument is true. For every other ID that argument is false and TEXT[textID] is
			// read, which throws for IDs outside 0..11.
			string textResult = TextResource.GetText(languageID, TEXT_SECTION, textID, textID == TextIDPageHelpDescription ? String.Empty : TEXT[textID], textID == TextIDPageHelpDescription);

            switch (textID)
            {
                case TextIDSolutionDescription:
                    // Five arguments in marker order: product name, double break, product name,
                    // then a fixed number formatted for the language's culture and the fixed
                    // string "237" for the last two markers.
                    textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName, Conversion.ConvertToCultureNumberFormat(8755724, languageID), "237");
                    break;
                case TextIDMicrosoftGoldPartner:
                    // The single argument is the ® sign for |REGISTEREDTRADEMARK|.
                    textResult = String.Format(textResult, "®");
                    break;
                case TextIDMicrosoftNETConnected:
                    // Product name for |SOLUTION NAME|, then ® for each of the two trademark
                    // markers.
                    textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "®", "®");
                    break;
				case TextIDPageHelpDescription:
					// The help text gets the product name and the formatted solution description
					// wrapped in a paragraph. The inner call takes the TextIDSolutionDescription
					// case, so the recursion ends there.
					textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<p>" + GetText(languageID, TextIDSolutionDescription) + "</p>");
					break;
            }

            return textResult;
        }
        #endregion

        #endregion

        #region Private static constants
        /// <summary>
        /// English texts for IDs 0..11 in order; the help description has no entry.
        /// </summary>
        private static readonly string[] TEXT = {
                                                "Login", //TextIDPageTitle
                                                "Log into |SOLUTION NAME|", //TextIDPageDescription
                                                "|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for Microsoft Exchange Servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries world wide.", //TextIDSolutionDescription
                                                "Visit PellaLor online", //TextIDVisitPellaLorOnline
                                                "PellaLor is a Microsoft|REGISTEREDTRADEMARK| Gold Certified Partner. Click here for more info", //TextIDMicrosoftGoldPartner
                                                "|SOLUTION NAME| is Microsoft|REGISTEREDTRADEMARK| .Net Connected certified by VeriTest|REGISTEREDTRADEMARK|. Click here for more info", //TextIDMicrosoftNETConnected
                                                "Username", //TextIDUsername
                                                "Password", //TextIDPassword
                                                "Login", //TextIDLogin
                                                "Encrypting data and logging in", //TextIDEncryptingUsernamePassword
                                                "Login failed", //TextIDLoginFailed
                                                "Forgot password", //TextIDForgotPassword
	    };
        #endregion
    }
}
