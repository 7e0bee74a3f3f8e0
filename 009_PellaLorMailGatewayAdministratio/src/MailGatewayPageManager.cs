/*
 * Tells the enterprise page manager which page handlers the mail gateway uses. The base map is
 * filled first, then two gateway-only pages are added by key. Each factory override swaps in a
 * gateway subclass of a standard page's handler and creates a new handler object whenever the base
 * class calls it.
 */
using System.Collections.Generic;

using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics;
using PellaLor.Enterprise.Administration.Pages.Login;
using PellaLor.Enterprise.Administration.Pages.Overview.Home;
using PellaLor.MailGateway.Administration.Pages.Administration.Advanced;
using PellaLor.MailGateway.Administration.Pages.Administration.Logging;
using PellaLor.MailGateway.Administration.Pages.Administration.Routings;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains;
using PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes;
using PellaLor.MailGateway.Administration.Pages.Help.Diagnostics;
using PellaLor.MailGateway.Administration.Pages.Login;
using PellaLor.MailGateway.Administration.Pages.Overview.Home;


namespace PellaLor.MailGateway.Administration
{
  /// <summary>
  /// Contains methods for handling the requested page.
  /// </summary>
  public sealed class MailGatewayPageManager : EnterprisePageManager
  {
    protected override void InitializePageHandlerMap(Dictionary<string, EnterprisePageHandler> pageHandlerMap)
    {
      // The base entries go in first. Dictionary.Add throws ArgumentException if the base map
      // already holds the key domains or routings, so added keys must not clash with base keys.
      base.InitializePageHandlerMap(pageHandlerMap);
      pageHandlerMap.Add("domains", new MailGatewayDomainsPageHandler());
      pageHandlerMap.Add("routings", new MailGatewayRoutingsPageHandler());
    }

    /// <summary>
    /// Each of these returns the gateway subclass that the base return type expects; for example,
    /// the login page is served by MailGatewayLoginPageHandler.
    /// </summary>
    protected override EnterpriseLoginPageHandler GetLoginPageHandler()
    {
      return new MailGatewayLoginPageHandler();
    }

    protected override EnterpriseHomePageHandler GetHomePageHandler()
    {
      return new MailGatewayHomePageHandler();
    }

    protected override EnterpriseMailboxesPageHandler GetMailboxesPageHandler()
    {
      return new MailGatewayMailboxesPageHandler();
    }

    protected override EnterpriseLoggingPageHandler GetLoggingPageHandler()
    {
      return new MailGatewayLoggingPageHandler();
    }

    protected override EnterpriseAdvancedPageHandler GetAdvancedPageHandler()
    {
      return new MailGatewayAdvancedPageHandler();
    }

    protected override EnterpriseDiagnosticsPageHandler GetDiagnosticsPageHandler()
    {
      return new MailGatewayDiagnosticsPageHandler();
    }
  }
}
