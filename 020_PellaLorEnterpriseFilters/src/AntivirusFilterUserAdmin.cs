using System.Collections.Specialized;

namespace PellaLor.Enterprise.Filters
{
    public class AntivirusFilterUserAdmin : SPAMfilterUserAdmin
    {
        /// <summary>
        /// Shares the text table of AntivirusFilter, so index numbers used here refer to that
        /// table.
        /// </summary>
        internal static readonly string[] TEXT = AntivirusFilter.TEXT;
        internal const string TEXT_SECTION = "AntivirusFilterFenvonix";

        // user admin objektum példányosítása
        public AntivirusFilterUserAdmin(StringDictionary userSettings) : base(userSettings)
        {
        }

        /// <summary>
        /// Kód szintű leírása a szűrőknek.
        /// </summary>
        public override string ModuleDescription
        {
            // Text index 1 holds the description and index 0 the full name, in the language given
            // by LanguageID.
            get { return AntivirusFilter.GetText(LanguageID, 1); }
        }

        /// <summary>
        /// Kód szintű leírása a szűrőknek.
        /// </summary>
        public override string ModuleFullName
        {
            get { return AntivirusFilter.GetText(LanguageID, 0); }
        }

        /// <summary>
        /// Kód szintű leírása a szűrőknek.
        /// </summary>
        protected override string NoUserConfigurationAvailableText
        {
            // Index 27 is the message shown when no per-user configuration exists for this filter.
            get { return AntivirusFilter.GetText(LanguageID, 27); }
        }
    }
}
