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

    /// <summary>
    /// Handles the "toolbars" page, which needs an authenticated user. It fills the page template
    /// with localized toolbar texts and links.
    /// </summary>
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
        /// Each key names a localized text for the page. The numbers are text resource IDs.
        /// </summary>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection variables = new NameValueCollection();

            variables.Add("OutlookToolbar", ExchangeToolbarTextResources.GetText(languageID, 2));
            variables.Add("OWAToolbar", ExchangeToolbarTextResources.GetText(languageID, 3));
            variables.Add("OWAToolbarInstalled", ExchangeToolbarTextResources.GetText(languageID, 13));
            variables.Add("OWAToolbarUninstalled", ExchangeToolbarTextResources.GetText(languageID, 14));

            return variables;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The arguments fill {0} to {9} in the template by position, so reordering them moves
            // texts and links. The module GUID is passed as the Base64 of its 16 bytes, which is
            // 24 characters.
            return String.Format(
                dialogTemplate,
                ExchangeToolbarTextResources.GetText(languageID, 2),
                ExchangeToolbarTextResources.GetText(languageID, 4),
                GotoPageManager.GetUrl("SEMOT", languageID),
                ExchangeToolbarTextResources.GetText(languageID, 5),
                ExchangeToolbarTextResources.GetText(languageID, 3),
                ExchangeToolbarTextResources.GetText(languageID, 6),
                ExchangeToolbarTextResources.GetText(languageID, 8),
                ExchangeToolbarTextResources.GetText(languageID, 10),
                Convert.ToBase64String(ToolbarServiceConstants.MODULE_GUID.ToByteArray()),
                PellaLor.Common.Configuration.WebResourcesPath);
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            //Content
            this.EmitDefaultTemplate(handlerContext);

            // The page always answers OK once the template has been emitted.
            return HttpErrorCodeEnum.OK;
        }

        #endregion Overrides
    }
}
