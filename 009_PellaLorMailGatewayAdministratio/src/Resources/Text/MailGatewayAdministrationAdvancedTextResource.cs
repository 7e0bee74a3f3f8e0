using System;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
    /// <summary>
    /// Text section for the advanced administration page. TEXT is indexed by the TextID constants
    /// below, so entries must keep their positions.
    /// </summary>
    internal sealed class MailGatewayAdministrationAdvancedTextSection : PellaLor.MailGateway.Resources.Text.IMailGatewayTextSection
    {
        /// <summary>
        /// Built-in English defaults. An entry's index is its TextID, so add new entries only at
        /// the end and add a matching constant. Entries 14 and 21 hold the same English text under
        /// two IDs.
        /// </summary>
        private static readonly string[] TEXT = new string[]{
            /* 0 */ "Advanced",
            /* 1 */ "Default language",
            /* 2 */ "Security",
            /* 3 */ "Data storage",
            /* 4 */ "Statistics",
            /* 5 */ "Performance settings",
            /* 6 */ "Publish performance counters",
            /* 7 */ "Keep Administration Module alive",
            /* 8 */ "Save performance settings",
            /* 9 */ "|SOLUTIONNAME| gives feedback on various subjects (processing result, notifications etc.). This feedback is available in the following languages:",
            /* 10 */ "Save default language",
            /* 11 */ "PellaLor service",
            /* 12 */ "Service status",
            /* 13 */ "Restart PellaLor service",
            /* 14 */ "Grid configuration",
            /* 15 */ "|STRONG|How to perform manual restart of the |SERVICENAME| service|/STRONG|On the server go to:|BR|Start > Control Panel > Administrative Tools > Services|BR|In the services console find the service named \"|SERVICENAME|\", right click and select restart.",
            /* 16 */ "Cache settings",
            /* 17 */ "To speed up execution of |SOLUTIONNAME| the system uses various caching mechanisms. In special cases this can lead to periodically outdated information in the administation interface - which can be manually updated by clearing the cache if needed.",
            /* 18 */ "Clear cache",
            /* 19 */ "User directory",
            /* 20 */ "|SOLUTIONNAME| maintains a database of users and their filter state.|BR|Depending on the configuration, users can either be managed manually or be retrieved from ActiveDirectory.",
            /* 21 */ "Grid configuration",
            /* 22 */ "|SOLUTIONNAME| can be configured to work as a grid network system, with multiple instances running on different machines and thereby either distribute the overall processing load or just share configuration and other types of data.|BR|A typical |SOLUTIONNAME| grid is installed in a Network Load Balancing environment, with a |SOLUTIONNAME| instance running on each machine and thus works as a typical cluster system. |SOLUTIONNAME| can however also work in a true distributed environment with instances installed on different physical locations. The general rule is that as long as the different |SOLUTIONNAME| instances can communicate with each other a |SOLUTIONNAME| grid can be established.|BR|A |SOLUTIONNAME| Grid works by letting the different instances talk to each other, and seamlessly distribute any changes to the configuration etc. to the other instances in real time. One server must be designated as the grid coordination node, and will in addition to this work as a storage and processor of a subset of data. Per default at least 2 grid instance will always exist (the current machine working as both grid instance and coordinator).",
            /* 23 */ "Grid servers",
            /* 24 */ "Add server to grid",
            /* 25 */ "Restart all grid servers",
            /* 26 */ "Administration",
            /* 27 */ "Advanced administration",
            /* 28 */ "Detailed system configuration of |SOLUTIONNAME|",
            /* 29 */ "Installation",
            /* 30 */ "Product registration",
            /* 31 */ "Company",
            /* 32 */ "Contact",
            /* 33 */ "Email",
            /* 34 */ "Installation ID",
            /* 35 */ "Edit registration details",
            /* 36 */ "Installation platform",
            /* 37 */ "Platform name",
            /* 38 */ "Platform type",
            /* 39 */ "Version details",
            /* 40 */ "Plugins",
            /* 41 */ "Product engine version",
            /* 42 */ "Product core version",
            /* 43 */ "Antivirus engine version",
            /* 44 */ "Antivirus definition version",
            /* 45 */ "Antivirus definition date",
            /* 46 */ "Version",
            /* 47 */ "Basic information",
            /* 48 */ "Developer information",
            /* 49 */ "Database directory",
            /* 50 */ "Save user directory settings",
            /* 51 */ "Change user directory type?",
            /* 52 */ "Are you sure you want to change the user directory type?|BR|WARNING: All existing user data will be lost.",
            /* 53 */ "Local time zone",
            /* 54 */ "Select time zone",
            /* 55 */ "Save time zone",
            /* 56 */ "Administration service",
            /* 57 */ "Framework version",
            /* 58 */ "Framework",
            /* 59 */ "Account registered",
            /* 60 */ "Type",
            /* 61 */ "Reset",
            /* 62 */ "Refresh user directory",
            /* 63 */ "Service running",
            /* 64 */ "Antivirus status"};

        /// <summary>
        /// Section key passed to TextResource.GetText. Together with textID and languageID, it
        /// selects the stored translation.
        /// </summary>
        private const string TEXT_SECTION = "MailGatewayAdministrationAdvanced";

        /// <summary>
        /// Text used for 'Advanced'
        /// </summary>
        internal const int TextIDAdvanced = 0;

        /// <summary>
        /// Text used for 'Default language'
        /// </summary>
        internal const int TextIDDefaultLanguage = 1;

        /// <summary>
        /// Text used for 'Security'
        /// </summary>
        internal const int TextIDSecurity = 2;

        /// <summary>
        /// Text used for 'Data storage'
        /// </summary>
        internal const int TextIDDataStorage = 3;

        /// <summary>
        /// Text used for 'Statistics'
        /// </summary>
        internal const int TextIDStatistics = 4;

        /// <summary>
        /// Text used for 'Performance settings'
        /// </summary>
        internal const int TextIDPerformanceSettings = 5;

        /// <summary>
        /// Text used for 'Publish performance counters'
        /// </summary>
        internal const int TextIDPublishPerformanceCounters = 6;

        /// <summary>
        /// Text used for 'Keep Administration Module alive'
        /// </summary>
        internal const int TextIDKeepAdministrationModuleAlive = 7;

        /// <summary>
        /// Text used for 'Save performance settings'
        /// </summary>
        internal const int TextIDSavePerformanceSettings = 8;

        /// <summary>
        /// Text used for '|SOLUTIONNAME| gives feedback on various subjects (processing result, notifications etc.). This feedback is available in the following languages:'
        /// </summary>
        internal const int TextIDDefaultLanguageDescription = 9;

        /// <summary>
        /// Text used for 'Save default language'
        /// </summary>
        internal const int TextIDSaveDefaultLanguage = 10;

        /// <summary>
        /// Text used for 'PellaLor service'
        /// </summary>
        internal const int TextIDServiceHeading = 11;

        /// <summary>
        /// Text used for 'Service status'
        /// </summary>
        internal const int TextIDServiceStatus = 12;

        /// <summary>
        /// Text used for 'Restart PellaLor service'
        /// </summary>
        internal const int TextIDRestartPellaLorService = 13;

        /// <summary>
        /// Text used for 'Grid configuration'
        /// </summary>
        internal const int TextIDCluster = 14;

        /// <summary>
        /// Text used for '|STRONG|How to perform manual restart of the |SERVICENAME| service|/STRONG|On the server go to:|BR|Start > Control Panel > Administrative Tools > Services|BR|In the services console find the service named \"|SERVICENAME|\", right click and select restart.'
        /// </summary>
        internal const int TextIDRestartServiceManuallyDescription = 15;

        /// <summary>
        /// Text used for 'Cache settings'
        /// </summary>
        internal const int TextIDCacheSettings = 16;

        /// <summary>
        /// Text used for 'To speed up execution of |SOLUTIONNAME| the system uses various caching mechanisms. In special cases this can lead to periodically outdated information in the administation interface - which can be manually updated by clearing the cache if needed.'
        /// </summary>
        internal const int TextIDCacheSettingsDescription = 17;

        /// <summary>
        /// Text used for 'Clear cache'
        /// </summary>
        internal const int TextIDClearCache = 18;

        /// <summary>
        /// Text used for 'User directory'
        /// </summary>
        internal const int TextIDUserDirectory = 19;

        /// <summary>
        /// Text used for '|SOLUTIONNAME| maintains a database of users and their filter state.|BR|Depending on the configuration, users can either be managed manually or be retrieved from ActiveDirectory.'
        /// </summary>
        internal const int TextIDUserDirectoryDescription = 20;

        /// <summary>
        /// Text used for 'Grid configuration'
        /// </summary>
        internal const int TextIDClusterConfiguration = 21;

        /// <summary>
        /// Text used for '|SOLUTIONNAME| can be configured to work as a grid network system, with multiple instances running on different machines and thereby either distribute the overall processing load or just share configuration and other types of data.|BR|A typical |SOLUTIONNAME| grid is installed in a Network Load Balancing environment, with a |SOLUTIONNAME| instance running on each machine and thus works as a typical cluster system. |SOLUTIONNAME| can however also work in a true distributed environment with instances installed on different physical locations. The general rule is that as long as the different |SOLUTIONNAME| instances can communicate with each other a |SOLUTIONNAME| grid can be established.|BR|A |SOLUTIONNAME| Grid works by letting the different instances talk to each other, and seamlessly distribute any changes to the configuration etc. to the other instances in real time. One server must be designated as the grid coordination node, and will in addition to this work as a storage and processor of a subset of data. Per default at least 2 grid instance will always exist (the current machine working as both grid instance and coordinator).'
        /// </summary>
        internal const int TextIDClusterDescription = 22;

        /// <summary>
        /// Text used for 'Grid servers'
        /// </summary>
        internal const int TextIDClusterServers = 23;

        /// <summary>
        /// Text used for 'Add server to grid'
        /// </summary>
        internal const int TextIDAddServerToCluster = 24;

        /// <summary>
        /// Text used for 'Restart all grid servers'
        /// </summary>
        internal const int TextIDRestartAllClusterServers = 25;

        /// <summary>
        /// Text used for 'Administration'
        /// </summary>
        internal const int TextIDAdministration = 26;

        /// <summary>
        /// Text used for 'Advanced administration'
        /// </summary>
        internal const int TextIDPageTitle = 27;

        /// <summary>
        /// Text used for 'Detailed system configuration of |SOLUTIONNAME|'
        /// </summary>
        internal const int TextIDPageDescription = 28;

        /// <summary>
        /// Text used for 'Installation'
        /// </summary>
        internal const int TextIDInstallation = 29;

        /// <summary>
        /// Text used for 'Product registration'
        /// </summary>
        internal const int TextIDProductRegistration = 30;

        /// <summary>
        /// Text used for 'Company'
        /// </summary>
        internal const int TextIDCompanyHeader = 31;

        /// <summary>
        /// Text used for 'Contact'
        /// </summary>
        internal const int TextIDCompanyContact = 32;

        /// <summary>
        /// Text used for 'Email'
        /// </summary>
        internal const int TextIDCompanyEmail = 33;

        /// <summary>
        /// Text used for 'Installation ID'
        /// </summary>
        internal const int TextIDInstallationID = 34;

        /// <summary>
        /// Text used for 'Edit registration details'
        /// </summary>
        internal const int TextIDEditRegistrationDetails = 35;

        /// <summary>
        /// Text used for 'Installation platform'
        /// </summary>
        internal const int TextIDInstallationPlatform = 36;

        /// <summary>
        /// Text used for 'Platform name'
        /// </summary>
        internal const int TextIDPlatformName = 37;

        /// <summary>
        /// Text used for 'Platform type'
        /// </summary>
        internal const int TextIDPlatformType = 38;

        /// <summary>
        /// Text used for 'Version details'
        /// </summary>
        internal const int TextIDVersionInfo = 39;

        /// <summary>
        /// Text used for 'Plugins'
        /// </summary>
        internal const int TextIDPlugins = 40;

        /// <summary>
        /// Text used for 'Product engine version'
        /// </summary>
        internal const int TextIDProductEngineVersion = 41;

        /// <summary>
        /// Text used for 'Product core version'
        /// </summary>
        internal const int TextIDProductCoreVersion = 42;

        /// <summary>
        /// Text used for 'Antivirus engine version'
        /// </summary>
        internal const int TextIDAntivirusEngineVersion = 43;

        /// <summary>
        /// Text used for 'Antivirus definition version'
        /// </summary>
        internal const int TextIDAntivirusDefinitionVersion = 44;

        /// <summary>
        /// Text used for 'Antivirus definition date'
        /// </summary>
        internal const int TextIDAntivirusDefinitionDate = 45;

        /// <summary>
        /// Text used for 'Version'
        /// </summary>
        internal const int TextIDVersion = 46;

        /// <summary>
        /// Text used for 'Basic information'
        /// </summary>
        internal const int TextIDBasicInformation = 47;

        /// <summary>
        /// Text used for 'Developer information'
        /// </summary>
        internal const int TextIDDeveloperInformation = 48;

        /// <summary>
        /// Text used for 'Database directory'
        /// </summary>
        internal const int TextIDDatabaseDirectory = 49;

        /// <summary>
        /// Text used for 'Save user directory settings'
        /// </summary>
        internal const int TextIDSaveUserDirectorySettings = 50;

        /// <summary>
        /// Text used for 'Change user directory type?'
        /// </summary>
        internal const int TextIDChangeUserDirectoryType = 51;

        /// <summary>
        /// Text used for 'Are you sure you want to change the user directory type?|BR|WARNING: All existing user data will be lost.'
        /// </summary>
        internal const int TextIDChangeUserDirectoryTypeWarningDescription = 52;

        /// <summary>
        /// Text used for 'Local time zone'
        /// </summary>
        internal const int TextIDLocalTimeZone = 53;

        /// <summary>
        /// Text used for 'Select time zone'
        /// </summary>
        internal const int TextIDSelectTimeZone = 54;

        /// <summary>
        /// Text used for 'Save time zone'
        /// </summary>
        internal const int TextIDSaveTimeZone = 55;

        /// <summary>
        /// Text used for 'Administration service'
        /// </summary>
        internal const int TextIDAdministrationService = 56;

        /// <summary>
        /// Text used for 'Framework version'
        /// </summary>
        internal const int TextIDFrameworkVersion = 57;

        /// <summary>
        /// Text used for 'Framework'
        /// </summary>
        internal const int TextIDFramework = 58;

        /// <summary>
        /// Text used for 'Account registered'
        /// </summary>
        internal const int TextIDAccountRegistered = 59;

        /// <summary>
        /// Text used for 'Type'
        /// </summary>
        internal const int TextIDType = 60;

        /// <summary>
        /// Text used for 'Reset'
        /// </summary>
        internal const int TextIDReset = 61;

        /// <summary>
        /// Text used for 'Refresh user directory'
        /// </summary>
        internal const int TextIDRefreshUserDirectory = 62;

        /// <summary>
        /// Text used for 'Service running'
        /// </summary>
        internal const int TextIDServiceRunning = 63;

        /// <summary>
        /// Text used for 'Antivirus status'
        /// </summary>
        internal const int TextIDAntivirusStatus = 64;

        /// <summary>
        /// Get a text by the name the advanced page gives it.
        /// </summary>
        internal static string GetText(int languageID, MailGatewayAdministrationAdvancedElement element)
        {
            return GetText(languageID, (int)element);
        }

        /// <summary>
        /// textID must be within 0 to 64. TEXT[textID] is evaluated as the fallback before the
        /// lookup, so any other value throws IndexOutOfRangeException.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            // The stored translation for languageID is used when one exists, and TEXT[textID] is
            // the default otherwise.
            string t = PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
            // Only the IDs below get format arguments, and each argument list follows the
            // placeholder order in that text. Any other ID is returned without string.Format, so
            // literal braces in it need no escaping.
            if (textID == TextIDClusterDescription)
            {
                // There are nine arguments, in order: product name, "<br/><br/>", five product
                // names, "<br/><br/>", product name. Placeholders {0} to {8} in the text must
                // follow that order.
                t = string.Format(t, PellaLor.Common.WhitelabelConfiguration.ProductName, "<br/><br/>", PellaLor.Common.WhitelabelConfiguration.ProductName, PellaLor.Common.WhitelabelConfiguration.ProductName, PellaLor.Common.WhitelabelConfiguration.ProductName, PellaLor.Common.WhitelabelConfiguration.ProductName, PellaLor.Common.WhitelabelConfiguration.ProductName, "<br/><br/>", PellaLor.Common.WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDCacheSettingsDescription)
            {
                // {0} is the product name.
                t = string.Format(t, PellaLor.Common.WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDDefaultLanguageDescription)
            {
                // {0} is the product name.
                t = string.Format(t, PellaLor.Common.WhitelabelConfiguration.ProductName);
            }
            else if (textID == TextIDRestartServiceManuallyDescription)
            {
                // The arguments are: {0} "<h5>", {1} product name, {2} "</h5>", {3} "<br/>", {4}
                // "<br/><br/>", and {5} the service display name.
                t = string.Format(t, "<h5>", PellaLor.Common.WhitelabelConfiguration.ProductName, "</h5>", "<br/>", "<br/><br/>", PellaLor.Common.WhitelabelConfiguration.SolutionServiceDisplayName);
            }
            else if (textID == TextIDUserDirectoryDescription)
            {
                // {0} is the product name and {1} is a single line break.
                t = string.Format(t, PellaLor.Common.WhitelabelConfiguration.ProductName, "<br/>");
            }
            else if (textID == TextIDChangeUserDirectoryTypeWarningDescription)
            {
                // {0} is a paragraph break between the question and the warning.
                t = string.Format(t, "<br/><br/>");
            }

            return t;
        }
    }


    /// <summary>
    /// Text section for the logging page. TEXT is indexed by the TextID constants, and four extra
    /// IDs at the top of the int range are answered without the table.
    /// </summary>
    internal sealed class MailGatewayAdministrationLoggingTextSection : PellaLor.MailGateway.Resources.Text.IMailGatewayTextSection
    {
        /// <summary>
        /// These IDs count down from int.MaxValue, so they can never equal a TEXT index.
        /// </summary>
        internal const int TextIDIntelligentRouting = 2147483647;

        internal const int TextIDCatchAll = 2147483646;

        internal const int TextIDGreylist = 2147483645;

        internal const int TextIDWildcardAddress = 2147483644;

        /// <summary>
        /// An entry's index is its TextID, so append new entries at the end only. Entries 28 and 29
        /// hold the same English text.
        /// </summary>
        internal static readonly string[] TEXT = new string[]{
            /* 0 */ "Activity logging settings",
            /* 1 */ "Enable activity logging",
            /* 2 */ "Log activities",
            /* 3 */ "System startup",
            /* 4 */ "System shutdown",
            /* 5 */ "Message processed",
            /* 6 */ "Message blocked",
            /* 7 */ "Message ignored",
            /* 8 */ "Email notifications sent",
            /* 9 */ "Auto delete old log files",
            /* 10 */ "Save activity log settings",
            /* 11 */ "Message enqueued",
            /* 12 */ "Message dequeued",
            /* 13 */ "Message bypassed",
            /* 14 */ "Error logging",
            /* 15 */ "Enable error logging",
            /* 16 */ "Log errors to file",
            /* 17 */ "Log errors in Windows event log",
            /* 18 */ "Error level",
            /* 19 */ "Important",
            /* 20 */ "Medium",
            /* 21 */ "Verbose",
            /* 22 */ "Any",
            /* 23 */ "Save error logging settings",
            /* 24 */ "Core logging settings",
            /* 25 */ "Enable core logging",
            /* 26 */ "Save core logging settings",
            /* 27 */ "Administration",
            /* 28 */ "Logging",
            /* 29 */ "Logging",
            /* 30 */ "Configures the system logging in |SOLUTION NAME|",
            /* 31 */ "Plugin",
            /* 32 */ "Protocol logging settings",
            /* 33 */ "Enable inbound SMTP logging",
            /* 34 */ "Enable outbound SMTP logging",
            /* 35 */ "Save protocol logging settings",
            /* 36 */ "Message retry"};

        private const string TEXT_SECTION = "MailGatewayAdministrationLogging";

        /// <summary>
        /// Text used for 'Activity logging settings'
        /// </summary>
        internal const int TextIDActivityLoggingSettings = 0;

        /// <summary>
        /// Text used for 'Enable activity logging'
        /// </summary>
        internal const int TextIDEnableActivityLogging = 1;

        /// <summary>
        /// Text used for 'Log activities'
        /// </summary>
        internal const int TextIDLogActivities = 2;

        /// <summary>
        /// Text used for 'System startup'
        /// </summary>
        internal const int TextIDSystemStartup = 3;

        /// <summary>
        /// Text used for 'System shutdown'
        /// </summary>
        internal const int TextIDSystemShutdown = 4;

        /// <summary>
        /// Text used for 'Message processed'
        /// </summary>
        internal const int TextIDMessageProcessed = 5;

        /// <summary>
        /// Text used for 'Message blocked'
        /// </summary>
        internal const int TextIDMessageBlocked = 6;

        /// <summary>
        /// Text used for 'Message ignored'
        /// </summary>
        internal const int TextIDMessageIgnored = 7;

        /// <summary>
        /// Text used for 'Email notifications sent'
        /// </summary>
        internal const int TextIDEmailNotificationsSent = 8;

        /// <summary>
        /// Text used for 'Auto delete old log files'
        /// </summary>
        internal const int TextIDAutoDeleteOldLogFiles = 9;

        /// <summary>
        /// Text used for 'Save activity log settings'
        /// </summary>
        internal const int TextIDSaveActivityLogSettings = 10;

        /// <summary>
        /// Text used for 'Message enqueued'
        /// </summary>
        internal const int TextIDMessageEnqueued = 11;

        /// <summary>
        /// Text used for 'Message dequeued'
        /// </summary>
        internal const int TextIDMessageDequeued = 12;

        /// <summary>
        /// Text used for 'Message bypassed'
        /// </summary>
        internal const int TextIDMessageBypassed = 13;

        /// <summary>
        /// Text used for 'Error logging'
        /// </summary>
        internal const int TextIDErrorLogging = 14;

        /// <summary>
        /// Text used for 'Enable error logging'
        /// </summary>
        internal const int TextIDEnableErrorLogging = 15;

        /// <summary>
        /// Text used for 'Log errors to file'
        /// </summary>
        internal const int TextIDLogErrorsToFile = 16;

        /// <summary>
        /// Text used for 'Log errors in Windows event log'
        /// </summary>
        internal const int TextIDLogErrorsInWindowsEventLog = 17;

        /// <summary>
        /// Text used for 'Error level'
        /// </summary>
        internal const int TextIDErrorLevel = 18;

        /// <summary>
        /// Text used for 'Important'
        /// </summary>
        internal const int TextIDImportant = 19;

        /// <summary>
        /// Text used for 'Medium'
        /// </summary>
        internal const int TextIDMedium = 20;

        /// <summary>
        /// Text used for 'Verbose'
        /// </summary>
        internal const int TextIDVerbose = 21;

        /// <summary>
        /// Text used for 'Any'
        /// </summary>
        internal const int TextIDAny = 22;

        /// <summary>
        /// Text used for 'Save error logging settings'
        /// </summary>
        internal const int TextIDSaveErrorLoggingSettings = 23;

        /// <summary>
        /// Text used for 'Core logging settings'
        /// </summary>
        internal const int TextIDCoreLoggingSettings = 24;

        /// <summary>
        /// Text used for 'Enable core logging'
        /// </summary>
        internal const int TextIDEnableCoreLogging = 25;

        /// <summary>
        /// Text used for 'Save core logging settings'
        /// </summary>
        internal const int TextIDSaveCoreLoggingSettings = 26;

        /// <summary>
        /// Text used for 'Administration'
        /// </summary>
        internal const int TextIDAdministration = 27;

        /// <summary>
        /// Text used for 'Logging'
        /// </summary>
        internal const int TextIDLogging = 28;

        /// <summary>
        /// Text used for 'Logging'
        /// </summary>
        internal const int TextIDPageTitle = 29;

        /// <summary>
        /// Text used for 'Configures the system logging in |SOLUTION NAME|'
        /// </summary>
        internal const int TextIDPageDescription = 30;

        /// <summary>
        /// Text used for 'Plugin'
        /// </summary>
        internal const int TextIDPlugin = 31;

        /// <summary>
        /// Text used for 'Protocol logging settings'
        /// </summary>
        internal const int TextIDProtocolLoggingSettings = 32;

        /// <summary>
        /// Text used for 'Enable inbound SMTP logging'
        /// </summary>
        internal const int TextIDEnableInboundSMTPLogging = 33;

        /// <summary>
        /// Text used for 'Enable outbound SMTP logging'
        /// </summary>
        internal const int TextIDEnableOutboundSMTPLogging = 34;

        /// <summary>
        /// Text used for 'Save protocol logging settings'
        /// </summary>
        internal const int TextIDSaveProtocolLoggingSettings = 35;

        /// <summary>
        /// Text used for 'Message retry'
        /// </summary>
        internal const int TextIDMessageRetry = 36;

        internal static string GetText(int languageID, int textID)
        {
            // The switch must come before the table lookup. TEXT[textID] would throw for these
            // high IDs.
            switch (textID)
            {
                // This fixed English value is returned regardless of languageID.
                case TextIDWildcardAddress:
                    return "Wildcard";

                // This text is taken from the greylisting filter's resources instead of from this
                // section.
                case TextIDGreylist:
                    return PellaLor.Enterprise.Policy.Filter.Greylisting.GreylistingFilterTextResource.GetText(languageID, 11);

                case TextIDCatchAll:
                    return "Catch all";

                case TextIDIntelligentRouting:
                    return "Intelligent Routing";
            }

            // Any textID not handled above must be within 0 to 36, or indexing TEXT throws
            // IndexOutOfRangeException.
            return PellaLor.Common.Resources.Text.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
        }
    }
}
