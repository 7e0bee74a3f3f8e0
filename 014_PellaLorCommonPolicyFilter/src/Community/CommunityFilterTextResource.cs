/*
 * Supplies the community spam filter's display texts by numeric ID for a given language. IDs 0 to
 * 14 index a built-in English table and are looked up under one text section through
 * TextResource.GetText. Four negative IDs have no table entry: GetText fetches one of the two
 * combined heading texts and cuts it at its first '|' into a heading or a description. The about
 * text is then filled in with the filter's full name and HTML break and bold markup.
 */
using System;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Community
{
    internal static class CommunityFilterTextResource
    {
        /// <summary>
        /// Default English texts, one per ID below. Each entry's position is its ID, so inserting
        /// or reordering entries shifts every later ID and the constants must change to match.
        /// </summary>
        private static readonly string[] TEXT =
        {
            "PellaLor Community Filter",
            "Filters e-mails based on messages blocked by other PellaLor community users.",
            "Disabled - Community filter is disabled, and no spam will be blocked",
            "Very low",
            "Low",
            "Medium - the most common setting",
            "High",
            "Very high",
            "Custom |THRESHOLD| - Enter a sensitivity setting between 0 and 99",
            "Process all mails",
            "Process only e-mails with size below |SIZE| kilobytes",
            "|STRONG|Mail size setting|/STRONG|Set which e-mails should be filtered by the community filter:",
            "|STRONG|Filter threshold|/STRONG|Set the community filter threshold for when a message is considered a spam e-mail. The higher you set the threshold the more e-mails will be marked as spam:",
            "The |FILTERNAME| scans all e-mails for SPAM based on e-mails already blocked by other PellaLor community users.|STRONG|Filter threshold|/STRONG|Specifies the threshold level, i.e. how \"strict\" should the filter be. Note, that the higher the threshold, the more e-mails will be considered as SPAM. We suggest you choose a Medium threshold, as this is the most common level.|BR|You could also choose the custom threshold level, and specify your own sensitivity setting. This is espcially usefull if you wish to \"fine-tune\" the threshold level. The setting must be a number between 0 and 99. The higher the number, the greater the sensitivity level.|STRONG|Mail size setting|/STRONG|Specifies whether or not all e-mails should be processed by the filter, or only e-mails above a certain size (measured in kilobytes).",
            "Custom : Block e-mails with a spam score between |TEXTBOX| and 100"
        };

        /// <summary>
        /// Section name sent with every lookup to TextResource.GetText.
        /// </summary>
        private const string TEXT_SECTION = "CommonMailFilterCommunityFilter";

        /// <summary>
        /// IDs 0 to 14 are indices into TEXT. Any other ID that the switch in GetText does not
        /// handle makes TEXT[textID] throw IndexOutOfRangeException.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDDisabled = 2;

        internal const int TextIDVeryLow = 3;
        internal const int TextIDLow = 4;
        internal const int TextIDMedium = 5;
        internal const int TextIDHigh = 6;
        internal const int TextIDVeryHigh = 7;
        internal const int TextIDCustom = 8;

        internal const int TextIDProcessAllMails = 9;
        internal const int TextIDProcessOnlyBelow = 10;

        internal const int TextIDMailSizeHeading = 11;
        internal const int TextFilterThresholdHeading = 12;

        internal const int TextIDAboutDescription = 13;
        internal const int TextIDBlockEmailsWithASpamScoreBetweenTextAnd100 = 14;


        /// <summary>
        /// These four start at int.MinValue, so they can never match a TEXT index. GetText derives
        /// them from heading texts 11 and 12 instead of reading TEXT.
        /// </summary>
        internal const int TextIDFilterThreshold = - 2147483648;
        internal const int TextIDFilterThresholdDescription = - 2147483647;
        internal const int TextIDMailSize = - 2147483646;
        internal const int TextIDMailSizeDescription = - 2147483645;

        /// <summary>
        /// The names the filter's administration control gives the texts above.
        /// </summary>
        internal const int TextID_FullName = TextIDModuleFullName;
        internal const int TextID_Description = TextIDModuleDescription;
        internal const int TextID_Radio_Disable = TextIDDisabled;
        internal const int TextID_Radio_VeryLow = TextIDVeryLow;
        internal const int TextID_Radio_Low = TextIDLow;
        internal const int TextID_Radio_Medium = TextIDMedium;
        internal const int TextID_Radio_High = TextIDHigh;
        internal const int TextID_Radio_VeryHigh = TextIDVeryHigh;
        internal const int TextID_Radio_Custom = TextIDCustom;
        internal const int TextID_Radio_ProcessAllMails = TextIDProcessAllMails;
        internal const int TextID_Radio_ProcessOnlyMails = TextIDProcessOnlyBelow;
        internal const int TextID_Section_FilterMailSize = TextIDMailSizeHeading;
        internal const int TextID_Section_Spam = TextFilterThresholdHeading;
        internal const int TextID_AboutText = TextIDAboutDescription;

        /// <summary>
        /// Resolves textID for languageID. The derived cases and the about case call back into this
        /// method for their underlying text, and that inner call resolves through the default
        /// branch.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            switch (textID)
            {
                case TextIDMailSize:
                {
                    // The heading text is formatted with an empty string as argument 0 and "|" as
                    // argument 1, then cut at the first '|', keeping the part before it. If the
                    // formatted text has no '|', IndexOf gives -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    string headingAndDescription = string.Format(GetText(languageID,
                        TextIDMailSizeHeading), string.Empty, "|");
                    int beginIndex = headingAndDescription.IndexOf('|');
                    return headingAndDescription.Substring(0, beginIndex);
                }
                case TextIDMailSizeDescription:
                {
                    // Same formatting as the heading case, but this keeps everything after the
                    // first '|'. With no '|' found, beginIndex + 1 is 0 and the whole text is
                    // returned.
                    string headingAndDescription = string.Format(GetText(languageID,
                        TextIDMailSizeHeading), string.Empty, "|");
                    int beginIndex = headingAndDescription.IndexOf('|');
                    return headingAndDescription.Substring(beginIndex + 1);
                }
                case TextIDFilterThreshold:
                {
                    // Splits threshold text 12 the same way, keeping the part before the first
                    // '|'.
                    string headingAndDescription = string.Format(GetText(languageID,
                        TextFilterThresholdHeading), string.Empty, "|");
                    int beginIndex = headingAndDescription.IndexOf('|');
                    return headingAndDescription.Substring(0, beginIndex);
                }
                case TextIDFilterThresholdDescription:
                {
                    // Part of threshold text 12 after its first '|'.
                    string headingAndDescription = string.Format(GetText(languageID,
                        TextFilterThresholdHeading), string.Empty, "|");
                    int beginIndex = headingAndDescription.IndexOf('|');
                    return headingAndDescription.Substring(beginIndex + 1);
                }
                case TextIDAboutDescription:
                    // The looked-up about text is used as a format string, so an unmatched brace
                    // in it makes the next string.Format throw FormatException.
                    string t = TextResource.GetText(languageID,
                        TEXT_SECTION, textID, TEXT[textID]);
                    // Format item 0 receives the filter's full name. Items 1 to 5 receive, in
                    // order, the HTML for a paragraph break plus bold start, a bold end plus line
                    // break, a paragraph break, and then the first two again.
                    t = string.Format (t, GetText (languageID, TextIDModuleFullName),
                        "<br/><br/><b>","</b><br/>","<br/><br/>", "<br/><br/><b>", "</b><br/>");
                    return t;
                default:
                    // TEXT[textID] is evaluated before the call, so an ID outside 0 to 14 throws
                    // here.
                    return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            }
        }
    }
}
