/*
 * Holds the texts of the greylisting filter's module and settings page. There is one index
 * constant per text, a second set of names for those indexes, and an array of default texts in the
 * same order. GetText asks the shared TextResource for the text in the filter's section, using the
 * array entry as the default. For four of the IDs it then passes extra arguments to string.Format:
 * the partner name, markup pieces or other looked-up texts.
 */
using PellaLor.Common;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Exchange.Policy.Filter.Greylisting
{
	internal static class GreylistingFilterTextResource
	{
		/// <summary>
		/// The section name under which TextResource looks up the translations.
		/// </summary>
		internal const string TEXT_SECTION = "ExchangeMailFilterGreylistingFilter";

        /// <summary>
        /// Each ID is the index of its default text in TEXT, so the IDs and the array order must
        /// change together.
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

        /// <summary>
        /// Public, unlike the others, though it indexes the same array as its last entry.
        /// </summary>
        public const int TextIDGreylisting = 11;

        /// <summary>
        /// The names the filter's administration control (Web/GreylistingFilterAdministration) gives the texts above: its
        /// title and description, the configuration's heading and description, the options' heading and help, the two
        /// times (office hours, the rest), the office hours' choice, the help's second paragraph and the settings' error.
        /// </summary>
        internal static class TextID
        {
            internal const int ModuleFullName = TextIDModuleFullName;
            internal const int ModuleDescription = TextIDModuleDescription;
            internal const int ConfigurationTitle = TextIDGreylisting;
            internal const int ConfigurationDescription = TextIDGreylistingAbout_1;
            internal const int ModuleDescriptionHelp = TextIDGreylistingAbout_2;
            internal const int FilterOptions = TextIDAcceptSenderGreylistingTime;
            internal const int FilterOptionsHelp = TextIDAcceptSenderGreylistingTimeDescription;
            internal const int AcceptSenderMinutesOfficeHours = TextIDOfficeHoursGreylistingTime;
            internal const int AcceptSenderMinutes = TextIDNonOfficeHoursGreylistingTime;
            internal const int SelectOfficeHours = TextIDOfficeHours;
            internal const int InvalidSettings = TextIDValidValuesAre0OrAnyPositiveIntegerValue;
        }

        /// <summary>
        /// Twelve defaults, at indexes 0 to 11, matching the IDs above. Adding a text means
        /// appending it here and adding its ID.
        /// </summary>
        internal static readonly string[] TEXT = {
              "|WHITELABELPARTNERSHORTNAME| Greylisting Filter"
            , "Improves filtering accuracy of e-mails sent from unknown senders"

            , "Accept sender greylisting time"
            , "Greylisting threshold"
            , "|FILTERNAME| filters e-mails using |LINK|greylisting|/LINK|.|BR|E-mails sent from unknown senders will initially be " 
                + "rejected with instructions to the sending server that it should retry sending the e-mail.|BR|E-mails sent from "
                + "known senders will be let through without any delay."

            , "The filter maintains a list of known senders and recipients based upon mailbox, domain and ip-address " 
                + "and filters e-mails based upon this list:|BR|" 
                + "If an e-mail is sent from an unknown sender the e-mail will initially be " 
                + "rejected with instructions to the sending server that it should retry sending the e-mail.|BR|" 
                + "When a valid sender has been seen coming from a given IP-address, it will automatically be accepted.|BR|" 
                + "When several senders from the same domain have been seen coming from the same IP-address, senders from " 
                + "the same domain will automatically be accepted when coming from the same IP-address.|BR|"
            , "The \"|ACCEPT_SENDER_Greylisting_TIME|\" allows for changing the number of minutes an e-mail is being denied "
                + "delivery. The default is |DEFAULT_OFFICE_HOURS| minutes in office hours and "
                + "|DEFAULT_NON_OFFICE_HOURS| minutes in non-office hours."
            , "Office hours"
            , "Office hours greylisting time"
            , "Non-office hours greylisting time"
            , "Valid values are 0 or any positive integer value"

            , "Greylisting"
		};


        public static string GetText(int languageID, int textID)
        {
            // TEXT[textID] is read before the lookup, so an ID outside 0 to 11 throws
            // IndexOutOfRangeException even when a translation exists.
            string result = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only the four IDs below get formatting; every other ID returns the looked-up text
            // unchanged.
            if (textID == TextIDModuleFullName)
            {
                result = string.Format(result, WhitelabelConfiguration.PartnerShortName);
            }
            else if (textID == TextIDGreylistingAbout_1)
            {
                // Calls GetText again for the module's full name, which goes through its own
                // formatting first, and passes it along with the markup pieces.
                result = string.Format(result
                    , GetText(languageID, TextIDModuleFullName)
                    , "<a href=\"http://en.wikipedia.org/wiki/Greylisting\" target=\"_blank\">"
                    , "</a>"
                    , "<br/><br/>"
                    , "<br/><br/>"
                    );
            }
            else if (textID == TextIDGreylistingAbout_2)
            {
                // Passes list markup: the opening, two separators between items, and the closing.
                result = string.Format(result
                    , "<br/><br/><ul><li>"
                    , "</li><li>"
                    , "</li><li>"
                    , "</li></ul>"
                    );
            }
            else if (textID == TextIDAcceptSenderGreylistingTimeDescription)
            {
                // Nests the looked-up heading text of the accept-sender greylisting time.
                result = string.Format(result
                    , GetText(languageID, TextIDAcceptSenderGreylistingTime)
                    , TextIDValidValuesAre0OrAnyPositiveIntegerValue
                    , 20
                    );
            }
            return result;
        }
	}
}
