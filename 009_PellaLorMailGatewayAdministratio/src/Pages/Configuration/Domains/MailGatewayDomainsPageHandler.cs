/*
 * Serves the domains configuration page. It collects the datagrid labels and delete-confirmation
 * texts, fills the page template's two placeholders, and emits the default template with status
 * OK.
 */
#region

using System.Collections.Specialized;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Pages;
using PellaLor.MailGateway.Administration.Pages.Configuration.Domains.Datagrid;
using PellaLor.MailGateway.Administration.Resources.Text;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains
{
    internal sealed class MailGatewayDomainsPageHandler : EnterprisePageHandler
    {
        internal MailGatewayDomainsPageHandler() : base("domains")
        {
        }

        public override bool RequiresAuthentication
        {
            get
            {
                return true;
            }
        }

        protected override NameValueCollection InitializeI18(int languageID)
        {
            NameValueCollection i18 = new NameValueCollection();

            DomainsDatagridTextManager.AddCustomI18(i18, languageID);

            i18.Add("DeleteDomain", MailGatewayConfigurationDomainTextResources.GetText(languageID, 0));
            // DeleteAreYouSure is used as a format string: its {0} gets a double line break, and
            // its {1} and {2} are left empty.
            i18.Add("DeleteDomainWarning", string.Format(CommonPhrases.GetText(languageID, CommonPhrases.DeleteAreYouSure), "<br/><br/>", string.Empty, string.Empty));

            return i18;
        }

        protected override string PostProcessContentTemplate(string dialogTemplate, int languageID)
        {
            // Fills {0} with a menu definition text and {1} with a mailboxes text. A template
            // placeholder above {1} makes string.Format throw FormatException.
            return string.Format(dialogTemplate,
                MailGatewayMenuDefinitionTextResources.GetTextStatic(languageID, 9),
                MailGatewayMailboxesTextResources.GetText(languageID, 6));
        }

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterprisePageHandlerContext handlerContext)
        {
            EmitDefaultTemplate(handlerContext);

            return HttpErrorCodeEnum.OK;
        }
    }
}
