/*
 * Supplies the content filter's user-facing texts for a given language. Each text has an integer
 * ID, an English default stored in TEXT at that index, and a localized version looked up by
 * section name, ID and that default. GetText looks a text up and then, for some IDs, fills its
 * numbered placeholders with HTML fragments, separators or the upload size limit.
 * GetMultipleStrings does the same for texts that hold several items and splits them on '|'. Three
 * negative IDs have no entry in TEXT: two are sent to the Fenvonix filter's resources, and one
 * reuses the upload description with a separator in place of the size. The about text is built by
 * calling GetText and GetMultipleStrings again for its parts.
 */
using System;

using PellaLor.Common.Policy.Filter.Fenvonix;

using TextResourceEntry = PellaLor.Common.Resources.Text.TextResource;

namespace PellaLor.Common.Policy.Filter.Content
{
    internal static class ContentFilterTextResources
    {
        /// <summary>
        /// Upload size limit in kilobytes, written into the upload description and the too-large
        /// message by GetText. In this class it only appears in text.
        /// </summary>
        internal const int DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES = 500;

        /// <summary>
        /// Section name passed with every lookup. The IDs only have meaning inside this section,
        /// and the DNSBL resources reuse the same numbers under their own section.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterContentFilter";

        /// <summary>
        /// Each ID from 0 up is also the index of its English default in TEXT. A new ID must
        /// therefore be added at the same position there, and TEXT's length kept at the highest ID
        /// plus one.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDFilterEnabled = 2;
        internal const int TextIDFilterDisabled = 3;
        internal const int TextIDExtensionsAllowed = 4;
        internal const int TextIDExtensionsForbidden = 5;
        internal const int TextIDFilterStatus = 6;
        internal const int TextIDExtensionsSettings = 7;
        internal const int TextIDExtensionsList = 8;
        internal const int TextIDExtensionName = 9;
        internal const int TextIDNewExtesionName = 10;
        internal const int TextIDErrorMsgExtensionCannotContainDot = 11;
        internal const int TextIDErrorMsgEnteredOnlyDot = 12;
        internal const int TextIDErrorMsgListAlreadyContainsExtension = 13;
        internal const int TextIDFilterStatusDescription = 14;

        internal const int TextIDFilterAttachments = 16;
        internal const int TextIDFilterInlineResources = 17;

        /// <summary>
        /// A single text holding the tab titles. GetMultipleStrings splits it into items, and the
        /// about text in GetText uses the first four.
        /// </summary>
        internal const int TextIDTabTitles = 18;
        
        /// <summary>
        /// A single text holding the phrase toolbar's button labels, split into items by
        /// GetMultipleStrings.
        /// </summary>
        internal const int TextIDAddRemovePhrase = 19;
        
        internal const int TextIDIncludeSubjectInSearch = 20;
        internal const int TextIDCaseInsensitiveSearch = 21;
        internal const int TextIDPhraseList = 22;
        internal const int TextIDCurrentPhrase = 23;
        /// <summary>
        /// GetText fills this text's placeholders with a red span and break tags.
        /// </summary>
        internal const int TextIDBlacklistWarning = 24;
        internal const int TextIDUploadNewResource = 25;
        internal const int TextIDFailedToUploadFile = 26;
        internal const int TextIDThisResourceHasAlreadyBeenAdded = 27;
        /// <summary>
        /// GetText keeps a {0} in this text so the caller can fill in the file name later.
        /// </summary>
        internal const int TextIDResourceCannotBeDisplayed = 28;

        internal const int TextIDWhitelistResourceDescription = 29;
        /// <summary>
        /// Used on its own and inside the about text. In both cases GetText turns its {0} into two
        /// breaks.
        /// </summary>
        internal const int TextIDWhitelistPhrasesDescription = 30;
        internal const int TextIDUploadAttachment = 31;
        internal const int TextIDUploadAttachmentDescription = 32;
        internal const int TextIDUploadAttachmentFilesizeToBig = 33;
        internal const int TextIDAboutDescription = 34;
        internal const int TextIDPleaseSelectAFile = 35;

        /// <summary>
        /// These three IDs sit at the bottom of the int range, below any index of TEXT, so they
        /// cannot clash with a stored text. Each is caught in its own branch before TEXT is
        /// indexed: Heuristics and MaxUploadDescription in GetText, HeuristicsLevelList in
        /// GetMultipleStrings.
        /// </summary>
        internal const int TextIDHeuristics = -2147483647 - 1;
        internal const int TextIDHeuristicsLevelList = -2147483647;
        internal const int TextIDMaxUploadDescription = -2147483646;

