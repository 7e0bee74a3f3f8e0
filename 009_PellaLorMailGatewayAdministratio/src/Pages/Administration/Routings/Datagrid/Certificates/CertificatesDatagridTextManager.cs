/*
 * Fills a caller's NameValueCollection with the localized labels for the certificates data grid,
 * each under a key starting with dgcertificates_. The column labels come from routing text entry
 * 8, and the action labels come from the shared phrase tables.
 */
using System.Collections.Specialized;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.Certificates
{
	internal static class CertificatesDatagridTextManager
	{
		/// <summary>
		/// The collection must not be null. NameValueCollection.Add appends to a key that already
		/// exists instead of replacing it, so calling this twice on one collection would give every
		/// key a comma-joined pair of values.
		/// </summary>
		internal static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			// Entry 8 holds several texts and only items 1 to 3 are used. The whole entry is
			// fetched again for each item.
			i18.Add("dgcertificates_subject", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 8)[1]);
			i18.Add("dgcertificates_validfrom", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 8)[2]);
			i18.Add("dgcertificates_validto", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 8)[3]);
			i18.Add("dgcertificates_setasactivecertificate", MailGatewayAdministrationRoutingTextSection.GetText(languageID, 15));
			i18.Add("dgcertificates_removeasactivecertificate", MailGatewayAdministrationRoutingTextSection.GetText(languageID, 16));
			i18.Add("dgcertificates_export", CommonPhrases.GetText(languageID, CommonPhrases.Common_Export));
			i18.Add("dgcertificates_delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
		}
	}
}
