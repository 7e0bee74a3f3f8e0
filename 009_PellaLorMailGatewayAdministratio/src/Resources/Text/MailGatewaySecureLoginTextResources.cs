using System;

using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	/// <summary>
	/// This class contains constants with indexes for text resources.
	/// </summary>
	internal static class MailGatewaySecureLoginTextResources
	{
        /// <summary>
        /// Section key for the login page texts.
        /// </summary>
        private const string TEXT_SECTION = "MailGatewayAdministrationSecureLogin";

		// Text IDs 0-99 are reserved for text unique for this section of the application.
		internal const int TextIDPageTitle = 0;
		internal const int TextIDPageDescription = 1;
        /// <summary>
        /// Marked internal for plugin support
        /// </summary>
		internal const int TextIDSolutionDescription = 2;
        /// <summary>
        /// Marked internal for plugin support
        /// </summary>
		internal const int TextIDVisitPellaLorOnline = 3;
        /// <summary>
        /// Marked internal for plugin support
        /// </summary>
		internal const int TextIDMicrosoftGoldPartner = 4;
        /// <summary>
        /// Marked internal for plugin support
        /// </summary>
		internal const int TextIDMicrosoftNETConnected = 5;

		internal const int TextIDUsername = 6;
		internal const int TextIDPassword = 7;
		internal const int TextIDLogin = 8;
		internal const int TextIDEncryptingUsernamePassword = 9;
		internal const int TextIDLoginFailed = 10;
        internal const int TextIDForgotPassword = 11;

		/// <summary>
		/// Sentinel ID with no entry in TEXT; the extra flag passed to TextResource is true only
		/// for this ID.
		/// </summary>
		internal const int TextIDPageHelpDescription = Int32.MinValue;

        /// <summary>
        /// Defaults indexed by the TextID constants; TextIDPageHelpDescription has no default here.
        /// </summary>
        private static readonly string[] TEXT = new string[] { "Login",
            "Log into |SOLUTION NAME|",
			"|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries world wide.",
			"Visit PellaLor online",
            "PellaLor is a Microsoft|REGISTEREDTRADEMARK| Gold Certified Partner. Click here for more info",
            "|SOLUTION NAME| is Microsoft|REGISTEREDTRADEMARK| .Net Connected certified by VeriTest|REGISTEREDTRADEMARK|. Click here for more info",
			"Username",
			"Password",
			"Login",
			"Encrypting data and logging in",
			"Login failed",
            "Forgot password"
		};

		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is evaluated for every ID except TextIDPageHelpDescription, which has
			// no default and falls back to an empty text, before TextResource is called.
			string ret = TextResource.GetText(languageID, TEXT_SECTION, textID, textID == TextIDPageHelpDescription ? String.Empty : TEXT[textID], textID == TextIDPageHelpDescription);

			switch (textID)
			{
                case TextIDPageHelpDescription:
                    // Recursive call embeds the formatted solution description in a paragraph as
                    // {1}; the product name is {0}.
                    ret = String.Format(ret, WhitelabelConfiguration.ProductName, "<p>" + GetText(languageID, TextIDSolutionDescription) + "</p>");
                    break;
                case TextIDSolutionDescription:
					// The product name is passed as both {0} and {2}, the line break as {1}, the
					// culture-formatted user count as {3} and the country count as {4}.
					ret = String.Format(ret, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName, Conversion.ConvertToCultureNumberFormat(8755724, languageID), "237");
					break;
                // Translations supply {0} where the registered trademark sign goes.
                case TextIDMicrosoftGoldPartner: ret = String.Format(ret, "®"); break;
                // {0} is the product name; {1} and {2} receive the trademark signs.
                case TextIDMicrosoftNETConnected: ret = String.Format(ret, WhitelabelConfiguration.ProductName, "®", "®"); break;
			}

			return ret;
		}
	}
}
