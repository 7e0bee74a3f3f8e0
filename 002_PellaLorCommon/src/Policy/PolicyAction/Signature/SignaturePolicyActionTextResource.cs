/*
 * Localized texts for the signature policy action. GetText looks up a text by ID in one section
 * through TextResource.GetText, passing the TEXT entry at that ID as the default. For several IDs
 * it then fills format placeholders with HTML fragments built from other texts, calling itself for
 * those. Every non-negative ID is also an index into TEXT, so IDs and array order must stay in
 * step.
 */
using PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.PolicyAction.Signature
{
	internal static class SignaturePolicyActionTextResource
	{
		#region Internal constants
		internal const string TEXT_SECTION = "CommonPolicyActionSignature";

		internal const int TextIDModuleFullName = 0;
		internal const int TextIDModuleDescription = 1;
		internal const int TextIDHtmlSignature = 2;
		internal const int TextIDHtmlSignatureHeaderDescription = 3;
		internal const int TextIDHtmlSignatureDescription = 4;
		internal const int TextIDHelpDescription = 5;
		internal const int TextIDPlainSignature = 6;
		internal const int TextIDApplySignature = 7;
		internal const int TextIDPlainSignatureHeaderDescription = 8;
		internal const int TextIDPlainSignatureDescription = 9;
		/// <summary>
		/// Set to int.MinValue so it can never be an index into TEXT. It works only because GetText
		/// handles it in its own case; reaching the default branch would make TEXT[textID] throw
		/// IndexOutOfRangeException.
		/// </summary>
		internal const int TextIDSignatureDescription = int.MinValue;

		/// <summary>
		/// The text IDs under the names the action and its information provider use.
		/// </summary>
		internal static class TextIDEnum
		{
			internal const int FullName = TextIDModuleFullName;
			internal const int Description = TextIDModuleDescription;
		}
		#endregion // Internal constants

		#region Internal static methods
		/// <summary>
		/// Returns the text for a known ID. An ID outside 0 to 9 that has no case of its own
		/// throws, because TEXT[textID] is read before the lookup. The number of arguments given to
		/// each string.Format must cover the placeholders in the looked-up text, or it throws
		/// FormatException.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			switch (textID)
			{
				case TextIDModuleFullName:
					// The full name takes the partner short name from the whitelabel configuration
					// as its one argument.
					return string.Format(TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]), WhitelabelConfiguration.PartnerShortName);

				// Wraps the localized HTML signature title in bold with a line break, inserts it,
				// and appends another break. For example, with the default title this inserts
				// "<b>HTML signature</b><br/>".
				case TextIDHtmlSignatureHeaderDescription:
					return string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
						"<b>" + GetText(languageID, TextIDHtmlSignature) + "</b><br/>") + "<br/>";

				// Nests the header text in the description, so the result holds the description,
				// the header and the bold title, three levels deep.
				case TextIDHtmlSignatureDescription:
					return string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
						GetText(languageID, TextIDHtmlSignatureHeaderDescription));

				// The help text takes eight arguments. They open and close bold sections and
				// insert line breaks, plus the bold HTML and plain signature titles at the third
				// and eighth positions.
				case TextIDHelpDescription:
					return string.Format(
						TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]),
						"<b>",
						"</b><br/>",
						"<br/><br/><b>" + GetText(languageID, TextIDHtmlSignature) + "</b><br/>",
						"<br/><br/>",
						"<b>",
						"</b><br/>",
						"<br/><br/>",
						"<br/><br/><b>" + GetText(languageID, TextIDPlainSignature) + "</b><br/>");

				// Reuses the HTML header template, keyed by the HTML ID, but inserts the plain
				// signature title, so the two headers can differ only in that title.
				case TextIDPlainSignatureHeaderDescription:
					return
						string.Format(
							TextResource.GetText(
							languageID,
							TEXT_SECTION,
							TextIDHtmlSignatureHeaderDescription,
							TEXT[TextIDHtmlSignatureHeaderDescription]),
							"<b>" + GetText(languageID, TextIDPlainSignature) + "</b><br/>") + "<br/>";

				// Likewise reuses the HTML description template around the plain header, built
				// through the case above.
				case TextIDPlainSignatureDescription:
					return string.Format(
						TextResource.GetText(
						languageID,
						TEXT_SECTION,
						TextIDHtmlSignatureDescription,
						TEXT[TextIDHtmlSignatureDescription]),
						GetText(languageID, TextIDPlainSignatureHeaderDescription));


				// Builds the combined description with no signature title: the header template
				// gets an empty string, and the result plus two line breaks fills the HTML
				// description template.
				case TextIDSignatureDescription:
					string signatureDescription =
						string.Format(
							TextResource.GetText(
								languageID,
								TEXT_SECTION,
								TextIDHtmlSignatureHeaderDescription,
								TEXT[TextIDHtmlSignatureHeaderDescription]),
							string.Empty);

					signatureDescription =
						string.Format(
							TextResource.GetText(
								languageID,
								TEXT_SECTION,
								TextIDHtmlSignatureDescription,
								TEXT[TextIDHtmlSignatureDescription]),
							signatureDescription + "<br/><br/>");

					return signatureDescription;

				default:
					return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			}
		}
		#endregion // Internal static methods

		#region Internal static readonly fields
		/// <summary>
		/// Default English texts indexed by text ID 0 to 9. An entry inserted or removed here
		/// shifts every later ID onto the wrong text.
		/// </summary>
		internal static readonly string[] TEXT =
		{
			#region Localized text
			"|PARTNERSHORTNAME| Signature Policy Action",

			"Adds a signature to the processed e-mails",

			"HTML signature",
			"|HTMLSIGNATUREHEADER|When an e-mail is sent, it is possible to add a signature in the bottom of the e-mail.",
			"|HTMLSIGNATUREHEADER|Here you can design what the signature should look like:",
			"|STRONG|E-mail signatures|/STRONG|This Policy Action provides the ability to add a custom signature to the bottom of e-mails being sent. An e-mail is typically either in HTML format, Plain text format - or both. This Policy Action provides the means to design how a signature should look like in either format.|HTMLSIGNATUREHEADER|This part provides an HTML editor where you can create a custom signature, add images and style the text.|BR||STRONG|Hints|/STRONG|It is recommended to always explicitly define a font type and size in an e-mail footer. The reason for this is that already present content in the e-mail may have defined a font type and / or size that may influence the display of your custom signature.|BR|By explicitly setting a font type and size your signature will always be displayed as you intended.|PLAINSIGNATUREHEADER|Here you can create a custom signature for use in plain text e-mails.",

			"Plain text signature",
			"Apply signature",

			"|PLAINSIGNATUREHEADER|",
			"|PLAINSIGNATUREHEADER|"
			#endregion // Localized text
		};
		#endregion // Internal static readonly fields
	}
}
