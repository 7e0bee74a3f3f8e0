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
            "Send"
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

        /// <summary>
        /// textID must be 0 to 8. TEXT[textID] is evaluated before the lookup, so any other value
        /// throws IndexOutOfRangeException even when a translation exists.
        /// </summary>
        internal static String GetText(Int32 languageID, Int32 textID)
        {
            return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    } // EnterpriseModalDialogContactPellaLorTextResources
}
