/*
 * Binds the enterprise URL rewriting module to the gateway's page, web method, dialog, control and
 * HTTP handler managers through its type arguments. It runs the site's start-up registration once
 * per application domain from a static constructor.
 */
using PellaLor.Common;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Bootstrapping;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.HttpModules;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.MailGateway.Administration.Bootstrapping;
using PellaLor.MailGateway.Administration.Controls;
using PellaLor.MailGateway.Administration.Dialogs;
using PellaLor.MailGateway.Administration.HttpModules;
using PellaLor.MailGateway.Resources.Text;


namespace PellaLor.MailGateway.Administration
{
  /// <summary>
  /// Handles URL rewritting to support search engine friendly URL's and to improve the browsers cache utilization.
  /// </summary>
  public sealed class MailGatewayUrlRewrite : EnterpriseUrlRewrite<MailGatewayPageManager, MailGatewayWebMethodManager, MailGatewayDialogManager, MailGatewayControlManager, MailGatewayHttpHandlerManager>
  {
    static MailGatewayUrlRewrite()
    {
      // Bootstrappers are added in this order: text resources, then the gateway's factory and
      // exception log, then the rewrite module's own. The using block disposes the Bootstrapper
      // after all three are added.
      using (Bootstrapper bootstrapper = new Bootstrapper())
      {
        bootstrapper.AddBoostrapper(new EnterpriseAdministrationBootstrapper<MailGatewayTextResourceBootstrapper>());
        bootstrapper.AddBoostrapper(new MailGatewayAdministrationBootstrapper());
        bootstrapper.AddBoostrapper(new EnterpriseUrlRewrite<MailGatewayPageManager, MailGatewayWebMethodManager, MailGatewayDialogManager, MailGatewayControlManager, MailGatewayHttpHandlerManager>.EnterpriseUrlRewriteBootstrapper());
      }
    }
  }
}
