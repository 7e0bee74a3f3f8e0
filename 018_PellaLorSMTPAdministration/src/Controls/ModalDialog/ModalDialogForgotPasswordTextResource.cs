/*
 * Supplies the strings for the forgot-password dialog. GetText asks the shared text resource for
 * the text in this section under the given ID, passing the built-in English entry as the fallback.
 * It then runs String.Format on one entry with the product name.
 */
using System;

using PellaLor.Common;

namespace PellaLor.SMTP.Administration.Controls.ModalDialog
{
    /// <summary>
    /// Additional text resources for the SMTP interface
    /// </summary>
    internal sealed class ModalDialogForgotPasswordTextResource : PellaLor.SMTP.Resources.Text.ISMTPTextSection
    {
        #region Constant Declarations
        /// <summary>
        /// Section name under which these texts are looked up in the shared text resource.
        /// </summary>
        private const string TEXT_SECTION = "SMTPModalDialogForgotPassword";

        /// <summary>
        /// Each ID is an index into TEXT and must match its position there. An ID outside 0–6 makes
        /// TEXT[textID] throw IndexOutOfRangeException before any lookup is made.
        /// </summary>
        internal const int TxtIDEnterYourEmailAddress = 0;
        internal const int TextIDSendPassword = 1;
        internal const int TextIDResendPassword = 2;
        internal const int TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail = 3;
        internal const int TextIDEmailAddress = 4;
        internal const int TextIDInvalidEmailAddress = 5;
        internal const int TextIDAnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials = 6;        
        #endregion

        #region Resource Text
        /// <summary>
        /// Default texts, used as the fallback passed to the shared lookup for each ID.
        /// </summary>
        private static readonly string[] TEXT = new string[]
        {
            "Enter your e-mail address",                        // TxtIDEnterYourEmailAddress = 0
            "Send password",                                    // TextIDSendPassword = 1
            "Resend password",                                  // TextIDResendPassword = 2
            "Enter your e-mail address below and |SOLUTIONNAME| will generate a new password and send it by e-mail.", // TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail = 3
            "E-mail address",                                   // TextIDEmailAddress = 4
            "Invalid e-mail address",                           // TextIDInvalidEmailAddress = 5
            "An e-mail has been sent to |EMAILADDRESS| with the new login credentials."     // TextIDAnEmailHasBeenSentToEmailAddressWithTheNewLoginCredentials = 6
        };
        #endregion

        #region Constructor
        /// <summary>
        /// Private so the class cannot be instantiated; only its static members are used.
        /// </summary>
        private ModalDialogForgotPasswordTextResource() { }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the text
        /// </summary>
        /// <param name="languageID">The ID of the wanted language.</param>
        /// <param name="textID">The ID of the wanted text.</param>
        /// <returns>The text.</returns>
        internal static string GetText(int languageID, int textID)
        {
            // The fallback array entry is read before the call, so an out-of-range ID fails here
            // even if a localized text exists.
            string msg = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only ID 3 goes through String.Format; every other text is returned exactly as looked
            // up.
            if (textID == TextIDEnterYourEmailAddressBelowAndSolutionWillGenerateANewPasswordAndSendItByEmail)
            {
                msg = String.Format(msg, "PellaLor Mail Gateway");
            }

            return msg;
        }
        #endregion
    }
}
