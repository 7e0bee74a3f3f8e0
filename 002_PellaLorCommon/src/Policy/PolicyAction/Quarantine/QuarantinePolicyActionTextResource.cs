using System.Collections.Generic;

using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine
{
    /// <summary>
    /// Texts of the quarantine action and of its service, looked up in the language files with the
    /// texts below as fallbacks.
    /// </summary>
    internal static class QuarantinePolicyActionTextResource
    {
        internal const string TEXT_SECTION = "CommonPolicyActionQuarantine";

        /// <summary>
        /// The text IDs of the action's name and description.
        /// </summary>
        internal static class ID
        {
            internal const int ModuleFullName = (int)QuarantinePolicyActionTextIDEnum.MODULE_FULLNAME;
            internal const int ModuleDescription = (int)QuarantinePolicyActionTextIDEnum.MODULE_DESCRIPTION;
        }

        /// <summary>
        /// The default texts by text ID: the action's own (<see cref="QuarantinePolicyActionTextIDEnum"/>) and,
        /// from 30, those of the quarantine page controls and their e-mail dialog, which read them by number.
        /// </summary>
        internal static readonly Dictionary<int, string> TEXT = new Dictionary<int, string>
        {
            { 0, "PellaLor Quarantine E-mail Policy Action" },	// MODULE_FULLNAME
            { 1, "Stores the e-mail in the quarantine of the recipient instead of delivering it" },	// MODULE_DESCRIPTION
            { 2, "The e-mails below were held back and stored in your quarantine.{0} {1}Open your quarantine{2} to see all of them.{3}" },	// QUARANTINE_INTRO
            { 3, "Quarantined" },	// QUARANTINE_ENTRY_TEXT
            { 4, "Release" },	// QUARANTINE_UNBLOCK_TEXT
            { 5, "Quarantine report" },	// QUARANTINE_SUBJECT
            { 30, "Date" },
            { 31, "From" },
            { 32, "Subject" },
            { 33, "Unlock e-mail" },
            { 34, "Delete e-mail" },
            { 35, "View e-mail" },
            { 36, "Empty quarantine" },
            { 37, "Delete selected e-mails" },
            { 38, "Unlock selected e-mails" },
            { 39, "Quarantine" },
            { 40, "View as html" },
            { 41, "View as plain text" },
            { 42, "Full header" },
            { 43, "Empty content" },
            { 45, "Check all" },
            { 46, "Uncheck all" },
            { 47, "The e-mail has been unlocked and sent to your mailbox" },
            { 48, "Folder" },
            { 49, "Shows the e-mails held in the quarantine of a mailbox" },
            { 50, "Quarantined e-mails" },
            { 51, "Send quarantine report now" },
            { 52, "|BOLD|Quarantine|/BOLD|Blocked e-mails are stored in the quarantine of their recipients, who are told of them in quarantine reports.|BR|Quarantined e-mails older than the number of days below are deleted." },
            { 53, "Number of days" },
            { 54, "The number of days must be a whole number above 0" },
            { 55, "Delete quarantined e-mails older than (days):" },
            { 56, "Send quarantine reports at these times" }
        };

        /// <summary>
        /// The names the action's administration control gives the texts above.
        /// </summary>
        internal static class Index
        {
            internal const int PolicyAction_QuarantineActionName = ID.ModuleFullName;
            internal const int PolicyAction_QuarantineActionDescription = ID.ModuleDescription;
            internal const int RetentionLog_Row_SendMail = 51;
            internal const int PolicyAction_Quarantine_PageDescription = 52;
            internal const int PolicyAction_Quarantine_Watermark_RetentionDays = 53;
            internal const int PolicyAction_Quarantine_RetentionDaysError = 54;
            internal const int PolicyAction_Quarantine_lblDeleteMails_Message0 = 55;
            internal const int PolicyAction_Quarantine_cbtnSendMail_Message = 56;
        }

        /// <summary>
        /// The names the quarantine's page control gives the texts above.
        /// </summary>
        internal static class TextResources
        {
            internal const int QUARANTINE_PLUGINPAGECONTROL_MODULEFULLNAME = 39;
            internal const int QUARANTINE_PLUGINPAGECONTROL_MODULEDESCRIPTION = 49;
            internal const int QUARANTINE_PLUGINPAGECONTROL_QUARANTINELIST = 50;
            internal const int QUARANTINE_PLUGINPAGECONTROL_EMPTYQUARANTINE = 36;
            internal const int QUARANTINE_PLUGINPAGECONTROL_DELETESELECTED = 37;
            internal const int QUARANTINE_PLUGINPAGECONTROL_UNLOCKSELECTED = 38;
            internal const int QUARANTINE_PLUGINPAGECONTROL_SENDQUARANTINENOTIFICATIONLIST = 51;
            internal const int QUARANTINE_PLUGINPAGECONTROL_UNLOCKEDINFO = 47;
        }

        internal static string GetText(int languageID, int textID)
        {
            string text;
            if (!TEXT.TryGetValue(textID, out text))
                text = string.Empty;

            return TextResource.GetText(languageID, TEXT_SECTION, textID, text);
        }
    }
}
