/*
 * Supplies localized labels for the domains datagrid. AddCustomI18 fills a key/value collection
 * with column headers, domain type names and action captions for the page. GetDomainType maps a
 * DomainTypeEnum to its display text, and the grid also uses that text to sort the type column.
 */
#region

using System.Collections.Specialized;

using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Administration.Resources.Text;
using PellaLor.MailGateway.UserDirectory;

#endregion

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Domains.Datagrid
{
    internal static class DomainsDatagridTextManager
    {
        /// <summary>
        /// NameValueCollection.Add appends rather than replaces, so calling this twice on one
        /// collection gives each key two values joined by a comma.
        /// </summary>
        internal static void AddCustomI18(NameValueCollection i18, int languageID)
        {
            i18.Add("dgdomains_domain", MailGatewayConfigurationDomainTextResources.GetText(languageID, 0));
            i18.Add("dgdomains_domaintype", MailGatewayConfigurationDomainTextResources.GetText(languageID, 10));
            i18.Add("dgdomains_catchallmailbox", MailGatewayConfigurationDomainTextResources.GetText(languageID, 3));
            i18.Add("dgdomains_autodetectmailboxes", GetDomainType(DomainTypeEnum.AutoDetectMailboxes, languageID));
            i18.Add("dgdomains_rejectunknown", GetDomainType(DomainTypeEnum.RejectUnknownRecipients, languageID));
            i18.Add("dgdomains_passthrough", GetDomainType(DomainTypeEnum.PassThroughAll, languageID));
            i18.Add("dgdomains_configure", CommonPhrases.GetText(languageID, 70));
            i18.Add("dgdomains_delete", CommonPhrases.GetText(languageID, CommonPhrases.Delete));
        }

        /// <summary>
        /// The text is looked up by language ID, so one type yields different strings, and possibly
        /// a different sort position, per language.
        /// </summary>
        internal static string GetDomainType(DomainTypeEnum domainType, int languageID)
        {
            switch (domainType)
            {
                case DomainTypeEnum.PassThroughAll:
                    return MailGatewayConfigurationDomainTextResources.GetText(languageID, 11);

                case DomainTypeEnum.RejectUnknownRecipients:
                    return MailGatewayConfigurationDomainTextResources.GetText(languageID, 14);

                case DomainTypeEnum.CatchAll:
                    return MailGatewayConfigurationDomainTextResources.GetText(languageID, 3);

                case DomainTypeEnum.AutoDetectMailboxes:
                    return MailGatewayConfigurationDomainTextResources.GetText(languageID, 15);

                // Any value outside the four handled types gets an empty label, which sorts before
                // every non-empty label in the grid.
                default:
                    return string.Empty;
            }
        }
    }
}
