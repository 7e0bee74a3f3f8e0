/*
 * Serves the authenticated "toolbars" administration page, which offers the Outlook toolbar
 * download and OWA toolbar install and removal. Localized text reaches the page in two ways:
 * InitializeI18 supplies named variables, and PostProcessContentTemplate fills the numbered
 * placeholders of the content template. ProcessRequestCallback only emits the default template, so
 * the page's install and uninstall actions go through separate web methods.
 */
namespace PellaLor.Exchange.Administration.Pages.Overview.Toolbars
{
    #region Using Directives

    using System;
    using System.Collections.Specialized;

    using PellaLor.Common.Net.Http;
    using PellaLor.Common.License;
    using PellaLor.Enterprise.Administration.Pages;
    using PellaLor.Exchange.Administration.Resources.Text;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;

    #endregion Using Directives

    internal sealed class ExchangeToolbarsPageHandler : EnterprisePageHandler
    {
        #region Constructors + Destructors

        internal ExchangeToolbarsPageHandler()
            : base("toolbars")
        {
        }

        #endregion Constructors + Destructors

        #region Properties

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Builds the named text variables for the given language. The first two repeat the section
        /// titles, and the last two are the success messages shown after installing and after
        /// removing the OWA toolbar.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection variables = new NameValueCollection();

            variables.Add("OutlookToolbar", ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOutlookToolbar));
            variables.Add("OWAToolbar", ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOWAToolbar));
            variables.Add("OWAToolbarInstalled", ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOWAToolbarHasBeenSuccessfullyInstalled));
            variables.Add("OWAToolbarUninstalled", ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOWAToolbarHasBeenRemovedSuccessfully));

            return variables;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Arguments map by position to placeholders {0} to {9}. Positions 0 to 3 are the
            // Outlook title, description, download URL and download label. Positions 4 to 7 are
            // the OWA title, description, install label and uninstall label. Position 8 is the
            // module GUID as Base64 of Guid.ToByteArray, which uses the binary byte order rather
            // than the hyphenated text, and 9 is the web resources path. Reordering shifts every
            // later placeholder, a template index above 9 throws FormatException, and literal
            // braces in the template must be doubled.
            return String.Format(
                dialogTemplate,
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOutlookToolbar),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOutlookToolbarDescription),
                GotoPageManager.GetUrl("SEMOT", languageID),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDDownloadOutlookToolbar),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOWAToolbar),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDOWAToolbarDescription),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDInstallOWAToolbar),
                ExchangeToolbarTextResources.GetText(languageID, ExchangeToolbarTextResources.TextIDUninstallOWAToolbar),
                Convert.ToBase64String(ToolbarServiceConstants.MODULE_GUID.ToByteArray()),
                PellaLor.Common.Configuration.WebResourcesPath);
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            //Content
            this.EmitDefaultTemplate(handlerContext);

            // Every request gets OK, since emitting the default template is the only work done
            // here.
            return HttpErrorCodeEnum.OK;
        }

        #endregion Overrides
    }
}
