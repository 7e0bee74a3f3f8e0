using System;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;

using PellaLor.Common.Data;
using PellaLor.Common.IO;
using PellaLor.Common.Resources;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PellaLor.Common
{
    /// <summary>
    /// Class encapsulating information that must be changed in order to create a whitelabel version of this product.
    /// </summary>
    public static class WhitelabelConfiguration
    {
        #region Partner Configuration Section
        // Values read from the partner configuration file - if present.

        /// <summary>
        /// ProductName value read from configuration file.  Use default if not prsent.  
        /// This will be displayed in the top left corner of all web pages.
        /// </summary>
        public static readonly string ProductName;                       // Value read from configuration file if present

        /// <summary>
        /// ProductShortName value read from configuration file.  Use default if not prsent.  
        /// This will be used for all components of the system not visible to the sytstem administrator.
        /// </summary>
        public static readonly string ProductShortName;               // Value read from configuration file if present

        /// <summary>
        /// DefaultFromEmailAddress value read from configuration file.  Use default if not prsent.
        /// This is the default email address used for by the "from" field of automatic mails if nothisg else it specified.
        /// </summary>
        public static readonly string ProductDefaultFromEmailAddress;    // Value read from configuration file if present

        /// <summary>
        /// Root path of the registry for this product.  Configured in the Partner Configuration file.
        /// </summary>
        public static readonly string RegistryRootPath;                  // Value read from configuration file if present

        /// <summary>
        /// Name of the event source used when reporting to the event log.  Configured in Partner Configuration file.
        /// </summary>
        public static readonly string EventSource;                       // Value read from configuration file if present

        /// <summary>
        /// Partner ID of the customer.  Configured in Partner Configuration file.
        /// </summary>
        public static readonly int PartnerID;                            // Value read from configuration file if present

        /// <summary>
        /// IIS website name used for the administration module.  Configured in the Partner Configuration file.
        /// </summary>
        public static readonly string AdministrationWebsiteName;

        /// <summary>
        /// IIS application pool name used for the administration module.  Configured in the Partner Configuration file.
        /// </summary>
        public static readonly string AdministrationApplicationPoolName;

        /// <summary>
        /// IIS port number user for the administration module.  Configured in the Partner Configuration file.
        /// </summary>
        public static readonly int AdministrationPort;

        /// <summary>
        /// Name used for the Solution windows service.  Configured in the partner configuration file.  Used by ServiceHelper class.
        /// </summary>
        public static readonly string SolutionServiceName;

        /// <summary>
        /// Display Name used for the Solution windows service.  Configured in the partner configuration file.  Used by ServiceHelper class.
        /// </summary>
        public static readonly string SolutionServiceDisplayName;

        /// <summary>
        /// Description used for the Solution windows service.  Configured in the partner configuration file.  Used by ServiceHelper class.
        /// </summary>
        public static readonly string SolutionServiceDescription;

        /// <summary>
        /// UseCompression setting from partner configuration. 
        /// </summary>
        public static readonly bool EngineIPCUseCompression;

        /// <summary>
        /// IP-Address for communication with the engine by Administrationmodule
        /// </summary>
        public static readonly string EngineIPCAddress;

        /// <summary>
        /// Port used for communication with the engine by Administrationmodule
        /// </summary>
        public static readonly int EngineIPCPort;

        /// <summary>
        /// Port used for communication in Distributed Messaging System
        /// </summary>
        public static readonly int DistributedMessagingPort;

        /// <summary>
        /// Default value for maximum sice of SMTP message communicated by the client
        /// as part of the extended SMTP handshake protocol
        /// </summary>
        public static readonly int _defaultMaxSMTPMessageSize;

        /// <summary>
        /// Prefix for all modules registry path.
        /// </summary>
        public static readonly string RegistryModulePrefix;

        /// <summary>
        /// The application name for .NET remoting of the PellaLor SMTP engine.
        /// </summary>
        public static readonly string EngineRemotingApplicationName;

        /// <summary>
        /// Product type guid used as the main product type for this product.
        /// </summary>
        public static readonly string ProductTypeGuid;



        /// <summary>
        /// The email to which support request for this product should be send.
        /// </summary>
        public static readonly string ProductSupportEmail;

        /// <summary>
        /// The phone number on which support request for this product should be made.
        /// </summary>
        public static readonly string ProductSupportPhoneNumber;

        /// <summary>
        /// URL of product manual.
        /// </summary>
        public static readonly string ProductManualUrl;

        /// <summary>
        /// Indicate wheter the product comes with a manual or not.
        /// </summary>
        public static readonly bool HasProductManual;

        /// <summary>
        /// Indicate wheter the product comes with video guides.
        /// </summary>
        public static readonly bool HasVideoGuides;

        /// <summary>
        /// KeyContainer name used by cryptography. This must be different for each solution.
        /// </summary>
        public static readonly string Cryptography_KeyContainerName;

        public static readonly string Administration_Cryptography_KeyContainerName;

        /// <summary>
        /// The start year of a partnertype is good if the year ever changes.
        /// </summary>
        public static readonly int CopyrightStartYear;

        /// <summary>
        /// The HTML color code in which the partners name will appear in the top of the page
        /// </summary>
        public static readonly string NotificationEmailBackgroundColor;

        public static readonly string ProductNameHeaderTextColor;

        /// <summary>
        /// The gradient of the graph background. (From specified color)
        /// </summary>
        public static readonly string GraphBitmapBackgroundFromColor;

        /// <summary>
        /// The gradient of the graph background. (from specified color to this as the last color)
        /// </summary>
        public static readonly string GraphBitmapBackgroundToColor;

        /// <summary>
        /// The color of the graph that shows the ratio of spam mails.
        /// </summary>
        public static readonly string GraphBitmapRatioColor;

        public static readonly string ModalDialogBackgroundColor;

        public static readonly string ModalDialogForegroundColor;

        public static readonly string WebserverServiceName;

        public static readonly string WebserverServiceDisplayName;

        public static readonly string WebserverServiceDescription;

        public static readonly string ProductUpdateGuid;

        public static readonly string LatestNewsRSSUrl;

        public static readonly bool IsMicrosoftGoldPartner;

        public static readonly string PartnerShortName;

        public static readonly string PartnerFullName;

        public static readonly string PartnerUrl;

        public static readonly string ProductSalesEmail;

        public static readonly string ProductSalesPhone;

       


        #endregion

        #region Special visible variables

        #region SubMenus

        private static readonly string[] _hiddenSubMenuIDs;

        #endregion


        /// <summary>
        /// The version number of this ProductType and hence entire solution.
        /// </summary>
        public static readonly string ProductVersionNumber;

        /// <summary>
        /// The VIRUSfighter product name.
        /// </summary>
        public static readonly string VIRUSfighterProductName;

        /// <summary>
        /// If this is true the VIRUSfighter product a supported on this configuration of the software running at this moment.
        /// This means that the user is able to enable scanning of attachements for viruses.
        /// </summary>
        public static readonly bool VIRUSfighterProductSupported;

        /// <summary>
        /// Indicates that the toolbar supports Outlook.
        /// </summary>
        public static readonly bool ToolbarSupportsOutlook;

        /// <summary>
        /// Indicated that the toolbar supports OWA (Outlook Web Access).  This is not supported prior to Exchange 2007
        /// </summary>
        public static readonly bool ToolbarSupportsOWA;

        public static readonly bool SupportUserFilterSettings;

      

        // ONLY USED FOR HANDLING LEGACY ENTERPRISE
        // Note: The engine service and the administration module is really in the same service.
        //       This seperation is needed to support legacy Enterprise.
        public static readonly string[] SolutionServiceNames;
        #endregion

        /// <summary>
        /// Static constructor responsible for reading the configuration parameters.
        /// </summary>        
        static WhitelabelConfiguration()
        {

            // Both objects stay null when no partner file is found. Every getter then returns its
            // default.
            ConfigurationFileManager configurationManager = null;
            ConfigurationFileManager.ConfigurationFileSection configurationSection = null;

            try
            {
                string configurationFile;
                // Looks in this assembly first, then in the entry assembly. GetEntryAssembly can
                // be null when hosted without a managed entry point, and the exception from that
                // case would make the type initializer fail.
                if (!ResourceExtractor.ExtractAssemblyResource(
                    "PartnerConfiguration.xml",
                    out configurationFile,
                    // Executing assembly is the common dll and the entry is the main executable.
                    Assembly.GetExecutingAssembly()) &&
                    !ResourceExtractor.ExtractAssemblyResource(
                    "PartnerConfiguration.xml",
                    out configurationFile,
                    Assembly.GetEntryAssembly()))
                    configurationFile = null;

                if (!string.IsNullOrEmpty(configurationFile))
                {
                    configurationManager = new ConfigurationFileManager(
                        "PartnerConfiguration.xml", configurationFile);
                    if (configurationManager.SectionExist("Partner"))
                    {
                        // Only the first "Partner" section is used; any later ones are ignored.
                        configurationSection = configurationManager.GetSection("Partner")[0];
                    }
                }

                #region Read Configuration parameters
                // Every value has a built-in default, so a missing file, a missing section or a
                // missing key still yields a complete configuration.
                PartnerShortName = GetConfigurationValue("PartnerShortName", "PellaLor", configurationSection);
                PartnerFullName = GetConfigurationValue("PartnerFullName", "PellaLor ApS", configurationSection);
                PartnerUrl = GetConfigurationValue("PartnerUrl", "http://www.partner.example", configurationSection);
                ProductSalesEmail = GetConfigurationValue("ProductSalesEmail", "sales@partner.example", configurationSection);
                ProductSalesPhone = GetConfigurationValue("ProductSalesPhone", "+00 0000 0000", configurationSection);
                ProductVersionNumber = GetConfigurationValue("ProductVersionNumber", "5.0.7.6", configurationSection);
                
                ProductName = GetConfigurationValue("ProductName", "PellaLor Mail Gateway", configurationSection);
                ProductShortName = GetConfigurationValue("ProductShortName", "SFSMTP", configurationSection);
                ProductDefaultFromEmailAddress = GetConfigurationValue("ProductDefaultFromEmailAddress", "noreply@partner.example", configurationSection);
                RegistryRootPath = GetConfigurationValue("RegistryRootPath", "Software\\PellaLor Enterprise\\SMTP\\", configurationSection);
                EventSource = GetConfigurationValue("EventSource", "PellaLor SMTP", configurationSection);
                // PartnerID must be read before IsMicrosoftGoldPartner, because that default
                // depends on it.
                PartnerID = GetConfigurationValue("PartnerID", 5, configurationSection);
                AdministrationWebsiteName = GetConfigurationValue("AdministrationWebsiteName", "PellaLor Mail Gateway", configurationSection);
                AdministrationApplicationPoolName = GetConfigurationValue("AdministrationApplicationPoolName", "PellaLorApplicationPool", configurationSection);
                AdministrationPort = GetConfigurationValue("AdministrationPort", 5000, configurationSection);
                // The configuration key is "ServiceName", not "SolutionServiceName". GetServicePid
                // and the restart code use this value.
                SolutionServiceName = GetConfigurationValue("ServiceName", "SFSMTP", configurationSection);
                SolutionServiceDisplayName = GetConfigurationValue("ServiceDisplayName", "PellaLor Mail Gateway", configurationSection);
                SolutionServiceDescription = GetConfigurationValue("ServiceDescription", "Mail gateway which scans e-mails for spam on the SMTP protocol level", configurationSection);

                EngineIPCUseCompression = GetConfigurationValue("IPCUseCompression", true, configurationSection);
                EngineIPCAddress = GetConfigurationValue("IPCAddress", "127.0.0.1", configurationSection);
                EngineIPCPort = GetConfigurationValue("IPCPort", 5001, configurationSection);
                DistributedMessagingPort = GetConfigurationValue("DistributedMessagingPort", 5002, configurationSection);

                RegistryModulePrefix = GetConfigurationValue("RegistryModulePrefix", "Software\\PellaLor Enterprise\\SMTP\\Modules\\", configurationSection);
                EngineRemotingApplicationName = GetConfigurationValue("EngineRemotingApplicationName", "PellaLorSMTPEngine", configurationSection);
                ProductTypeGuid = GetConfigurationValue("ProductTypeGuid", "344EEF55-2202-4b77-9363-02FA205C67E3", configurationSection);
                ProductSupportEmail = GetConfigurationValue("ProductSupportEmail", "smgsupport@partner.example", configurationSection);
                ProductSupportPhoneNumber = GetConfigurationValue("ProductSupportPhoneNumber", "+00 0000 0000", configurationSection);

                ProductManualUrl = GetConfigurationValue("ProductManualUrl", "http://download.partner.example/graphic/smg/smgmanual.pdf", configurationSection);
                HasProductManual = GetConfigurationValue("HasProductManual", true, configurationSection);
                HasVideoGuides = GetConfigurationValue("HasVideoGuides", false, configurationSection);
                Cryptography_KeyContainerName = GetConfigurationValue("Cryptography_KeyContainerName", "SFSMTPEnginePK", configurationSection);
                Administration_Cryptography_KeyContainerName = GetConfigurationValue("Administration_Cryptography_KeyContainerName", "SFSMTPAdministrationPK", configurationSection);
                CopyrightStartYear = GetConfigurationValue("CopyrightStartYear", 2008, configurationSection);

                // Colours may be written with or without a leading '#'. They are always stored
                // without it, e.g. "#F2F2F2" becomes "F2F2F2".
                ProductNameHeaderTextColor = GetColorConfigurationValue("ProductNameHeaderTextColor", "686956", configurationSection);
                NotificationEmailBackgroundColor = GetColorConfigurationValue("NotificationEmailBackgroundColor", "F2F2F2", configurationSection);
                GraphBitmapBackgroundFromColor = GetColorConfigurationValue("GraphBitmapBackgroundFromColor", "74bf6d", configurationSection);
                GraphBitmapBackgroundToColor = GetColorConfigurationValue("GraphBitmapBackgroundToColor", "ffffff", configurationSection);
                GraphBitmapRatioColor = GetColorConfigurationValue("GraphBitmapRatioColor", "df9c0c", configurationSection);
                ModalDialogBackgroundColor = GetColorConfigurationValue("ModalDialogBackgroundColor", "65a45d", configurationSection);
                ModalDialogForegroundColor = GetColorConfigurationValue("ModalDialogForegroundColor", "ffffff", configurationSection);

                WebserverServiceName = GetConfigurationValue("WebserverServiceName", "SFSMTPW3", configurationSection);
                WebserverServiceDisplayName = GetConfigurationValue("WebserverServiceDisplayName", "PellaLor Mail Gateway Administration Module", configurationSection);
                WebserverServiceDescription = GetConfigurationValue("WebserverServiceDescription", "Administration Module for PellaLor Mail Gateway", configurationSection);
                ProductUpdateGuid = GetConfigurationValue("ProductUpdateGuid", "{F2E5C9AA-AE9B-4a48-BAC9-04D95EE639EA}", configurationSection);
                LatestNewsRSSUrl = GetConfigurationValue("LatestNewsRSSUrl", "http://news.partner.example/RSS20.aspx?s=8&l=en&t=o&p=0&d=0", configurationSection);
                IsMicrosoftGoldPartner = GetConfigurationValue("IsMicrosoftGoldPartner", PartnerID == 5, configurationSection);

                // An empty or missing value gives an empty array. Blank entries such as "1,,2" are
                // dropped, giving {"1","2"}.
                string subMenus = GetConfigurationValue("HiddenSubMenuIDs", string.Empty, configurationSection);
                _hiddenSubMenuIDs = subMenus.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);

                ToolbarSupportsOutlook = GetConfigurationValue("ToolbarSupportsOutlook", false, configurationSection);
                ToolbarSupportsOWA = GetConfigurationValue("ToolbarSupportsOWA", false, configurationSection);
                SupportUserFilterSettings = GetConfigurationValue("SupportUserFilterSettings", false, configurationSection);
                VIRUSfighterProductName = GetConfigurationValue("VIRUSfighterProductName", "VIRUSfighter", configurationSection);
                VIRUSfighterProductSupported = GetConfigurationValue("VIRUSfighterProductSupported", true, configurationSection);
                // 209715200 bytes is 200 × 1024 × 1024, which is 200 MiB.
                _defaultMaxSMTPMessageSize = GetConfigurationValue("DefaultMaxSMTPMessageSize", 209715200, configurationSection);
                #endregion

                #region Set Multivalue Configuration Parameters
                // Built after both service names are read, so it holds their final values.
                SolutionServiceNames = new string[2]
                    {
                        SolutionServiceName,
                        WebserverServiceName
                    };
                #endregion

            }
            finally
            {
                // Disposed even when reading fails, so the configuration file handle is not kept.
                if (configurationManager != null)
                {
                    configurationManager.Dispose();
                    configurationManager = null;
                }
            }            
           
        }
      
        /// <summary>
        /// Strips one leading '#'. An empty default would make the index check throw, because an
        /// empty configured value falls back to the default.
        /// </summary>
        public static string GetColorConfigurationValue(string name, string defaultValue, 
            ConfigurationFileManager.ConfigurationFileSection section)
        {
            string htmlcolorcode = GetConfigurationValue(name, defaultValue, section);
            if (htmlcolorcode[0] == '#')
            {
                return htmlcolorcode.Substring(1);
            }
            else
            {
                return htmlcolorcode;
            }
        }
    

        /// <summary>
        /// Requests the specified configuration value from the specified configuration file section or returns the default value.
        /// </summary>
        /// <param name="name">The name of the configuration parameter.</param>
        /// <param name="defaultValue">The default value of the configuration parameter.</param>
        /// <param name="section">The configurationfile section. Possible null if this section was not found.</param>
        /// <returns>The resulting value. Equal to default if non existing in the configuration section.</returns>
        private static string GetConfigurationValue(string name, string defaultValue, 
            ConfigurationFileManager.ConfigurationFileSection section)
        {
            if (section != null)
            {
                string value = section.GetString(name, defaultValue);
                // An empty configured string counts as not set and falls back to the default.
                if (value.Length > 0)
                {
                    return value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Requests the specified configuration value from the specified configuration file section or returns the default value.
        /// </summary>
        /// <param name="name">The name of the configuration parameter.</param>
        /// <param name="defaultValue">The default value of the configuration parameter.</param>
        /// <param name="section">The configurationfile section. Possible null if this section was not found.</param>
        /// <returns>The resulting value. Equal to default if non existing in the configuration section.</returns>
        private static int GetConfigurationValue(string name, int defaultValue,
            ConfigurationFileManager.ConfigurationFileSection section)
        {
            if (section == null)
            {
                return defaultValue;
            }

            // Unlike the string overload, there is no check here for an empty value; parsing is
            // left to the section.
            int returnValue = section.GetInt32(name, defaultValue);
            return returnValue;
        }

        /// <summary>
        /// Requests the specified configuration value from the specified configuration file section or returns the default value.
        /// </summary>
        /// <param name="name">The name of the configuration parameter.</param>
        /// <param name="defaultValue">The default value of the configuration parameter.</param>
        /// <param name="section">The configurationfile section. Possible null if this section was not found.</param>
        /// <returns>The resulting value. Equal to default if non existing in the configuration section.</returns>
        private static bool GetConfigurationValue(string name, bool defaultValue,
            ConfigurationFileManager.ConfigurationFileSection section)
        {
            if (section == null)
            {
                return defaultValue;
            }

            bool returnValue = section.GetBoolean(name, defaultValue);
            return returnValue;
        }

    }
}
