/*
 * Builds connector error notices for the gateway base pages. Each failure entry is prefixed with a
 * bold-level heading from entry 0, and its link slots are left as fresh {0}/{1}/{2} format items.
 * The caller must run string.Format once more to supply the link markup and, for the domain
 * notice, the domain name.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.MailGateway.Resources.Text;

namespace PellaLor.MailGateway.Administration.Resources.Text
{
	/// <summary>
	/// Provides the text resources used by the MailGatewayBasePage class
	/// and all classes which inherits from it.
	/// </summary>
	internal sealed class MailGatewayBasePageTextResources : IMailGatewayTextSection
	{
		private const string TEXT_SECTION = "MailGatewayBasePage";
		/// <summary>
		/// Index equals TextID constant. The slots |BR|, |LINK|, |/LINK| and |DOMAINNAME| are
		/// filled positionally by GetText.
		/// </summary>
		private static readonly string[] TEXT =
			new string[]
			{
				// TextIDConnectorError = 0;
				"Connector error",
				// TextIDNoInboundConnectorsConfigured = 1;
				"No inbound connectors configured|BR||LINK|Click here to configure connectors|/LINK|",
				// TextIDNoOutboundConnectorsConfigured = 2;
				"No outbound connectors configured|BR||LINK|Click here to configure connectors|/LINK|",
				// TextIDNoOutboundConnectorForDomain = 3;
				"No outbound connector configured to handle the domain |DOMAINNAME||BR||LINK|Click here to configure connectors|/LINK|",
				// TextIDInboundConnectorFailure = 4;
				"Inbound connector failure|BR||LINK|Click here to configure connectors|/LINK|",
				// TextIDOutboundConnectorFailure = 5;
				"Outbound connector failure|BR||LINK|Click here to configure connectors|/LINK|"
			};
		
		internal const int TextIDConnectorError = 0;
		internal const int TextIDNoInboundConnectorsConfigured = 1;
		internal const int TextIDNoOutboundConnectorsConfigured = 2;
		internal const int TextIDNoOutboundConnectorForDomain = 3;
		internal const int TextIDInboundConnectorFailure = 4;
		internal const int TextIDOutboundConnectorFailure = 5;

		/// <summary>
		/// The names the system notifications give the connector notices.
		/// </summary>
		internal const int TextIDNoInboundConnectorsHaveBeenConfigured = TextIDNoInboundConnectorsConfigured;
		/// <summary>
		/// Aliases resolve to the same indices, so both names return identical text.
		/// </summary>
		internal const int TextIDSomeInboundConnectorsAreMalfunctioning = TextIDInboundConnectorFailure;
		internal const int TextIDNoOutboundConnectorsHaveBeenConfigured = TextIDNoOutboundConnectorsConfigured;
		internal const int TextIDSomeOutboundConnectorsAreMalfunctioning = TextIDOutboundConnectorFailure;
		internal const int TextIDDomainsHaveNoOutboundConnectorInformations = TextIDNoOutboundConnectorForDomain;
		
		#region Constructor
		
		/// <summary>
		/// Private constructor: all members are static.
		/// </summary>
		private MailGatewayBasePageTextResources() {}
		
		#endregion
		#region Methods
		/// <summary>
		/// Entry 0 matches none of the branches, so the recursive heading lookup returns plain text
		/// and does not loop.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			
			if (textID == TextIDNoOutboundConnectorForDomain)
			{
				// Entry 3 has four slots, |DOMAINNAME|, |BR|, |LINK| and |/LINK|. They become
				// "{0}", a line break, "{1}" and "{2}", so the caller supplies the domain, link
				// start and link end in that order.
				text = "<h5>" + GetText(languageID, TextIDConnectorError) + "</h5>" + string.Format(
					text,
					"{0}",
					"<br/>",
					"{1}",
					"{2}");
			}
			else if(textID == TextIDNoInboundConnectorsConfigured)
			{
				// The three-slot entries keep the line break and hand "{0}" and "{1}" back for the
				// link start and end.
				text = "<h5>" + GetText(languageID, TextIDConnectorError) + "</h5>" + string.Format(
					text,
					"<br/>",
					"{0}",
					"{1}");
			}
			else if(textID == TextIDInboundConnectorFailure)
			{
				text = "<h5>" + GetText(languageID, TextIDConnectorError) + "</h5>" + string.Format(
					text,
					"<br/>",
					"{0}",
					"{1}");
			}
			else if(textID == TextIDNoOutboundConnectorsConfigured)
			{
				text = "<h5>" + GetText(languageID, TextIDConnectorError) + "</h5>" + string.Format(
					text,
					"<br/>",
					"{0}",
					"{1}");
			}
			else if(textID == TextIDOutboundConnectorFailure)
			{
				text = "<h5>" + GetText(languageID, TextIDConnectorError) + "</h5>" + string.Format(
					text,
					"<br/>",
					"{0}",
					"{1}");
			}
			
			return text;
		}
		
		#endregion
		
	}
}
