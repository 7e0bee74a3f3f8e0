/*
 * Supplies the user-facing strings of the Exchange system diagnostics test. Each text ID indexes
 * an English default in TEXT, and GetText asks TextResource for a language-specific version under
 * the section name, falling back to that default. The page-0 description then gets extra
 * formatting before it is returned.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Common.Platform;

namespace PellaLor.Exchange.Windows.Applications.SystemDiagnostics
{
    internal sealed class SystemDiagnosticsTextResources : IExchangeTextSection
    {
        public const string TEXT_SECTION = "ExchangeSystemDiagnosticsTest";

        internal const int TEXT_ID_SYSTEM_DIAGNOSTICS_TEST = 0;
        internal const int TEXT_ID_PAGE0_DESCRIPTION = 1;
        internal const int TEXT_ID_BUTTON_FINISH = 2;
        internal const int TEXT_ID_PAGE0_PLEASE_SELECT_AT_LEAST_ONE_TEST_TO_PROCEED = 3;
        internal const int TEXT_ID_ALL_TEST_FINISHED = 4;
        internal const int TEXT_ID_TEST_FAILED = 5;
        internal const int TEXT_ID_ONE_OR_MORE_ERRORS_OCCURRED = 6;
        internal const int TEXT_ID_RUN_REPAIR_PROCEDURE = 7;
        internal const int TEXT_ID_REPAIR_IN_PROGRESS_PLEASE_WAIT = 8;
        internal const int TEXT_ID_INITIALIZING_TEST_ENVIRONMENT = 9;

        /// <summary>
        /// The position of each entry must equal its TEXT_ID constant, so an insertion or reorder
        /// here shifts every later ID to the wrong text.
        /// </summary>
        public static readonly string[] TEXT =
            {
                @"System Diagnostics Test",
                "|BOLD|Welcome to PellaLor Exchange Module System Diagnostics.|/BOLD||P|This will test the core components of PellaLor Exchange Module in order to diagnose any potential problems that may be with the current installation, and if possible give a solution to how the problem can be repaired.|/P|The diagnostic process consists of a number of independent tests that can be run individually.|P|Select which tests to run:|/P|",
                "Finish",
                "Please select at least one test to proceed.",
                "All tests successfully finished.",
                "Test failed",
                "One or more errors occurred",
                "Run repair procedure",
                "Repair in progress. Please wait...",
                "Initializing test environment"
            };

        /// <summary>
        /// The private constructor means the class is used only through its constants and static
        /// method.
        /// </summary>
        private SystemDiagnosticsTextResources()
        {
        }

        public static string GetText( int languageId, int textId )
        {
            // TEXT[textId] is evaluated before the lookup, so a textId outside 0 to 9 throws
            // IndexOutOfRangeException even when a translation exists.
            string tmpText = TextResource.GetText( languageId, TEXT_SECTION, textId, TEXT[textId] );

            if( textId == TEXT_ID_PAGE0_DESCRIPTION )
            {
                // Format fills placeholders {0} to {5} with HTML bold and paragraph tags; the
                // built-in English text contains no braces, so it passes through unchanged.
                tmpText = string.Format( tmpText, new object[] { "<b>", "</b>", "<p>", "</p>", "<p>", "</p>" } );
            }

            return tmpText;
        }
    }
}
