/*
 * Adds the localized column and action labels for the routings data grid to a caller's
 * NameValueCollection under keys starting with dgroutings_. Most texts come from the route
 * configuration resource and the rest from the common phrases.
 */
using System.Collections.Specialized;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.Connectors
{
	public static class RoutingsDatagridTextManager
	{
		internal static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			// These route text IDs match labels in the dialogs. ID 6 also fills {1} of the inbound
			// dialog's content, and ID 13 is the last outbound content value.
			i18.Add("dgroutings_state", MailGatewayConfigureRouteTextResource.GetText(languageID, 14));
			i18.Add("dgroutings_name", MailGatewayConfigureRouteTextResource.GetText(languageID, 6));
			i18.Add("dgroutings_address", MailGatewayConfigureRouteTextResource.GetText(languageID, 7));
			i18.Add("dgroutings_domains", MailGatewayConfigureRouteTextResource.GetText(languageID, 4));
			i18.Add("dgroutings_configure", CommonPhrases.GetText(languageID, 70));
			i18.Add("dgroutings_delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
			i18.Add("dgroutings_checkconnection", MailGatewayConfigureRouteTextResource.GetText(languageID, 13));
			// ID 9 is also the inbound dialog's AllNetworkInterfaces message, so the grid and the
			// dialog show the same wording.
			i18.Add("dgroutings_allnetworkinterfaces", MailGatewayConfigureRouteTextResource.GetText(languageID, 9));
		}
	}
}
