/*
 * Supplies the localized texts of the reset-password modal dialog. It passes this section's name,
 * the text ID and the built-in default to TextResource for the requested language.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
    internal sealed class MailGatewayResetPasswordTextSection : IMailGatewayTextSection
    {
        private const string TEXT_SECTION = "MailGatewayModalDialogResetPassword";

        // Text IDs 0-99 are reserved for texts unique for this section of the application.
        internal const int TextIDResetPassword                          = 0;
        internal const int TextIDNewPassword                            = 1;
        internal const int TextIDDescription                            = 2;
        internal const int TextIDThePasswordHasSuccessfullyBeenChanged  = 3;
        internal const int TextIDUsergroupCouldNotBeFound               = 4;
        internal const int TextIDUserCouldNotBeFound                    = 5;
        internal const int TextIDPleaseEnterTheNewPassword              = 6;

        /// <summary>
        /// Index n holds the default for text ID n, so a new text needs a constant equal to its
        /// position here. For example, TextIDPleaseEnterTheNewPassword = 6 reads the seventh entry.
        /// </summary>
        private static readonly string[] TEXT = new string[] {
            @"Reset password",
            @"New password",
            @"Please enter the details supplied in the e-mail in the text fields below to reset the password.",
            @"The password has successfully been changed.",
            @"Usergroup could not be found",
            @"User could not be found",
            @"Please enter the new password"};
        /// <summary>Please call <see cref="PellaLor.Common.Resources.Text.TextResource.GetText(int, string, int, string)"/>.</summary>
        internal static string GetText(int languageID, int textID)
        {
            // Valid IDs are 0–6. The default is read before TextResource is called, so any other
            // ID throws IndexOutOfRangeException.
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);        
        }
    }
}
