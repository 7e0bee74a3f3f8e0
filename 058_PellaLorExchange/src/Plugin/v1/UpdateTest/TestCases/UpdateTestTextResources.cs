/*
 * Holds the localized text for the update test: a section name, integer ids, and a table of
 * default English strings in which the entry at index n belongs to id n. GetText sends the
 * language id, the section name, the id and that table entry to TextResource.GetText, which
 * returns the string that UpdateTest displays. DebugOnlyGetTextSectionStrings hands out the
 * section name and the same table through the IExchangeTextSection interface.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;


namespace PellaLor.Exchange.Plugin.v1.UpdateTest.TestCases
{
	/// <summary>
	/// Summary description for UpdateTestTextResources.
	/// </summary>
	internal sealed class UpdateTestTextResources : IExchangeTextSection
	{
		/// <summary>
		/// Passed on every lookup to select this class's strings within TextResource.
		/// </summary>
		public const String TEXT_SECTION = "ExchangeUpdateTest";
		/// <summary>
		/// Ids run from 0 to 41 without gaps and are used directly as indexes into TEXT. Adding,
		/// removing or reordering an id needs the matching change at the same position in TEXT.
		/// </summary>
		internal const int TEXT_ID_UPDATE_TEST = 0;
		internal const int TEXT_ID_TESTING_UPDATE_MODULES = 1;
		internal const int TEXT_ID_OUTLOOK_WEB_ACCESS_OWA_TOOLBAR_UPDATE_TEST = 2;
		internal const int TEXT_ID_TRYING_TO_GET_OWA_TOOLBAR_VERSION = 3;
		internal const int TEXT_ID_FOUND_OWA_TOOLBAR_VERSION_VERSION_INSTALLED = 4;
		internal const int TEXT_ID_TRYING_TO_GET_OWA_TOOLBAR_UPDATE_INFORMATION = 5;
		internal const int TEXT_ID_A_NEW_VERSION_OF_THE_OWA_TOOLBAR_IS_AVAILABLE_FOR_DOWNLOAD = 6;
		internal const int TEXT_ID_OWA_TOOLBAR_UPDATE_DESCRIPTION_DESCRIPTION = 7;
		internal const int TEXT_ID_NO_NEW_OWA_TOOLBAR_UPDATE_IS_AVAILABLE = 8;
		internal const int TEXT_ID_OWA_TOOLBAR_TEST_UNDETERMINED_NO_OWA_TOOLBAR_IS_INSTALLED = 9;
		internal const int TEXT_ID_OWA_TOOLBAR_TEST_FAILED = 10;
		internal const int TEXT_ID_SPA_MFIGHTER_EXCHANGE_MODULE_SEM_UPDATE_TEST = 11;
		internal const int TEXT_ID_TRYING_TO_GET_SEM_VERSION = 12;
		internal const int TEXT_ID_FOUND_SEM_VERSION_VERSION_INSTALLED = 13;
		internal const int TEXT_ID_TRYING_TO_GET_SEM_UPDATE_INFORMATION = 14;
		internal const int TEXT_ID_A_NEW_VERSION_OF_THE_SEM_IS_AVAILABLE_FOR_DOWNLOAD = 15;
		internal const int TEXT_ID_SEM_UPDATE_DESCRIPTION_DESCRIPTION = 16;
		internal const int TEXT_ID_NO_NEW_SEM_UPDATE_IS_AVAILABLE = 17;
		internal const int TEXT_ID_SEM_UPDATE_TEST_FAILED = 18;
		internal const int TEXT_ID_CORE_ENGINE_UPDATE_TEST = 19;
		internal const int TEXT_ID_TRYING_TO_GET_CORE_ENGINE_VERSION = 20;
		internal const int TEXT_ID_FOUND_CORE_ENGINE_VERSION_VERSION_INSTALLED = 21;
		internal const int TEXT_ID_TRYING_TO_GET_CORE_ENGINE_UPDATE_INFORMATION = 22;
		internal const int TEXT_ID_A_NEW_VERSION_OF_THE_CORE_ENGINE_IS_AVAILABLE_FOR_DOWNLOAD = 23;
		internal const int TEXT_ID_CORE_ENGINE_UPDATE_DESCRIPTION_DESCRIPTION = 24;
		internal const int TEXT_ID_NO_NEW_CORE_ENGINE_UPDATE_IS_AVAILABLE = 25;
		internal const int TEXT_ID_CORE_ENGINE_UPDATE_TEST_FAILED = 26;
		internal const int TEXT_ID_ANTI_VIRUS_AV_DEFINITION_UPDATE_TEST = 27;
		internal const int TEXT_ID_TRYING_TO_GET_AV_DEFINITION_VERSION = 28;
		internal const int TEXT_ID_AV_ENGINE_VERSION_VERSION = 29;
		internal const int TEXT_ID_AV_DEFINITION_VERSION_VERSION = 30;
		internal const int TEXT_ID_AV_DEFINITION_DATE_DATE = 31;
		internal const int TEXT_ID_AV_DEFINITION_INFORMATION_NOT_AVAILABLE = 32;
		internal const int TEXT_ID_TRYING_TO_GET_AV_DEFINITION_UPDATE_INFORMATION = 33;
		internal const int TEXT_ID_NO_NEW_AV_DEFINITION_UPDATES_ARE_AVAILABLE = 34;
		internal const int TEXT_ID_A_NEW_VERSION_OF_AV_DEFINITIONS_ARE_AVAILABLE_FOR_DOWNLOAD = 35;
		internal const int TEXT_ID_AV_DEFINITION_UPDATE_TEST_FAILED_FAILED_TO_DOWNLOAD_VDB_XML = 36;
		internal const int TEXT_ID_AV_DEFINITION_UPDATE_TEST_FAILED_FAILED_TO_COPY_EXISTING_DEFINITION_FILES_TO_WORK_PATH = 37;
		internal const int TEXT_ID_AV_DEFINITION_UPDATE_TEST_FAILED = 38;
		/// <summary>
		/// Ids 39 to 41 are the closing headers that RunTest picks from its combined result flags.
		/// </summary>
		internal const int TEXT_ID_UPDATE_TEST_FAILED = 39;
		internal const int TEXT_ID_UPDATE_TEST_WARNING = 40;
		internal const int TEXT_ID_ALL_UPDATE_TESTS_FINISHED_SUCCESSFULLY = 41;

		/// <summary>
		/// Private, so outside code cannot construct an instance; the lookups go through the static
		/// members.
		/// </summary>
		private UpdateTestTextResources()
		{
		}
		# region ITextSection Members

		public static string GetText(int languageId, int textId)
		{
			// TEXT[textId] is evaluated before the call, so an id outside 0 to 41 throws
			// IndexOutOfRangeException here rather than reaching TextResource. For example, id 13
			// passes "Found SEM version |VERSION| installed" together with the section name.
			return TextResource.GetText(languageId, TEXT_SECTION, textId, TEXT[textId]);
		}

		/// <summary>
		/// Returns the live TEXT array, not a copy, so a caller that writes into it changes what
		/// GetText passes on afterwards.
		/// </summary>
		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			textSection = TEXT_SECTION;
			text = TEXT;
		}

		#endregion

		/// <summary>
		/// Readonly fixes only the array reference; its 42 entries can still be replaced. Tokens
		/// between bars, such as |VERSION|, |DESCRIPTION| and |DATE|, are part of the text as
		/// written.
		/// </summary>
		public static readonly string[] TEXT = new string[]
		{
			"Update Test",
			"Testing Update modules",
			"Outlook Web Access (OWA) Toolbar update test",
			"Trying to get OWA Toolbar version",
			"Found OWA Toolbar version |VERSION| installed",
			"Trying to get OWA Toolbar update information",
			"A new version of the OWA Toolbar is available for download",
			"OWA Toolbar update description: |DESCRIPTION|",
			"No new OWA Toolbar update is available",
			"OWA Toolbar test undetermined (No OWA Toolbar is installed)",
			"OWA Toolbar test failed",
			"PellaLor Exchange Module (SEM) update test",
			"Trying to get SEM version",
			"Found SEM version |VERSION| installed",
			"Trying to get SEM update information",
			"A new version of the SEM is available for download",
			"SEM update description: |DESCRIPTION|",
			"No new SEM update is available",
			"SEM update test failed",
			"Core Engine update test",
			"Trying to get Core Engine version",
			"Found Core Engine version |VERSION| installed",
			"Trying to get Core Engine update information",
			"A new version of the Core Engine is available for download",
			"Core Engine update description: |DESCRIPTION|",
			"No new Core Engine update is available",
			"Core Engine update test failed",
			"Anti Virus (AV) Definition update test",
			"Trying to get AV Definition version",
			"AV Engine version |VERSION|",
			"AV Definition version |VERSION|",
			"AV Definition date |DATE|",
			"AV Definition information not available",
			"Trying to get AV Definition update information",
			"No new AV Definition updates are available",
			"A new version of AV Definitions are available for download",
			"AV Definition update test failed (Failed to download vdb.xml)",
			"AV Definition update test failed (Failed to copy existing definition files to work path)",
			"AV Definition update test failed",
			"Update Test failed",
			"Update Test warning",
			"All Update tests finished successfully",
		};
	}
}
