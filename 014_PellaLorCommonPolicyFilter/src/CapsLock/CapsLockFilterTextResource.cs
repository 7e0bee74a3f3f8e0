/*
 * Supplies the localized texts of the Caps Lock filter. GetText looks each numbered text up in the
 * CommonMailFilterCapsLock section, falling back to the built-in array, and fills format arguments
 * for the header and about texts. The two negative IDs are never stored; they are cut from the
 * formatted configuration header, one taking its bold title and the other the part after its line
 * break.
 */
using System;
using SW=PellaLor.Common.Resources.Text;

namespace PellaLor.Common.Policy.Filter.CapsLock
{
	internal static class CapsLockFilterTextResource
	{
		#region Text resources

		private const string TEXT_SECTION = "CommonMailFilterCapsLock";

		/// <summary>
		/// Built-in fallback texts, indexed by the non-negative TextID constants below, so each
		/// entry's position must match its constant.
		/// </summary>
		private static readonly string[] TEXT = new string[] {
			"PellaLor Caps Lock Filter",										// TextIDModuleFullName
			"Filters e-mails based on case of text",							// TextIDModuleDescription
			// 2
			"|STRONG|Filter threshold|/STRONG|" +
			"Set the filter threshold for when a message is considered unwanted.",
			// 3
			"E-mails written with the majority or all of words in capital letters "+
			"is often considered annoying and bad practise.|BR||FILTERNAME| will "+
			"analyze the text of an e-mail and may based upon the filter configuration "+
			"mark the e-mail as unwanted.|BR||MAX_PERCENTAGE|Specifies the percentage "+
			"of all-capitalized words that must be present in the e-mail body before the "+
			"e-mail is considered unwanted.|BR||MINIMUM_WORD_COUNT|Specifices the minimum "+
			"number of words that must exist in the e-mail before analysis will be performed.",
			// 4
			"Minimum number of words in e-mail",
			// 5
			"Percentage of capitalized words",	
		};
		#endregion

		#region Text Definitions

		// Index from 0 to n
		internal const int TextIDModuleFullName					= 0;
		internal const int TextIDModuleDescription				= 1;

		internal const int TextIDConfigurationHeader			= 2;
		internal const int TextIDAboutDescription				= 3;

		internal const int TextIDMinimumNumberOfWordsInEmail	= 4;
		internal const int TextIDPercentageOfCapitalizedWords	= 5;

		// Negative ids must start at 0x80000000!

		/// <summary>
		/// (=-2147483648)
		/// </summary>
		/// <remarks>Returns the header of the threshold description,
		///	expected to be added to the Configuration Page html.</remarks>
		internal const int TextIDFilterThreshold				= -2147483648;
		/// <summary>
		/// (=-2147483647)
		/// </summary>
		/// <remarks>Returns the body of the threshold description,
		///	expected to be added to the Configuration Page html.</remarks>
		internal const int TextIDFilterThresholdDescription		= -2147483647;

		/// <summary>
		/// The names the filter's administration control gives the texts above.
		/// </summary>
		internal static class Phrase
		{
			internal const int TheCapsLockFilter = TextIDModuleFullName;
			internal const int TheCapsLockFilterDetectsUnwantedCapsLockTextInInboundMail = TextIDModuleDescription;
			internal const int TheCapsLockFilter_Description = TextIDFilterThresholdDescription;
			internal const int MinimumWordCount = TextIDMinimumNumberOfWordsInEmail;
			internal const int MinimumPercentage = TextIDPercentageOfCapitalizedWords;
			internal const int TheCapsLockFilter_Help = TextIDAboutDescription;
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// The negative IDs are handled before the array lookup because the default branch indexes
		/// TEXT directly, which would throw for them or for any ID above 5.
		/// </summary>
		internal static string GetText(int languageID, int textID)
		{
			string text;

			switch(textID)
			{
				case TextIDFilterThreshold:
				{
					text = GetText(languageID, TextIDConfigurationHeader);

					// The title is whatever lies between the three-character "<b>" that the header
					// format inserts as argument 0 and the first "</b>", matched without regard to
					// case.
					int nameEndHtmlStyleElementStartIndex = text.IndexOf("</b>", StringComparison.OrdinalIgnoreCase);
					text = text.Substring(3, nameEndHtmlStyleElementStartIndex - 3);
				}
					break;
				case TextIDFilterThresholdDescription:
				{
					text = GetText(languageID, TextIDConfigurationHeader);

					// Adding 5 skips the "<br/>" itself, so the description starts right after the
					// line break.
					int descriptionStartIndex = text.IndexOf("<br/>", StringComparison.OrdinalIgnoreCase);
					text = text.Substring(descriptionStartIndex + 5);
				}
					break;
				default:
				{
					// The resource section may hold a translation for this ID; TEXT[textID] is
					// used as the default.
					text = SW.TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

					// The header gets "<b>" as {0} and "</b><br/>" as {1}, the very markers the
					// two negative IDs search for.
					if(textID == TextIDConfigurationHeader)
						text = string.Format(text, "<b>", "</b><br/>");
					else if(textID == TextIDAboutDescription)
					{
						// Six arguments: breaks around the filter name, then the percentage and
						// word-count labels in bold, each followed by a line break; the recursive
						// calls use IDs 0, 5 and 4, which get no formatting of their own.
						text = string.Format(text,
							"<br/><br/>",
							GetText(languageID, TextIDModuleFullName),
							"<br/><br/>",
							"<b>"+GetText(languageID, TextIDPercentageOfCapitalizedWords)+"</b><br/>",
							"<br/><br/>",
							"<b>"+GetText(languageID, TextIDMinimumNumberOfWordsInEmail) +"</b><br/>");
					}
				}
					break;
					
			}

			return(text);
		}

		#endregion
	}
}
