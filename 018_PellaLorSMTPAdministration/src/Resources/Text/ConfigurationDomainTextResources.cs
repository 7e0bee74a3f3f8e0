using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
    /// <summary>
    /// This class contains the text resources for domain configuration.
    /// </summary>
    internal sealed class ConfigurationDomainTextResources : ISMTPTextSection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private ConfigurationDomainTextResources()
        {
        }

        /// <summary>
        /// The text resource section for this class.
        /// </summary>
        private const string TEXT_SECTION = "SMTPConfigurationDomain";

        /// <summary>
        /// The IDs of the strings provided by this class.
        /// </summary>
        internal const int TextIDDomain = 0;
        internal const int TextIDCreateNewDomain = 1;
        internal const int TextIDConfigureDomain = 2;
        internal const int TextIDCatchAllMailbox = 3;
        internal const int TextIDChooseCatchAllMailbox = 4;
        internal const int TextIDDisableCatchAll = 5;
        internal const int TextIDEnterDomainName = 6;
        internal const int TextIDSelectCatchAllMailbox = 7;
        internal const int TextIDPleaseEnterAValidDomainName = 8;
        internal const int TextIDThisDomainNameAlreadyExists = 9;
        internal const int TextIDDomainType = 10;
        internal const int TextIDPassThrough = 11;
        internal const int TextIDUseCatchAllMailbox = 12;
        internal const int TextIDRejectEmailsSentToUnknownRecipients = 13;
        internal const int TextIDRejectUnknown = 14;
        internal const int TextIDAutoDetectMailboxes = 15;
        internal const int TextIDAutoDetectionExpiration = 16;
        internal const int TextIDAutoDectionExpirationWarning = 17;
        internal const int TextIDInvalidExpirationDate = 18;
        internal const int TextIDThisUsergroupDoesNotAllowThisDomainName = 19;

        /// <summary>
        /// The list of constant custom texts for this class.
        /// </summary>
        private static readonly string[] TEXT =
		{
			"Domain",
            "Create new domain",
			"Configure domain",
            "Catch All mailbox",
            "Choose catch-all mailbox",
            "Disable catch-all",
            "Enter the domain name",
            "Select a catch-all mailbox",
            "Please enter a valid domain name - for example domain.com",
            "This domain name already exists",
            "Domain type",
            "Pass through",
            "Use catch-all mailbox",
            "Reject e-mails sent to unknown recipients",
            "Reject unknown",
            "Auto-detect mailboxes",
            "Auto-detection expiration",
            "It is recommended to have an expiration date for auto-detection as auto-detection requires look-up on external servers.|BR|When time has expired, the domain type will automatically be converted to |DOMAINTYPE|.",
            "Invalid expiration date",
            "This usergroup does not allow this domain name"
		};

        /// <summary>
        /// Gets the constant custom text that corresponds to
        /// the text ID specified in the <u>textID</u> parameter for the specified
        /// language.
        /// </summary>
        /// <param name="languageID">The ID of the language to use.</param>
        /// <param name="textID">The text ID of the text to retrieve.</param>
        /// <returns>Returns the text that corresponds to the specified
        /// text ID in the specified language.</returns>
        internal static string GetText(int languageID, int textID)
        {
            // Falls back to the built-in English text, so textID must index TEXT; any other value
            // throws.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // The warning's placeholders take a paragraph break and the quoted localized
            // reject-unknown text as the domain type it converts to. A translation must keep both
            // placeholder positions or string.Format throws.
            if (textID == TextIDAutoDectionExpirationWarning)
            {
                text = string.Format(text,
                    "<br/><br/>",
                    "\"" + GetText(languageID, TextIDRejectEmailsSentToUnknownRecipients) + "\"");
            }

            return text;
        }
    }
}
