/*
 * Holds the wording for the routing administration page (connectors, certificates, certificate
 * signing request fields and page help) and serves it by integer id. GetText looks each entry up
 * through TextResource under this class's section name, then fills the entry's marked slots with
 * string.Format. The slot values come from other entries of this class, CommonPhrases entries or
 * the whitelabel product name, so some ids call GetText recursively. GetMultipleEntryText,
 * GetCertificatesigningRequestHeader and GetCertificateSigningRequestDescription each start from
 * GetText and then split the text at the separators GetText put into the slots: ',' for lists and
 * '#' for the CSR field texts.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	/// <summary>
	/// Provide MailGateway administration routing text resources.
	/// </summary>
	internal sealed class MailGatewayAdministrationRoutingTextSection : IMailGatewayTextSection
	{
		/// <summary>
		/// Positions of the four column headers in the array that GetMultipleEntryText returns for
		/// TextIDCertificateDatagridHeaders. Entry 8 holds four |SEP|-separated headers in this
		/// order, so reordering that entry would shift these positions.
		/// </summary>
		internal const int HEADERID_ACTIVECERTIFICATE = 0;
		internal const int HEADERID_SUBJECT = 1;
		internal const int HEADERID_VALIDFROM = 2;
		internal const int HEADERID_VALIDTO = 3;

		/// <summary>
		/// Section name passed with every id to TextResource.GetText, so all ids of this class
		/// share one lookup section.
		/// </summary>
		private const string TEXT_SECTION = "MailGatewayAdministrationRouting";
		/// <summary>
		/// The index of each entry is its TextID constant, so inserting or reordering entries
		/// shifts every later id. Slots marked |NAME| are filled positionally by the string.Format
		/// arguments in GetText, in the order the markers appear in the entry.
		/// </summary>
		private static readonly string[] TEXT =
			new string[]
                {
                    #region 00-04
                    "Adminstration :: Routing", // 0 - TextIDAdministrationRouting
                    "Inbound connectors",       // 1 - TextIDInboundConnectors
                    "Outbound connectors",      // 2 - TextIDOutboundConnectors
                    "Add new connector",        // 3 - TextIDAddNewConnector
                    "Routing",                  // 4 - TextIDPageTitle
                    #endregion

                    // 5
                    "Provides information about the routings configured in |SOLUTION NAME|. Configure how |SOLUTION NAME| should listen for incoming e-mails and where processed e-mails should be sent to", // 5 - TextIDPageDescription

                    #region 06-17
                    "Security (|TYPES|)",                           // 6 - TextIDSecurity
                    "Certificates|SEP|New certificate requests",    // 7 - TextIDSecurityTabEntries
                    "Active certificate|SEP|Subject|SEP|Valid from|SEP|Valid to", // 8 - TextIDCertificateDatagridHeaders
                    "Upload existing certificate",                  // 9 - TextIDUploadExistingCertificate
                    "Create certificate signing request",           // 10 - TextIDCreateCertificateSigningRequest
                    "Select a |TYPE| file to upload",               // 11 - TextIDSelectAFileToUpload
                    "The password for the file if any",             // 12 - TextIDThePasswordForTheFileIfAny
                    "Invalid password",                             // 13 - TextIDInvalidPassword
                    "The certificate failed validation, use anyway?", // 14 - TextIDTheCertificateFailedValidationUseAnyway
                    "Set as active certificate",                    // 15 - TextIDSetAsActiveCertificate
                    "Remove as active certificate",                 // 16 - TextIDRemoveAsActiveCertificate
                    "Are you sure? This action cannot be undone!",  // 17 - TextIDAreYouSure
                    #endregion

                    // 18
                    "|BOLD|Export certificate|/BOLD|In order to export a certificate for backup purposes, please enter a password in the field below.|BR|The certificate will be exported as |TYPE|." // 18 - TextIDExportCertificateDescription
                    ,

                    #region 19-28
                    "Common name|SEP|The fully qualified domain name (FQND) of your server. This must match exactly your e-mail domain.", // 19 - TextIDCommonName
                    "Organization|SEP|The legal name of your organization. This should not be abbreviated and should include suffixes such as Inc, Corp, or LLC.", // 20 - TextIDOrganization
                    "Organizational Unit|SEP|The division of your organization handling the certificate.", // 21 - TextIDOrganizationalUnit
                    "City / Locality|SEP|The city where your organization is located.", // 22 - TextIDCityLocality
                    "State / County / Region|SEP|The state / region where your organization is located. This shouldn't be abbreviated.", // 23 - TextIDStateCountyRegion
                    "Country|SEP|The two-letter ISO code for the country where your organization is located.", // 24 - TextIDCountry
                    "E-mail address|SEP|An e-mail address used to contact your organization.", // 25 - TextIDEmailAddress
                    "Certificate Signing Request|SEP|This is the part you send to to the certificate authority (Verisign, Comodo, Thawte etc.)", // 26 - TextIDCertificateSigningRequest
                    "Invalid value in field |FIELDNAME|", // 27 - TextIDInvalidValueInField
                    "Failed to create certificate signing request", // 28 - TextIDFailedToCreateCertificateSigningRequest
                    #endregion

                    // 29
                    "|BOLD|Guide|/BOLD|The following steps are required in order to finalize the creation of the certificate|BR|1. Export the |CSR| above and send it to the certificate authority (Verisign, Comodo, Thawte etc.)|BR|2. Follow the steps mentioned by the certificate authority in order to complete the creation of the certificate|BR|3. Click the |UPLOAD| tab and upload the certificate received from the certificate authority" // 29 - TextIDCertificateSigningRequestGuide
                    ,

                    #region 30-36
					"This section is where everything regarding acceptance of inbound e-mails and forwarding of e-mails to backend servers are performed. In other terms, this is where everything regarding the SMTP protocol is configured.", // 30 - TextIDPageHelp_Description
                    "The |INBOUND_CONNECTORS| section is where the SMTP server is configured.|BR|In other terms, this is where you configure how e-mails are to be accepted at the network level and .", // 31 - TextIDPageHelp_InboundConnectors_Description
                    "All existing |CONNECTORS| are listed in this interface.", // 32 - TextIDPageHelp_Connectors_DataGridDescription
					"To configure an existing connector, just click the |EDIT| button which will open up a configuration dialog.", // 33 - TextIDPageHelp_ConfigureConnector
					"To create a new connector, just click the |ADD_NEW_CONNECTOR| button which will open up a configuration dialog.", // 34 - TextIDPageHelp_CreateConnector
                    "The |OUTBOUND_CONNECTORS| section is where you configure to which backend server inbound e-mails are to be routed.|BR|In other terms, this is where you define that an e-mail sent to for example |EMAIL_ADDRESS| is to be sent to |BACKENDSERVER| after the e-mail has been processed by |SOLUTION_NAME|.", // 35 - TextIDPageHelp_OutboundConnectors_Description_1
					"You can create multiple |OUTBOUND_CONNECTORS| in order to have e-mails destined to |DOMAIN_A| be sent to backend server |SERVER_A| and e-mails destined to |DOMAIN_B| can be sent to |SERVER_B|.", // 36 - TextIDPageHelp_OutboundConnectors_Description_2
					#endregion
					
					// 37
					"This section allows you to configure encryption of e-mails during transport from one server to another server.", // 37 - TextIDPageHelp_Security_Description_1
					
					#region 38-42
					"This encryption is done using so-called SSL / TLS certificates which |SOLUTION_NAME| uses to encrypt the communication - just like when credit card payments are performed in a web shop.", // 38 - TextIDPageHelp_Security_Description_2
                    "If an existing SSL / TLS certificate doesn't already exist, then it is possible to use this section to create a so-called certificate signing request - which can be used to buy a SSL / TLS certificate.", // 39 - TextIDPageHelp_Security_CreateCertificateRequest
					"If an existing SSL / TLS certificate already exist, then it is possible to use this section to import it into |SOLUTION_NAME| and configure the system to use this certificate when receiving e-mails.", // 40 - TextIDPageHelp_Security_ExistingCertificate
					"In case you wish to buy a new certificate, then click the |BUTTON| button and a dialog open up which will guide you through the procedure of creating a so-called certificate signing request.", // 41 - TextIDPageHelp_Security_CreateCSR_Description
                    "In case you already have an existing certificate, then you can click the |BUTTON| button to upload it for use in |SOLUTION_NAME|." // 42 - TextIDPageHelp_Security_UploadCertificate
					#endregion
				};

		internal const int TextIDAdministrationRouting = 0;
		internal const int TextIDInboundConnectors = 1;
		internal const int TextIDOutboundConnectors = 2;
		internal const int TextIDAddNewConnector = 3;
		internal const int TextIDPageTitle = 4;
		internal const int TextIDPageDescription = 5;
		internal const int TextIDSecurity = 6;
		internal const int TextIDSecurityTabEntries = 7;
		internal const int TextIDCertificateDatagridHeaders = 8;
		internal const int TextIDUploadExistingCertificate = 9;
		internal const int TextIDCreateCertificateSigningRequest = 10;
		internal const int TextIDSelectAFileToUpload = 11;
		internal const int TextIDThePasswordForTheFileIfAny = 12;
		internal const int TextIDInvalidPassword = 13;
		internal const int TextIDTheCertificateFailedValidationUseAnyway = 14;
		internal const int TextIDSetAsActiveCertificate = 15;
		internal const int TextIDRemoveAsActiveCertificate = 16;
		internal const int TextIDAreYouSure = 17;
		internal const int TextIDExportCertificateDescription = 18;
		internal const int TextIDCommonName = 19;
		internal const int TextIDOrganization = 20;
		internal const int TextIDOrganizationalUnit = 21;
		internal const int TextIDCityLocality = 22;
		internal const int TextIDStateCountyRegion = 23;
		internal const int TextIDCountry = 24;
		internal const int TextIDEmailAddress = 25;
		internal const int TextIDCertificateSigningRequest = 26;
		internal const int TextIDInvalidValueInField = 27;
		internal const int TextIDFailedToCreateCertificateSigningRequest = 28;
		internal const int TextIDCertificateSigningRequestGuide = 29;
		internal const int TextIDPageHelp_Description = 30;
		internal const int TextIDPageHelp_InboundConnectors_Description = 31;
		private const int TextIDPageHelp_Connectors_DataGridDescription = 32;
		internal const int TextIDPageHelp_ConfigureConnector = 33;
		internal const int TextIDPageHelp_CreateConnector = 34;
		internal const int TextIDPageHelp_OutboundConnectors_Description_1 = 35;
		internal const int TextIDPageHelp_OutboundConnectors_Description_2 = 36;
		internal const int TextIDPageHelp_Security_Description_1 = 37;
		internal const int TextIDPageHelp_Security_Description_2 = 38;
		internal const int TextIDPageHelp_Security_CreateCertificateRequest = 39;
		internal const int TextIDPageHelp_Security_ExistingCertificate = 40;
		internal const int TextIDPageHelp_Security_CreateCSR_Description = 41;
		internal const int TextIDPageHelp_Security_UploadCertificate = 42;
		/// <summary>
		/// Sentinel id far outside 0..42, so it can never index TEXT directly. GetText handles it
		/// before any array access and derives its text from entry 18.
		/// </summary>
		internal const int TextIDExportCertificateHeader = int.MinValue + 7;

		/// <summary>
		/// Returns the text for textID in the given language with its slots filled. The sentinel
		/// TextIDExportCertificateHeader is split off entry 18. Every other id is looked up and
		/// then, for the ids listed in the inner switch, formatted. Ids not listed there are
		/// returned as looked up.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			string text;
			
			
			switch (textID)
			{
				case MailGatewayAdministrationRoutingTextSection.TextIDExportCertificateHeader:
					// Entry 18's slots are |BOLD|, |/BOLD|, |BR| and |TYPE|. Filling them with "",
					// "|", "", "" leaves a single '|' right after the heading words, so the part
					// before it is the header (in the default wording, "Export certificate"). A
					// translation must keep that slot, or IndexOf returns -1 and Substring throws.
					text = TextResource.GetText(languageID, TEXT_SECTION, TextIDExportCertificateDescription, TEXT[TextIDExportCertificateDescription]);
					text = string.Format(text, "", "|", "", "");
					int index = text.IndexOf('|');
					text = text.Substring(0, index);
					break;
				default :
					// TEXT[textID] is evaluated before the lookup, so any id outside 0..42 other
					// than the sentinel throws IndexOutOfRangeException here.
					text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

					switch (textID)
					{
						case TextIDPageHelp_Security_UploadCertificate:
							// Entry 42 names the upload button by its own label, entry 9 fetched
							// recursively, then fills the product-name slot.
							text = string.Format(text, MailGatewayAdministrationRoutingTextSection.GetText(languageID, MailGatewayAdministrationRoutingTextSection.TextIDUploadExistingCertificate), Common.WhitelabelConfiguration.ProductName);
							break;
						case TextIDPageHelp_Security_CreateCSR_Description:
							// Entry 41's single |BUTTON| slot takes the label of entry 10, so the
							// help text always matches the button caption.
							text = string.Format(text, MailGatewayAdministrationRoutingTextSection.GetText(languageID, MailGatewayAdministrationRoutingTextSection.TextIDCreateCertificateSigningRequest));
							break;
						case TextIDPageHelp_Security_Description_2:
						case TextIDPageHelp_Security_ExistingCertificate:
							text = string.Format(text, Common.WhitelabelConfiguration.ProductName);
							break;
						case TextIDPageHelp_OutboundConnectors_Description_1:
							// Entry 35 has five slots: the quoted outbound connectors title (entry
							// 2), a paragraph break, an example address, an example backend server
							// with port, and the product name.
							text = string.Format(
								text,
                                "\"" + GetText(languageID, TextIDOutboundConnectors) + "\"",
								"<br/><br/>",
								"\"administrator@domain.com\"",
								"\"my.backendserver.com port 25\"",
								Common.WhitelabelConfiguration.ProductName);
							break;
						case TextIDPageHelp_OutboundConnectors_Description_2:
							text = string.Format(
								text,
                                "\"" + GetText(languageID, TextIDOutboundConnectors) + "\"",
								"\"@domain_A.com\"",
								"\"server_A\"",
								"\"@domain_B.com\"",
								"\"server_B\"");
							break;
						case TextIDPageHelp_InboundConnectors_Description:
							// Entry 31 takes the quoted inbound connectors title (entry 1) and a
							// paragraph break.
							text = string.Format(
								text,
                                "\"" + GetText(languageID, TextIDInboundConnectors) + "\"",
                                "<br/><br/>");
							break;
						case TextIDPageHelp_ConfigureConnector:
							text = string.Format(
								text,
                                "\"" + CommonPhrases.GetText(
									languageID,
									61) + "\"");
							break;
						case TextIDPageHelp_CreateConnector:
							text = string.Format(
								text,
								"\"" + GetText(
									languageID,
									TextIDAddNewConnector) + "\"");
							break;
						case TextIDPageDescription:
							// Entry 5 marks the product name twice, so it is passed twice.
							text = string.Format(text, Common.WhitelabelConfiguration.ProductName, Common.WhitelabelConfiguration.ProductName);
							break;
						case TextIDSecurity:
							text = string.Format(
								text,
								"SSL / TLS");
							break;
						case TextIDSecurityTabEntries:
							// Entries 7 and 8 get ',' in each |SEP| slot, so GetMultipleEntryText
							// can split them into tab names (two) and datagrid headers (four).
							text = string.Format(text, ",");
							break;
						case TextIDCertificateDatagridHeaders:
							text = string.Format(text, ",", ",", ",");
							break;
                        case TextIDSelectAFileToUpload:
							text = string.Format(text, ".PFX / .P12");
							break;
						case TextIDExportCertificateDescription:
							// Same slot layout as the header case, but with a paragraph break and
							// "PFX". The text after the first '|' is kept, which drops the heading
							// and leaves the export explanation ending in the file type.
							text = string.Format(text, "", "|", "<br/><br/>", "PFX");
							int pos = text.IndexOf('|');
							text = text.Substring(pos+1);
							break;
						case TextIDCommonName:
						case TextIDOrganization:
						case TextIDOrganizationalUnit:
						case TextIDCityLocality:
						case TextIDStateCountyRegion:
						case TextIDCountry:
						case TextIDEmailAddress:
						case TextIDCertificateSigningRequest:
							// The CSR field entries get '#' between label and description, which
							// is the separator GetCertificatesigningRequestHeader and
							// GetCertificateSigningRequestDescription split on.
							text = string.Format(text, "#");
							break;
                        case TextIDCertificateSigningRequestGuide:
                            // Entry 29 has seven slots: bold open, bold close with paragraph
                            // break, a break, the CSR label, two breaks, and a CommonPhrases entry
                            // for |UPLOAD|. The CSR label is the header part of entry 26, so the
                            // guide uses the same wording as that field.
                            text = string.Format(
                                text,
                                "<b>",
                                "</b><br/><br/>",
                                "<br/><br/>",
                                GetCertificatesigningRequestHeader(languageID, TextIDCertificateSigningRequest),
                                "<br/><br/>",
                                "<br/><br/>",
                                CommonPhrases.GetText(languageID, 190));
                            break;
					}
					break;
			}
			
			return text;
		}
		
		/// <summary>
		/// Formats the entry through GetText and hands it to TextResource.GetMultipleEntryText with
		/// ',' as the separator. This is meant for ids whose slots were filled with ',' (7 and 8).
		/// </summary>
		internal static string[] GetMultipleEntryText(int languageID, int textID)
		{
			string text = GetText(languageID, textID);
			return TextResource.GetMultipleEntryText(text, new char[]{','});
		}
		
		/// <summary>
		/// Returns the heading part of a CSR field or guide text. It expects GetText to have
		/// already inserted the '#' separator or the bold markup.
		/// </summary>
		internal static string GetCertificatesigningRequestHeader(int languageID, int textID)
		{
			string text = GetText(languageID, textID);
			string[] tmp;
			
			if (textID == TextIDCertificateSigningRequestGuide)
			{
				// The guide starts with "<b>" (3 characters), so the search starts at index 3 and
				// the header is everything up to the bold close that GetText inserted.
				int endOfHeader = text.IndexOf("</b><br/><br/>", 3, StringComparison.InvariantCulture);
				return text.Substring(3, endOfHeader - 3);
			}
			
			// For the field entries this returns the part before '#'. For entry 19 that is "Common
			// name".
			tmp = TextResource.GetMultipleEntryText(text, new char[]{'#'});
			return tmp[0];
		}
		
		/// <summary>
		/// Returns the explanatory part of a CSR field or guide text. For most fields it appends an
		/// example line labelled by a CommonPhrases entry.
		/// </summary>
		internal static string GetCertificateSigningRequestDescription(int languageID, int textID)
		{
			string text = GetText(languageID, textID);
			
			if (textID == TextIDCertificateSigningRequestGuide)
			{
				int endOfHeader = text.IndexOf("</b><br/><br/>", 3, StringComparison.InvariantCulture);
				// Skips past the bold close and paragraph break, so the result starts at the first
				// guide step.
				return text.Substring(endOfHeader + "</b><br/><br/>".Length);
			}
			
			// For field entries, tmp[1] is the description after '#'. An id whose text has no '#'
			// leaves tmp with fewer than two entries, and the reads of tmp[1] below would fail.
			string[] tmp = TextResource.GetMultipleEntryText(text, new char[]{'#'});

			string exampleSection;
			// Only entries 19 to 25 have examples. Entry 26 (the CSR itself) falls to null and
			// returns its bare description.
			switch (textID)
			{
				case TextIDCommonName:
					exampleSection = "*.google.com, mail.google.com";
					break;
					
				case TextIDOrganization:
					exampleSection = "Google Inc";
					break;
					
				case TextIDOrganizationalUnit:
					exampleSection = "Information Technology, IT Department";
					break;
					
				case TextIDCityLocality:
					exampleSection = "New York, London";
					break;
					
				case TextIDStateCountyRegion:
					exampleSection = "California";
					break;
					
				case TextIDCountry:
					exampleSection = "US, GB";
					break;
					
				case TextIDEmailAddress:
					exampleSection = "webmaster@google.com";
					break;

				default:
					exampleSection = null;
					break;
			}
			
			if (!string.IsNullOrEmpty(exampleSection))
			{
				// Example for TextIDCountry: the country description, a line break, the
				// CommonPhrases label, a colon and the two country codes.
				return string.Format(
					"{0}<br/>{1}: {2}",
					tmp[1],
					CommonPhrases.GetText(languageID, 212),
					exampleSection);
			}
			
			return tmp[1];
		}
	}
}
