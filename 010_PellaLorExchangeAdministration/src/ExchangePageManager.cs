/*
 * Supplies the edition's page handlers to the enterprise page manager. The base class obtains each
 * standard page's handler through the Get…PageHandler overrides, which each build a new edition
 * handler of the matching base type. The handler map also gains one page of the edition's own,
 * registered under the key "toolbars".
 */
using System.Collections.Generic;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.Enterprise.Administration.Pages.Administration.Advanced;
using PellaLor.Enterprise.Administration.Pages.Administration.Logging;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Enterprise.Administration.Pages.Help.Diagnostics;
using PellaLor.Enterprise.Administration.Pages.Login;
using PellaLor.Enterprise.Administration.Pages.Overview.Home;
using PellaLor.Exchange.Administration.Pages.Administration.Advanced;
using PellaLor.Exchange.Administration.Pages.Administration.Logging;
using PellaLor.Exchange.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Exchange.Administration.Pages.Help.Diagnostics;
using PellaLor.Exchange.Administration.Pages.Login;
using PellaLor.Exchange.Administration.Pages.Overview.Home;
using PellaLor.Exchange.Administration.Pages.Overview.Toolbars;

namespace PellaLor.Exchange.Administration
{
    public sealed class ExchangePageManager : EnterprisePageManager
    {
        public ExchangePageManager()
        {

        }

        protected override void InitializePageHandlerMap(Dictionary<string, EnterprisePageHandler> pageHandlerMap)
        {
            // The base entries go in first; Dictionary.Add throws ArgumentException on a key
            // already present, so the base map must not already contain "toolbars".
            base.InitializePageHandlerMap(pageHandlerMap);
            pageHandlerMap.Add("toolbars", new ExchangeToolbarsPageHandler());
        }

        /// <summary>
        /// Each override below returns a fresh instance on every call; none of them caches a
        /// handler in this class.
        /// </summary>
        protected override EnterpriseLoginPageHandler GetLoginPageHandler()
        {
            return new ExchangeLoginPageHandler();
        }

        protected override EnterpriseHomePageHandler GetHomePageHandler()
        {
            return new ExchangeHomePageHandler();
        }

        protected override EnterpriseMailboxesPageHandler GetMailboxesPageHandler()
        {
            return new ExchangeMailboxesPageHandler();
        }

        protected override EnterpriseLoggingPageHandler GetLoggingPageHandler()
        {
            return new ExchangeLoggingPageHandler();
        }

        protected override EnterpriseAdvancedPageHandler GetAdvancedPageHandler()
        {
            return new ExchangeAdvancedPageHandler();
        }

        protected override EnterpriseDiagnosticsPageHandler GetDiagnosticsPageHandler()
        {
            return new ExchangeDiagnosticsPageHandler();
        }
    }
}
