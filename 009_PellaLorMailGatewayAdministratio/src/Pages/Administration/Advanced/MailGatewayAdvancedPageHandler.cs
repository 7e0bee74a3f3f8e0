/*
 * Supplies the localized text for the gateway's Advanced administration page. The base handler
 * calls each method with a language ID and, for section methods, an HTML body template. Each
 * method returns a section title, an icon CSS class and a body built by String.Format from
 * localized labels. The Try methods report through their return value whether a section exists:
 * all return true except the two security methods, which return false with null outputs. Labels
 * come from MailGatewayAdministrationAdvancedTextSection, except the e-mail and user captions from
 * CommonPhrases.
 */
using System;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Administration.Resources.Text;


namespace PellaLor.MailGateway.Administration.Pages.Administration.Advanced
{
  /// <summary>
  /// Contains methods for handling an Advanced page content request.
  /// </summary>
  internal sealed class MailGatewayAdvancedPageHandler : EnterpriseAdvancedPageHandler
  {
    /// <summary>
    /// Internal constructor; MailGatewayPageManager creates a new instance each time the base page
    /// manager asks for the Advanced handler.
    /// </summary>
    internal MailGatewayAdvancedPageHandler()
    {
    }

    /// <summary>
    /// Page title in the requested language; every lookup on this page passes languageID unchanged
    /// to the text section.
    /// </summary>
    protected override string GetPageTitle(int languageID)
    {
      return MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.AdvancedTitle);
    }

    /// <summary>
    /// Fills the three tab captions; the security tab caption uses the SecuritySubHeader text.
    /// </summary>
    protected override void GetTabPhrases(int languageID, out string advanced, out string installation, out string security)
    {
      advanced = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Title);
      installation = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.InstallationHeader);
      security = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.SecuritySubHeader);
    }

    /// <summary>
    /// Five labels fill the template's indices {0} to {4} in this order: administration service,
    /// product version, core version, platform name, framework version. String.Format throws
    /// FormatException if the template refers to {5} or higher and ignores arguments the template
    /// does not use.
    /// </summary>
    protected override bool TryGetVersionDetails(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.VersionsHeader);
      iconCss = "site-icon-version";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.AdministrationService), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.ProductVersion), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.CoreVersion), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.PlatformName), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.FrameworkVersion));
      return true;
    }

    /// <summary>
    /// Two labels, platform and framework, fill {0} and {1}.
    /// </summary>
    protected override bool TryGetInstallationPlatform(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.InstallationPlatformEnvironment);
      iconCss = "site-icon-platform";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Platform), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Framework));
      return true;
    }

    /// <summary>
    /// Six labels fill {0} to {5}: account registered, installation, company and contact, then the
    /// common e-mail and user phrases.
    /// </summary>
    protected override bool TryGetProductRegistration(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.RegistrationHeader);
      iconCss = "site-icon-registration";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.AccountRegistered), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Installation), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Company), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Contact), CommonPhrases.GetText(languageID, CommonPhrasesElement.Email), CommonPhrases.GetText(languageID, CommonPhrasesElement.User));
      return true;
    }

    /// <summary>
    /// The directory type name is the literal Active Directory as {2}, not looked up by language,
    /// so it reads the same in every language.
    /// </summary>
    protected override bool TryGetUserDirectoryContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.UserDirectoryHeader);
      iconCss = "site-icon-userdirectory";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Type), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.Reset), "Active Directory", MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.UserDirectoryRefresh));
      return true;
    }

    /// <summary>
    /// Has no return value to decline the section; its body labels are service available, service
    /// running and antivirus status as {0} to {2}.
    /// </summary>
    protected override void GetServiceContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.ServiceHeader);
      iconCss = "site-icon-service";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.ServiceAvailable), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.ServiceRunning), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.AntivirusStatus));
    }

    /// <summary>
    /// Labels for performance counters and keep-alive fill {0} and {1}.
    /// </summary>
    protected override void GetPerformanceContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.PerformanceHeader);
      iconCss = "site-icon-performance";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.PerformanceCounters), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.KeepAlive));
    }

    /// <summary>
    /// One label, content language, fills {0}.
    /// </summary>
    protected override void GetLanguageContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.DefaultLanguageHeader);
      iconCss = "site-icon-globe";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.ContentLanguage));
    }

    /// <summary>
    /// Button caption and explanation for emptying the cache fill {0} and {1}.
    /// </summary>
    protected override void GetCacheContent(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.CacheHeader);
      iconCss = "site-icon-cache";
      contentBody = String.Format(bodyTemplate, MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.EmptyCache), MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.EmptyCacheText));
    }

    /// <summary>
    /// Returns true with the user directory reset header and text as the warning's title and
    /// message.
    /// </summary>
    protected override bool TryGetUserDirectoryTypeChangeWarning(int languageID, out string title, out string message)
    {
      title = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.UserDirectoryResetHeader);
      message = MailGatewayAdministrationAdvancedTextSection.GetText(languageID, MailGatewayAdministrationAdvancedElement.UserDirectoryResetText);
      return true;
    }

    #region security settings

    /// <summary>
    /// Returns false with all three group titles set to null; the gateway offers no titles for
    /// administrator groups.
    /// </summary>
    protected override bool TryGetSecurityDetailsTitles(int languageID, out string activeDirectoryGroupsTitle, out string solutionAdministratorGroupsTitle, out string usergroupAdministratorGroupsTitle)
    {
      activeDirectoryGroupsTitle = null;
      solutionAdministratorGroupsTitle = null;
      usergroupAdministratorGroupsTitle = null;
      return false;
    }

    /// <summary>
    /// Returns false with every output null, in line with MailGatewayAdvancedWebMethodHandler,
    /// whose group setters answer Not_Implemented.
    /// </summary>
    protected override bool TryGetSecurityDetails(int languageID, string bodyTemplate, out string title, out string iconCss, out string contentBody)
    {
      bodyTemplate = null;
      title = null;
      iconCss = null;
      contentBody = null;
      return false;
    }

    #endregion
  }
}
