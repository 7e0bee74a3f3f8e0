/*
 * Holds the column and status captions for the product keys grid and resolves them by language
 * through TextResource, with the built-in English strings as fallback. One extra ID,
 * TextIDUsergroup, has no entry in TEXT and is forwarded to ConfigureUsergroupTextResources
 * instead.
 */
using System;
using PellaLor.Common.Resources;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// Summary description for DataGridProductKeysTextResources.
	/// </summary>
	public sealed class DataGridProductKeysTextResources : ISMTPTextSection
	{
		private const string TEXT_SECTION = "SMTPDataGridProductKeys";

		/// <summary>
		/// Chained IDs run from 0 (TextIDStatus) to 10 (TextIDExpiresInDays) and index TEXT
		/// directly, so their order must match the array.
		/// </summary>
		internal const int TextIDStatus = 0;
		internal const int TextIDType = TextIDStatus + 1;
		internal const int TextIDProductKey = TextIDType + 1;
		internal const int TextIDMailboxes = TextIDProductKey + 1;
		internal const int TextIDValidFrom = TextIDMailboxes + 1;
		internal const int TextIDValidTo = TextIDValidFrom + 1;
		internal const int TextIDExpiresIn = TextIDValidTo + 1;
		internal const int TextIDStatusInUse = TextIDExpiresIn + 1;
		internal const int TextIDStatusReservedForFutureUse = TextIDStatusInUse + 1;
		internal const int TextIDStatusExpired = TextIDStatusReservedForFutureUse + 1;
		internal const int TextIDExpiresInDays = TextIDStatusExpired + 1;

		/// <summary>
		/// int.MinValue can never be an array index, so it marks the one caption taken from another
		/// section. GetText must test for it before indexing TEXT.
		/// </summary>
		internal const int TextIDUsergroup = int.MinValue;

		private static readonly string[] TEXT = new string[]
		{
			"Status",																	// TextIDStatus
			"Type",																		// TextIDType
			"Product key",																// TextIDProductKey
			"Mailboxes",																// TextIDMailboxes
			"Valid from",																// TextIDValidFrom
			"Valid to",																	// TextIDValidTo
			"Expires in",																// TextIDExpiresIn
			"In use",																	// TextIDStatusInUse
			"Reserved for future use",													// TextIDStatusReservedForFutureUse
			"Expired",																	// TextIDStatusExpired
			"|number of| days" 															// TextIDExpiresInDays
		};

		public DataGridProductKeysTextResources()
		{
		}

		internal static string GetText(int languageID, int textID)
		{
			if (textID == TextIDUsergroup)
			{
				// Passes 2 as the first argument and languageID as the second, unlike the
				// languageID-first order of this class's own GetText.
				return
					ConfigureUsergroupTextResources.GetText(2, languageID);
			}

			// Any other ID outside 0 to 10 throws IndexOutOfRangeException at TEXT[textID] before
			// TextResource is called.
			return
				TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
	}
}
