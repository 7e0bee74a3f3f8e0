/*
 * Serves as the administration site's HTTP module. It closes the generic enterprise URL rewrite
 * over the edition's page, web method, dialog, control and HTTP handler managers.
 */
using PellaLor.Common;
using PellaLor.Enterprise.Administration.Bootstrapping;
using PellaLor.Exchange.Administration.Bootstrapping;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.Administration.Controls;
using PellaLor.Exchange.Administration.Dialogs;
using PellaLor.Exchange.Administration.HttpModules;

namespace PellaLor.Exchange.Administration
{
    /// <summary>
    /// This class is the HttpModule rewriting the incoming request of the Administration site.
    /// </summary>
    public sealed class ExchangeUrlRewrite : Enterprise.Administration.EnterpriseUrlRewrite<
        ExchangePageManager,
        ExchangeWebMethodManager,
        ExchangeDialogManager,
        ExchangeControlManager,
        ExchangeHttpHandlerManager>
    {
        /// <summary>
        /// A static constructor runs once per application domain, before the type is first used, so
        /// the registrations below happen once for the site.
        /// </summary>
        static ExchangeUrlRewrite()
        {
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                // Order of addition: enterprise administration with the edition's text resources,
                // then the edition's factory and exception log, then the URL rewrite's own. The
                // bootstrapper is disposed when the using block ends.
                bootstrapper.AddBoostrapper(new EnterpriseAdministrationBootstrapper<ExchangeTextResourceBootstrapper>());
                bootstrapper.AddBoostrapper(new ExchangeAdministrationBootstrapper());
                bootstrapper.AddBoostrapper(new EnterpriseUrlRewriteBootstrapper());
            }
        }
    }
}
