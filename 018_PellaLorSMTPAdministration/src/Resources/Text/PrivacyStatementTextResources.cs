/*
 * Defines the text section for the privacy statement page: a section name, four text IDs and the
 * default strings stored at those indexes. GetText asks TextResource for the text, passing the
 * default string. It then fills format placeholders for the page title and the statement body.
 * DebugOnlyGetTextSectionStrings exposes the same section name and default array.
 */
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	internal sealed class PrivacyStatementTextResources
		: ISMTPTextSection, ITextSection
	{
		internal const string TEXT_SECTION = "SMTPPrivacyStatementTextResources";

		/// <summary>
		/// Each ID is an index into TEXT, so the IDs and the array entries must stay aligned.
		/// </summary>
		internal const int TextIDContentTitle       = 0;
		internal const int TextIDPageTitle          = 1;
		internal const int TextIDPageDescription    = 2;
		internal const int TextIDPrivacyDescription = 3;


		#region Non public methods
        /// <summary>
        /// These are passed to TextResource as the default for each ID. The |...| markers are not
        /// touched by GetText, which formats only {n} placeholders.
        /// </summary>
        internal static readonly string[] TEXT = new string[]
	    {
			"Help :: Privacy statement",																																								// 0
			"|SOLUTIONNAME| privacy statement",																																							// 1
			"Displays the privacy statement",																																							// 2
			"The following privacy statement has been created in order to demonstrate our sincere commitment to privacy. The following statement discloses the information gathering and dissemination practices for this web site.|STRONG|Logged Information|/STRONG|Your IP address is logged to help diagnose problems with the server and to administer this web site. This information is primarely used for general security.|STRONG|Cookies|/STRONG|This site uses cookies to in order to save the user's prefered language and log-in information. This provides our users with the ability to ease the daily usage of this web site. Log-in information is only kept if the user explicitly agrees to this and can be removed by explicitly removing the mark in the \"Remember me\" checkbox.|STRONG|Security|/STRONG|This site has security measures in place to protect the loss, misuse, and alteration of the information under the control of this web site. This site securely encrypts all personal data with industry-standard methods."		// 3
		};


	    /// <summary>
	    /// Being private, the constructor lets no other class create an instance.
	    /// </summary>
	    private PrivacyStatementTextResources()
		{
		}


		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is evaluated before the lookup, so an ID outside 0 to 3 throws
			// IndexOutOfRangeException.
			string returnValue = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				// Fills {0} with the product name. string.Format leaves text without placeholders
				// unchanged and throws on a malformed brace.
				case TextIDPageTitle:
				{
					returnValue = string.Format(returnValue, "PellaLor Mail Gateway");
					break;
				}
				case TextIDPrivacyDescription:
				{
					// The six arguments form three heading pairs. {0}, {2} and {4} open a bold
					// heading after two line breaks, and {1}, {3} and {5} close it with a line
					// break.
					returnValue = string.Format(returnValue, "<br/><br/><b>", "</b><br/>", "<br/><br/><b>", "</b><br/>", "<br/><br/><b>", "</b><br/>");
					break;
				}
			}
			return returnValue;
		}
		#endregion


		#region ISMTPTextSection Members

		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			textSection	= TEXT_SECTION;
			text		= TEXT;
		}

		#endregion
	}
}