        /// <summary>
        /// The names the filter's administration control gives the texts above (by the numbers of an
        /// earlier table of these texts).
        /// </summary>
        internal static class Entries
        {
            /// <summary>
            /// Some numeric prefixes repeat (two _011 and two _013), so the prefix does not
            /// identify an entry; only the assigned ID does.
            /// </summary>
            internal const int _001Content_Filter = TextIDModuleFullName;
            internal const int _002Content_Filter_Description = TextIDModuleDescription;
            internal const int _003Content_Filter_is_Enabled = TextIDFilterEnabled;
            internal const int _004Content_Filter_is_Disabled = TextIDFilterDisabled;
            internal const int _006Filtering_attachments = TextIDFilterStatus;
            internal const int _007Filtering_type = TextIDExtensionsSettings;
            internal const int _008Extensions_handled_by_this_filter = TextIDExtensionsList;
            internal const int _009Type_a_new_extension_here = TextIDExtensionName;
            internal const int _010Allowed_extensions = TextIDExtensionsAllowed;
            internal const int _011Forbidden_extensions = TextIDExtensionsForbidden;
            /// <summary>
            /// Maps to the error shown for an extension with a dot in the middle.
            /// </summary>
            internal const int _011Illegal_use_of__what_you_can_use_this_for_ = TextIDErrorMsgExtensionCannotContainDot;
            internal const int _012Phrase_List = TextIDPhraseList;
            internal const int _013Phrase_Editor = TextIDCurrentPhrase;
            internal const int _013The_extension_is_already_listed = TextIDErrorMsgListAlreadyContainsExtension;
            internal const int _014Add_extension = TextIDNewExtesionName;
            internal const int _016Illegal_text = TextIDBlacklistWarning;
            internal const int _017Text_phrase = TextIDWhitelistPhrasesDescription;
            internal const int _018Toolbar_tablist = TextIDTabTitles;
            internal const int _019Toolbar_phrase_list_items = TextIDAddRemovePhrase;
            internal const int _020Include_the_subject_of_the_email = TextIDIncludeSubjectInSearch;
            internal const int _021Case_insensitive_compare = TextIDCaseInsensitiveSearch;
            internal const int _022Filter_real_attachments = TextIDFilterAttachments;
            internal const int _023Filter_inline_attachments = TextIDFilterInlineResources;
            internal const int _024Specific_attachments = TextIDWhitelistResourceDescription;
            internal const int _025Upload_new_resource = TextIDUploadNewResource;
            internal const int _027The_resource_already_exists_in_the_list = TextIDThisResourceHasAlreadyBeenAdded;
            internal const int _031Upload_resource = TextIDUploadAttachment;
            internal const int _034Copyright = TextIDAboutDescription;
            internal const int _221Attachment_0_not_viewable_Download_it_1 = TextIDResourceCannotBeDisplayed;
        }

        /// <summary>
        /// The names the filter's upload dialog gives the texts above.
        /// </summary>
        internal static class Phrase
        {
            /// <summary>
            /// The file-size message named here is formatted with
            /// DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES by GetText before it is returned.
            /// </summary>
            internal const int SelectAFile = TextIDPleaseSelectAFile;
            internal const int SelectAResourceFileYouWantToInspect = TextIDUploadAttachmentDescription;
            internal const int SelectedFileExceededTheMaximumUploadSize = TextIDUploadAttachmentFilesizeToBig;
        }

