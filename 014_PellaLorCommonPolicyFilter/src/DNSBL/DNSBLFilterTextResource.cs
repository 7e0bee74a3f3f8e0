/*
 * Provides the DNSBL filter's texts: integer IDs that index English defaults in TEXT, localized by
 * section lookup in GetText, with a Keys enum naming them for the administration control. GetText
 * appends a colon to the new-address label and fills the about text's placeholders with the module
 * name and HTML fragments.
 */
using TextResourceEntry = PellaLor.Common.Resources.Text.TextResource;

namespace PellaLor.Common.Policy.Filter.DNSBL
{
    internal static class DNSBLFilterTextResource
    {
        internal const string TEXT_SECTION = "CommonMailFilterDNSBLFilter";

        /// <summary>
        /// IDs are also indices into TEXT, whose length is the highest ID plus one (6).
        /// </summary>
        internal const int TextIDModuleFullName = 0;
        internal const int TextIDModuleDescription = 1;
        internal const int TextIDEnterAddressOfDNSBLServer = 2;
        internal const int TextIDAboutDescription = 3;
        internal const int TextIDDNSBlacklistServers = 4;
        internal const int TextIDNewAddressToAdd = 5;

        /// <summary>
        /// The names the filter's administration control gives the texts above.
        /// </summary>
        internal enum Keys
        {
            /// <summary>
            /// Each key's value is the text ID itself, so a key can be passed straight to GetText
            /// once cast to int.
            /// </summary>
            ModuleFullName = TextIDModuleFullName,
            ModuleDescription = TextIDModuleDescription,
            DNSBLServersDescription = TextIDEnterAddressOfDNSBLServer,
            DNSBLServersHeader = TextIDDNSBlacklistServers,
            DNSBLServersSubHeader = TextIDNewAddressToAdd,
            PluginAboutText = TextIDAboutDescription
        }

        internal static readonly string[] TEXT = new string[TextIDNewAddressToAdd + 1]
        {
            "PellaLor DNSBL Filter",
            "Filters e-mails based on senders ip-address and external DNS blacklists.",
            "Enter address of DNSBL server",
            "|FILTERNAME| checks the sender against external DNS blacklists (for definition see |LINK|Wikipedia|/LINK|).|BR|" +
                "Add or remove addresses of DNSBL servers to the list of servers to which e-mail senders IP-addresses will be checked against. Enter an IP-address or a server name in the \"New address to add\" field, " +
                "and click the \"Add\" button.|BR|It is also possible to import a list of addresses. Simply click the \"Import\" button which will cause the Import options to appear.|WARNING|" +
                "Note: The quality and stability of remote DNSBL servers vary greatly - and will most likely lead to an increase of false positives.|BR|" +
                "Checks against remote DNSBL servers will lead to an increase of network traffic and a degradation of filtering performance.|BOLD|Use this filter with care and only if the consequences are fully understood|/BOLD|" +
                "Use of services from remote DNSBL servers may require explicit permission from service operators.|/WARNING|",

            "DNS blacklist servers",
            "New address to add"
        };

        /// <summary>
        /// Returns the looked-up text, with TEXT[textID] as the fallback, so textID must lie
        /// between 0 and 5.
        /// </summary>
        internal static string GetText(int languageID, int textID)
        {
            string text = TextResourceEntry.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            if (textID == TextIDNewAddressToAdd)
            {
                // The colon is appended after the lookup, so it is added to whatever text the
                // lookup returns.
                text += ":";
            }
            else if (textID == TextIDAboutDescription)
            {
                // Ten arguments: {0} is the module name, from a recursive call that does not reach
                // this branch; {1} and {2} open and close a link that opens in a new window; {3},
                // {4} and {6} are paragraph breaks; {5} is a break followed by red font; {7} is a
                // break followed by bold; {8} ends bold and adds a break; {9} ends the font and
                // adds a break.
                text = string.Format(text, new object[] { GetText(languageID, TextIDModuleFullName), "<a href=\"http://en.wikipedia.org/wiki/DNSBL\" target=\"_blank\">", "</a>", "<br/><br/>", "<br/><br/>", "<br/><br/><font color=\"red\">", "<br/><br/>", "<br/><br/><b>", "</b><br/><br/>", "</font><br/><br/>" });
            }

            return text;
        }
    }
}
