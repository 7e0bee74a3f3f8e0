/*
 * Supplies the localized texts of the connector (route) dialog and grids. Texts come from the
 * "SMTPModalDialogConfigureRoute" section, with English fallbacks held in TEXT at the index each
 * TextID constant names. GetText performs the lookup and, for the wildcard hint only, fills in an
 * HTML line break. The nested id class and IDs enum give the dialog and the grids their own names
 * for the same indexes, so every name resolves through GetText.
 */
namespace PellaLor.SMTP.Administration.Resources.Text {
	using System;

	using PellaLor.SMTP.Resources.Text;
	using PellaLor.Common.Resources.Text;


	public sealed class ConfigureRouteTextResource : ISMTPTextSection {
		/// <summary>
		/// The private constructor means the class is only used through its static members.
		/// </summary>
		private  ConfigureRouteTextResource() {
		}

		internal const string TEXT_SECTION = "SMTPModalDialogConfigureRoute";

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
		/// <summary>
		/// Index 18 has a TEXT entry but no constant; TEXT must keep that slot, or every text from
		/// Add onward would shift by one.
		/// </summary>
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

		/// <summary>
		/// Any textID outside 0 to 35 throws IndexOutOfRangeException when TEXT[textID] is read for
		/// the fallback.
		/// </summary>
		internal static string GetText(int languageID, int textID) {
			string retVal = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			// Only the wildcard hint is formatted: a {0} in the looked-up text becomes "<br/>",
			// while other texts are returned unchanged.
			if(textID == TextIDEnterWildcardToAllowAllDomains) {
				retVal = String.Format(retVal, "<br/>");
			}

			return retVal;
		}

		/// <summary>
		/// Thirty-six fallbacks, indexes 0 to 35; positions must line up with the TextID constants.
		/// </summary>
		internal static readonly string[] TEXT = {
													 "Create new connector",
													 "Inbound connector",
													 "Outbound connector",
													 "Connector",
													 "Domains",
													 "Enabled",
													 "Name",
													 "Address",
													 "Port",
													 "All network interfaces",
													 "Save changes",
													 "Cancel",
													 "Delete",
													 "Check connection",
													 "State",
													 "Port number must be a valid port between 0 and 65535.",
													 "Please enter an endpoint address for the SMTP server which e-mails should be forwarded to. The address must either be an IP address [xxx.xxx.xxx.xxx] or a machine name [server name].",
													 "Please enter a name for the connector",
													 "Domains",
													 "Add",
													 "Remove",
													 "New domain",
													 "Please add at least 1 domain.",
													 "The following domain(s) is already assigned another outbound connector: |LIST OF DOMAINS|",
													 "Enter * to define a catch all domain|BR|Use * as wildcard character (*.domain.com)",
													 "Not a valid domain",
													 "Connection state unknown",
													 "Connection successfull",
													 "Error in connection - check address and port",
													 "Please select a network interface",
													 "Has dynamic IP-address",
													 "This usergroup does not allow this domain name",
													 "Maximum message size",
													 "Please enter a positive integer value as maximum message size",
													 "SMTP greeting phrase",
													 "The SMTP greeting phrase contains invalid characters. Please input valid ASCII characters only."
												 };

		/// <summary>
		/// The names the connector dialog gives the texts it shows.
		/// </summary>
		internal static class id {
			/// <summary>
			/// Aliases equal the underlying indexes, so for example Label_Domain_Add is 19 and
			/// GetText returns "Add".
			/// </summary>
			internal const int DialogTitle_CreateRoute = TextIDCreateNewConnector;
			internal const int DialogTitle_ModifyInboundRoute = TextIDInboundConnector;
			internal const int DialogTitle_ModifyOutboundRoute = TextIDOutboundConnector;
			internal const int TabControl_Configuration = TextIDConnector;
			internal const int Label_Domain = TextIDDomains;
			internal const int Label_Enabled = TextIDEnabled;
			internal const int Label_Name = TextIDName;
			internal const int Label_Address = TextIDAddress;
			internal const int Label_Port = TextIDPort;
			internal const int Label_Inbound_AllAvailableIPAddresses = TextIDAllNetworkInterfaces;
			internal const int Label_Outbound_Button_CheckConnection = TextIDCheckConnection;
			internal const int Label_State = TextIDState;
			internal const int Label_Domain_Add = TextIDAdd;
			internal const int Label_Outbound_IsDynamicIP = TextIDIsDynamicIPAddress;
			internal const int Label_Inbound_MaximumMessageSize = TextIDMaximumMessageSize;
			internal const int Label_Inbound_Greeting = TextIDSMTPGreetingPhrase;
			internal const int Message_InvalidPort = TextIDPortNumberMustBeAValidPortBetween0And65535;
			internal const int Message_OutboundAddressCannotBeEmpty = TextIDPleaseEnterAnEndpoint;
			internal const int Message_NameCannotBeEmpty = TextIDPleaseEnterANameForTheConnector;
			internal const int Message_DomainListCannotBeEmpty = TextIDPleaseAddAtLeast1Domain;
			internal const int Message_DomainExists = TextIDTheFollowingDomainsIsAlreadyAssigned;
			internal const int Message_WildcardInformation = TextIDEnterWildcardToAllowAllDomains;
			internal const int Message_InvalidDomainMask = TextIDNotAValidDomain;
			internal const int Message_StateUnknown = TextIDConnectionStateUnknown;
			internal const int Message_StateOk = TextIDConnectionSuccessfull;
			internal const int Message_StateError = TextIDErrorInConnector;
			internal const int Message_AddressCannotBeEmpty = TextIDPleaseSelectANetworkInterface;
			internal const int Message_InvalidMaximumMessageSize = TextIDPleaseEnterAnIntegerAsMaxMessageSize;
			internal const int Message_InvalidSMTPGreetingPhrase = TextIDInvalidSMTPGreetingPhraseDescription;
		}

		/// <summary>
		/// The names the connector grids give the texts of their columns.
		/// </summary>
		internal enum IDs {
			/// <summary>
			/// Enum values are TEXT indexes, so (int)IDs.StatusColumn is 14 and GetText returns
			/// "State" as the column header.
			/// </summary>
			RouteNameColumn = TextIDName,
			IP_or_domainNameColumn = TextIDAddress,
			MessageDomainsColumn = TextIDDomains,
			StatusColumn = TextIDState,
			Check = TextIDCheckConnection
		}
	}
}