        /// <summary>
        /// English defaults indexed by text ID, 36 entries (TextIDPleaseSelectAFile + 1). Markers
        /// such as |FILTERNAME| are plain text to string.Format, which only replaces {n}
        /// placeholders in the looked-up text.
        /// </summary>
        internal static readonly string[] TEXT = new string[TextIDPleaseSelectAFile + 1]
        {
            "PellaLor Content Filter",
            "Filters e-mails based on content",
            "Content filter is enabled",
            "Content filter is disabled",
            "Extensions are allowed",
            "Extensions are forbidden",
            "Filter status:",
            "Extensions settings:",
            "Extensions list:",
            "Enter an extesion name to add",
            "New extension to add:",
            "Extension name cannot contain '.' in the middle. Please enter valid extension name",
            "You have entered only '.' which is not allowed. Please enter valid extension name",
            "Extension list already contains inserted extension. Please enter different extension name",
            "Enables or disables content filtering.",
            "|FILTERNAME| filters e-mails based on their content. With this filter it is possible to control the types of attachments that are considered safe - or which that are considered unsafe." +
                "|STRONG|Filter status|/STRONG|" +
                "Enables or disables content filtering." +

                "|STRONG|Extension settings|/STRONG|" +
                "Indicates whether the file extensions in the list are the only file extensions " +
                "which are considered safe or which are considered unsafe." +
                "|BR|" +
                "If the filter is configured to |ALLOWED| then only the listed file extensions are " +
                "considered safe, and all other types of file attachments will be blocked." +
                "|BR|" +
                "If the filter is configured to |FORBIDDEN| then the listed file extensions will be " +
                "considered harmfull, and therefore will be blocked." +

                "|STRONG|Extension list|/STRONG|" +
                "Shows the list of file extensions that are allowed or forbidden." +
                
                "|STRONG|New extension to add|/STRONG|" +
                "The textbox here can be used to insert new file extensions that should be added " +
                "to the extension list. Insert only the name of the file extension (e.g. the \"exe\" part " +
                "of the file \"setup.exe\")",
            "Filter attachments",
            "Filter inline resources",
            "Whitelist phrases|SEP|Blacklist phrases|SEP|Whitelist attachments|SEP|Blacklist attachments",

            "Add phrase|SEP|Remove phrase|SEP|Edit phrase|SEP|Save phrase|SEP|Cancel edit",

            "Include subject in search",
            "Case insensitive search",
            "Phrase list",
            "Current phrase",

            "|WARNING|" +
            "Note: Do not use this list to blacklist common spam words like Viagra, Watches, Cheap etc. " +
            "as it will have very little effect." +
            "|/WARNING|" +
            "Due to the way spammers create spam phrases a word filter like this will have almost " +
            "no effect at all and you should instead let the other filters do this work as they are much better " +
            "at detecting spam." +
            "|BR|" +
            "Use this blacklist to block e-mails with very specific words or phrases that are unwanted and do not change.",

            "Upload new resource",
            "Failed to upload file",
            "This resource has already been added",
            "The file |FILENAME| cannot be displayed. |LINK|Download|/LINK|",

            "This feature enables you to upload images and/or other types of attachments that you would " +
                "like to whitelist. This could for example be used to whitelist e-mails that contains your " +
                "company logo in a signature etc.",

            "This feature enables you to build a list of words and/or phrases that will ensure an e-mail being delivered " +
                "in your mailboxes in case the they exists in the inbound e-mails. You can for example enter your " +
                "company signature or parts from this." +
                "|BR|" +
                "Please note that in case of multiline phrases being entered in the whitelist, then these may be " +
                "modified by the sending e-mail program while being replied and thus does not resemble the original " +
                "phrases. It is therefore recommended to enter each line as a single phrase.",

            "Upload attachment",
            "Maximum file size of attachment allowed is |FILESIZE| kilobytes",
            "File size exceeds maximum allowed length of |FILESIZE| kilobytes",

            "|FILTERNAME| filters e-mails based on their content. With this filter it is possible to control the types " +
                "of words, phrases and attachments that are considered safe - or which that are considered unsafe." +
                "|WHITELISTPHRASES_DESCRIPTION|" +
                "|BLACKLISTPHRASES| This is basically the same as whitelisted phrases except that if a specified word " +
                "or phrase is included in an inbound e-mail then it will be blocked." +
                "|WHITELISTATTACHMENTS_DESCRIPTION|" +
                "|BLACKLISTATTACHMENTS| This feature enables you to control exactly which types of attachments that " +
                "are considered safe or unsafe based upon their type.",
            "Please select a file"
        };

