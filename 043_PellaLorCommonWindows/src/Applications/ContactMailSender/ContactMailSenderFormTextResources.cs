/*
 * Supplies the texts for the contact mail sender form. Each TextID constant is the index of its
 * built-in English default in TEXT. GetText asks TextResource for the string under TEXT_SECTION
 * and passes that default along. For the two yes/no question texts it then turns |BR| markers into
 * line breaks.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Windows.Applications.ContactMailSender
{
    /// <summary>
    /// Text resources for contact mail sender form.
    /// </summary>
    internal static class ContactMailSenderFormTextResources
    {
        /// <summary>
        /// Section name that every lookup in GetText passes to TextResource.GetText.
        /// </summary>
        internal const string TEXT_SECTION = "CommonContactMailSender";

        /// <summary>
        /// Each ID equals the position of its default string in TEXT, so adding or reordering texts
        /// means changing both together; IDs run 0 to 19 for 20 entries.
        /// </summary>
        internal const int TextIDContactMailSender = 0;
        internal const int TextIDFrom = 1;
        internal const int TextIDTo = 2;
        internal const int TextIDSubject = 3;
        internal const int TextIDMessage = 4;
        internal const int TextIDAttachments = 5;
        internal const int TextIDAttachFile = 6;
        internal const int TextIDClear = 7;
        internal const int TextIDSend = 8;
        internal const int TextIDFileAlreadyInserted = 9;
        internal const int TextIDInvalidEmailAddress = 10;
        internal const int TextIDThanks = 11;
        internal const int TextIDSendingCopyFailed = 12;
        internal const int TextIDSendingEmailFailed = 13;
        internal const int TextIDEmptySubjectMessage = 14;
        internal const int TextIDEmptySubject = 15;
        internal const int TextIDEmptyMessageBodyMessage = 16;
        internal const int TextIDEmptyMessageBody = 17;
        internal const int TextIDSendACopy = 18;
        internal const int TextIDClearAttachments = 19;

        /// <summary>
        /// Default texts. Entries 14 and 16 contain |BR| where GetText inserts a line break.
        /// </summary>
        internal static readonly string[] TEXT = new string[]
            {
                "Contact PellaLor",
                "From:",
                "To:",
                "Subject:",
                "Message:",
                "Attachments:",
                "Attach file...",
                "Clear all",
                "Send",
                "File already inserted!",
                "Entered e-mail address is not valid!",
                "Thank you for sending your e-mail. We will contact you as soon as possible.",
                "Sending a copy to you failed.",
                "Sending e-mail failed.",
                "You have not entered any text in the subject.|BR|Do you want to send it anyway?",
                "Please enter a subject",
                "You have not entered any text in the message body.|BR|Do you want to send it anyway?",
                "Empty message body",
                "Send a copy to me",
                "Clear attachment list"
            };

        /// <summary>
        /// Returns a specific text string from the text resource.
        /// </summary>
        /// <param name="languageID">Language identifier.</param>
        /// <param name="textID">Text identifier.</param>
        /// <returns>Text string.</returns>
        internal static string GetText(int languageID, int textID)
        {
            // TEXT[textID] is evaluated before the call, so an ID outside 0..19 throws
            // IndexOutOfRangeException even if the resource section could supply the text.
            string resultText = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            if (textID == TextIDEmptySubjectMessage || textID == TextIDEmptyMessageBodyMessage)
            {
                // Any {0} placeholder and every |BR| marker become \n; for example, the default
                // for ID 16 becomes "You have not entered any text in the message body.\nDo you
                // want to send it anyway?".
                resultText = string.Format(resultText, "\n").Replace("|BR|", "\n");
            }
            return resultText;
        }
    }
}
