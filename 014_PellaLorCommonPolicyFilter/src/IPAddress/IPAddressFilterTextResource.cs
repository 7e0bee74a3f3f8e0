/*
 * Supplies the IP-address filter's display texts. English defaults live in TEXT, indexed by the
 * TextID constants, and two alias sets give the web dialog and the administration control their
 * own names for the same indexes. GetText looks a text up for a language in TEXT_SECTION, passing
 * the TEXT entry as the default. It then post-processes three IDs: two labels gain a trailing
 * colon, and the about text is formatted with the module name and HTML break and bold fragments.
 * Every ID must be a valid TEXT index, because the default is read from the array before the
 * lookup.
 */
using System;
using System.Windows.Forms;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.IPAddress
{
    internal static class IPAddressFilterTextResource
    {
        #region TEXT SECTION
        /// <summary>
        /// Every filter's text class numbers its texts from 0, so this section name is what keeps
        /// these IDs apart from the other filters' IDs in the TextResource lookup.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterIPNumberFilter";
        #endregion

        #region TEXT_KEYS
        /// <summary>
        /// Each ID is also the index of its English default in TEXT, so the constants and the array
        /// must stay in the same order. A new text is appended to both with the next number, 18.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDAddAddressOfSenderThatShouldBeWhitelisted = 2;
        internal const int TextIDAddAddressOfSenderThatShouldBeBlacklisted = 3;
        internal const int TextIDOneOrMoreAddressesAlreadyExistInTheBlackListAndHasBeenDiscarded = 4;
        internal const int TextIDOneOrMoreAddressesAlreadyExistInTheWhiteListAndHasBeenDiscarded = 5;
        internal const int TextIDWhitelist = 6;
        internal const int TextIDBlackList = 7;
        internal const int TextIDIPAddress = 8;
        internal const int TextIDNewAddressToAdd = 9;
        internal const int TextIDAboutDescription = 10;
        internal const int TextIDIPNumberFilterIsEnabled = 11;
        internal const int TextIDIPNumberFilterIsDisabled = 12;
        internal const int TextIDFilterStatus = 13;
        internal const int TextIDAddressExamples = 14;
        internal const int TextIDImportExportAddresses = 15;
        internal const int TextIDSaveChanges = 16;
        internal const int TextIDImportFromFile = 17;

        /// <summary>
        /// The names the IP-address filter's web dialog gives the texts above.
        /// </summary>
        internal enum IDsEnum : byte
        {
            /// <summary>
            /// The byte underlying type only holds 0 to 255, so every text ID mapped here must stay
            /// within that range.
            /// </summary>
            EXCLUSIONIPS_TITLE = TextIDModuleFullName,
            EXCLUSIONIPS_WHITELIST = TextIDWhitelist,
            EXCLUSIONIPS_BLACKLIST = TextIDBlackList,
            EXCLUSIONIPS_IPEXAMPLES = TextIDAddressExamples,
            EXCLUSIONIPS_WHITELISTSTATUSERR = TextIDOneOrMoreAddressesAlreadyExistInTheWhiteListAndHasBeenDiscarded,
            EXCLUSIONIPS_BLACKLISTSTATUSERR = TextIDOneOrMoreAddressesAlreadyExistInTheBlackListAndHasBeenDiscarded,
            EXCLUSIONIPS_FILEIMPORTEXPORT = TextIDImportExportAddresses,
            EXCLUSIONIPS_FILEIMPORTEXPORTSTATUS = TextIDNewAddressToAdd,
            EXCLUSIONIPS_SAVECHANGES = TextIDSaveChanges,
            EXCLUSIONIPS_FILEIMPORTMENU = TextIDImportFromFile
        }

        /// <summary>
        /// The names the filter's administration control gives the texts above.
        /// </summary>
        internal const int IPAddressFilter_Fullname = TextIDModuleFullName;
        internal const int IPAddressFilter_Moduledescription = TextIDModuleDescription;
        internal const int IPAddressFilter_Label_AddWhiteListEntry_Hint = TextIDAddAddressOfSenderThatShouldBeWhitelisted;
        internal const int IPAddressFilter_Label_AddBlackListEntry_Hint = TextIDAddAddressOfSenderThatShouldBeBlacklisted;
        internal const int IPAddressFilter_ErrorMessage_AlreadyExistsInBlackList = TextIDOneOrMoreAddressesAlreadyExistInTheBlackListAndHasBeenDiscarded;
        internal const int IPAddressFilter_ErrorMessage_AlreadyExistsInWhiteList = TextIDOneOrMoreAddressesAlreadyExistInTheWhiteListAndHasBeenDiscarded;
        internal const int IPAddressFilter_Label_LabelWhiteList = TextIDWhitelist;
        internal const int IPAddressFilter_Label_LabelBlackList = TextIDBlackList;
        internal const int IPAddressFilter_Label_LabelIPAddress = TextIDIPAddress;
        internal const int IPAddressFilter_Label_AddEntry = TextIDNewAddressToAdd;
        #endregion

        #region TEXT
        /// <summary>
        /// English defaults, one per text ID in ID order; the comment after each entry names its
        /// ID. The colon shown after the filter-status and new-address labels is not stored here,
        /// because GetText appends it.
        /// </summary>
        internal static readonly string[] TEXT = new string[]
            {
                "PellaLor IP-address Filter", //TextIDModuleFullName
                "Filters e-mails based on senders ip-address and white- and blacklists.", //TextIDModuleDescription
                "Add address of sender that should be whitelisted", //TextIDAddAddressOfSenderThatShouldBeWhitelisted
                "Add address of sender that should be blacklisted",//TextIDAddAddressOfSenderThatShouldBeBlacklisted
                "One or more addresses already exist in the blacklist and has been discarded",//TextIDOneOrMoreAddressesAlreadyExistInTheBlackListAndHasBeenDiscarded
                "One or more addresses already exist in whitelist and has been discarded",//TextIDOneOrMoreAddressesAlreadyExistInTheWhiteListAndHasBeenDiscarded
                "Whitelist", //TextIDWhitelist
                "Blacklist", //TextIDBlackList
                "IP Address", //TextIDIPAddress
                "New address to add", //TextIDNewAddressToAdd
                "|FILTERNAME| functions as a \"safety control\" for incoming e-mails. There are two aspects of the |FILTERNAME| that can be configured - the whitelist, and the blacklist.|STRONG|Whitelist|/STRONG|Add or remove addresses of senders to the list of accepted and trusted senders. Enter an IP-address, a server name or an IP-range (2 IP-addresses separated by a \'-\') in the \"New address to add\" field, and click the \"Add\" button. The address is now part of the whitelisted senders, thus accepted.|BR|It is also possible to import a list of addresses. Simply click the \"Import\" button which will cause the Import options to appear.|STRONG|Blacklists|/STRONG|Add or remove addresses of senders to the list of non-accepted senders. Enter an IP-address, a server name or an IP-range (2 IP-addresses separated by a \'-\') in the \"New address to add\" field, and click the \"Add\" button. The address is now part of the blacklisted senders, thus non-accepted.|BR|Remember to click the \"Save changes\" button, to ensure the settings become effective.", //TextIDAboutDescription
                "IP-number filter is enabled", //TextIDIPNumberFilterIsEnabled
                "IP-number filter is disabled", //TextIDIPNumberFilterIsDisabled
                "Filter status", //TextIDFilterStatus
                "192.168.0.1, mail.example.com or 192.168.0.1-192.168.0.255", //TextIDAddressExamples
                "Import or export a list of addresses", //TextIDImportExportAddresses
                "Save changes", //TextIDSaveChanges
                "Import from a file" //TextIDImportFromFile
            };
        #endregion

        #region GetText
        /// <summary>
        /// Returns text textID in languageID. textID must be 0 to 17, because TEXT[textID] is
        /// evaluated as an argument before TextResource is called and throws
        /// IndexOutOfRangeException for any other value.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // The array entry is handed to TextResource as the default text for this ID.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Both the status label and the new-address label get a colon appended after lookup,
            // translated or not, so a stored or translated text that already ended in ':' would
            // show two.
            if (textID == TextIDFilterStatus)
            {
                text = text + ":";
            }
            else if (textID == TextIDNewAddressToAdd)
            {
                text = text + ":";
            }
            else if (textID == TextIDAboutDescription)
            {
                // Format items by position: {0} and {1} are the module full name, looked up
                // recursively in the same language; {2} and {5} are '<br/><br/><b>'; {3} and {6}
                // are '</b><br/>'; {4} and {7} are '<br/><br/>'.
                text = String.Format(text, GetText(languageID, TextIDModuleFullName), GetText(languageID, TextIDModuleFullName), "<br/><br/><b>", "</b><br/>", "<br/><br/>", "<br/><br/><b>", "</b><br/>", "<br/><br/>");
            }

            return text;
        }
        #endregion
    }
}
