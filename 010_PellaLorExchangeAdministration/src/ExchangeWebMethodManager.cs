/*
 * Builds the edition's web method manager by registering one request handler per page area in its
 * constructor. The base class's text resource hook is answered with null, while
 * ExchangeTextResourceWebMethodHandler is registered directly as the first handler. The generic
 * argument ties every handler to the enterprise admin interaction interface.
 */
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange.Administration.Pages.Administration.Logging;
using PellaLor.Exchange.Administration.Pages.Administration.ProductKeys;
using PellaLor.Exchange.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Exchange.Administration.Pages.Help.Diagnostics;
using PellaLor.Exchange.Administration.Pages.Login;
using PellaLor.Exchange.Administration.Pages.Overview.Toolbars;
using PellaLor.Exchange.Administration.WebMethods;
using PellaLor.Exchange.Administration.WebMethods.Menu;
using PellaLor.Exchange.Administration.WebMethods.SystemNotifications;
using PellaLor.Exchange.Administration.Pages.Administration.Advanced;

namespace PellaLor.Exchange.Administration
{
    public sealed class ExchangeWebMethodManager : EnterpriseWebMethodManager<IEnterpriseAdminInteraction>
    {
        /// <summary>
        /// Handlers are created once per manager instance and handed to AddWebMethodRequestHandler
        /// in the order listed; the text resource handler comes first.
        /// </summary>
        public ExchangeWebMethodManager()
        {
            this.AddWebMethodRequestHandler(new ExchangeTextResourceWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeMailboxesWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeMenuWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeLoggingWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeProductKeysWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeSystemNotificationsWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeAdvancedWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeToolbarsWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeDiagnosticsWebMethodHandler());
            this.AddWebMethodRequestHandler(new ExchangeLoginWebMethodHandler());
        }

        /// <summary>
        /// Null leaves the base hook without a handler of its own; the text resource handler added
        /// in the constructor is the one this manager holds for that area.
        /// </summary>
        protected override Common.Web.WebMethods.WebMethodRequestHandler<EnterpriseWebMethodContext> GetTextResourceHandler()
        {
            return null;
        }
    }
}
