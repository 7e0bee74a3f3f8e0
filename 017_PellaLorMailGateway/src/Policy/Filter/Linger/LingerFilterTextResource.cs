/*
 * Supplies the Linger filter's localized texts. Each integer ID is looked up in one text section
 * through TextResource, with the built-in string at the same index of TEXT as the fallback. A few
 * IDs are post-processed with String.Format to insert HTML markup and other texts, and a sentinel
 * ID builds the help description by joining four other texts. The dialog constants only alias
 * existing IDs, so they return the same texts.
 */
using System;

using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Policy.Filter.Linger
{
    /// <summary>
    /// Resource for PellaLor Linger Filter.
    /// </summary>
    internal static class LingerFilterTextResource
    {
        /// <summary>
        /// Every lookup passes this section name together with the text ID, so changing it changes
        /// which stored texts are found.
        /// </summary>
        internal const string TEXT_SECTION = "CommonMailFilterLingerFilter";



        /// <summary>
        /// IDs run consecutively from 0 to 14 and double as indexes into TEXT. A new ID needs its
        /// fallback string at the same position.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDAcceptSenderLingerTime = 2;
        internal const int TextIDLingerThreshold = 3;
        internal const int TextIDLingerAbout_1 = 4;
        internal const int TextIDLingerAbout_2 = 5;
        internal const int TextIDAcceptSenderLingerTimeDescription = 6;
        internal const int TextIDOfficeHours = 7;
        internal const int TextIDOfficeHoursLingerTime = 8;
        internal const int TextIDNonOfficeHoursLingerTime = 9;
        internal const int TextIDValidValuesAre0OrAnyPositiveIntegerValue = 10;
        internal const int TextIDActions = 11;
        internal const int TextIDLog = 12;
        internal const int TextIDLogWithCustomText = 13;
        internal const int TextIDEmailsHeldBackForRescan = 14;

        /// <summary>
        /// The names the web administration's Linger filter dialog gives its texts: the actions heading and the
        /// tooltips of its two log buttons, the linger time heading, the tooltips of the minutes
        /// and the office days, and the statistics of the e-mails the filter held back.
        /// </summary>
        internal const int DialogHeadingActions = TextIDActions;
        /// <summary>
        /// Each alias carries the same value as its target, so GetText(languageID,
        /// DialogHeadingTime) looks up ID 2, exactly like TextIDAcceptSenderLingerTime.
        /// </summary>
        internal const int DialogBottonTooltipLogCustom = TextIDLogWithCustomText;
        internal const int DialogBottonTooltipLog = TextIDLog;
        internal const int DialogHeadingTime = TextIDAcceptSenderLingerTime;
        internal const int DialogTooltipTime = TextIDValidValuesAre0OrAnyPositiveIntegerValue;
        internal const int DialogTooltipDay = TextIDOfficeHours;
        internal const int StatisticsHogLinger = TextIDEmailsHeldBackForRescan;
        /// <summary>
        /// A sentinel outside the 0 to 14 range. GetText intercepts it before indexing TEXT, so it
        /// never reaches the array.
        /// </summary>
        internal const int TextIDHelpDescription = int.MinValue;



        /// <summary>
        /// GetText
        /// </summary>
        /// <param name="languageID"></param>
        /// <param name="textID"></param>
        internal static string GetText(int languageID, int textID)
        {
            // The sentinel must be checked first, because TEXT[int.MinValue] would throw.
            if (textID == TextIDHelpDescription)
            {
                // Each part is fetched by a recursive call, so the two About texts and the
                // description go through their own formatting branches below before being joined
                // with line breaks. The heading is wrapped in bold.
                return String.Concat(GetText(languageID,TextIDLingerAbout_1), "<br/><br/>", GetText(languageID,TextIDLingerAbout_2), "<br/><br/><b>", GetText(languageID,TextIDAcceptSenderLingerTime), "</b><br/>", GetText(languageID,TextIDAcceptSenderLingerTimeDescription));
            }

            // TEXT[textID] is the fallback text, so textID must lie between 0 and 14. Any other
            // value throws before the lookup happens.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // The first About text gets the module full name as its first argument, followed by an
            // anchor opening tag, its closing tag, line breaks and italic tags.
            if (textID == TextIDLingerAbout_1)
            {
                text = String.Format(text,GetText(languageID,TextIDModuleFullName),"<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">", "</a>", "<br/><br/>", "<i>", "</i>", "<br/><br/>");
            }
            else if (textID == TextIDLingerAbout_2)
            {
                // The second About text gets list markup: an opening list with its first item, two
                // item separators, the list close and a line break pair.
                text = String.Format(text, "<br/><br/><ul><li>", "</li><li>", "</li><li>", "</li></ul>", "<br/><br/>");
            }
            else if (textID == TextIDAcceptSenderLingerTimeDescription)
            {
                text = String.Format(text, GetText(languageID, TextIDAcceptSenderLingerTime), TextIDValidValuesAre0OrAnyPositiveIntegerValue, 20);
            }

            // Texts for any other valid ID are returned as looked up, without formatting.
            return text;        
        }


        /// <summary>
        /// Fifteen fallback strings, indexed by text ID from 0 to 14. The order must match the ID
        /// constants above.
        /// </summary>
        internal static readonly string[] TEXT = { 
            "PellaLor Linger Filter",
            "Improves filtering accuracy of e-mails sent from unknown senders",
            "Accept sender linger time",
            "Linger threshold",
            "|FILTERNAME| filters e-mails based on a variant of |LINK|greylisting|/LINK|.|BR|E-mails with low or no spam-score sent from unknown senders will be marked for rescan instead of rejected as normally seen with greylisting. After a short delay (|ITALIC|linger time|/ITALIC|) the e-mails will be rescanned by the filters - thus allowing other filters that base their filtering on dynamic data to learn about new spam in the mean time.|BR|E-mails sent from known senders will be let through without any delay.",
            "The filter maintains a list of known senders and recipients based upon mailbox, domain and ip-address and filters e-mails based upon this list:|BR|If an e-mail is sent from an unknown sender the e-mail will be marked for a later rescan.|BR|When a sender has been seen coming from a given IP-address, it automatically bypasses the rescan function.|BR|When several senders from the same domain have been seen coming from the same IP-address, senders from the same domain automatically bypasses the rescan function when coming from the same IP-address.|BR|In contrast to normal greylisting no e-mails are ever rejected and thus no e-mails are ever lost and the system overcomes some of the typical problems with some e-mail systems in conjunction with greylisting.|BR|The only disadvantage is, as seen with all types of greylisting, that some legitimate e-mails may be delayed - although this is often quickly overcome by the automatic bypass feature.",
            "The \"|ACCEPT_SENDER_LINGER_TIME|\" allows for changing the number of minutes an e-mail is being held back in the rescan queue. The default is |DEFAULT_OFFICE_HOURS| minutes in office hours and |DEFAULT_NON_OFFICE_HOURS| minutes in non-office hours.",
            "Office hours",
            "Office hours linger time",
            "Non-office hours linger time",
            "Valid values are 0 or any positive integer value",
            "Actions",
            "Log",
            "Log with a custom text",
            "E-mails held back for rescan"
        };
    }
}