        /// <summary>
        /// Returns the text for textID in the given language. The last branch indexes TEXT
        /// directly, so any ID other than the two handled first must lie between 0 and 35. The
        /// formatting branches fill placeholders in the looked-up text; a text with no placeholders
        /// comes back unchanged.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string returnString;
            if (textID == Content.ContentFilterTextResources.TextIDMaxUploadDescription)
            {
                // Uses the upload description's text but puts '|' into its {0}. The
                // TextIDUploadAttachmentDescription branch puts 500 there instead, so this variant
                // carries a separator in place of the size.
                returnString = string.Format(TextResourceEntry.GetText(languageID, Content.ContentFilterTextResources.TEXT_SECTION, Content.ContentFilterTextResources.TextIDUploadAttachmentDescription, Content.ContentFilterTextResources.TEXT[Content.ContentFilterTextResources.TextIDUploadAttachmentDescription]), "|");
            }
            else if (textID == Content.ContentFilterTextResources.TextIDHeuristics)
            {
                // Heuristics text comes from the Fenvonix filter resources, entry 2, not from this
                // section.
                returnString = FenvonixFilterTextResource.GetText(languageID, 2);
            }
            else
            {
                // The fallback passed to the lookup is the English entry at the same index.
                returnString = TextResourceEntry.GetText(languageID, Content.ContentFilterTextResources.TEXT_SECTION, textID, Content.ContentFilterTextResources.TEXT[textID]);
                
                // For the warning, {0} opens a red span, {1} closes it and adds two breaks, and
                // {2} adds two breaks.
                if (textID == Content.ContentFilterTextResources.TextIDBlacklistWarning)
                {
                    // Preserving line breaks
                    returnString = string.Format(returnString, "<span style=\"color:red;\">", "</span><br/><br/>", "<br/><br/>");
                }
                else if (textID == Content.ContentFilterTextResources.TextIDResourceCannotBeDisplayed)
                {
                    // {0} is put back as "{0}" so the result can still be formatted with a file
                    // name; {1} and {2} become '|'. Example: "File {0}: {1}Download{2}" becomes
                    // "File {0}: |Download|".
                    returnString = string.Format(returnString, "{0}", "|", "|");
                }
                else if (textID == Content.ContentFilterTextResources.TextIDWhitelistPhrasesDescription)
                {
                    // Preserving line breaks
                    returnString = string.Format(returnString, "<br/><br/>");
                }
                else if (textID == Content.ContentFilterTextResources.TextIDAboutDescription)
                {
                    // Preserving line breaks
                    string[] text = GetMultipleStrings(languageID, Content.ContentFilterTextResources.TextIDTabTitles);
                    // Arguments: {0} is the module name, {1} is the first tab title in bold plus
                    // the whitelist phrase description, {2} is the second title, {3} is the third
                    // title plus the whitelist attachment description, and {4} is the fourth
                    // title, each preceded by two breaks. The recursive GetText calls use IDs that
                    // do not reach this branch again. text must have at least four items, or
                    // indexing it throws.
                    returnString = string.Format(returnString, new object[] { GetText(languageID, Content.ContentFilterTextResources.TextIDModuleFullName), "<br/><br/><b>" + text[0] + "</b>: " + GetText(languageID, Content.ContentFilterTextResources.TextIDWhitelistPhrasesDescription), "<br/><br/><b>" + text[1] + "</b>: ", "<br/><br/><b>" + text[2] + "</b>: " + GetText(languageID, Content.ContentFilterTextResources.TextIDWhitelistResourceDescription), "<br/><br/><b>" + text[3] + "</b>: " });
                }
                else if (textID == Content.ContentFilterTextResources.TextIDUploadAttachmentDescription)
                {
                    // {0} becomes 500, the default kilobyte limit.
                    returnString = string.Format(returnString, DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES);
                }
                else if (textID == Content.ContentFilterTextResources.TextIDUploadAttachmentFilesizeToBig)
                {
                    // Uses the same limit as the upload description, so both messages show the
                    // same number.
                    returnString = string.Format(returnString, DEFAULT_MAXIMUM_FILESIZE_IN_KILOBYTES);
                }
            }

            return returnString;
        }

        /// <summary>
        /// Returns the items of a multi-item text. The level list comes from the Fenvonix
        /// resources. The tab titles and toolbar labels are formatted with '|' and split. Any other
        /// ID is still looked up, so it must lie between 0 and 35, and yields an empty array.
        /// </summary>
        internal static string[] GetMultipleStrings(int languageID, int textID)
        {
            if (textID == Content.ContentFilterTextResources.TextIDHeuristicsLevelList)
            {
                // Heuristics levels come from the Fenvonix resources, entry 5.
                return FenvonixFilterTextResource.GetMultipleEntryText(languageID, 5);
            }

            string text = TextResourceEntry.GetText(languageID, Content.ContentFilterTextResources.TEXT_SECTION, textID, Content.ContentFilterTextResources.TEXT[textID]);
            
            if (textID == Content.ContentFilterTextResources.TextIDTabTitles)
            {
                // Each {n} becomes '|', then empty pieces are dropped. Example: "A{0}B{1}C{2}D"
                // gives "A|B|C|D" and four items; a text with no '|' and no placeholders gives a
                // single item.
                return string.Format(text, "|", "|", "|").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if (textID == Content.ContentFilterTextResources.TextIDAddRemovePhrase)
            {
                // Same as the tab titles but with four placeholders, for the phrase toolbar's
                // labels.
                string ret = string.Format(text, "|", "|", "|", "|");

                return ret.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }

            return new string[0] { };
        }
    }
}
