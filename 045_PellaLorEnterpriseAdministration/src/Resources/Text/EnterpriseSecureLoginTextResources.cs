/*
 * Produces the login page texts. Each id fetches a translated or fallback string from
 * TextResource, and a few ids are then filled in with the white-label product name, trademark,
 * user count and country count. The help description id has no fallback of its own and embeds the
 * solution description, which it gets by calling GetText again. Ids 0 to 11 map one to one onto
 * TEXT positions, so the constants and the array must keep the same order.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    #region Namespace using directives

    using PellaLor.Common.Resources.Text;
    using PellaLor.Common;

    #endregion


    internal static class EnterpriseSecureLoginTextResources
    {
#region TEXT_SECTION
        private const string TEXT_SECTION = "EnterpriseAdministrationSecureLogin";
#endregion TEXT_SECTION
#region TEXT Ids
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
#endregion TEXT Ids

        // constant holding the help text id
        internal const int TextIDPageHelpDescription = -2147483648;

        /// <summary>
        /// TextIDPageHelpDescription is int.MinValue and has no entry in TEXT, so its default is an
        /// empty text.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // The ternary keeps int.MinValue from ever indexing TEXT, which would throw. Every
            // other id must lie within 0 to 11 for the same reason.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, textID == TextIDPageHelpDescription ? string.Empty : TEXT[textID], textID == TextIDPageHelpDescription);

            switch (textID)
            {
/* TextIDSolutionDescription */
                case TextIDSolutionDescription:
                        // The arguments follow the token order of the fallback: {0} is the product
                        // name, {1} two line breaks, {2} the product name again, {3} the user
                        // count in the language's number format and {4} the country count. A
                        // translation that cites an index above {4} makes string.Format throw
                        // FormatException.
                        text = string.Format(text,   
                            WhitelabelConfiguration.ProductName,
                            "<br/><br/>",
                            WhitelabelConfiguration.ProductName,
                            Conversion.ConvertToCultureNumberFormat((long)WhitelabelConfiguration.NumberOfUsers, languageID),
                            WhitelabelConfiguration.NumberOfCountries
                        );
                        break;

/* TextIDPageHelpDescription */
                case TextIDPageHelpDescription:
                        // {0} is the product name and {1} is the solution description wrapped in a
                        // paragraph. The recursive call ends at once because the solution
                        // description case does not recurse.
                        text = string.Format(text,
                             WhitelabelConfiguration.ProductName,
                             "<p>" + GetText(languageID, TextIDSolutionDescription) + "</p>");
                        break;

/* TextIDMicrosoftGoldPartner */
                case TextIDMicrosoftGoldPartner:
                        // {0} receives the trademark sign, matching the single trademark token in
                        // the fallback.
                        text = string.Format(text,   
                            WhitelabelConfiguration.Trademark
                        );
                        break;

/* TextIDMicrosoftNETConnected */
                case TextIDMicrosoftNETConnected:
                        // {0} is the product name, and {1} and {2} both take the trademark, one
                        // for each trademark token in the fallback.
                        text = string.Format(text,
                            WhitelabelConfiguration.ProductName,
                            WhitelabelConfiguration.Trademark,
                            WhitelabelConfiguration.Trademark
                        );
                        break;
            }
            return text;
        }

        private static readonly string[] TEXT = new string[] 
        {           
    /* TextIDPageTitle */
		    @"Login",

	/* TextIDPageDescription */
		    @"Log into |SOLUTION NAME|",

	/* TextIDSolutionDescription */
		    @"|SOLUTION NAME| is the easy-to-use anti-spam / anti-virus solution for securing all types of SMTP mail servers.|BR||SOLUTION NAME| is powered by |NUMBER OF USERS| PellaLors from |NUMBER OF COUNTRIES| countries world wide.",

	/* TextIDVisitPellaLorOnline */
		    @"Visit PellaLor online",

	/* TextIDMicrosoftGoldPartner */
		    @"PellaLor is a Microsoft|REGISTEREDTRADEMARK| Gold Certified Partner. Click here for more info",

	/* TextIDMicrosoftNETConnected */
		    @"|SOLUTION NAME| is Microsoft|REGISTEREDTRADEMARK| .Net Connected certified by VeriTest|REGISTEREDTRADEMARK|. Click here for more info",

	/* TextIDUsername */
		    @"Username",

	/* TextIDPassword */
		    @"Password",

	/* TextIDLogin */
		    @"Login",

	/* TextIDEncryptingUsernamePassword */
		    @"Encrypting data and logging in",

	/* TextIDLoginFailed */
		    @"Login failed",

	/* TextIDForgotPassword */
		    @"Forgot password"
        };

    }
}
