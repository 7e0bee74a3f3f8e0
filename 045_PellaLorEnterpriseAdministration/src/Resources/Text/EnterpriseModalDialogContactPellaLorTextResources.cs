using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
    internal sealed class EnterpriseModalDialogContactPellaLorTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
    {
        /// <summary>
        /// Entries are indexed by the TextID constants below, so the order here must match their
        /// values. Each entry is the built-in English fallback.
        /// </summary>
        private static readonly String[] TEXT = 
        {
            "Contact PellaLor sales",
            "Contact PellaLor support",
            "From",
            "Enter your e-mail address",
            "To", 
            "Subject",
            "Send me a copy of the e-mail",
            "Enter the subject",
            "Send",
            "Issue type",
            "Message"
        };

        /// <summary>
        /// Section key used to look up translations. Renaming it detaches this class from any
        /// stored translations.
        /// </summary>
        private const String TEXT_SECTION = "EnterpriseModalDialogContactPellaLor";
        
        internal const Int32 TextIDContactPellaLorSales = 0;
        
        internal const Int32 TextIDContactPellaLorSupport = 1;
        
        internal const Int32 TextIDFrom = 2;
        
        internal const Int32 TextIDInputYourEmailAddress = 3;
        
        internal const Int32 TextIDTo = 4;
        
        internal const Int32 TextIDSubject = 5;
        
        internal const Int32 TextIDSendCopy = 6;
        
        internal const Int32 TextIDEnterTheSubject = 7;
        
        internal const Int32 TextIDSendMessage = 8;

        internal const Int32 TextIDIssueType = 9;

        internal const Int32 TextIDMessage = 10;

        /// <summary>
        /// The names the contact dialog gives the texts of its fields and its send button.
        /// </summary>
        internal const Int32 Resource_IssueType = TextIDIssueType;
        internal const Int32 Resource_YourMail = TextIDFrom;
        internal const Int32 Resource_ReceiverMail = TextIDTo;
        internal const Int32 Resource_Subject = TextIDSubject;
        internal const Int32 Resource_Body = TextIDMessage;
        internal const Int32 Resource_SendCopy = TextIDSendCopy;
        internal const Int32 Resource_Send = TextIDSendMessage;

        /// <summary>
        /// The names the legacy contact dialog gives its header texts, field labels, watermarks and send button.
        /// </summary>
        internal static class IDs
        {
            internal const Int32 SalesHeaderText = TextIDContactPellaLorSales;
            internal const Int32 SupportHeaderText = TextIDContactPellaLorSupport;
            internal const Int32 From = TextIDFrom;
            internal const Int32 FromHelp = TextIDInputYourEmailAddress;
            internal const Int32 To = TextIDTo;
            internal const Int32 Subject = TextIDSubject;
            internal const Int32 SubjectHelp = TextIDEnterTheSubject;
            internal const Int32 SendCopy = TextIDSendCopy;
            internal const Int32 SendMessage = TextIDSendMessage;
        }

        /// <summary>
        /// textID must be 0 to 10. TEXT[textID] is evaluated before the lookup, so any other value
        /// throws IndexOutOfRangeException even when a translation exists.
        /// </summary>
        internal static String GetText(Int32 languageID, Int32 textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    } // EnterpriseModalDialogContactPellaLorTextResources
}
