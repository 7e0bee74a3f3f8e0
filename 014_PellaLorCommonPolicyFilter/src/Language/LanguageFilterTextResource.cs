/*
 * Supplies the language filter's display texts. English defaults live in TEXT, indexed by the
 * TextID constants, and alias names serve the web dialog, the administration controls and Phrase.
 * GetText fetches a text for a language from TEXT_SECTION with the TEXT entry as the default. For
 * the about text it also fills the format items with the filter name, paragraph breaks and the
 * quoted labels of the two mode options.
 */
using System;
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.Language
{
    internal static class LanguageFilterTextResource
    {
        #region TEXT SECTION
        /// <summary>
        /// This section name keys the TextResource lookup. The IDs on their own overlap with the
        /// other filters' text classes, which also start at 0.
        /// </summary>
        private const string TEXT_SECTION = "CommonMailFilterLanguageFilter";
        #endregion

        #region TEXT_KEYS
        /// <summary>
        /// Each ID doubles as the index of its English default in TEXT, so keep both in the same
        /// order; the next free ID is 10.
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDOnlyReceiveEmailsWrittenInTheseLanguages = 2;
        internal const int TextIDDontReceiveEmailsWrittenInTheseLanguages = 3;
        internal const int TextIDFilterSettings = 4;
        internal const int TextIDAboutDescription = 5;
        internal const int TextIDCommonLanguages = 6;
        internal const int TextIDAllLanguages = 7;
        internal const int TextIDSaveChanges = 8;
        internal const int TextIDLanguages = 9;

        /// <summary>
        /// The names the language filter's web dialog gives the texts above.
        /// </summary>
        internal enum IDsEnum : byte
        {
            /// <summary>
            /// The enum is byte-based, so every ID mapped here must fit within 0 to 255.
            /// </summary>
            EXCLUSIONLANGUAGES_TITLE = TextIDModuleFullName,
            EXCLUSIONLANGUAGES_CURATED_LIST = TextIDCommonLanguages,
            EXCLUSIONLANGUAGES_ADVANCED_LIST = TextIDAllLanguages,
            EXCLUSIONLANGUAGES_SAVECHANGES = TextIDSaveChanges,
            EXCLUSIONLANGUAGES_LANGUAGE_LIST = TextIDLanguages
        }

        /// <summary>
        /// The names the language filter's administration controls give the texts above.
        /// </summary>
        internal const int TextID_FullName = TextIDModuleFullName;
        internal const int TextID_Description = TextIDAboutDescription;
        internal const int TextID_Section_Mode = TextIDFilterSettings;
        internal const int TextID_Radio_OnlyTheseLanguages = TextIDOnlyReceiveEmailsWrittenInTheseLanguages;
        internal const int TextID_Radio_NotTheseLanguages = TextIDDontReceiveEmailsWrittenInTheseLanguages;

        internal static class Phrase
        {
            internal const int TheLanguageFilter = TextIDModuleFullName;
            internal const int TheLanguageFilterDetectsUnwantedLanguageInIncomingMail = TextIDModuleDescription;
        }
        #endregion

        #region TEXT
        private static readonly string[] TEXT = new string[] {
                "PellaLor Language Filter", //TextIDModuleFullName
                "Filters e-mails based on language.", //TextIDModuleDescription
                "Only receive e-mails written in these languages", //TextIDOnlyReceiveEmailsWrittenInTheseLanguages
                "Don't receive e-mails written in these languages", //TextIDDontReceiveEmailsWrittenInTheseLanguages
                "Filter settings", //TextIDFilterSettings
                "The |FILTERNAME| makes it possible to filter e-mails written in specific languages.|BR|Simply select the |FILTEROPTION_1| checkbox, and select the desired languages below.|BR|To receive all e-mails, regardles of it\'s language, select the |FILTEROPTION_2| checkbox, and leave all language checkboxes unmarked.", //TextIDAboutDescription
                "Common languages", //TextIDCommonLanguages
                "All languages", //TextIDAllLanguages
                "Save changes", //TextIDSaveChanges
                "Languages" //TextIDLanguages
            };
        #endregion

        #region GetText
        /// <summary>
        /// textID must be 0 to 9. TEXT[textID] is evaluated before TextResource is called and
        /// throws for any other value.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDAboutDescription)
            {
                // Format items: {0} is the filter's full name; {1} and {3} are '<br/><br/>'; {2}
                // and {4} are the 'only receive' and 'don't receive' labels wrapped in double
                // quotes. Each is fetched recursively in the same language, so with the English
                // defaults {2} becomes "Only receive e-mails written in these languages" including
                // the quotes.
                text = String.Format(text, GetText(languageID, TextIDModuleFullName), "<br/><br/>", "\"" + GetText(languageID, TextIDOnlyReceiveEmailsWrittenInTheseLanguages) + "\"", "<br/><br/>", "\"" + GetText(languageID, TextIDDontReceiveEmailsWrittenInTheseLanguages) + "\"");
            }

            return text;
        }
        #endregion
    }
}
