/*
 * Collects the AJAX request handlers for the gateway's pages, menu, notifications and text
 * resources. It registers one handler per area in its constructor on top of the enterprise web
 * method manager.
 */
using PellaLor.Common.Web.WebMethods;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.MailGateway.Administration.Pages.Administration.Advanced;
using PellaLor.MailGateway.Administration.Pages.Administration.Logging;
using PellaLor.MailGateway.Administration.Pages.Administration.ProductKeys;
using PellaLor.MailGateway.Administration.Pages.Administration.Routings;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains;
using PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes;
using PellaLor.MailGateway.Administration.Pages.Help.Diagnostics;
using PellaLor.MailGateway.Administration.Pages.Login;
using PellaLor.MailGateway.Administration.WebMethods;
using PellaLor.MailGateway.Administration.WebMethods.Menu;
using PellaLor.MailGateway.Administration.WebMethods.SystemNotifications;


namespace PellaLor.MailGateway.Administration
{
  /// <summary>
  /// Contains methods for handling AJAX requests.
  /// </summary>
  public sealed class MailGatewayWebMethodManager : EnterpriseWebMethodManager<IEnterpriseAdminInteraction>
  {
    /// <summary>
    /// Runs for each manager instance, so every instance holds its own set of handler objects.
    /// </summary>
    public MailGatewayWebMethodManager()
    {
      // Eleven handlers are registered here. The gateway text-resource handler is added in this
      // list while the override below supplies none, so a new page area needs its handler added to
      // this list.
      this.AddWebMethodRequestHandler(new MailGatewayTextResourceWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayMailboxesWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayMenuWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayLoggingWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayProductKeysWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewaySystemNotificationsWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayAdvancedWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayDiagnosticsWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayDomainsWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayRoutingsWebMethodHandler());
      this.AddWebMethodRequestHandler(new MailGatewayLoginWebMethodHandler());
    }

    /// <summary>
    /// Returns null, supplying no handler through the base hook; the gateway's text-resource
    /// handler is the one registered in the constructor.
    /// </summary>
    protected override PellaLor.Common.Web.WebMethods.WebMethodRequestHandler<EnterpriseWebMethodContext> GetTextResourceHandler()
    {
      return null;
    }
  }
}
