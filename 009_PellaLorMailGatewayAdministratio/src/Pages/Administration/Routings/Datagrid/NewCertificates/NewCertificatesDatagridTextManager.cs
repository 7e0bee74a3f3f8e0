/*
 * Adds the localized labels for the new-certificates data grid to a caller's NameValueCollection
 * under keys starting with dgnewcertificates_.
 */
using System.Collections.Specialized;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.Common.Resources.Text;

namespace PellaLor.MailGateway.Administration.Pages.Administration.Routings.Datagrid.NewCertificates
{
	internal static class NewCertificatesDatagridTextManager
	{
		internal static void AddCustomI18(NameValueCollection i18, int languageID)
		{
			// Uses item 1 of routing entry 8, the same text the certificates grid stores under
			// dgcertificates_subject.
			i18.Add("dgnewcertificates_subject", MailGatewayAdministrationRoutingTextSection.GetMultipleEntryText(languageID, 8)[1]);
			// Common phrase 70 below is also the routings grid's configure label.
			i18.Add("dgnewcertificates_createtime", CommonPhrases.GetText(languageID, 211));
			i18.Add("dgnewcertificates_export", CommonPhrases.GetText(languageID, CommonPhrases.Common_Export));
			i18.Add("dgnewcertificates_configure", CommonPhrases.GetText(languageID, 70));
			i18.Add("dgnewcertificates_delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
		}
	}
}
