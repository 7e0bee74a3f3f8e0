/*
 * Supplies the localized strings for the definition updater. GetText looks up an ID for a language
 * in the shared text resources under one section, falling back to the built-in entry at the same
 * index. For some IDs it then formats product names from WhitelabelConfiguration into the text.
 * The ID constants double as array indexes, so they must stay in step with the array.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Windows.Applications.AntivirusDefinitionUpdater
{
	internal static class AntivirusDefinitionUpdaterTextResources
	{
		/// <summary>
		/// Section name under which each text of this class is looked up.
		/// </summary>
		private const string TEXT_SECTION = "CommonAntivirusDefinitionUpdaterApplication";

        /// <summary>
        /// |VIRUSFIGHTER| for |SOLUTIONNAME|
        /// </summary>
        internal const int TextIDVIRUSfighterForSolutionName = 0;

        /// <summary>
        /// Initializing
        /// </summary>
        internal const int TextIDInitializing = 1;

        /// <summary>
        /// Failed with error code |ERRORCODE|
        /// </summary>
        internal const int TextIDFailedWithErrorCode = 2;

        /// <summary>
        /// Downloading |FILENAME|
        /// </summary>
        internal const int TextIDDownloadingFilename = 3;

        /// <summary>
        /// Updating |VIRUSFIGHTER| engine
        /// </summary>
        internal const int TextIDUpdatingVIRUSFighterEngine = 4;

        /// <summary>
        /// Update successfull
        /// </summary>
        internal const int TextIDUpdateSuccessfull = 5;

        /// <summary>
        /// |VIRUSFIGHTER| Malware Filter definition update
        /// </summary>
        internal const int TextIDVIRUSfighterMalwareFilterDefinitionUpdate = 6;

        /// <summary>
        /// Stopping |SOLUTIONNAME|
        /// </summary>
        internal const int TextIDStoppingSolutionName = 7;

        /// <summary>
        /// Starting |SOLUTIONNAME|
        /// </summary>
        internal const int TextIDStartingSolutionName = 8;

		#region Text array
		/// <summary>
		/// Default text for each ID, indexed by the constant's value; for example, ID 7 falls back
		/// to entry 007.
		/// </summary>
		private static readonly string[] TEXT = 
		{
			/* 000 */ "|VIRUSFIGHTER| for |SOLUTIONNAME|",
			/* 001 */ "Initializing",
			/* 002 */ "Failed with error code |ERRORCODE|",
			/* 003 */ "Downloading |FILENAME|",
			/* 004 */ "Updating |VIRUSFIGHTER| engine",
			/* 005 */ "Update successfull",
			/* 006 */ "|VIRUSFIGHTER| Malware Filter definition update",
			/* 007 */ "Stopping |SOLUTIONNAME|",
			/* 008 */ "Starting |SOLUTIONNAME|"
		};
		#endregion

        #region Public methods

		internal static string GetText(int languageID, int textID)
		{
            // The fallback TEXT[textID] is evaluated before the lookup runs, so an ID outside 0–8
            // throws IndexOutOfRangeException even if a translation exists.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only IDs 0, 4, 6, 7 and 8 go through string.Format. ID 0 receives both the antivirus
            // product name and the solution name, and the others receive one name each. The
            // remaining IDs are returned as looked up.
            if (textID == TextIDVIRUSfighterForSolutionName)
            {
                text = string.Format(text, WhitelabelConfiguration.VIRUSfighterProductName, WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDUpdatingVIRUSFighterEngine)
            {
                text = string.Format(text, WhitelabelConfiguration.VIRUSfighterProductName);
            }
            else if (textID == TextIDVIRUSfighterMalwareFilterDefinitionUpdate)
            {
                text = string.Format(text, WhitelabelConfiguration.VIRUSfighterProductName);
            }
            else if (textID == TextIDStoppingSolutionName)
            {
                text = string.Format(text, WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDStartingSolutionName)
            {
                text = string.Format(text, WhitelabelConfiguration.ProductName);
            }

            return text;
		}

		#endregion
	}
}
