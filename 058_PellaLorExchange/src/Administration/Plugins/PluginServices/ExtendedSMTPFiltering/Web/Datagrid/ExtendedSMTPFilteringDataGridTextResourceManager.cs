/*
 * Fills a caller-supplied NameValueCollection with the localized column and action labels for the
 * extended SMTP filtering data grid. Each label is stored under a "dgextendedsmtp_" key and looked
 * up by language ID, either from the shared phrase table or from the filtering text resource.
 */
using System.Collections.Specialized;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ExtendedSMTPFiltering.Web.Datagrid {
    internal static class ExtendedSMTPFilteringDataGridTextResourceManager {
        internal static void AddCustomI18(NameValueCollection i18, int languageID) {
            i18.Add("dgextendedsmtp_username", CommonPhrases.GetText(languageID, 178));
            // The dynamic addressing label is entry 1 of the tab-area text set, the same entry the
            // dynamic addressing dialog uses for its section label.
            i18.Add("dgextendedsmtp_dynamicaddressing", ExtendedSMTPFilteringTextResource.GetMultipleEntryText(languageID, ExtendedSMTPFilteringTextResource.TextIDTabAreas)[1]);
            i18.Add("dgextendedsmtp_domainstobemonitored", ExtendedSMTPFilteringTextResource.GetText(languageID, ExtendedSMTPFilteringTextResource.TextIDDomains));
            i18.Add("dgextendedsmtp_configure", CommonPhrases.GetText(languageID, 70));
            i18.Add("dgextendedsmtp_delete", CommonPhrases.GetText(languageID, 2));
        }
    }
}
