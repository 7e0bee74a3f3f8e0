using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using PellaLor.Common.Data;
using PellaLor.Common.Resources;

namespace PellaLor.Common
{
  /// <summary>
  /// This static interface to the PartnerConfiguration.xml retrieves values from the resource file. If no configuration file is set, the default values are returned.
  /// </summary>
  [ComVisible(false)]
  public static class WhitelabelConfiguration
  {
    /// <summary>
    /// Runs once per AppDomain. An exception here makes every later access to this type throw
    /// TypeInitializationException.
    /// </summary>
    static WhitelabelConfiguration()
    {
      ConfigurationFileManager partnerConfiguration = null;
      ConfigurationFileManager.ConfigurationFileSection section = null;

      try
      {
        string file;
        // The executing assembly is searched first and the entry assembly second; if neither holds
        // the resource, the built-in defaults apply.
        if (
          !ResourceExtractor.ExtractAssemblyResource("PartnerConfiguration.xml", out file, System.Reflection.Assembly.GetExecutingAssembly()) &&
          !ResourceExtractor.ExtractAssemblyResource("PartnerConfiguration.xml", out file, System.Reflection.Assembly.GetEntryAssembly()))
        {
          file = null;
        }

        if (!string.IsNullOrEmpty(file)) // Partner configuration file
        {
          partnerConfiguration = new ConfigurationFileManager("PartnerConfiguration.xml", file);
          if (partnerConfiguration.SectionExist("Partner"))
          {
            // Only the first Partner section is used, and any later ones are ignored.
            section = partnerConfiguration.GetSection("Partner")[0];
          }
        }

        #region Miscellaneous strings used or used by the partner site.
        PartnerShortName = GetConfigurationValue("PartnerShortName", "PellaLor", section);
        PartnerFullName = GetConfigurationValue("PartnerFullName", "PellaLor ApS", section);
        PartnerUrl = GetConfigurationValue("PartnerUrl", "http://www.vendor.example", section);
        ProductSalesEmail = GetConfigurationValue("ProductSalesEmail", "sales@vendor.example", section);
        ProductSalesPhone = GetConfigurationValue("ProductSalesPhone", "+00 0000 0000", section);
        ProductVersionNumber = GetConfigurationValue("ProductVersionNumber", "6.3.0.2", section);
        NumberOfUsers = GetConfigurationValue("NumberOfUsers", 8755724, section);
        NumberOfCountries = GetConfigurationValue("NumberOfCountries", 237, section);
        Trademark = GetConfigurationValue("Trademark", "\u00AE", section);
        #endregion

        #region Miscellaneous strings, uninteresting for the business.
        ProductName = GetConfigurationValue("ProductName", "PellaLor Exchange Module", section);
        ProductShortName = GetConfigurationValue("ProductShortName", "SEM", section);
        ProductDefaultFromEmailAddress = GetConfigurationValue("ProductDefaultFromEmailAddress", "noreply@vendor.example", section);
        RegistryRootPath = GetConfigurationValue("RegistryRootPath", @"Software\PellaLor Enterprise\Exchange\", section);
        EventSource = GetConfigurationValue("EventSource", "PellaLor", section);
        #endregion

        #region Partner related identifiers
        // Integer and boolean settings fall back to the default only when the section is missing;
        // a present section decides through GetInt32 and GetBoolean.
        PartnerID = GetConfigurationValue("PartnerID", /*PellaLor ApS*/ 5, section);
        #endregion

        #region A new instance identifier for the administration Whitelabel
        AdministrationWebsiteName = GetConfigurationValue("AdministrationWebsiteName", "PellaLor Exchange Module Administration", section);
        AdministrationApplicationPoolName = GetConfigurationValue("AdministrationApplicationPoolName", "PellaLorApplicationPool", section);
        AdministrationPort = GetConfigurationValue("AdministrationPort", 5000, section);
        #endregion

        #region Service definitions
        SolutionServiceName = GetConfigurationValue("ServiceName", "SFSEM", section);
        SolutionServiceDisplayName = GetConfigurationValue("ServiceDisplayName", "PellaLor Exchange Module", section);
        SolutionServiceDescription = GetConfigurationValue("ServiceDescription", "Scans e-mails for spam in Exchange", section);
        #endregion

        #region IPC service identifiers
        EngineIPCUseCompression = GetConfigurationValue("IPCUseCompression", true, section);
        EngineIPCAddress = GetConfigurationValue("IPCAddress", "127.0.0.1", section);
        EngineIPCPort = GetConfigurationValue("IPCPort", 5001, section);
        DistributedMessagingPort = GetConfigurationValue("DistributedMessagingPort", 5002, section);
        RegistryModulePrefix = GetConfigurationValue("RegistryModulePrefix", @"Software\PellaLor Enterprise\Exchange\Enterprise\Modules\", section);
        // The IPC client uses this value as its remoting application name, so the engine and its
        // clients have to agree on it.
        EngineRemotingApplicationName = GetConfigurationValue("EngineRemotingApplicationName", /* unwise to change */ "PellaLorSEMEngine", section);
        #endregion

        #region Licensing identifiers
        ProductTypeGuid = GetConfigurationValue("ProductTypeGuid", "AF25583B-FC1B-4db2-BA11-FC2A0507F937", section);
        #endregion

        #region e-mail for report of mis-detection.
        ProductSupportEmail = GetConfigurationValue("ProductSupportEmail", "semsupport@vendor.example", section);
        ProductSupportPhoneNumber = GetConfigurationValue("ProductSupportPhoneNumber", "+00 0000 0000", section);
        #endregion

        #region Administration Settings
        ProductManualUrl = GetConfigurationValue("ProductManualUrl", @"http://download.vendor.example/graphic/sem/semmanual.pdf", section);
        HasProductManual = GetConfigurationValue("HasProductManual", false, section);
        HasVideoGuides = GetConfigurationValue("HasVideoGuides", true, section);
        #endregion

        Cryptography_KeyContainerName = GetConfigurationValue("Cryptography_KeyContainerName", "SFSEMEnginePK", section);
        Administration_Cryptography_KeyContainerName = GetConfigurationValue("Administration_Cryptography_KeyContainerName", "SFSEMAdministrationPK", section);

        #region Administration Settings
        CopyrightStartYear = GetConfigurationValue("CopyrightStartYear", 2004, section);
        // Color defaults are given without a leading '#', and GetColorConfigurationValue strips
        // one if the partner file includes it, so "#F2F2F2" becomes "F2F2F2".
        ProductNameHeaderTextColor = GetColorConfigurationValue("ProductNameHeaderTextColor", "686956", section);
        NotificationEmailBackgroundColor = GetColorConfigurationValue("NotificationEmailBackgroundColor", "F2F2F2", section);
        #endregion

        #region Graph bitmap generation
        GraphBitmapBackgroundFromColor = GetColorConfigurationValue("GraphBitmapBackgroundFromColor", "4587d8", section);
        GraphBitmapBackgroundToColor = GetColorConfigurationValue("GraphBitmapBackgroundToColor", "ffffff", section);
        GraphBitmapRatioColor = GetColorConfigurationValue("GraphBitmapRatioColor", "df9c0c", section);
        #endregion

        #region Administration GUI Settings
        ModalDialogBackgroundColor = GetColorConfigurationValue("ModalDialogBackgroundColor", "377EDB", section);
        ModalDialogForegroundColor = GetColorConfigurationValue("ModalDialogForegroundColor", "ffffff", section);
        WebserverServiceName = GetConfigurationValue("WebserverServiceName", "SFSEMW3", section);
        WebserverServiceDisplayName = GetConfigurationValue("WebserverServiceDisplayName", "PellaLor Exchange Module Administration", section);
        WebserverServiceDescription = GetConfigurationValue("WebserverServiceDescription", "Administration Module for PellaLor Exchange Module", section);
        #endregion

        #region Product Update Settings
        ProductUpdateGuid = GetConfigurationValue("ProductUpdateGuid", /* nobody change */ @"{67B3DCA5-5F29-4ca7-A075-8171E63DD300}", section);
        LatestNewsRSSUrl = GetConfigurationValue("LatestNewsRSSUrl", @"http://www.dk.vendor.example/RSS20.aspx?s=15&l=en&t=o&p=0&d=0", section);
        #endregion

        #region Miscellaneous resources
        // The default depends on PartnerID, so PartnerID has to be assigned before this line.
        IsMicrosoftGoldPartner = GetConfigurationValue("IsMicrosoftGoldPartner", PartnerID == 5, section);
        #endregion

        #region Administration customization
        // Empty entries are dropped, so an empty setting or stray commas give no IDs; for example
        // "a,,b" gives two IDs.
        _hiddenSubMenuIDs = GetConfigurationValue("HiddenSubMenuIDs", string.Empty, section)
          .Split(new [] {','}, StringSplitOptions.RemoveEmptyEntries);

        #endregion

        #region Outlook Toolbar Support
        ToolbarSupportsOutlook = GetConfigurationValue("ToolbarSupportsOutlook", true, section);
        #endregion Outlook Toolbar Support

        #region OWA Toolbar Support
        ToolbarSupportsOWA = GetConfigurationValue("ToolbarSupportsOWA", true, section);
        #endregion OWA Toolbar Support

        #region User Filter Settings
        SupportUserFilterSettings = GetConfigurationValue("SupportUserFilterSettings", true, section);
        #endregion User Filter Settings

        #region Combined Product Support Resources
        VIRUSfighterProductName = GetConfigurationValue("VIRUSfighterProductName", "VIRUSfighter", section);
        VIRUSfighterProductSupported = GetConfigurationValue("VIRUSfighterProductSupported", true, section);
        #endregion

        #region Service definitions
        _defaultMaxSMTPMessageSize = GetConfigurationValue("DefaultMaxSMTPMessageSize", 209715200, section);
        _exchangeTransportMonitorServiceName = GetConfigurationValue("ExchangeTransportMonitorServiceName", "SFEXTRMON", section);
        _exchangeTransportMonitorServiceDisplayName = GetConfigurationValue("ExchangeTransportMonitorServiceDisplayName", "PellaLor Exchange Module Transport Monitor", section);
        _exchangeTransportMonitorServiceDescription = GetConfigurationValue("ExchangeTransportMonitorServiceDescription", "Monitors Exchange Transport version updates", section);
        #endregion

        // This has to run after the three service names above have been assigned, or the array
        // would hold nulls.
        SolutionServiceNames = new []
        {       
          SolutionServiceName,
          WebserverServiceName,
          ExchangeTransportMonitorServiceName
        };
      }
      finally
      {
        if (partnerConfiguration != null)
        {
          // The configuration file is closed even if reading a value throws; all values are copied
          // into static fields before that happens.
          partnerConfiguration.Dispose();
          partnerConfiguration = null;
        }
      }
    }

    /// <summary>
    /// Retrieves the value of the setting from the configuration file if available and defaults to the supplied value if not specified in the XML file.
    /// A leading '#' is removed from the value.
    /// </summary>
    /// <param name="name">Name of id to get the value of.</param>
    /// <param name="defaultValue">Default value to return in the case where the value is not specified in the XML file.</param>
    /// <param name="section">The current Partner section if specified.</param>
    /// <returns>Resource value, if available, otherwise the value set in param defaultValue is used.</returns>
    public static string GetColorConfigurationValue(string name, string defaultValue, ConfigurationFileManager.ConfigurationFileSection section)
    {
      var colorString = GetConfigurationValue(name, defaultValue, section);
      // An empty value would make this index fail, but GetConfigurationValue returns the default
      // for an empty string, so that only happens if the default itself is empty.
      return colorString[0] == '#'
        ? colorString.Substring(1)
        : colorString;
    }

    /// <summary>
    /// Whether the partner hides the sub menu of this ID from the administration menu (setting "HiddenSubMenuIDs", IDs separated by
    /// ','; blanks around an ID and case do not count). Nothing is hidden by default.
    /// </summary>
    public static bool ShouldHideSubMenuID(string subMenuID)
    {
      if (subMenuID == null)
      {
        return false;
      }
      foreach (string hidden in _hiddenSubMenuIDs)
      {
        if (String.Equals(hidden.Trim(), subMenuID.Trim(), StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }

    private static string GetConfigurationValue(string name, string defaultValue, ConfigurationFileManager.ConfigurationFileSection section)
    {
      if (section != null)
      {
        var valueString = section.GetString(name, defaultValue);
        // An empty string in the file counts as unset and falls back to the default.
        if (valueString.Length > 0)
        {
          return valueString;
        }
      }
      return defaultValue;
    }

    private static Int32 GetConfigurationValue(string name, Int32 defaultValue, ConfigurationFileManager.ConfigurationFileSection section)
    {
      if (section == null)
      {
        return defaultValue;
      }
      return section.GetInt32(name, defaultValue);
    }

    private static Boolean GetConfigurationValue(string name, Boolean defaultValue, ConfigurationFileManager.ConfigurationFileSection section)
    {
      if (section == null)
      {
        return defaultValue;
      }
      return section.GetBoolean(name, defaultValue);
    }

    /// <summary>
    /// Gets "PellaLor Exchange Module"
    /// </summary>    
    public static readonly string ProductName;                                              // "PellaLor Exchange Module",

    /// <summary>
    /// Gets "SEM"
    /// </summary>    
    public static readonly string ProductShortName;                                         // "SEM"

    /// <summary>
    /// gets "noreply@vendor.example"
    /// </summary>
    public static readonly string ProductDefaultFromEmailAddress;                           // "noreply@vendor.example"


    /// <summary>
    /// Gets "Software\PellaLor Enterprise\Exchange\"
    /// </summary>    
    public static readonly string RegistryRootPath;                                         // @"Software\PellaLor Enterprise\Exchange\",

    /// <summary>
    /// Gets "PellaLor"
    /// </summary>    
    public static readonly string EventSource;                                              // "PellaLor",

    /// <summary>  
    /// Gets 5
    /// </summary>   
    public static readonly int PartnerID;                                                   // 5, 

    /// <summary>
    /// Default value for maximum size of SMTP message communicated by the client
    /// as part of the extended SMTP handshake protocol (200 MiB unless the partner file says otherwise)
    /// </summary>
    public static readonly int _defaultMaxSMTPMessageSize;
    /// <summary>
    /// Gets the default maximum SMTP message size (the name the Mail Gateway's SMTP connectors read).
    /// </summary>
    public static int DefaultMaxSMTPMessageSize { get { return _defaultMaxSMTPMessageSize; } }

    /// <summary>
    /// Gets "PellaLor Exchange Module Administration".
    /// </summary>    
    public static readonly string AdministrationWebsiteName;                                // "PellaLor Exchange Module Administration",

    /// <summary>
    /// Gets "PellaLorApplicationPool"
    /// </summary>    
    public static readonly string AdministrationApplicationPoolName;                        // "PellaLorApplicationPool",

    /// <summary>
    /// Gets 5000
    /// </summary>    
    public static readonly int AdministrationPort;                                          // 5000,

    /// <summary>
    /// Gets "SFSEM"
    /// </summary>    
    public static readonly string SolutionServiceName;                                      // "SFSEM",

    /// <summary>
    /// Gets "PellaLor Exchange Module"
    /// </summary> 
    public static readonly string SolutionServiceDisplayName;                               // "PellaLor Exchange Module",

    /// <summary>
    /// Gets "Scans e-mails for spam in Exchange"
    /// </summary>    
    public static readonly string SolutionServiceDescription;                               // "Scans e-mails for spam in Exchange",

    /// <summary>
    /// Whether IPC traffic to the engine is compressed; the default is true.
    /// </summary>
    public static readonly bool EngineIPCUseCompression;                                    // true

    /// <summary>
    /// Gets "127.0.0.1"
    /// </summary>
    public static readonly string EngineIPCAddress;                                         // "127.0.0.1",

    /// <summary>
    /// Gets 5001
    /// </summary>    
    public static readonly int EngineIPCPort;                                               // 5001,

    /// <summary>
    /// Gets 5002
    /// </summary>
    public static readonly int DistributedMessagingPort;                                    // 5002,

    /// <summary>
    /// Gets "Software\PellaLor Enterprise\Exchange\Enterprise\Modules\"
    /// </summary>
    public static readonly string RegistryModulePrefix;                                     // @"Software\PellaLor Enterprise\Exchange\Enterprise\Modules\",

    /// <summary>
    /// Gets "PellaLorSEMEngine"
    /// </summary>
    public static readonly string EngineRemotingApplicationName;                            // unwise to change: "PellaLorSEMEngine",

    /// <summary>
    /// Gets "AF25583B-FC1B-4db2-BA11-FC2A0507F937"
    /// </summary>
    public static readonly string ProductTypeGuid;                                          // "AF25583B-FC1B-4db2-BA11-FC2A0507F937",

    /// <summary>
    /// Gets "semsupport@vendor.example"
    /// </summary>    
    public static readonly string ProductSupportEmail;                                      // "semsupport@vendor.example",
    /// <summary>
    /// Gets "+00 0000 0000"
    /// </summary>
    public static readonly string ProductSupportPhoneNumber;                                // "+00 0000 0000",

    /// <summary>
    /// Gets "http://download.vendor.example/graphic/sem/semmanual.pdf"
    /// </summary>
    public static readonly string ProductManualUrl;                                         // @"http://download.vendor.example/graphic/sem/semmanual.pdf",

    /// <summary>
    /// Gets false
    /// </summary>
    public static readonly bool HasProductManual;                                           // false,

    /// <summary>
    /// Gets whether the application has a video guide.
    /// </summary>    
    public static readonly bool HasVideoGuides;

    /// <summary>
    /// Gets "SFSEMEnginePK"
    /// </summary>
    public static readonly string Cryptography_KeyContainerName;                            // "SFSEMEnginePK",

    /// <summary>
    /// Gets "SFSEMAdministrationPK"
    /// </summary>
    public static readonly string Administration_Cryptography_KeyContainerName;             // "SFSEMAdministrationPK",

    public static readonly int CopyrightStartYear;                                          // 2004,
    public static readonly string NotificationEmailBackgroundColor;                         // "F2F2F2"
    public static readonly string ProductNameHeaderTextColor;

    #region Graph bitmap generation
    public static readonly string GraphBitmapBackgroundFromColor;
    public static readonly string GraphBitmapBackgroundToColor;
    public static readonly string GraphBitmapRatioColor;
    #endregion

    public static readonly string ModalDialogBackgroundColor;
    public static readonly string ModalDialogForegroundColor;

    public static readonly string WebserverServiceName;
    public static readonly string WebserverServiceDisplayName;
    public static readonly string WebserverServiceDescription;

    public static readonly string ProductUpdateGuid;
    public static readonly string LatestNewsRSSUrl;
    
    
    /// <summary>
    /// Gets whether the partner is using the "Gold certified partners" image for the Administration
    /// Get whether the partner is a Microsoft Gold partner.
    /// Gets true if the partner is a microsoft gold partner.
    /// </summary>
    public static readonly bool IsMicrosoftGoldPartner;

    /// <summary>
    /// Gets the partner short name.
    /// </summary>
    public static readonly string PartnerShortName;
    /// <summary>
    /// Gets the partner full name.
    /// </summary>
    public static readonly string PartnerFullName;
    /// <summary>
    /// Gets the partner url.
    /// </summary>
    public static readonly string PartnerUrl;
    /// <summary>
    /// Gets the product sales email.
    /// </summary>
    public static readonly string ProductSalesEmail;
    /// <summary>
    /// Gets the product sales phone.
    /// </summary>
    public static readonly string ProductSalesPhone;
    /// <summary>
    /// Gets the number of users the login page says the product protects.
    /// </summary>
    public static readonly int NumberOfUsers;
    /// <summary>
    /// Gets the number of countries the login page says those users live in.
    /// </summary>
    public static readonly int NumberOfCountries;
    /// <summary>
    /// Gets the registered trademark sign the login page puts after trademarks.
    /// </summary>
    public static readonly string Trademark;

    private static readonly String[] _hiddenSubMenuIDs;

    #region Combined Product Support Resources
    /// <summary>
    /// Product version number
    /// </summary>
    public static readonly string ProductVersionNumber;
    /// <summary>
    /// VIRUSfighter product name.
    /// </summary>
    public static readonly string VIRUSfighterProductName;
    /// <summary>
    /// Gets true if VIRUSfighter is supported.
    /// </summary>
    public static readonly bool VIRUSfighterProductSupported;

    #region Transport monitor service definitions
    /// <summary>
    /// Gets the Exchange transport monitor service name.
    /// </summary>
    public static string ExchangeTransportMonitorServiceName { get { return _exchangeTransportMonitorServiceName; } }
    private static readonly string _exchangeTransportMonitorServiceName;
    private static readonly string _exchangeTransportMonitorServiceDisplayName;
    private static readonly string _exchangeTransportMonitorServiceDescription;
    #endregion
    #endregion

    /// <summary>
    /// Gets true if the toolbar in Outlook contains commands specific to the administrator.
    /// </summary>
    public static readonly bool ToolbarSupportsOutlook;
    /// <summary>
    /// Gets true if the toolbar in OWA contains commands specific to the administrator.
    /// </summary>
    public static readonly bool ToolbarSupportsOWA;
    /// <summary>
    /// Gets true if the administrator should be able to create/apply custom
    /// user filter settings from the administration client.
    /// Administrator users will use Advanced Settings to enable this feature if present.
    /// </summary>
    public static readonly bool SupportUserFilterSettings;

    /// <summary>
    /// These are the engine, web-server and transport-monitor service names, set in that order.
    /// </summary>
    public static readonly string[] SolutionServiceNames;
  }
}
