namespace PellaLor.MailGateway.Administration.Resources.Text
{
    /// <summary>
    /// The texts of the advanced page under the names the page gives them: each is the text ID of
    /// <see cref="MailGatewayAdministrationAdvancedTextSection"/> it reads.
    /// </summary>
    internal enum MailGatewayAdministrationAdvancedElement
    {
        /// <summary>The page title.</summary>
        AdvancedTitle = MailGatewayAdministrationAdvancedTextSection.TextIDPageTitle,

        /// <summary>The advanced tab.</summary>
        Title = MailGatewayAdministrationAdvancedTextSection.TextIDAdvanced,

        /// <summary>The installation tab.</summary>
        InstallationHeader = MailGatewayAdministrationAdvancedTextSection.TextIDInstallation,

        /// <summary>The security tab.</summary>
        SecuritySubHeader = MailGatewayAdministrationAdvancedTextSection.TextIDSecurity,

        /// <summary>The version details panel and its rows.</summary>
        VersionsHeader = MailGatewayAdministrationAdvancedTextSection.TextIDVersionInfo,
        AdministrationService = MailGatewayAdministrationAdvancedTextSection.TextIDAdministrationService,
        ProductVersion = MailGatewayAdministrationAdvancedTextSection.TextIDProductEngineVersion,
        CoreVersion = MailGatewayAdministrationAdvancedTextSection.TextIDProductCoreVersion,
        PlatformName = MailGatewayAdministrationAdvancedTextSection.TextIDPlatformName,
        FrameworkVersion = MailGatewayAdministrationAdvancedTextSection.TextIDFrameworkVersion,

        /// <summary>The installation platform panel and its rows.</summary>
        InstallationPlatformEnvironment = MailGatewayAdministrationAdvancedTextSection.TextIDInstallationPlatform,
        Platform = MailGatewayAdministrationAdvancedTextSection.TextIDPlatformName,
        Framework = MailGatewayAdministrationAdvancedTextSection.TextIDFramework,

        /// <summary>The product registration panel and its rows.</summary>
        RegistrationHeader = MailGatewayAdministrationAdvancedTextSection.TextIDProductRegistration,
        AccountRegistered = MailGatewayAdministrationAdvancedTextSection.TextIDAccountRegistered,
        Installation = MailGatewayAdministrationAdvancedTextSection.TextIDInstallation,
        Company = MailGatewayAdministrationAdvancedTextSection.TextIDCompanyHeader,
        Contact = MailGatewayAdministrationAdvancedTextSection.TextIDCompanyContact,

        /// <summary>The user directory panel, its rows and the warning before its type changes.</summary>
        UserDirectoryHeader = MailGatewayAdministrationAdvancedTextSection.TextIDUserDirectory,
        Type = MailGatewayAdministrationAdvancedTextSection.TextIDType,
        Reset = MailGatewayAdministrationAdvancedTextSection.TextIDReset,
        UserDirectoryRefresh = MailGatewayAdministrationAdvancedTextSection.TextIDRefreshUserDirectory,
        UserDirectoryResetHeader = MailGatewayAdministrationAdvancedTextSection.TextIDChangeUserDirectoryType,
        UserDirectoryResetText = MailGatewayAdministrationAdvancedTextSection.TextIDChangeUserDirectoryTypeWarningDescription,

        /// <summary>The service panel: its heading, the service status, the running state and the antivirus state.</summary>
        ServiceHeader = MailGatewayAdministrationAdvancedTextSection.TextIDServiceHeading,
        ServiceAvailable = MailGatewayAdministrationAdvancedTextSection.TextIDServiceStatus,
        ServiceRunning = MailGatewayAdministrationAdvancedTextSection.TextIDServiceRunning,
        AntivirusStatus = MailGatewayAdministrationAdvancedTextSection.TextIDAntivirusStatus,

        /// <summary>The performance panel and its two settings.</summary>
        PerformanceHeader = MailGatewayAdministrationAdvancedTextSection.TextIDPerformanceSettings,
        PerformanceCounters = MailGatewayAdministrationAdvancedTextSection.TextIDPublishPerformanceCounters,
        KeepAlive = MailGatewayAdministrationAdvancedTextSection.TextIDKeepAdministrationModuleAlive,

        /// <summary>The default language panel and its description.</summary>
        DefaultLanguageHeader = MailGatewayAdministrationAdvancedTextSection.TextIDDefaultLanguage,
        ContentLanguage = MailGatewayAdministrationAdvancedTextSection.TextIDDefaultLanguageDescription,

        /// <summary>The cache panel, its button and its description.</summary>
        CacheHeader = MailGatewayAdministrationAdvancedTextSection.TextIDCacheSettings,
        EmptyCache = MailGatewayAdministrationAdvancedTextSection.TextIDClearCache,
        EmptyCacheText = MailGatewayAdministrationAdvancedTextSection.TextIDCacheSettingsDescription
    }
}
