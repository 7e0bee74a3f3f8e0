using System;
using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The text resources used for license related pages for SMTP users
	/// </summary>
	internal sealed class LicenseTextResources : ISMTPTextSection
	{
		// Cannot create instances of this class
		private LicenseTextResources()
		{
		}


		// The name of the section as it appears in the database
		internal const string TEXT_SECTION = "SMTPLicenseTextResources";

		// These should match the case in the database

		// License
		internal const int	TextIDWorkspaceHeader 	= 0;
		/// <summary>
		/// IDs index TEXT directly, so each value must equal its entry's position in the array
		/// below.
		/// </summary>
		internal const int	TextIDAddNewProductKey	= 1;
		internal const int	TextIDBuyNewProductKey	= 2;
		internal const int	TextIDBuyNewProductKeyDescription = 3;
		internal const int	TextIDPellaLor  	 	= 4;
		internal const int	TextIDVIRUSfighter  	= 5;
		internal const int	TextIDMailboxesAllowedWithActiveProductKeys = 6;
		internal const int	TextIDActiveMailboxesFiltered = 7;
		internal const int	TextIDUnusedAllowedMailboxesWithActiveProductKeys = 8;
		// VIRUSfighter
		internal const int	TextIDVIRUSfighterNotInstalled = 9;
		internal const int	TextIDDownloadVIRUSfighterTrial = 10;
		internal const int	TextIDProductKeyInUse = 11;
		internal const int	TextIDProductKeyReserved = 12;
		internal const int	TextIDProductKeyExpired = 13;
		internal const int	TextIDStatusFlagDescription = 14;
		// Online product key page
		internal const int	TextIDPageTitle	= 15;
		internal const int	TextIDPageDescription = 16;
		internal const int	TextIDSolutionLicenseTitle = 17;
		internal const int	TextIDSelectUsergroup = 18;
		internal const int	TextIDMailboxesNotFiltered = 19;
		internal const int	TextIDEnterTheProductKeyInTheFieldsBelow = 20;
		internal const int	TextIDCouldNotAddProductKey = 21;
		internal const int	TextIDTypeOfProductKey = 22;
		internal const int	TextIDProductKeyAddProductKey = 23;


		// Cached text array
		internal static readonly string[] TEXT = new string[]
		{
// Text ID 0 - 3 - License page
"Adminstration :: Product keys",
"Add new product key",
"Buy new product key",
"You can by product keys online for |LINK|PellaLor|/LINK| or |LINK|VIRUSfighter|/LINK| or you can contact our |LINK|sales department|/LINK|",
// Text ID 4 - 6 - License page - PellaLor
"PellaLor",
"VIRUSfighter",
"Mailboxes allowed with active product keys",
// Text ID 7 - 10 - License page - VIRUSfighter
"Active mailboxes filtered",
"Unused mailbox licenses",
"VIRUSfighter not installed",
"Download free 30 days trial here: |DOWNLOADURL|Download|/DOWNLOADURL|",
// Text ID 11 - 14 - License page - Tool-tips
"Product key in use",
"Product key reserved for when current product keys expire",
"Product key expired",
"Status flag description",
// Text ID 15 - 17 - Product keys page
"Product keys",
"Provides information regarding current product keys - and interface for entering new product keys",
"Solution license",
// Text ID 18 - 23 - Product keys page
"Please select a usergroup",
"Active mailboxes not filtered",
"Enter the product key in the fields below",
"Could not add product key",
"Type of product key",
"Product Key :: Add product key"
	};
		
		/// <summary>
		/// Gets the text specified by the textID
		/// </summary>
		/// <param name="languageID">The language ID</param>
		/// <param name="textID">The text ID</param>
		/// <returns>The text as string</returns>
		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is read before the lookup, so a textID outside 0..23 throws
			// IndexOutOfRangeException even when the database holds the text.
			return TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
		}
		#region ITextSection Members

		/// <summary>
		/// Exposes the section name and the same built-in array instance, not a copy.
		/// </summary>
		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			textSection = TEXT_SECTION;
			text = TEXT;
		}
		#endregion
	}
}
