/*
 * Supplies the wording for the connector configuration dialog. GetText looks entries up by id
 * through TextResource and formats two of them. Two sentinel ids below the array range cut the
 * "from" and "to" field captions out of entry 39, so a translation of that single entry drives all
 * three captions.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
    /// <summary>
    /// Provide MailGatewayConfigureRoute text resources.
    /// </summary>
	public sealed class MailGatewayConfigureRouteTextResource : IMailGatewayTextSection
	{
		internal const string TEXT_SECTION = "MailGatewayModalDialogConfigureRoute";
		/// <summary>
		/// Index equals TextID. Entry 18 has no constant, so ids jump from 17 to 19.
		/// </summary>
		internal static readonly string[] TEXT =
			new string[]
			{
                // 00-41
				"Create new connector",		// 0 - TextIDCreateNewConnector
				"Inbound connector",		// 1 - TextIDInboundConnector
				"Outbound connector",		// 2 - TextIDOutboundConnector
				"Connector",				// 3 - TextIDConnector
				"Domains",					// 4 - TextIDDomains
				"Enabled",					// 5 - TextIDEnabled
				"Name",						// 6 - TextIDName
				"Address",					// 7 - TextIDAddress
				"Port",						// 8 - TextIDPort
				"All network interfaces",	// 9 - TextIDAllNetworkInterfaces
				"Save changes",				// 10 - TextIDSaveChanges
				"Cancel",					// 11 - TextIDCancel
				"Delete",					// 12 - TextIDDelete
				"Check connection",			// 13 - TextIDCheckConnection
				"State",					// 14 - TextIDState
				"Port number must be a valid port between 0 and 65535.", // 15 - TextIDPortNumberMustBeAValidPortBetween0And65535
				"Please enter an endpoint address for the SMTP server which e-mails should be forwarded to. The address must either be an IP address [xxx.xxx.xxx.xxx] or a machine name [server name].", // 16 - TextIDPleaseEnterAnEndpoint
				"Please enter a name for the connector", // 17 - TextIDPleaseEnterANameForTheConnector
				"Domains",	// 18 - no ID, same text as TextIDDomains
				"Add",		// 19 - TextIDAdd
				"Remove",	// 20 - TextIDRemove
				"New domain",	// 21 - TextIDNewDomain
				"Please add at least 1 domain.", // 22 - TextIDPleaseAddAtLeast1Domain
				"The following domain(s) is already assigned another outbound connector: |LIST OF DOMAINS|", // 23 - TextIDTheFollowingDomainsIsAlreadyAssigned
				"Enter * to define a catch all domain|BR|Use * as wildcard character (*.domain.com)", // 24 - TextIDEnterWildcardToAllowAllDomains
				"Not a valid domain", // 25 - TextIDNotAValidDomain
				"Connection state unknown", // 26 - TextIDConnectionStateUnknown
				"Connection successfull", // 27 - TextIDConnectionSuccessfull
				"Error in connection - check address and port", // 28 - TextIDErrorInConnector
				"Please select a network interface", // 29 - TextIDPleaseSelectANetworkInterface
				"Has dynamic IP-address", // 30 - TextIDIsDynamicIPAddress
				"This usergroup does not allow this domain name", // 31 - TextIDDomainNotAllowed
				"Maximum message size", // 32 - TextIDMaximumMessageSize
				"Please enter a positive integer value as maximum message size", // 33 - TextIDPleaseEnterAnIntegerAsMaxMessageSize
				"SMTP greeting phrase", // 34 - TextIDSMTPGreetingPhrase
				"The SMTP greeting phrase contains invalid characters. Please input valid ASCII characters only." // 35 - TextIDInvalidSMTPGreetingPhraseDescription
				,
				"Backend network", // 36 - TextIDBackendNetwork
				"Allow outbound scanning", // 37 - TextIDAllowOutboundScanning
				"Network ranges allowed to send outbound e-mails", // 38 - TextIDNetworkRangesAllowedToSendOutboundEmails
				"Add network range (from IP address - to IP address)", // 39 - TextIDAddNetworkRange_FromIPAddressToIPAddress
				"Example: |FIRST_EXAMPLE||BR|or |SECOND_EXAMPLE||BR|or |THIRD_EXAMPLE| (leaving the |QUOTE|to IP address|/QUOTE| field empty)", // 40 - TextIDNetworkRangeExample
                "|DATA| is not a valid IP address" // 41 - TextIDDataIsNotAValidIPAddress
			};

		/// <summary>
		/// Private constructor: only the static members are used.
		/// </summary>
		private MailGatewayConfigureRouteTextResource() { }

		internal const int TextIDCreateNewConnector = 0;
		internal const int TextIDInboundConnector = 1;
		internal const int TextIDOutboundConnector = 2;
		internal const int TextIDConnector = 3;
		internal const int TextIDDomains = 4;
		internal const int TextIDEnabled = 5;
		internal const int TextIDName = 6;
		internal const int TextIDAddress = 7;
		internal const int TextIDPort = 8;
		internal const int TextIDAllNetworkInterfaces = 9;
		internal const int TextIDSaveChanges = 10;
		internal const int TextIDCancel = 11;
		internal const int TextIDDelete = 12;
		internal const int TextIDCheckConnection = 13;
		internal const int TextIDState = 14;
		internal const int TextIDPortNumberMustBeAValidPortBetween0And65535 = 15;
		internal const int TextIDPleaseEnterAnEndpoint = 16;
		internal const int TextIDPleaseEnterANameForTheConnector = 17;
		internal const int TextIDAdd = 19;
		internal const int TextIDRemove = 20;
		internal const int TextIDNewDomain = 21;
		internal const int TextIDPleaseAddAtLeast1Domain = 22;
		internal const int TextIDTheFollowingDomainsIsAlreadyAssigned = 23;
		internal const int TextIDEnterWildcardToAllowAllDomains = 24;
		internal const int TextIDNotAValidDomain = 25;
		internal const int TextIDConnectionStateUnknown = 26;
		internal const int TextIDConnectionSuccessfull = 27;
		internal const int TextIDErrorInConnector = 28;
		internal const int TextIDPleaseSelectANetworkInterface = 29;
		internal const int TextIDIsDynamicIPAddress = 30;
		internal const int TextIDDomainNotAllowed = 31;
		internal const int TextIDMaximumMessageSize = 32;
		internal const int TextIDPleaseEnterAnIntegerAsMaxMessageSize = 33;
		internal const int TextIDSMTPGreetingPhrase = 34;
		internal const int TextIDInvalidSMTPGreetingPhraseDescription = 35;
		internal const int TextIDBackendNetwork = 36;
		internal const int TextIDAllowOutboundScanning = 37;
		internal const int TextIDNetworkRangesAllowedToSendOutboundEmails = 38;
		internal const int TextIDAddNetworkRange_FromIPAddressToIPAddress = 39;
		internal const int TextIDNetworkRangeExample = 40;
		internal const int TextIDDataIsNotAValidIPAddress = 41;
		/// <summary>
		/// Sentinels at the bottom of the int range, so they can never be an array index. They are
		/// checked first in GetText.
		/// </summary>
		internal const int TextIDFromIP = int.MinValue;
		internal const int TextIDToIP = int.MinValue + 1;
		internal static string GetText(int languageID, int textID)
		{
            string text;
            if (textID == TextIDFromIP)
            {
                // Takes the text between '(' and " - " of entry 39. For the default wording this
                // is "from IP address". A translation must keep "(", " - " and ")", or the indexes
                // come out -1 and Substring throws.
                text = GetText(languageID, TextIDAddNetworkRange_FromIPAddressToIPAddress);
                int beginIndex = text.IndexOf('(') + 1;
                int endIndex = text.IndexOf(" - ", beginIndex, StringComparison.InvariantCulture);
                text = text.Substring(beginIndex, endIndex - beginIndex).Trim();
            }
            else if (textID == TextIDToIP)
            {
                text = GetText(languageID, TextIDAddNetworkRange_FromIPAddressToIPAddress);
                // Starts 3 characters past " - " (its length) and stops at ')'. For the default
                // wording the result is "to IP address".
                int beginIndex = text.IndexOf(" - ", 0, StringComparison.InvariantCulture) + 3;
                int endIndex = text.IndexOf(")", beginIndex, StringComparison.InvariantCulture);
                text = text.Substring(beginIndex, endIndex - beginIndex).Trim();
            }
            else
            {
                // Any other id indexes TEXT directly, so ids outside 0..41 throw
                // IndexOutOfRangeException.
                text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
                if (textID == TextIDEnterWildcardToAllowAllDomains)
                {
                    // The single |BR| slot becomes a line break.
                    text = string.Format(text, "<br/>");
                }
                else if (textID == TextIDNetworkRangeExample)
                {
                    // Seven slots in marker order: an IPv4 range, a break, an IPv6 range, a break,
                    // a single IPv4 address, then the opening and closing quote around the "to IP
                    // address" phrase.
                    text = string.Format(text,
                                         "\"192.168.1.0 - 192.168.1.255\"",
                                         "<br/>",
                                         "\"2001:DB8:0:C000:0:0:0:0 - 2001:DB8:0:C3FF:FFFF:FFFF:FFFF:FFFF\"",
                                         "<br/>",
                                         "\"192.168.1.0\"",
                                         "\"",
                                         "\"");
                }
            }

            return text;
		}
	}
}
