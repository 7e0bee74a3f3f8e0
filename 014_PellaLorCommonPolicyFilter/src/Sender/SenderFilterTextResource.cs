/*
 * Supplies the display texts of the sender, trusted sender and recipient filters. English defaults
 * live in TEXT, indexed by TextID constants 0 to 52, and several alias tables map UI-specific
 * names onto those IDs. GetText first handles three negative replaced IDs, which are derived from
 * other texts rather than stored. Any other ID goes to a TextResource lookup in TEXT_SECTION with
 * the TEXT entry as the default, and four stored texts are then formatted with filter names, the
 * white-label product name and HTML fragments. GetMultipleEntryText does the same lookup through
 * TextResource's multiple-entry variant, with no post-processing.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Sender
{
    internal static class SenderFilterTextResource
    {
        #region TEXT SECTION
        /// <summary>
        /// This section name keys the TextResource lookup for all three filters' texts, since they
        /// share one ID range and one array.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterSenderFilter";
        #endregion

        #region TEXT_KEYS
        /// <summary>
        /// Each ID is the index of its English default in TEXT, so the two must stay aligned; the
        /// next free ID is 53.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDRemoveSelected = 2;
        internal const int TextIDWhitelist = 3;
        internal const int TextIDBlacklist = 4;
        internal const int TextIDEmailAddresses = 5;
        internal const int TextIDDomains = 6;
        internal const int TextIDAddNewEmail = 7;
        internal const int TextIDAddNewDomain = 8;
        internal const int TextIDNotAValidEmailAddress = 9;
        internal const int TextIDNotAValidDomain = 10;
        internal const int TextIDEmailAddressExistsInBlacklistEmails = 11;
        internal const int TextIDEmailAddressExistsInWhitelistEmails = 12;
        internal const int TextIDDomainExistsInBlacklistDomain = 13;
        internal const int TextIDDomainExistsInWhitelistDomain = 14;
        internal const int TextIDEnableLockdown = 15;
        internal const int TextIDLockDescription = 16;
        internal const int TextIDInvalidEmailAddress = 17;
        internal const int TextIDNotAValidEmailAddressDescription = 18;
        internal const int TextIDInvalidDomain = 19;
        internal const int TextIDNotAValidDomainDescription = 20;
        internal const int TextIDEnterAEmailAddressToAdd = 21;
        internal const int TextIDEnterADomainToAdd = 22;
        internal const int TextIDAboutDescription = 23;
        internal const int TextIDThisIsNotAValidEmailDoYouWishToAddTheEmailToTheListAnyway = 24;
        internal const int TextIDThisIsNotAValidDomainDoYouWishToAddTheDomainToTheListAnyway = 25;
        internal const int TextIDImportFile = 26;
        internal const int TextIDTypeOfSeparator = 27;
        internal const int TextIDSeparatorChoices = 28;
        internal const int TextIDTypeOfImport = 29;
        internal const int TextIDAppendToExistingList = 30;
        internal const int TextIDOverwriteExistingList = 31;
        internal const int TextIDSelectAFileToImport = 32;
        internal const int TextIDPleaseSelectAFileToImport = 33;
        internal const int TextIDFileIsEmptyFaildToImport = 34;
        internal const int TextIDAutomaticallyTrustOutboundRecipientEmailAddresses = 35;
        internal const int TextIDAutomaticallyTrustOutboundRecipientDescription = 36;
        internal const int TextIDAutomaticWhitelist = 37;
        internal const int TextIDNumberOfDaysToWhitelistSender = 38;
        internal const int TextIDClearTrustList = 39;
        internal const int TextIDWhitelistEmailAddressOnUnblock = 40;
        /// <summary>
        /// IDs 41, 42 and 45 carry the trusted sender filter's name, description and about text,
        /// and 43 and 44 the recipient filter's, all in the same array as the sender filter's
        /// texts.
        /// </summary>
        internal const int TextIDTrustedSenderModuleFullName = 41;
        internal const int TextIDTrustedSenderModuleDescription = 42;
        internal const int TextIDRecipientModuleFullName = 43;
        internal const int TextIDRecipientModuleDescription = 44;
        internal const int TextIDTrustedSenderAboutDescription = 45;
        internal const int TextIDEmailAddress = 46;
        internal const int TextIDDomain = 47;
        internal const int TextIDExample = 48;
        internal const int TextIDExampleEmailAddress = 49;
        internal const int TextIDExampleDomain = 50;
        internal const int TextIDAdd = 51;
        internal const int TextIDTrustedEmailAddressInformation = 52;

        /// <summary>
        /// The names the sender and recipient filters' administration controls give the texts above.
        /// </summary>
        internal enum TextIndex
        {
            FilterFullName = TextIDModuleFullName,
            PluginModuleDescription = TextIDModuleDescription,
            FilterWhiteList = TextIDWhitelist,
            FilterBlackList = TextIDBlacklist,
            WhitelistEmail = TextIDEmailAddress,
            WhitelistEmailPlural = TextIDEmailAddresses,
            WhitelistDomain = TextIDDomain,
            WhitelistDomainPlural = TextIDDomains,
            AddWhiteListEmail = TextIDAddNewEmail,
            AddWhiteListDomain = TextIDAddNewDomain,
            /// <summary>
            /// The confirm entries use the invalid-address and invalid-domain titles and the 'add
            /// anyway' questions, not the TextIDNotAValid... descriptions.
            /// </summary>
            ConfirmAddingWhiteList = TextIDInvalidEmailAddress,
            ConfirmAddingWhiteListDomain = TextIDInvalidDomain,
            ConfirmAddingWhiteListEmailWarningText = TextIDThisIsNotAValidEmailDoYouWishToAddTheEmailToTheListAnyway,
            ConfirmAddingWhiteListDomainWarningText = TextIDThisIsNotAValidDomainDoYouWishToAddTheDomainToTheListAnyway,
            WhitelistEmailIsBlacklistedAlready = TextIDEmailAddressExistsInBlacklistEmails,
            BlacklistEmailIsWhitelistedAlready = TextIDEmailAddressExistsInWhitelistEmails,
            WhitelistDomainIsBlacklistedAlready = TextIDDomainExistsInBlacklistDomain,
            BlacklistDomainIsWhitelistedAlready = TextIDDomainExistsInWhitelistDomain,
            AboutDescription = TextIDAboutDescription,
            /// <summary>
            /// TabTrustedSender and Phrase.Trustedlist both resolve to 37, so changing that text
            /// changes it in both places.
            /// </summary>
            TabTrustedSender = TextIDAutomaticWhitelist,
            WhitelistOutboundEmailAddresses = TextIDAutomaticallyTrustOutboundRecipientEmailAddresses,
            WhitelistOutboundEmailAddressesDays = TextIDNumberOfDaysToWhitelistSender,
            WhitelistOutboundEmailAddressesDescription = TextIDAutomaticallyTrustOutboundRecipientDescription,
            ClearTrustedSenderList = TextIDClearTrustList
        }

        /// <summary>
        /// The names the trusted sender filter's administration control gives the texts above.
        /// </summary>
        internal static class Phrase
        {
            internal const int TheTrustedSenderFilter = TextIDTrustedSenderModuleFullName;
            internal const int TheTrustedSenderFilterListsRecipientsOfYourOutboundMail = TextIDTrustedSenderModuleDescription;
            internal const int TheTrustedSenderFilter_Help = TextIDTrustedSenderAboutDescription;
            internal const int Trustedlist = TextIDAutomaticWhitelist;
            /// <summary>
            /// This points at a replaced, negative ID, so GetText derives the text instead of
            /// indexing TEXT. The constant is declared further down, which C# allows for constants.
            /// </summary>
            internal const int YouCanChooseToAutoTrustRecipientsYouMailTo = TextIDAutomaticallyTrustOutboundRecipientDescriptionModern;
            internal const int AutoWhitelistRecipients = TextIDAutomaticallyTrustOutboundRecipientEmailAddresses;
            internal const int AutoWhitelistOutboundAddresses = TextIDNumberOfDaysToWhitelistSender;
            internal const int ClearTheTrustedSenderList = TextIDClearTrustList;
        }
        #endregion

        #region "Replaced help text IDs"
        /// <summary>
        /// Replaced IDs set the sign bit (int.MinValue, int.MinValue | 1, int.MinValue | 2), so
        /// they are negative and never collide with a TEXT index. GetText must test for them before
        /// indexing TEXT, and GetMultipleEntryText does not handle them.
        /// </summary>
        internal const int TextIDOutlookHelpDescription = int.MinValue;
        internal const int TextIDAutomaticallyTrustOutboundRecipientDescriptionModern = int.MinValue | 1;
        internal const int TextIDTrustedSenderAboutDescriptionModern = int.MinValue | 2;
        #endregion

        #region Outlook administration text IDs
        /// <summary>
        /// The names the Outlook toolbar administration uses for the text IDs above.
        /// </summary>
        internal static class IDs
        {
            internal const int MODULE_NAME = TextIDModuleFullName;
            internal const int MODULE_DESCRIPTION_SHORT = TextIDModuleDescription;
            /// <summary>
            /// The help description here is the derived, negative ID, which GetText builds from the
            /// about text and trims.
            /// </summary>
            internal const int MODULE_DESCRIPTION = TextIDOutlookHelpDescription;
            internal const int LIST_WHITELIST = TextIDWhitelist;
            internal const int LIST_BLACKLIST = TextIDBlacklist;
            internal const int ADDRESS_LIST = TextIDEmailAddresses;
            internal const int DOMAIN_LIST = TextIDDomains;
            internal const int LABEL_NEW_EMAIL_ADDRESS = TextIDAddNewEmail;
            internal const int LABEL_NEW_DOMAIN = TextIDAddNewDomain;
            internal const int EMAIL_ADDRESS_ENTRY_EXISTS_BLACKLIST = TextIDEmailAddressExistsInBlacklistEmails;
            internal const int EMAIL_ADDRESS_ENTRY_EXISTS_WHITELIST = TextIDEmailAddressExistsInWhitelistEmails;
            internal const int DOMAIN_ENTRY_EXISTS_BLACKLIST = TextIDDomainExistsInBlacklistDomain;
            internal const int DOMAIN_ENTRY_EXISTS_WHITELIST = TextIDDomainExistsInWhitelistDomain;
            internal const int ADDRESS_ADD_ERROR = TextIDInvalidEmailAddress;
            internal const int DOMAIN_ADD_ERROR = TextIDInvalidDomain;
            internal const int EMAIL_ADDRESS_VALIDATION_ERROR = TextIDThisIsNotAValidEmailDoYouWishToAddTheEmailToTheListAnyway;
            internal const int DOMAIN_VALIDATION_ERROR = TextIDThisIsNotAValidDomainDoYouWishToAddTheDomainToTheListAnyway;
            internal const int WHITELIST_EMAILADDRESS_ON_UNBLOCK = TextIDWhitelistEmailAddressOnUnblock;
        }
        #endregion

        #region TEXT
        /// <summary>
        /// English defaults in ID order; the comment after each entry names its ID. Entry 28 holds
        /// the separator choices as one comma-separated string, and labels 7 and 8 already end with
        /// a colon.
        /// </summary>
        internal static readonly string[] TEXT = new string[] 
            { 
                "PellaLor Sender Filter", //TextIDModuleFullName
                "Filters e-mails based on sender and white- and blacklists.", //TextIDModuleDescription
                "Remove selected", //TextIDRemoveSelected
                "Whitelist", //TextIDWhitelist
                "Blacklist", //TextIDBlacklist
                "E-mail addresses", //TextIDEmailAddresses
                "Domains", //TextIDDomains
                "New e-mail address to add:", //TextIDAddNewEmail
                "New domain to add:", //TextIDAddNewDomain
                "Not a valid e-mail address", //TextIDNotAValidEmailAddress
                "Not a valid domain", //TextIDNotAValidDomain
                "E-mail address already exist in blacklist e-mails", //TextIDEmailAddressExistsInBlacklistEmails
                "E-mail address already exist in whitelist e-mails", //TextIDEmailAddressExistsInWhitelistEmails
                "Domain already exist in blacklist domain", //TextIDDomainExistsInBlacklistDomain
                "Domain already exist in whitelist domain", //TextIDDomainExistsInWhitelistDomain
                "Enable LockDown", //TextIDEnableLockdown
                "LockDown is a security feature in |PRODUCTNAME|. If LockDown is enabled, only whitelisted e-mail addresses and domain names will be accepted.|BR||STRONG|NOTE: All other e-mails will be blocked|/STRONG|.", //TextIDLockDescription
                "Invalid e-mail address", //TextIDInvalidEmailAddress
                "This is not a valid e-mail address. Do you still want to continue?", //TextIDNotAValidEmailAddressDescription
                "Invalid domain", //TextIDInvalidDomain
                "This is not a valid domain. Do you still want to continue?", //TextIDNotAValidDomainDescription
                "Enter an e-mail address to add", //TextIDEnterAEmailAddressToAdd
                "Enter a domain to add", //TextIDEnterADomainToAdd
                "|FILTERNAME| functions as a \"safety control\" for incoming e-mails. There are two aspects of the |FILTERNAME| that can be configured - the whitelist, and the blacklist. For each of these two lists, it is possible to add, import or export e-mail addresses and domains.|STRONG|Whitelist|/STRONG|Add or remove e-mail addresses and domains to the list of accepted and trusted e-mail addresses and domains. Enter an e-mail address or domain in the \"New e-mail address to add\" or \"New domain to add\" fields, and click the \"Add\" button. The e-mail address or domain is now part of the whitelisted e-mail addresses and domains, thus accepted.|BR|It is also possible to import a list of e-mail addresses or domains. Simply click the \"Import\" button which will cause the Import options to appear.|STRONG|Blacklists|/STRONG|Add or remove e-mail addresses and domains to the list of non-accepted e-mail addresses. Enter an e-mail address or domain in the \"New e-mail address to add\" or \"New domain to add\" fields, and click the \"Add\" button. The e-mail address or domain is now part of the blacklisted e-mail addresses and domains, thus non-accepted.|BR|The procedure of importing or exporting either e-mail addresses or domains is identical to the one described above.|BR|Remember to click the \"Save changes\" button, to ensure the settings become effective.", //TextIDAboutDescription
                "This is not a valid e-mail. Do you wish to add the e-mail to the list anyway?",//TextIDThisIsNotAValidEmailDoYouWishToAddTheEmailToTheListAnyway
                "This is not a valid domain. Do you wish to add the domain to the list anyway?",//TextIDThisIsNotAValidDomainDoYouWishToAddTheDomainToTheListAnyway
                "Import file", //TextIDImportFile
                "Type of separator", //TextIDTypeOfSeparator
                "Newline (CRLF),Semicolon,Comma", //TextIDSeparatorChoices
                "Type of import", //TextIDTypeOfImport
                "Append to existing list", //TextIDAppendToExistingList
                "Overwrite existing list", //TextIDOverwriteExistingList
                "Select a file to import", //TextIDSelectAFileToImport
                "Please select a file to import", //TextIDPleaseSelectAFileToImport
                "File is empty - failed to import",//TextIDFileIsEmptyFaildToImport
                "Automatically whitelist outbound recipients\' e-mail addresses", //TextIDAutomaticallyTrustOutboundRecipientEmailAddresses
                "|TITLE||SOLUTIONNAME| can be configured to automatically trust recipients in outbound e-mails. This can be used to make certain that replies to sent e-mails aren\'t marked as unwanted.|BR|The system will remember the recipients\' e-mail addresses in a so-called Trust List for a period of time after which they will be deleted again.", //TextIDAutomaticallyTrustOutboundRecipientDescription
                "Automatic whitelist", //TextIDAutomaticWhitelist
                "Number of days to whitelist recipient", //TextIDNumberOfDaysToWhitelistSender
                "Clear trust list", //TextIDClearTrustList
                "Whitelist e-mail address on unblock", //TextIDWhitelistEmailAddressOnUnblock
                "PellaLor Trusted Sender Filter", //TextIDTrustedSenderModuleFullName
                "Adds recipients of outbound e-mails to the whitelist of |SENDERFILTERNAME|", // TextIDTrustedSenderModuleDescription
                
                "PellaLor Recipient Filter", //TextIDRecipientModuleFullName
                "Filters e-mails based on recipients and white- and blacklists.", // TextIDRecipientModuleDescription
                "|TITLE||SOLUTIONNAME| is used to automatically trust recipients in outbound e-mails. This is used to make certain that replies to sent e-mails aren\'t marked as unwanted.|BR|The system will remember the recipients\' e-mail addresses in a so-called Trust List for a period of time after which they will be deleted again.|BR|In order to use this filter, the |SENDERFILTERNAME| must have been added to the |INBOUND| filter list.", //TextIDTrustedSenderAboutDescription
                "E-mail address", //TextIDEmailAddress
                "Domain", //TextIDDomain
                "Example", //TextIDExample
                "john.smith@example.com", //TextIDExampleEmailAddress
                "example.com", //TextIDExampleDomain
                "Add", //TextIDAdd
                "E-mail addresses on the trust list are whitelisted like the recipients of outbound e-mails." //TextIDTrustedEmailAddressInformation
            };
        #endregion

        #region GetText
        /// <summary>
        /// Builds text textID in languageID. Negative replaced IDs are derived from other texts by
        /// recursion. Any other ID must be 0 to 52, because TEXT[textID] is read before the lookup.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = null;

            // Keeps only what follows the first '<br/>' of the formatted outbound-trust
            // description; the tag is 5 characters long, hence index + 5. That description's {0}
            // is the bold 'Automatic whitelist' heading ending in '<br/>', so when the heading
            // comes first the result is the body without it.
            if (textID == TextIDAutomaticallyTrustOutboundRecipientDescriptionModern)
            {
                text = GetText(languageID, TextIDAutomaticallyTrustOutboundRecipientDescription);
                int index = text.IndexOf("<br/>", StringComparison.OrdinalIgnoreCase);
                text = text.Substring(index + 5);
            }
            else if (textID == TextIDTrustedSenderAboutDescriptionModern)
            {
                // Same cut for the trusted sender about text, whose {0} is the bold trusted sender
                // filter name ending in '<br/>'.
                text = GetText(languageID, TextIDTrustedSenderAboutDescription);
                int index = text.IndexOf("<br/>", StringComparison.OrdinalIgnoreCase);
                text = text.Substring(index + 5);
            }
            else if (textID == TextIDOutlookHelpDescription)
            {
                // The about text comes back from the recursive call with '{0}' left in its name
                // slots, so this second Format fills them with the module full name. Everything
                // from the last '<br/><br/>' onward is then removed, dropping the final paragraph;
                // if there is none, the text is kept whole.
                text = String.Format(GetText(languageID, TextIDAboutDescription), GetText(languageID, TextIDModuleFullName));
                int index = text.LastIndexOf("<br/><br/>", StringComparison.OrdinalIgnoreCase);
                if (index != -1)
                {
                    text = text.Remove(index);
                }
            }
            else
            {
                // Ordinary IDs: look the text up in this section, with the array entry as the
                // default, then format the four texts that take arguments.
                text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

                if (textID == TextIDAboutDescription)
                {
                    // Fills nine format items but writes '{0}' into items 0 and 1, leaving the
                    // filter name as a fresh format item in the result. {2} and {5} open a bold
                    // heading, {3} and {6} close it, and {4}, {7} and {8} are paragraph breaks. A
                    // caller that wants the name filled in formats the result again, as the
                    // help-description branch does.
                    text = String.Format(text, "{0}", "{0}", "<br/><br/><b>", "</b><br/>", "<br/><br/>", "<br/><br/><b>", "</b><br/>", "<br/><br/>", "<br/><br/>");
                }
                else
                    if (textID == TextIDAutomaticallyTrustOutboundRecipientDescription)
                    {
                        // Items: {0} is the 'Automatic whitelist' text in bold followed by
                        // '<br/>', {1} is WhitelabelConfiguration.ProductName, and {2} is a
                        // paragraph break. The Modern variant relies on {0} ending in '<br/>'.
                        text = String.Format(text, String.Format("<b>{0}</b><br/>", GetText(languageID, TextIDAutomaticWhitelist)), WhitelabelConfiguration.ProductName, "<br/><br/>");
                    }
                    else
                        if (textID == TextIDTrustedSenderModuleDescription)
                        {
                            // {0} is the sender filter's full name, fetched recursively in the
                            // same language.
                            text = String.Format(text, GetText(languageID, TextIDModuleFullName));
                        }
                        else
                            if (textID == TextIDTrustedSenderAboutDescription)
                            {
                                // Items: {0} is the trusted sender filter's name in bold plus
                                // '<br/>', {1} is the product name, {2} and {3} are paragraph
                                // breaks, {4} is the sender filter's full name, and {5} is the
                                // first entry of common phrase 201 in this language.
                                text = String.Format(text,
                                    String.Format("<b>{0}</b><br/>", GetText(languageID, TextIDTrustedSenderModuleFullName)), WhitelabelConfiguration.ProductName, "<br/><br/>",
                                    "<br/><br/>", GetText(languageID, TextIDModuleFullName), CommonPhrases.GetMultipleEntryText(languageID, 201)[0]
                               );
                            }
            }
            return text;
        }

        /// <summary>
        /// Multiple-entry counterpart of the lookup, with no formatting and no replaced-ID
        /// handling. textID must be 0 to 52, so the negative replaced IDs throw here.
        /// </summary>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
            return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
        #endregion
    }
}
