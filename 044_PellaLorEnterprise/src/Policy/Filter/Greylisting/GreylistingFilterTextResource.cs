/*
 * Supplies localized text for the greylisting filter. GetText looks up an entry by language and ID
 * in a shared text resource section and falls back to the built-in English array, then fills
 * placeholders for certain IDs. The ID constants double as indexes into that array, and the PHRASE
 * constants alias them. One synthetic ID builds the help text by joining four other entries with
 * HTML markup.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Common;

namespace PellaLor.Enterprise.Policy.Filter.Greylisting
{
    internal static class GreylistingFilterTextResource
    {
        /// <summary>
        /// Every lookup uses this section key, so changing it makes every ID resolve against a
        /// different section.
        /// </summary>
        internal const string TEXT_SECTION = "EnterpriseMailFilterGreylistingFilter";

        /// <summary>
        /// Each ID is also the index of its fallback string in TEXT, so IDs must stay dense and in
        /// array order; IDs 0 to 11 match the twelve entries.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDAcceptSenderGreylistingTime = 2;
        internal const int TextIDGreylistingThreshold = 3;
        internal const int TextIDGreylistingAbout_1 = 4;
        internal const int TextIDGreylistingAbout_2 = 5;
        internal const int TextIDAcceptSenderGreylistingTimeDescription = 6;
        internal const int TextIDOfficeHours = 7;
        internal const int TextIDOfficeHoursGreylistingTime = 8;
        internal const int TextIDNonOfficeHoursGreylistingTime = 9;
        internal const int TextIDValidValuesAre0OrAnyPositiveIntegerValue = 10;
        public const int TextIDGreylisting = 11;

        /// <summary>
        /// The names the filter's administration control gives the texts above.
        /// </summary>
        internal const int PHRASE_Name = TextIDModuleFullName;
        internal const int PHRASE_Description = TextIDModuleDescription;
        internal const int PHRASE_TimeBasedFiltering = TextIDGreylisting;
        internal const int PHRASE_TimeBasedFilteringDescription = TextIDGreylistingAbout_1;
        internal const int PHRASE_About = TextIDGreylistingAbout_2;
        internal const int PHRASE_DelaysTime = TextIDAcceptSenderGreylistingTime;
        internal const int PHRASE_DelaysTimeDescription = TextIDAcceptSenderGreylistingTimeDescription;
        internal const int PHRASE_DelaySenderofficeHours = TextIDOfficeHoursGreylistingTime;
        internal const int PHRASE_DelaySenderoutOfficeHours = TextIDNonOfficeHoursGreylistingTime;
        internal const int PHRASE_TimeBasedSettings = TextIDOfficeHours;
        internal const int PHRASE_TimeSettingsError = TextIDValidValuesAre0OrAnyPositiveIntegerValue;

        /// <summary>
        /// Chosen so it can never be a valid TEXT index, which is why GetText must handle it before
        /// the array lookup.
        /// </summary>
        internal const int TextIDHelpDescription = int.MinValue;

        public static string GetText(int languageID, int textID)
        {
            if (textID == TextIDHelpDescription) {
                // The order is the first about text, the second about text, the bold setting name,
                // and then its description. Each part goes through GetText, so each gets its own
                // formatting.
                return GetText(languageID, TextIDGreylistingAbout_1) + "<br/><br/>" + GetText(languageID, TextIDGreylistingAbout_2) + "<br/><br/><b>" + GetText(languageID, TextIDAcceptSenderGreylistingTime) + "</b><br/>" + GetText(languageID, TextIDAcceptSenderGreylistingTimeDescription);
            }

            // Passing TEXT[textID] as the default means any ID outside 0 to 11, other than the
            // help ID, throws IndexOutOfRangeException before the resource section is consulted.
            string result = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            // Only these four IDs get formatted; every other entry is returned as stored.
            if (textID == TextIDModuleFullName) {
                // Placeholder 0 receives the partner short name from the whitelabel configuration.
                result = string.Format(result, WhitelabelConfiguration.PartnerShortName);
            } else if (textID == TextIDGreylistingAbout_1) {
                // The recursive call for the module name passes through the ID 0 branch, so the
                // inserted name is already formatted. The other arguments supply anchor markup and
                // two pairs of HTML breaks.
                result = string.Format(result, GetText(languageID, TextIDModuleFullName), "<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">", "</a>", "<br/><br/>", "<br/><br/>");
            } else if (textID == TextIDGreylistingAbout_2) {
                // Supplies markup that opens a list, separates its items twice and closes it,
                // which gives three list items.
                result = string.Format(result, "<br/><br/><ul><li>", "</li><li>", "</li><li>", "</li></ul>");
            } else if (textID == TextIDAcceptSenderGreylistingTimeDescription) {
                result = string.Format(result, GetText(languageID, TextIDAcceptSenderGreylistingTime), TextIDValidValuesAre0OrAnyPositiveIntegerValue, 20);
            }
            return result;
        }

        /// <summary>
        /// English fallback strings indexed by the TextID constants. A translation found in the
        /// resource section is used instead.
        /// </summary>
        internal static readonly string[] TEXT =
        {
            "|WHITELABELPARTNERSHORTNAME| Greylisting Filter", 
			"Improves filtering accuracy of e-mails sent from unknown senders", 
			"Accept sender greylisting time", "Greylisting threshold",
            "|FILTERNAME| filters e-mails using |LINK|greylisting|/LINK|.|BR|E-mails sent from unknown senders will initially be rejected with instructions to the sending server that it should retry sending the e-mail.|BR|E-mails sent from known senders will be let through without any delay.",
            "The filter maintains a list of known senders and recipients based upon mailbox, domain and ip-address and filters e-mails based upon this list:|BR|If an e-mail is sent from an unknown sender the e-mail will initially be rejected with instructions to the sending server that it should retry sending the e-mail.|BR|When a valid sender has been seen coming from a given IP-address, it will automatically be accepted.|BR|When several senders from the same domain have been seen coming from the same IP-address, senders from the same domain will automatically be accepted when coming from the same IP-address.|BR|",
            "The \"|ACCEPT_SENDER_Greylisting_TIME|\" allows for changing the number of minutes an e-mail is being denied delivery. The default is |DEFAULT_OFFICE_HOURS| minutes in office hours and |DEFAULT_NON_OFFICE_HOURS| minutes in non-office hours.",
            "Office hours", 
			"Office hours greylisting time",
            "Non-office hours greylisting time",
            "Valid values are 0 or any positive integer value",
            "Greylisting",
        };
    }
}
