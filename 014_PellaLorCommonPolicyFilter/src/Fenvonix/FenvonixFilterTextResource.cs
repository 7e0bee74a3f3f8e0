/*
 * Supplies the localized, partly HTML-formatted texts for the antivirus and antispyware variants
 * of a mail filter. Each text has an integer ID. Non-negative IDs index the built-in English TEXT
 * array and are fetched through TextResource under one section. Negative IDs name composed texts:
 * GetText builds them by recursively fetching other IDs and filling their numbered format items
 * with HTML fragments, product and partner names, buy links and entries of the lists read by
 * GetMultipleEntryText. The nested classes hold only constants that give other callers alternative
 * names for the same IDs.
 */
using System;
using PellaLor.Common.License;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Fenvonix
{
    /// <summary>
    /// Text resource class for the Fenvonix Email filter module.
    /// </summary>
    internal static class FenvonixFilterTextResource
    {
        /// <summary>
        /// Link targets for the malware word in the about text, one for the virus variant and one
        /// for the spyware variant.
        /// </summary>
        private const string WIKIPEDIA_VIRUS_URL = "http://en.wikipedia.org/wiki/Computer_virus";
        private const string WIKIPEDIA_SPYWARE_URL = "http://en.wikipedia.org/wiki/Spyware";
        /// <summary>
        /// Section passed to every TextResource lookup in this class, together with the ID and the
        /// matching built-in TEXT entry.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterFenvonixFilter";

        #region Standard Text idenifications

        /// <summary>
        /// Each non-negative ID is the position of its string in TEXT and must stay equal to that
        /// index. GetText and GetMultipleEntryText index TEXT with these IDs directly, so an ID
        /// above 18 throws IndexOutOfRangeException.
        /// </summary>
        private const int TextIDHowShouldMalwareBeHandledHeader = 0;
        internal const int TextIDTypeOfScanHeader = 1;
        internal const int TextIDHeuristicsHeader = 2;
        /// <summary>
        /// IDs 3, 4, 5 and 16 are lists: their TEXT entries hold comma-separated items and are read
        /// through GetMultipleEntryText.
        /// </summary>
        internal const int TextIDCleanTypeList = 3;
        internal const int TextIDScanTypeList = 4;
        internal const int TextIDHeuristicLevelList = 5;
        internal const int TextIDTypeOfScan = 6;
        internal const int TextIDHeuristics = 7;
        private const int TextIDHowShouldMalwareBeHandled = 8;
        private const int TextIDAboutDescription = 9;
        private const int TextIDMissingLicense = 10;
        internal const int TextIDVIRUSfighterModuleShortName = 11;
        internal const int TextIDSPYWAREfighterModuleShortName = 12;
        internal const int TextIDVIRUSfighterModuleDescription = 13;
        internal const int TextIDSPYWAREfighterModuleDescription = 14;
        private const int TextIDShortNameForSolutionName = 15;
        /// <summary>
        /// List of malware words; callers take entry 0 for the virus variant and entry 1 for the
        /// spyware variant.
        /// </summary>
        private const int TextIDMalwareTypes = 16;
        internal const int TextIDReplaceWithSafeContentBodyAndAttachOriginal = 17;
        internal const int TextIDReplaceWithSafeContentBody = 18;
        /// <summary>
        /// Negative IDs have no TEXT entry. GetText starts them from an empty string, and only the
        /// branch matching the ID builds their text. Counting up from int.MinValue keeps them clear
        /// of every TEXT index.
        /// </summary>
        internal const int TextIDSPYWAREfighterAboutDescription = int.MinValue;
        internal const int TextIDVIRUSfighterAboutDescription = int.MinValue + 1;
        internal const int TextIDVIRUSfighterMissingValidLicense = int.MinValue + 2;
        internal const int TextIDSPYWAREfighterMissingValidLicense = int.MinValue + 3;
        internal const int TextIDVIRUSfighterHowShouldMalwareBeHandled = int.MinValue + 4;
        internal const int TextIDSPYWAREfighterHowShouldMalwareBeHandled = int.MinValue + 5;
        internal const int TextIDVIRUSfighterHowShouldMalwareBeHandledHeader = int.MinValue + 6;
        internal const int TextIDSPYWAREfighterHowShouldMalwareBeHandledHeader = int.MinValue + 7;
        internal const int TextIDVIRUSfighterModuleFullName = int.MinValue + 8;
        internal const int TextIDSPYWAREfighterModuleFullName = int.MinValue + 9;
        internal const int TextIDScanTypeDescription = int.MinValue + 10;
        internal const int TextIDHeuristicsDescription = int.MinValue + 11;
        internal const int TextIDHowShouldMalwareBeHandledModernHeader = int.MinValue + 12;
        internal const int TextIDHowShouldMalwareBeHandledModernDescription = int.MinValue + 13;

        /// <summary>
        /// The names the antivirus filter's web dialog gives the texts above, among them the
        /// multiple-entry lists it takes the labels of the heuristic levels and of the scan types
        /// from (in the order of those lists).
        /// </summary>
        internal static class ResourceIndexEnum
        {
            /// <summary>
            /// Aliases that resolve to negative IDs must be read through GetText; passing them to
            /// GetMultipleEntryText would index TEXT with a negative number and throw.
            /// </summary>
            internal const int Antivirus_ShortDescription = TextIDVIRUSfighterModuleFullName;
            internal const int AntivirusUsageRecommendation = TextIDVIRUSfighterAboutDescription;
            internal const int AntivirusCleanType = TextIDVIRUSfighterHowShouldMalwareBeHandledHeader;
            internal const int Email_Manipulation = TextIDHeuristics;
            internal const int InfectionHandling = TextIDTypeOfScan;
            internal const int ScanMethod = TextIDScanTypeDescription;
            internal const int HeuristicLevel = TextIDHeuristicsDescription;
            internal const int SpywareScan = TextIDSPYWAREfighterModuleFullName;
            internal const int CleanType_Options = TextIDCleanTypeList;
            internal const int CleanType_ManipulatedEmail = TextIDHeuristicLevelList;
            internal const int CleanType_InfectedEmail = TextIDScanTypeList;
        }

        /// <summary>
        /// The names the content filter's administration control gives the texts above, by their
        /// number: the heuristics header and the list of the heuristic levels.
        /// </summary>
        internal static class Entries
        {
            /// <summary>
            /// Requested through GetText, this ID yields the heuristics question with a bold
            /// Heuristics title and line break filled into its first format item.
            /// </summary>
            internal const int _002Heuristics_level = TextIDHeuristicsHeader;
            /// <summary>
            /// Read as a list, the built-in text gives its entries in the stored order Normal, Off,
            /// High.
            /// </summary>
            internal const int _005Heuristics_level = TextIDHeuristicLevelList;
        }

        #endregion

        /// <summary>
        /// Built-in English texts indexed by the non-negative IDs, 19 entries from 0 to 18.
        /// Adjacent literals joined by + form one entry, so entry 3 is a single comma-separated
        /// string holding four handling options, and entry 9 is the whole about text.
        /// </summary>
        internal static readonly string[] TEXT = {
            @"|CLEANTYPE|Configure what should be done with the e-mail if |MALWARETYPE| is found",
            @"|SCANTYPE|How should the scan be performed",
            @"|HEURISTICS|How thorough should the scan be",
            "Replace e-mail with safe content," +            
            "Replace e-mail with safe content and attach original in safe format," +
            "Delete e-mail," +
            "Leave e-mail intact",
            "Normal,Quick,Full",
            "Normal,Off,High",   
            "Scan type",
            "Heuristics",
             "How should |MALWARETYPE| be handled",
            "|MODULENAME| is an add-on product for |SOLUTIONNAME| which scans e-mails for |MALWARETYPE|." +
            "|BR|If |MALWARETYPE| are detected in an e-mail the filter will ensure that the malware are contained in the way you choose." +
            "|BR|Please note: This add-on product requires a separate license. " +
            "Licenses can be bought |LINK|online|/LINK| or you can contact our |LINK|sales department|/LINK|." +
            "|BR||SCANTYPE|Configure how the scan should be performed." +
            "|QUICK|: The scan is done as fast as possible but at the expense of accuracy." +
            "|NORMAL|: This is the default setting and provides a fair combination of accuracy and speed." +
            "|FULL|: The scan is done with the most accuracy but at the expense of speed." +
            "|HEURISTICS|Configure how \"intelligent\" the scan is done." +
            "|OFF|: The scan is only done based upon definitions of known |MALWARETYPE|." +
            "|NORMAL|: The scan is done based upon definitions and with a fair use of \"intelligence\" for detection of unknown |MALWARETYPE|." +
            "|HIGH|: A thorough scan is done upon the e-mail to detect unknown |MALWARETYPE|." +
            "|CLEANTYPE|Configure what should be done to the e-mail if |MALWARETYPE| are found." +
            "|REPLACE|: Replace the e-mail with a safe e-mail" +
            "|ATTACHORIGINAL|: Replaces the e-mail with a safe e-mail which has the original e-mail quarantined in an encrypted zip-file. This way the original e-mail can always be retrieved in case it is needed." +
            "|DELETE|: Delete the e-mail." +
            "|LEAVEINTACT|: Leave the e-mail intact",
            "You are missing a valid license for |MODULENAME|." +
            "|BR|No detection of |MALWARETYPE| will be performed and you are |WARNING|without maximum protection|/WARNING|." +
            "|BR|Licenses can be bought |LINK|online|/LINK| or you can contact our |LINK|sales department|/LINK| for additional information.",
            "|VIRUSFIGHTER| Antivirus Filter",
            "|SPYWAREFIGHTER| Antispyware Filter",
            "Scans e-mails for virus",
            "Scans e-mails for spyware",
            "|SHORTNAME| for |SOLUTIONNAME|",
            "viruses,spyware,malware",
            "|UNWANTEDEMAIL|The original e-mail has been quarantined in an encrypted zip file attached to this e-mail." +
            "|BR|To retrieve the original e-mail which includes the unwanted content, unpack the attached file by using the password: " +
            "|PASSWORD||BOLD|WARNING: IT CAN BE HARMFULL TO YOUR COMPUTER IF YOU DO THIS.|/BOLD|",
            "The original e-mail has been classified as unwanted. The reason is:|REASON|"
        };

        /// <summary>
        /// Returns the text for textID in the given language. A non-negative ID is first fetched
        /// from TextResource, while a negative ID starts as an empty string. The if-chain then
        /// replaces or formats the text for IDs that need composing. Any other non-negative ID is
        /// returned as fetched. Composed branches call GetText recursively, and each chain ends in
        /// IDs with no further composition.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // The check keeps negative IDs from indexing TEXT. TEXT[textID] is evaluated as an
            // argument, so a non-negative ID past the array end throws before TextResource is
            // called.
            string rawText = textID > -1
                                 ? TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID])
                                 : string.Empty;
            // Derives a plain title from the composed virus handling header by taking everything
            // between its first <b> and its first </b>. Example: for "<b>Title</b><br/>Body",
            // start is the position just after <b> (+3 is the tag length), and the result is
            // "Title".
            if (textID == TextIDHowShouldMalwareBeHandledModernHeader)
            {
                rawText = GetText(languageID, TextIDVIRUSfighterHowShouldMalwareBeHandledHeader);

                int start = rawText.IndexOf("<b>", StringComparison.InvariantCulture) + 3;
                int end = rawText.IndexOf("</b>", StringComparison.InvariantCulture);
                
                // If </b> is missing, end is -1, the length is negative and Substring throws
                // ArgumentOutOfRangeException.
                rawText = rawText.Substring(start, end - start);
            }
            else if (textID == TextIDHowShouldMalwareBeHandledModernDescription)
            {
                // The description is the same composed header with everything up to and including
                // its first <br/> dropped. The +5 is the length of "<br/>", so
                // "<b>Title</b><br/>Body" gives "Body".
                rawText = GetText(languageID, TextIDVIRUSfighterHowShouldMalwareBeHandledHeader);

                int end = rawText.IndexOf("<br/>", StringComparison.InvariantCulture) + 5;

                rawText = rawText.Substring(end);
            }
            else if (textID == TextIDScanTypeDescription)
            {
                // Reads the raw question directly instead of through GetText, so the bold title
                // added by the TypeOfScanHeader branch is not inserted. Formatting with an empty
                // string clears the first format item and leaves only the question.
                rawText = TextResource.GetText(languageID, TEXT_SECTION, TextIDTypeOfScanHeader, TEXT[TextIDTypeOfScanHeader]);
                rawText = string.Format(rawText, string.Empty);
            }
            else if (textID == TextIDHeuristicsDescription)
            {
                // Same as the scan type description, applied to the heuristics question.
                rawText = TextResource.GetText(languageID, TEXT_SECTION, TextIDHeuristicsHeader, TEXT[TextIDHeuristicsHeader]);
                rawText = string.Format(rawText, string.Empty);
            } 
            else if (textID == TextIDVIRUSfighterModuleShortName)
            {
                // Fills the first format item with partner phrase 2 for the configured partner;
                // the spyware branch below uses phrase 3.
                rawText = string.Format(rawText,
                    CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 2));
            }
            else if (textID == TextIDSPYWAREfighterModuleShortName)
            {
                rawText = string.Format(rawText,
                    CommonPartnerPhrases.GetText(Configuration.PartnerID, languageID, 3));
            }
            else if (textID == TextIDVIRUSfighterModuleFullName || textID == TextIDSPYWAREfighterModuleFullName)
            {
                // ID 15 has no branch of its own, so this returns the fetched "short name for
                // solution name" entry. Its first and second format items receive the variant's
                // short name and the product name.
                rawText = GetText(languageID, TextIDShortNameForSolutionName);
                if (textID == TextIDVIRUSfighterModuleFullName)
                {
                    rawText = string.Format(rawText,
                        GetText(languageID, TextIDVIRUSfighterModuleShortName),
                        WhitelabelConfiguration.ProductName);
                }
                else if (textID == TextIDSPYWAREfighterModuleFullName)
                   { 
                       rawText = string.Format(rawText,
                        GetText(languageID, TextIDSPYWAREfighterModuleShortName),
                        WhitelabelConfiguration.ProductName);
                   }  
            }
            else if (textID == TextIDTypeOfScanHeader)
            {
                // Puts the bold Scan type label and a line break into the first format item of the
                // fetched question.
                rawText = string.Format(rawText, "<b>" + GetText(languageID, TextIDTypeOfScan) + "</b><br/>");
            }
            else if (textID == TextIDHeuristicsHeader)
            {
                // Same as the scan type header, using the bold Heuristics label.
                rawText = string.Format(rawText, "<b>" + GetText(languageID, TextIDHeuristics) + "</b><br/>");
            }
            else if (textID == TextIDVIRUSfighterHowShouldMalwareBeHandledHeader ||
                textID == TextIDSPYWAREfighterHowShouldMalwareBeHandledHeader)
            {
                // Text 0 has no composing branch, so this is the fetched handling header. Its
                // first item receives the bold handling question for the variant, and its second
                // item the malware word (list entry 0 for virus, 1 for spyware).
                rawText = GetText(languageID, TextIDHowShouldMalwareBeHandledHeader);
                if (textID == TextIDVIRUSfighterHowShouldMalwareBeHandledHeader)
                {
                    rawText = string.Format(rawText, "<b>" + GetText(languageID, TextIDVIRUSfighterHowShouldMalwareBeHandled) + "</b><br/>",
                        GetMultipleEntryText(languageID, TextIDMalwareTypes)[0]);
                } 
                else if (textID == TextIDSPYWAREfighterHowShouldMalwareBeHandledHeader)
                {
                    rawText = string.Format(rawText,
                        "<b>" + GetText(languageID, TextIDSPYWAREfighterHowShouldMalwareBeHandled) + "</b><br/>",
                        GetMultipleEntryText(languageID, TextIDMalwareTypes)[1]);
                }
            }
            else if (textID == TextIDVIRUSfighterAboutDescription || textID == TextIDSPYWAREfighterAboutDescription)
            {
                // Text 9 is filled with 28 arguments, items {0} to {27}. A translation must use no
                // item above {27}, or string.Format throws FormatException.
                rawText = TextResource.GetText(languageID,
                    TEXT_SECTION, TextIDAboutDescription, TEXT[TextIDAboutDescription]);
                // Defaults for the variant-specific values; one of the two inner branches below
                // sets each of them.
                string productName = string.Empty;
                string productUrl = string.Empty;                
                string malwareName = string.Empty;
                string single = string.Empty;
                string how = string.Empty;
                if (textID == TextIDVIRUSfighterAboutDescription)
                {
                    productName = GetText(languageID, TextIDVIRUSfighterModuleFullName);
                    productUrl = WIKIPEDIA_VIRUS_URL;
                    malwareName = GetMultipleEntryText(languageID, TextIDMalwareTypes)[0];
                    // Both variants build the buy link from the same page key and code.
                    single = GotoPageManager.GetUrl("BUYNOW",
                        languageID, "VFSMTP");
                    how = GetText(languageID,TextIDVIRUSfighterHowShouldMalwareBeHandled);
                }
                else if (textID == TextIDSPYWAREfighterAboutDescription)
                {
                    productName = GetText(languageID, TextIDSPYWAREfighterModuleFullName);
                    productUrl = WIKIPEDIA_SPYWARE_URL;
                    malwareName = GetMultipleEntryText(languageID, TextIDMalwareTypes)[1];
                    single = GotoPageManager.GetUrl("BUYNOW",
                        languageID, "VFSMTP");
                    how = GetText(languageID, TextIDSPYWAREfighterHowShouldMalwareBeHandled);
                }
                // The lists are shown in a different order than stored. Scan types come as entries
                // 1, 0, 2 (Quick, Normal, Full in the built-in list), and heuristic levels as 1,
                // 0, 2 (Off, Normal, High), each level item followed by the malware word. The four
                // clean types keep their stored order. The closing </li></ul> is appended after
                // Format, outside the format string.
                rawText = string.Format(rawText, productName, WhitelabelConfiguration.ProductName,
                    malwareName,
                    "<br/><br/>",
                    "<a href=\"" + productUrl + "\" target=\"_blank\">" + malwareName + "</a>",
                    "<br/><br/>",
                    "<a href=\"" + single + "\" target=\"_blank\">",
                    "</a>",
                    "<a href=\"/HelpSupport.aspx?contactsales=1\">",
                    "</a>",
                    "<br/><br/>",
                    "<b><i>" + GetText(languageID, TextIDTypeOfScan) + ":</i></b>&nbsp;",
                    "<ul><li>" + GetMultipleEntryText(languageID, TextIDScanTypeList)[1],
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDScanTypeList)[0],
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDScanTypeList)[2],
                    "</li></ul><b><i>" + GetText(languageID, TextIDHeuristics) + ":</i></b>&nbsp;",
                    "<ul><li>" + GetMultipleEntryText(languageID, TextIDHeuristicLevelList)[1],
                    malwareName,
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDHeuristicLevelList)[0],
                    malwareName,
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDHeuristicLevelList)[2],
                    malwareName,
                    "</li></ul><b><i>" + how + ":</i></b>&nbsp;",
                    malwareName,
                    "<ul>" +
                    "<li>" + GetMultipleEntryText(languageID, TextIDCleanTypeList)[0],
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDCleanTypeList)[1],
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDCleanTypeList)[2],
                    "</li><li>" + GetMultipleEntryText(languageID, TextIDCleanTypeList)[3]) + "</li></ul>";
            }
            else if (textID == TextIDVIRUSfighterMissingValidLicense || textID == TextIDSPYWAREfighterMissingValidLicense)
            {
                // Text 10 receives ten items, {0} to {9}: the full module name, a paragraph break,
                // the linked malware word, the opening and closing of a red bold uppercase span, a
                // second break, and the opening and closing tags of the buy link and of the sales
                // contact link.
                rawText = TextResource.GetText(languageID,
                    TEXT_SECTION, TextIDMissingLicense, TEXT[TextIDMissingLicense]);
                if (textID == TextIDVIRUSfighterMissingValidLicense)
                {
                    rawText = string.Format(rawText,
                    GetText(languageID, TextIDVIRUSfighterModuleFullName),
                    "<br/><br/>",
                    "<a href=\"http://en.wikipedia.org/wiki/Computer_virus\" target=\"_blank\">" +
                    GetMultipleEntryText(languageID, TextIDMalwareTypes)[0] + "</a>",
                    "<span style=\"color:red;font-weight:bold;text-transform:uppercase;\">",
                    "</span>",
                    "<br/><br/>",
                    "<a href=\"" +
                    GotoPageManager.GetUrl("BUYNOW",
                        languageID, "VFSMTP") +
                    "\" target=\"_blank\">",
                    "</a>",
                    "<a href=\"/HelpSupport.aspx?contactsales=1\">",
                    "</a>");
                } 
                else if (textID == TextIDSPYWAREfighterMissingValidLicense)
                {
                    // Same argument layout as the virus branch, with the spyware full name, its
                    // link target and malware list entry 1.
                    rawText = string.Format(rawText,
                    GetText(languageID, TextIDSPYWAREfighterModuleFullName),
                    "<br/><br/>",
                    "<a href=\"http://en.wikipedia.org/wiki/Spyware\" target=\"_blank\">" +
                    GetMultipleEntryText(languageID, TextIDMalwareTypes)[1] + "</a>",
                    "<span style=\"color:red;font-weight:bold;text-transform:uppercase;\">",
                    "</span>",
                    "<br/><br/>",
                    "<a href=\"" +
                    GotoPageManager.GetUrl("BUYNOW",
                        languageID, "VFSMTP") +
                    "\" target=\"_blank\">",
                    "</a>",
                    "<a href=\"/HelpSupport.aspx?contactsales=1\">",
                    "</a>");
                }
            }
            else if (textID == TextIDVIRUSfighterHowShouldMalwareBeHandled ||
                textID == TextIDSPYWAREfighterHowShouldMalwareBeHandled)
            {
                // The single format item of text 8 receives the malware word of the variant.
                rawText = TextResource.GetText(languageID,
                    TEXT_SECTION, TextIDHowShouldMalwareBeHandled, TEXT[TextIDHowShouldMalwareBeHandled]);
                if (textID == TextIDVIRUSfighterHowShouldMalwareBeHandled)
                { 
                    rawText = string.Format(rawText, GetMultipleEntryText(languageID, TextIDMalwareTypes)[0]);
                } 
                else if (textID == TextIDSPYWAREfighterHowShouldMalwareBeHandled)
                {
                    rawText = string.Format(rawText, GetMultipleEntryText(languageID, TextIDMalwareTypes)[1]);
                }
            }
           
            // IDs that match no branch arrive here unchanged. Non-negative IDs return their
            // fetched text, and a negative ID with no branch returns the empty string.
            return rawText;
        }
 
        /// <summary>
        /// Reads a list-valued text from TextResource, passing its built-in TEXT entry. Only
        /// non-negative IDs are valid here. Callers index the result directly, so the text must
        /// hold at least as many entries as they read: four for the clean types, three for scan
        /// types and heuristic levels, and two for the malware words.
        /// </summary>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
            return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
