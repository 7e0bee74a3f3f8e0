/*
 * Resolves the localized strings for the advanced administration page, covering settings, grid
 * configuration, user directory, registration, version and security labels. Each text ID is used
 * twice: as the key sent to TextResource.GetText under the section name, and as the index into the
 * TEXT array, whose entry is passed along as the built-in English text. GetText then fills
 * positional placeholders for a few IDs with the whitelabel product name, the service display name
 * or HTML tags. GetMultipleEntryText builds on GetText or TextResource and returns a text split
 * into several pieces on the '|' character.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Exchange.Resources.Text;

namespace PellaLor.Exchange.Administration.Resources.Text
{
    /// <summary>
    /// Summary description for ExchangeAdministrationAdvancedTextSection.
    /// </summary>
    internal sealed class ExchangeAdministrationAdvancedTextSection : IExchangeTextSection
    {
		#region Text section
		/// <summary>
		/// Section name passed to TextResource with every lookup; changing it points every ID of
		/// this class at a different section of the text resources.
		/// </summary>
		private const string TEXT_SECTION = "ExchangeAdministrationAdvanced";
		#endregion

		#region Text IDs
		/// <summary>
		/// The IDs run from 0 to 61 without gaps and double as indexes into TEXT. A new ID must
		/// take the next number, and its string must be appended at the same position in TEXT. An
		/// ID outside 0..61 makes TEXT[textID] throw IndexOutOfRangeException before TextResource
		/// is even called.
		/// </summary>
		internal const int TextIDAdvanced = 0;
		internal const int TextIDDefaultLanguage = 1;
		internal const int TextIDSecurity = 2;
		internal const int TextIDDataStorage = 3;
		internal const int TextIDStatistics = 4;
		internal const int TextIDPerformanceSettings = 5;
		internal const int TextIDPublishPerformanceCounters = 6;
		internal const int TextIDKeepAdministrationModuleAlive = 7;
		internal const int TextIDSavePerformanceSettings = 8;
		internal const int TextIDDefaultLanguageDescription = 9;
		internal const int TextIDSaveDefaultLanguage = 10;
		internal const int TextIDServiceHeading = 11;
		internal const int TextIDServiceStatus = 12;
		internal const int TextIDRestartPellaLorService = 13;
		internal const int TextIDCluster = 14;
		internal const int TextIDRestartServiceManuallyDescription = 15;
		internal const int TextIDCacheSettings = 16;
		internal const int TextIDCacheSettingsDescription = 17;
		internal const int TextIDClearCache = 18;
        internal const int TextIDUserDirectory = 19;
        internal const int TextIDUserDirectoryDescription = 20;
        internal const int TextIDClusterConfiguration = 21;
        internal const int TextIDClusterDescription = 22;
        internal const int TextIDClusterServers = 23;
        internal const int TextIDAddServerToCluster = 24;
        internal const int TextIDRestartAllClusterServers = 25;
        internal const int TextIDAdministration = 26;
        internal const int TextIDPageTitle = 27;
        internal const int TextIDPageDescription = 28;
        internal const int TextIDInstallation = 29;
        internal const int TextIDProductRegistration = 30;
        internal const int TextIDCompanyHeader = 31;
        internal const int TextIDCompanyContact = 32;
        internal const int TextIDCompanyEmail = 33;
        internal const int TextIDInstallationID = 34;
        internal const int TextIDEditRegistrationDetails = 35;
        internal const int TextIDInstallationPlatform = 36;
        internal const int TextIDPlatformName = 37;
        internal const int TextIDPlatformType = 38;
        internal const int TextIDVersionInfo = 39;
        internal const int TextIDPlugins = 40;
        internal const int TextIDProductEngineVersion = 41;
        internal const int TextIDProductCoreVersion = 42;
        internal const int TextIDAntivirusEngineVersion = 43;
        internal const int TextIDAntivirusDefinitionVersion = 44;
        internal const int TextIDAntivirusDefinitionDate = 45;
        internal const int TextIDVersion = 46;
        internal const int TextIDBasicInformation = 47;
        internal const int TextIDDeveloperInformation = 48;
        internal const int TextIDDatabaseDirectory = 49;
        internal const int TextIDSaveUserDirectorySettings = 50;
        internal const int TextIDChangeUserDirectoryType = 51;
		internal const int TextIDChangeUserDirectoryTypeWarningDescription = 52;
		internal const int TextIDExchangeServerVersion = 53;
		internal const int TextIDExchangeServerName = 54;
		internal const int TextIDExchangeServerIntegrationStatus = 55;
		internal const int TextIDIntegrationStatusText = 56;
		internal const int TextIDActiveDirectoryUserGroups = 57;
		internal const int TextIDGroupMembershipsThatDefaultsToSolutionAdministrationSecurity = 58;
		internal const int TextIDGroupMembershipsThatDefaultsToUsergroupAdministrationSecurity = 59;
		internal const int TextIDSecurityDescription = 60;
		internal const int TextIDSecurityHeader = 61;
		#endregion

        #region Methods

        #region internal static string GetText(int languageID, int textID)
        /// <summary>
        /// Gets the specified text based on language ID.
        /// </summary>
		/// <param name="languageID">The requested langauge ID.</param>
		/// <param name="textID">The text ID.</param>
		/// <returns>A text according to the specified language.</returns>
        internal static string GetText(int languageID, int textID)
        {
			// TEXT[textID] is evaluated on every call, so this line also acts as the range check
			// on textID. The looked-up text is then post-processed by the branches below; IDs not
			// named in any branch are returned as received.
			string textResult = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			// Each branch below passes positional String.Format arguments in the same order as the
			// |...| markers in the matching TEXT entry. Reordering markers in a translation
			// without changing these arguments puts values in the wrong place. A placeholder index
			// beyond the last argument makes String.Format throw FormatException.
			if (textID == TextIDClusterDescription)
			{
				// Nine arguments for the grid description. The product name fills each of the
				// seven |SOLUTIONNAME| markers and "<br/><br/>" fills the two |BR| markers, in the
				// order product, break, five products, break, product.
				textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName, WhitelabelConfiguration.ProductName, WhitelabelConfiguration.ProductName, WhitelabelConfiguration.ProductName, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName);
			}
			else if (textID == TextIDCacheSettingsDescription)
			{
				// One argument, the product name, for the single |SOLUTIONNAME| marker in the
				// cache description.
				textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
			}
			else if (textID == TextIDDefaultLanguageDescription)
			{
				// The same single product-name argument as the cache description, for the sentence
				// that introduces the language list.
				textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
			}
			else if (textID == TextIDRestartServiceManuallyDescription)
			{
				// Six arguments in marker order. "<b>" opens the heading and the product name
				// fills the first |SERVICENAME|. "</b><br/>" closes the heading and adds a break,
				// then "<br/>" and "<br/><br/>" fill the two |BR| markers. The last |SERVICENAME|
				// gets SolutionServiceDisplayName, so the heading and the instruction step can
				// show different names.
				textResult = String.Format(textResult, "<b>", WhitelabelConfiguration.ProductName, "</b><br/>", "<br/>", "<br/><br/>", WhitelabelConfiguration.SolutionServiceDisplayName);
			}
			else if (textID == TextIDUserDirectoryDescription)
			{
				// Product name for |SOLUTIONNAME|, then a single "<br/>" for the one |BR| marker.
				textResult = String.Format(textResult, WhitelabelConfiguration.ProductName, "<br/>");
			}
			else if (textID == TextIDChangeUserDirectoryTypeWarningDescription)
			{
				// The only argument is a double line break for the |BR| between the question and
				// the warning.
				textResult = String.Format(textResult, "<br/><br/>");
			}
			else if (textID == TextIDIntegrationStatusText)
			{
				// Fills the single placeholder with a literal '|'. The English text thus becomes
				// "Integration successfull|Integration failed", which GetMultipleEntryText splits
				// into its two states.
				textResult = String.Format(textResult, "|");
			}
			else if (textID == TextIDPageDescription)
			{
				// The page subtitle gets the product name for its one |SOLUTIONNAME| marker.
				textResult = String.Format(textResult, WhitelabelConfiguration.ProductName);
			}

			return textResult;
        }
        #endregion

        #region internal static string[] GetMultipleEntryText(int languageID, int textID)
        /// <summary>
        /// Returns a text split into separate entries on '|'. Only the integration-status ID is
        /// split here, after GetText has inserted the '|'. Every other ID is handed to
        /// TextResource.GetMultipleEntryText with the section, the TEXT entry and '|' as separator;
        /// TEXT[textID] throws for an ID outside 0..61 just as in GetText.
        /// </summary>
        internal static string[] GetMultipleEntryText(int languageID, int textID)
        {
			// This ID goes through GetText first because its separator only exists after the
			// String.Format there. For example, the English text yields {"Integration
			// successfull", "Integration failed"} at indexes 0 and 1.
			if (textID == TextIDIntegrationStatusText)
			{
				// RemoveEmptyEntries drops empty pieces, so a leading, trailing or doubled '|' in
				// a translation adds no blank state. A translation without the separator therefore
				// comes back as a single entry.
				return GetText(languageID, textID).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			}

            return TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], new char[] { '|' });
        }
        #endregion

        #endregion

        #region Constructors

        #region public ExchangeAdministrationAdvancedTextSection()
        /// <summary>
        /// The class has no instance fields and all lookups are static; this constructor only
        /// allows an instance to be created, for example where an IExchangeTextSection is required.
        /// </summary>
        public ExchangeAdministrationAdvancedTextSection() 
        {
        }
        #endregion

        #endregion

		#region Private static constants
		/// <summary>
		/// Built-in English texts, one per text ID in ID order, with each entry's trailing comment
		/// naming its ID. Markers such as |SOLUTIONNAME| and |BR| line up, left to right, with the
		/// String.Format arguments in GetText. Removing or reordering an entry shifts every later
		/// ID onto the wrong text.
		/// </summary>
		private static readonly string[] TEXT = {
                                                "Advanced", //TextIDAdvanced
                                                "Default language", //TextIDDefaultLanguage
                                                "Security", //TextIDSecurity
                                                "Data storage", //TextIDDataStorage
                                                "Statistics", //TextIDStatistics
                                                "Performance settings", //TextIDPerformanceSettings
                                                "Publish performance counters", //TextIDPublishPerformanceCounters
                                                "Keep Administration Module alive", //TextIDKeepAdministrationModuleAlive
                                                "Save performance settings", //TextIDSavePerformanceSettings
                                                "|SOLUTIONNAME| gives feedback on various subjects (processing result, notifications etc.). This feedback is available in the following languages:", //TextIDDefaultLanguageDescription
                                                "Save default language", //TextIDSaveDefaultLanguage
                                                "PellaLor service", //TextIDServiceHeading
                                                "Service status", //TextIDServiceStatus
                                                "Restart PellaLor service", //TextIDRestartPellaLorService
                                                "Grid configuration", //TextIDCluster
                                                "|STRONG|How to perform manual restart of the |SERVICENAME| service|/STRONG|On the server go to:|BR|Start > Control Panel > Administrative Tools > Services|BR|In the services console find the service named \"|SERVICENAME|\", right click and select restart.", //TextIDRestartServiceManuallyDescription
                                                "Cache settings", //TextIDCacheSettings
                                                "To speed up execution of |SOLUTIONNAME| the system uses various caching mechanisms. In special cases this can lead to periodically outdated information in the administation interface - which can be manually updated by clearing the cache if needed.", //TextIDCacheSettingsDescription
                                                "Clear cache", //TextIDClearCache
                                                "User directory", //TextIDUserDirectory
                                                "|SOLUTIONNAME| maintains a database of users and their filter state.|BR|Depending on the configuration, users can either be managed manually or be retrieved from ActiveDirectory.", //TextIDUserDirectoryDescription
                                                "Grid configuration", //TextIDClusterConfiguration
                                                "|SOLUTIONNAME| can be configured to work as a grid network system, with multiple instances running on different machines and thereby either distribute the overall processing load or just share configuration and other types of data.|BR|A typical |SOLUTIONNAME| grid is installed in a Network Load Balancing environment, with a |SOLUTIONNAME| instance running on each machine and thus works as a typical cluster system. |SOLUTIONNAME| can however also work in a true distributed environment with instances installed on different physical locations. The general rule is that as long as the different |SOLUTIONNAME| instances can communicate with each other a |SOLUTIONNAME| grid can be established.|BR|A |SOLUTIONNAME| Grid works by letting the different instances talk to each other, and seamlessly distribute any changes to the configuration etc. to the other instances in real time. One server must be designated as the grid coordination node, and will in addition to this work as a storage and processor of a subset of data. Per default at least 2 grid instance will always exist (the current machine working as both grid instance and coordinator).", //TextIDClusterDescription
                                                "Grid servers", //TextIDClusterServers
                                                "Add server to grid", //TextIDAddServerToCluster
                                                "Restart all grid servers", //TextIDRestartAllClusterServers
                                                "Administration", //TextIDAdministration
                                                "Advanced administration", //TextIDPageTitle
                                                "Detailed system configuration of |SOLUTIONNAME|", //TextIDPageDescription
                                                "Installation", //TextIDInstallation
                                                "Product registration", //TextIDProductRegistration
                                                "Company", //TextIDCompanyHeader
                                                "Contact", //TextIDCompanyContact
                                                "Email", //TextIDCompanyEmail
                                                "Installation ID", //TextIDInstallationID
                                                "Edit registration details", //TextIDEditRegistrationDetails
                                                "Installation platform", //TextIDInstallationPlatform
                                                "Platform name", //TextIDPlatformName
                                                "Platform type", //TextIDPlatformType
                                                "Version details", //TextIDVersionInfo
                                                "Plugins", //TextIDPlugins
                                                "Product engine version", //TextIDProductEngineVersion
                                                "Product core version", //TextIDProductCoreVersion
                                                "Antivirus engine version", //TextIDAntivirusEngineVersion
                                                "Antivirus definition version", //TextIDAntivirusDefinitionVersion
                                                "Antivirus definition date", //TextIDAntivirusDefinitionDate
                                                "Version", //TextIDVersion
                                                "Basic information", //TextIDBasicInformation
                                                "Developer information", //TextIDDeveloperInformation
                                                "Database directory", //TextIDDatabaseDirectory
                                                "Save user directory settings", //TextIDSaveUserDirectorySettings
                                                "Change user directory type?", //TextIDChangeUserDirectoryType
												"Are you sure you want to change the user directory type?|BR|WARNING: All existing user data will be lost.", //TextIDChangeUserDirectoryTypeWarningDescription
												"Exchange Server version", //TextIDExchangeServerVersion
												"Exchange Server name", //TextIDExchangeServerName
												"Exchange Server integration status", //TextIDExchangeServerIntegrationStatus
												"Integration successfull|SEP|Integration failed", //TextIDIntegrationStatusText
												"Active Directory user groups", //TextIDActiveDirectoryUserGroups
												"Group memberships that defaults to Solution Administration security", //TextIDGroupMembershipsThatDefaultsToSolutionAdministrationSecurity
												"Group memberships that defaults to Usergroup Administration security", //TextIDGroupMembershipsThatDefaultsToUsergroupAdministrationSecurity
												"Configure which users that is given administrative privileges by default. This is used when new users are detected, and based upon their membership of the specified security groups they can automatically be given administrative privileges.", //TextIDSecurityDescription
												"Default administrative privileges configuration", //TextIDSecurityHeader
		};
		#endregion
    }
}
