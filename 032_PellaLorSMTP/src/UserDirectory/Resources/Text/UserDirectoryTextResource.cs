/*
 * Supplies built-in English texts for the user directory modules and login prompts, looked up by
 * language and text ID through TextResource under one section name.
 */
using PellaLor.Common.Datatypes;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.UserDirectory.Resources.Text
{
    internal sealed  class UserDirectoryTextResource : ISMTPTextSection
    {

        private const string TEXT_SECTION = "SMTPUserDirectoryTextResource";
        private static readonly string[] TEXT;

        /// <summary>
        /// IDs index TEXT, so their order must match; IDs 0 to 3 pair a description with a full
        /// name for the database and Active Directory modules.
        /// </summary>
        internal const int TextIDDatabaseDirectoryModuleDescription = 0;
        internal const int TextIDDatabaseDirectoryModuleFullName = 1;

        internal const int TextIDActiveDirectoryModuleDescription = 2;
        internal const int TextIDActiveDirectoryModuleFullName = 3;

        internal const int TextIDLoginInformation = 4;
        internal const int TextIDLoginName = 5;
        internal const int TextIDLoginPassword = 6;

        /// <summary>
        /// Its text keeps the |LINK| and |/LINK| markers as literal characters; nothing in this
        /// class replaces them.
        /// </summary>
        internal const int TextIDClickHereToResetYourPasswordAndEnterTheDetailsAbove = 7;

        static UserDirectoryTextResource()
        {
            TEXT = new string[]
                {
                    "Manually user managed database directory of mailboxes.",
                    "Database directory",

                    "Retrieves mailbox information automatically from Active Directory",
                    "Active Directory",

                    "Login information",
                    "Login name",
                    "Login password",

                    "|LINK|Click here to reset your password|/LINK| and enter the details above"
                };
        }

        private UserDirectoryTextResource()
        {

        }

        internal static string GetText(int languageID, int textID)
        {
            // An ID outside 0 to 7 throws IndexOutOfRangeException before TextResource is reached.
            return TextResource.GetText(languageID,TEXT_SECTION,textID,TEXT[textID]);
        }
    }
}
