namespace PellaLor.Common.Webserver.Resources.Text
{
  using System.Reflection;
  using PellaLor.Common.Resources.Text;

  internal static class WebserverConfigurationTextResources
  {
    /// <summary>
    /// Name of the section in which TextResource looks up translated texts.
    /// </summary>
    internal const string TEXT_SECTION = @"CommonWebserverConfigurationTextResources";

    // AllNetworkInterfaces
    internal const int TextIDAllNetworkInterfaces = 0;

    // Web Server Configuration
    internal const int TextIDWebServerConfiguration = 1;

    // NetworkInterfaces
    internal const int TextIDNetworkInterfaces = 2;

    // Select which network interfaces the web server should listen on
    internal const int TextIDSelectWhichNetworkInterfaceTheWebServerShouldListenOn = 3;

    // Security
    internal const int TextIDSecurity = 4;

    // Only localhost allowed access to Administration Module
    internal const int TextIDOnlyLocalhostAllowedAccessToAdministrationModule = 5;

    // Public access allowed to Administration Module
    internal const int TextIDPublicAccessAllowedToAdministrationModule = 6;

    // Grant or deny access to Administration Module using IP Addresses
    internal const int TextIDGrantOrDenyAccessToAdministrationModuleUsingIPAddresses = 7;

    // Ok,Cancel,Apply
    internal const int TextIDOkCancelApply = 8;

    // Grant or deny access
    internal const int TextIDGrantOrDenyAccess = 9;

    // Logging
    internal const int TextIDLogging = 10;

    // Enable Activity logging
    internal const int TextIDEnableActivityLogging = 11;

    // Enable Error logging
    internal const int TextIDEnableErrorLogging = 12;

    // Auto delete old logfiles
    internal const int TextIDAutoDeleteOldLogfiles = 13;

    // Port to listen on
    internal const int TextIDPortToListenOn = 14;

    /// <summary>
    /// textID must be a valid index into TEXT (0 to 14). The built-in English string is passed
    /// along as the default.
    /// </summary>
    internal static string GetText(int languageID, int textID)
    {
      string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

      return text;
    }

    /// <summary>
    /// Entries are indexed by the TextID constants above, so the order must stay in step with them.
    /// A new text needs an entry at the end and a constant holding its index. "Ok,Cancel,Apply"
    /// packs three captions into one entry.
    /// </summary>
    internal static readonly string[] TEXT = new string[]
        {
            "All network interfaces",
            "Web Server Configuration",
            "Network interfaces",
            "Select which network interfaces the web server should listen on",
            "Security",
            "Only localhost allowed access to Administration Module",
            "Public access allowed to Administration Module",
            "Grant or deny access to Administration Module using IP Addresses",
            "Ok,Cancel,Apply",
            "Grant or deny access",
            "Logging",
            "Enable Activity logging",
            "Enable Error logging",
            "Auto delete old logfiles",
            "Port to listen on"
        };
  }
}
