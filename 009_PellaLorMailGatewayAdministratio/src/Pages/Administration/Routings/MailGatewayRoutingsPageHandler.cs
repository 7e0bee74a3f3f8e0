namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings
{
    #region Using directives.
    using System.Collections.Specialized;

    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Enterprise.Administration.Pages;
    using PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.Certificates;
    using PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.Connectors;
    using PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.NewCertificates;
    using PellaLor.MailGateway.Administration.Resources.Text;
    #endregion

    /// <summary>
    /// Handles 'routings'-page of the Administration-module.
    /// </summary>
    internal sealed class MailGatewayRoutingsPageHandler : EnterprisePageHandler
    {
        /// <summary>
        /// Initializes a new instance of the
        ///		<see cref="MailGatewayRoutingsPageHandler"/> class,
        /// </summary>
        internal MailGatewayRoutingsPageHandler()
            : base("routings")
        {
        }

        /// <summary>
        /// Gets the security required to access this page.
        /// </summary>
        /// <value>The security required to access this page.</value>
        public override SecurityTypeEnum RequiredSecurityType
        {
            get
            {
                // Only users with mail gateway rights may open this page.
                return SecurityTypeEnum.MailGateway;
            }
        }

        /// <summary>
        /// Gets whether this handler requires an authenticated user.
        /// </summary>
        /// <value>Whether this handler requires an authenticated user.</value>
        public override bool RequiresAuthentication
        {
            get
            {
                // Anonymous requests are refused before the page is built.
                return true;
            }
        }

        /// <summary>
        /// Initializes internationalization in languages for i18 use on page.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        /// <returns>A collection with '_i18Translation' for the labels on page.</returns>
        protected override NameValueCollection InitializeI18(int languageID)
        {
            var nvc = new NameValueCollection();

            // Outbound & inbound
            nvc.Add("InboundConnectors", MailGatewayAdministrationRoutingTextSection.GetText(languageID, 1));
            // These keys are the label names the page script looks up.
            nvc.Add("OutboundConnectors", MailGatewayAdministrationRoutingTextSection.GetText(languageID, 2));

            // Security
            nvc.Add("Security", MailGatewayAdministrationRoutingTextSection.GetText(languageID, 6));

            // General
            nvc.Add("Delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
            // The confirmation text is given line breaks in HTML as its first argument and empty
            // strings for the other two, so the phrase must have exactly three placeholders.
            nvc.Add("DeleteAreYouSure", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", string.Empty, string.Empty));

            // Certificates
            nvc.Add("Certificates", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 7)[0]);
            // Entry 7 holds several texts. Index 0 is the certificates tab label and index 1 is
            // the new requests label.
            nvc.Add("NewCertificateRequests", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 7)[1]);

            // Datagrids
            RoutingsDatagridTextManager.AddCustomI18(nvc, languageID);
            // Each grid text manager adds its own column labels to the same collection.
            NewCertificatesDatagridTextManager.AddCustomI18(nvc, languageID);
            CertificatesDatagridTextManager.AddCustomI18(nvc, languageID);

            return nvc;
        }

        /// <summary>
        /// Post processes the content template according to environment
        /// </summary>
        /// <param name="dialogTemplate">
        /// A template to post process.
        /// </param>
        /// <param name="languageID">
        /// The ID of current language.
        /// </param>
        /// <returns>
        /// A processed template.
        /// </returns>
        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // The template must contain placeholders {0} to {2}. Any other brace in it makes
            // string.Format throw.
            return string.Format(
                dialogTemplate,
                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 3),
                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 9),
                MailGatewayAdministrationRoutingTextSection.GetText(languageID, 10));
        }

        /// <summary>
        /// The process request callback.
        /// </summary>
        /// <param name="handlerContext">
        /// The request context.
        /// </param>
        /// <returns>
        /// A HTTP error code.
        /// </returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            this.EmitDefaultTemplate(handlerContext);
            // The page is always sent as a template, and its data is loaded later through JSON
            // callbacks.
            return HttpErrorCodeEnum.OK;
        }
    }
}
