/*
 * Resolves the localized labels of the Exchange logging administration page. Ordinary text IDs
 * 0..29 are looked up in the "ExchangeAdministrationLogging" section, with the matching TEXT entry
 * passed along. Four pseudo IDs near Int32.MaxValue are redirected to the extended SMTP filtering
 * and greylisting text resources, so those labels come from the same texts other pages use. A
 * second set of SECTION_* constants repeats the same values under other names, so either naming
 * resolves to the same text through GetText.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;
using PellaLor.Enterprise.Policy.Filter.Greylisting;

namespace PellaLor.Exchange.Administration.Resources.Text
{
	/// <summary>
	/// Représente la section de fichier de texte pour le logging de l'administration Exchange.
	/// </summary>
	internal sealed class ExchangeAdministrationLoggingTextSection : IExchangeTextSection
	{
		#region Text section
		/// <summary>
		/// Section name for every lookup that reaches TextResource; the pseudo IDs never use it.
		/// </summary>
		private const string TEXT_SECTION = "ExchangeAdministrationLogging";
		#endregion

		#region Text IDs
        /// <summary>
        /// Real IDs are consecutive from 0 and double as indexes into TEXT. A new ID takes the next
        /// number (30), and its string goes at the same position at the end of TEXT.
        /// </summary>
        internal const Int32 TextIDActivityLoggingSettings = 0;
        internal const Int32 TextIDEnableActivityLogging = 1;
        internal const Int32 TextIDLogActivities = 2;
        internal const Int32 TextIDSystemStartup = 3;
        internal const Int32 TextIDSystemShutdown = 4;
        internal const Int32 TextIDMessageProcessed = 5;
        internal const Int32 TextIDMessageBlocked = 6;
        internal const Int32 TextIDMessageIgnored = 7;
        internal const Int32 TextIDEmailNotificationsSent = 8;
        internal const Int32 TextIDAutoDeleteOldLogFiles = 9;
        internal const Int32 TextIDSaveActivityLogSettings = 10;
        internal const Int32 TextIDErrorLogging = 11;
        internal const Int32 TextIDEnableErrorLogging = 12;
        internal const Int32 TextIDLogErrorsToFile = 13;
        internal const Int32 TextIDLogErrorsInWindowsEventLog = 14;
        internal const Int32 TextIDErrorLevel = 15;
        internal const Int32 TextIDImportant = 16;
        internal const Int32 TextIDMedium = 17;
        internal const Int32 TextIDVerbose = 18;
        internal const Int32 TextIDAny = 19;
        internal const Int32 TextIDSaveErrorLoggingSettings = 20;
        internal const Int32 TextIDCoreLoggingSettings = 21;
        internal const Int32 TextIDEnableCoreLogging = 22;
        internal const Int32 TextIDSaveCoreLoggingSettings = 23;
        internal const Int32 TextIDAdministration = 24;
        internal const Int32 TextIDLogging = 25;
        internal const Int32 TextIDPageTitle = 26;
        internal const Int32 TextIDPageDescription = 27;
		internal const Int32 TextIDPlugin = 28;
		internal const Int32 TextIDMessageRetry = 29;
		#endregion

		#region Pseudo text IDs
		// Used as pseudo text IDs that references the general Administration Module text resource files.
		internal const int TextIDIntelligentRouting = Int32.MaxValue;
		/// <summary>
		/// The pseudo IDs count down from Int32.MaxValue, far above the real range 0..29, so they
		/// never collide with a TEXT index. GetText catches each one in its own switch case before
		/// TEXT[textID] is evaluated, which would otherwise throw.
		/// </summary>
		internal const int TextIDCatchAll = Int32.MaxValue - 1;
		internal const int TextIDGreylist = Int32.MaxValue - 2;
		internal const int TextIDWildcardAddress = Int32.MaxValue - 3;
		#endregion

		#region The names the older logging page (AdministrationLogging.aspx.cs) gives the text IDs
		/// <summary>
		/// Each alias equals one of the IDs above, including the four pseudo IDs, so changing an ID
		/// value changes its alias too. For example, SECTION_BTN_DELETE is 9 and returns "Auto
		/// delete old log files".
		/// </summary>
		internal const Int32 SECTION_PAGE_HEADER = TextIDAdministration;
		internal const Int32 SECTION_PAGE_TITLE = TextIDPageTitle;
		internal const Int32 SECTION_PAGE_DESCRIPTION = TextIDPageDescription;
		internal const Int32 SECTION_ACTIVITY_LOGGING_SETTINGS = TextIDActivityLoggingSettings;
		internal const Int32 SECTION_LOG_ACTIVITIES = TextIDLogActivities;
		internal const Int32 SECTION_ENABLE_STARTUP = TextIDSystemStartup;
		internal const Int32 SECTION_ENABLE_SHUTDOWN = TextIDSystemShutdown;
		internal const Int32 SECTION_LOG_PROCESSED = TextIDMessageProcessed;
		internal const Int32 SECTION_LOG_BLOCKED = TextIDMessageBlocked;
		internal const Int32 SECTION_LOG_IGNORED = TextIDMessageIgnored;
		internal const Int32 SECTION_LOG_NOTIFICATION = TextIDEmailNotificationsSent;
		internal const Int32 SECTION_LOG_PLUGIN_ACTION = TextIDPlugin;
		internal const Int32 SECTION_LOG_MESSAGE_RETRY = TextIDMessageRetry;
		internal const Int32 SECTION_LOG_INTELLIGENT_ROUTING = TextIDIntelligentRouting;
		internal const Int32 SECTION_LOG_CATCH_ALL = TextIDCatchAll;
		internal const Int32 SECTION_LOG_GREYLISTING = TextIDGreylist;
		internal const Int32 SECTION_LOG_WILDCARD_ADDRESS = TextIDWildcardAddress;
		internal const Int32 SECTION_BTN_DELETE = TextIDAutoDeleteOldLogFiles;
		internal const Int32 SECTION_BTN_SAVE = TextIDSaveActivityLogSettings;
		internal const Int32 SECTION_ERROR_LOGGING = TextIDErrorLogging;
		internal const Int32 SECTION_LOG_TO_FILE = TextIDLogErrorsToFile;
		internal const Int32 SECTION_LOG_TO_EVENTLOG = TextIDLogErrorsInWindowsEventLog;
		internal const Int32 SECTION_LOG_LEVEL = TextIDErrorLevel;
		internal const Int32 SECTION_IMPORTANT = TextIDImportant;
		internal const Int32 SECTION_MEDIUM = TextIDMedium;
		internal const Int32 SECTION_VERBOSE = TextIDVerbose;
		internal const Int32 SECTION_ANY = TextIDAny;
		internal const Int32 SECTION_BTN_SAVE_SETTING = TextIDSaveErrorLoggingSettings;
		internal const Int32 SECTION_CORE_LOGGING = TextIDCoreLoggingSettings;
		internal const Int32 SECTION_ENBALE_LOGGING = TextIDEnableCoreLogging;
		internal const Int32 SECTION_BTN_SAVESETTING = TextIDSaveCoreLoggingSettings;
		#endregion

		#region Methods

		#region internal static string GetText(int languageID, int textID)
		/// <summary>
		/// Gets the specified text based on language ID.
		/// </summary>
		/// <param name="languageID">The requested langauge ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>A text according to the specified language.</returns>
		internal static string GetText(int languageID, Int32 textID)
		{
			// Pseudo IDs are matched by their own cases; any other value goes to the default
			// branch and is treated as a TEXT index.
			switch (textID)
			{
				case TextIDIntelligentRouting:
					// Intelligent routing reuses entry 0 of the tab-area list from
					// ExtendedSMTPFilteringTextResource. The whole list is fetched on each call
					// and then indexed, so it needs at least three entries for the catch-all case
					// below.
					return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[0];
				case TextIDCatchAll:
					// Catch-all takes entry 2 of that same list and wildcard address takes entry
					// 1, so the list order differs from the order of the pseudo IDs.
					return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[2];
				case TextIDGreylist:
					// The greylisting label comes from GreylistingFilterTextResource, which
					// receives the value 11 (this class's TextIDErrorLogging) as its own text ID.
					return GreylistingFilterTextResource.GetText(languageID, TextIDErrorLogging);
				case TextIDWildcardAddress:
					return ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[1];
				default:
					// Any value that is neither a pseudo ID nor in 0..29 throws
					// IndexOutOfRangeException here from TEXT[textID].
					return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			}
		}
		#endregion

		#endregion

		#region Constructors

		#region public ExchangeAdministrationLoggingTextSection()
		/// <summary>
		/// There is no instance state; the constructor only lets the class be instantiated, for
		/// example as an IExchangeTextSection.
		/// </summary>
		public ExchangeAdministrationLoggingTextSection()
		{
		}
		#endregion

		#endregion

		#region Private static constants
		/// <summary>
		/// English fallback texts in ID order, 30 entries for IDs 0..29. TextIDLogging and
		/// TextIDPageTitle both read "Logging" but remain separate entries, so each can be
		/// translated on its own. Pseudo IDs have no entry here.
		/// </summary>
		private static readonly string[] TEXT = {
													"Activity logging settings",  //TextIDActivityLoggingSettings
													"Enable activity logging",  //TextIDEnableActivityLogging
													"Log activities",  //TextIDLogActivities
													"System startup",  //TextIDSystemStartup
													"System shutdown",  //TextIDSystemShutdown
                                                    "Message processed",  //TextIDMessageProcessed
                                                    "Message blocked",  //TextIDMessageBlocked
                                                    "Message ignored",  //TextIDMessageIgnored
                                                    "Email notifications sent",  //TextIDEmailNotificationsSent
                                                    "Auto delete old log files",  //TextIDAutoDeleteOldLogFiles
                                                    "Save activity log settings",  //TextIDSaveActivityLogSettings
                                                    "Error logging",  //TextIDErrorLogging
                                                    "Enable error logging",  //TextIDEnableErrorLogging
                                                    "Log errors to file",  //TextIDLogErrorsToFile
                                                    "Log errors in Windows event log",  //TextIDLogErrorsInWindowsEventLog
                                                    "Error level",  //TextIDErrorLevel
                                                    "Important",  //TextIDImportant
                                                    "Medium",  //TextIDMedium
                                                    "Verbose",  //TextIDVerbose
                                                    "Any",  //TextIDAny
                                                    "Save error logging settings",  //TextIDSaveErrorLoggingSettings
                                                    "Core logging settings",  //TextIDCoreLoggingSettings
                                                    "Enable core logging",  //TextIDEnableCoreLogging
                                                    "Save core logging settings",  //TextIDSaveCoreLoggingSettings
                                                    "Administration",  //TextIDAdministration
													"Logging",  //TextIDLogging
                                                    "Logging",  //TextIDPageTitle
                                                    "Configures the system logging in |SOLUTION NAME|",  //TextIDPageDescription
                                                    "Plugin",  //TextIDPlugin
                                                    "Message retry",  //TextIDMessageRetry
		};
		#endregion
	}
}
