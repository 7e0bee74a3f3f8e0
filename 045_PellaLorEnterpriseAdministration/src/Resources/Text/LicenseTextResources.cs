/*
 * Holds the English default texts for the product key pages and maps text IDs to localized
 * strings. GetText first remaps the one ID that lies outside the array, then looks it up in
 * TEXT_SECTION through TextResource, with TEXT[id] as the fallback. Two texts are then partly
 * formatted with HTML breaks and bold markers, leaving {0} and {1} for the caller. The nested
 * TextID class gives the same indexes the names the product key page uses, and
 * DebugOnlyGetTextSectionStrings hands out the section name and the array.
 */
using System;
using PellaLor.Common.Resources.Text;
using PellaLor.Enterprise.Resources.Text;

namespace PellaLor.Enterprise.Administration.Resources.Text
{
	/// <summary>
	/// Contains all language text used on the admin webside that accompanies the product key feature 
	/// </summary>
	public sealed class LicenseTextResources : IEnterpriseTextSection
	{
		/// <summary>
		/// The section key under which TextResource stores this class's localized texts.
		/// </summary>
		public const string TEXT_SECTION = "EnterpriseLicenseTextResources";

		/// <summary>
		/// Each constant is both an index into TEXT and the text ID under TEXT_SECTION, so the two
		/// must stay aligned; for example, TextIDPageTitle = 15 selects "Product keys".
		/// </summary>
		public const int TextIDWorkspaceHeader = 0;
		public const int TextIDAddNewProductKey = 1;
		public const int TextIDBuyNewProductKey = 2;
		public const int TextIDBuyNewProductKeyDescription = 3;
		public const int TextIDPellaLor = 4;
		public const int TextIDVIRUSfighter = 5;
		public const int TextIDMailboxesAllowedWithActiveProductKeys = 6;
		public const int TextIDActiveMailboxesFiltered = 7;
		public const int TextIDUnusedAllowedMailboxesWithActiveProductKeys = 8;
		public const int TextIDVIRUSfighterNotInstalled = 9;
		public const int TextIDDownloadVIRUSfighterTrial = 10;
		public const int TextIDProductKeyInUse = 11;
		public const int TextIDProductKeyReserved = 12;
		public const int TextIDProductKeyExpired = 13;
		public const int TextIDStatusFlagDescription = 14;

		public const int TextIDPageTitle = 15;
		public const int TextIDPageDescription = 16;
		public const int TextIDSolutionLicenseTitle = 17;

		public const int TextIDSelectUsergroup = 18;

		public const int TextIDMailboxesNotFiltered = 19;
		public const int TextIDEnterTheProductKeyInTheFieldsBelow = 20;

		public const int TextIDCouldNotAddProductKey = 21;

		public const int TextIDTypeOfProductKey = 22;

		public const int TextIDProductKeyAddProductKey = 23;

		public const int TextIDIncreaseMailboxCount = 24;
		public const int TextIDTheProductKeyHasBeenAddedInfo = 25;
		public const int TextIDMailboxCount = 26;
		public const int TextIDUpgradeMailboxCount = 27;
		public const int TextIDNoThanksLeaveTheMailboxCountAsIs = 28;
		public const int TextIDAreYouSureThatYouWishToIncreaseMailboxCount = 29;
		public const int TextIDFailedToConvertLicense = 30;
		public const int TextIDPleaseEnterANumberBetween = 31;

		/// <summary>
		/// The names the WebForms product key page (AdministrationProductKeys on EnterpriseBasePage) gives the texts.
		/// </summary>
		public static class TextID
		{
			/// <summary>
			/// Aliases only: each value equals one of the constants above, so both names fetch the
			/// same text.
			/// </summary>
			public const int WorkspacePageTitle = TextIDWorkspaceHeader;
			public const int PageTitle = TextIDPageTitle;
			public const int PageDescription = TextIDPageDescription;
			public const int ButtonAddProductKey = TextIDAddNewProductKey;
			public const int BuyProductKey = TextIDBuyNewProductKey;
			public const int BuyProductKeyDescription = TextIDBuyNewProductKeyDescription;
			public const int StatusDescription = TextIDStatusFlagDescription;
			public const int StatusKeyInUse = TextIDProductKeyInUse;
			public const int StatusKeyReserved = TextIDProductKeyReserved;
			public const int StatusKeyExpired = TextIDProductKeyExpired;
			public const int MailboxInformationPellaLor = TextIDPellaLor;
			public const int MailboxInformationVirusFighter = TextIDVIRUSfighter;
			public const int MailboxInformationLicensesUsed = TextIDActiveMailboxesFiltered;
			public const int MailboxInformationLicensesPurchased = TextIDMailboxesAllowedWithActiveProductKeys;
			public const int MailboxInformationSpaceAvailable = TextIDUnusedAllowedMailboxesWithActiveProductKeys;
		}

		/// <summary>
		/// Lies outside TEXT; GetText hands it on to TextIDEnterTheProductKeyInTheFieldsBelow, the
		/// prompt the add-product-key dialog shows below the product type.
		/// </summary>
		public const int TextIDAddProductKeyPrompt = int.MinValue;

		/// <summary>
		/// Order matters, since the constants index this array; the three entries without index
		/// comments sit at 15, 16 and 17. Markers such as |LINK|, |BR| or |NUMBER| are returned
		/// unchanged by GetText.
		/// </summary>
		public static readonly string[] TEXT = new string[] {
			"Adminstration :: Product keys",			//0
			"Add new product key",						//1
			"Buy new product key",						//2
			"You can by product keys online for |LINK|PellaLor|/LINK| or |LINK|VIRUSfighter|/LINK| or you can contact our |LINK|sales department|/LINK|",	//3
			"PellaLor",								//4
			"VIRUSfighter",								//5
			"Mailboxes allowed with active product keys",//6
			"Active mailboxes filtered",				//7
			"Unused mailbox licenses",					//8
			"VIRUSfighter not installed",				//9
			"Download free 30 days trial here: |DOWNLOADURL|Download|/DOWNLOADURL|",		//10
			"Product key in use",						//11
			"Product key reserved for when current product keys expire",			//12
			"Product key expired",						//13
			"Status flag description",					//14

			"Product keys",
			"Provides information regarding current product keys - and interface for entering new product keys",
			"Solution license",

			"Please select a usergroup",				//18

			"Active mailboxes not filtered",            //19
			"Enter the product key in the fields below",             //20

			"Could not add product key",                //21

			"Type of product key",                      //22

			"Product Key :: Add product key",           //23

			"Increase mailbox count",                   //24
			"The system has detected that it might be desirable to increase the number of mailboxes that the licenses allow to be filtered.|BR|The current allowed number of mailboxes is |ALLOWED| and the system suggests that this is changed to |SUGGESTED|.|BR|You now have the choice to change the number of mailboxes that the licenses allow to be filtered.|BR|WARNING: This will change all licenses of the given type to the same number of mailboxes and compesate any changes by modifying the time period of each license.",
			"Mailbox count",                            //26
			"Upgrade mailbox count",                    //27
			"No thanks, leave the mailbox count as is", //28
			"Are you sure that you wish to increase the number of mailbox license count to |NUMBER|?|BR|WARNING: This cannot be undone",   //29
			"Failed to convert license",                //30
            "Please enter a number between |FROM| and |TO| which is divisible by the number 5"  //31
		};

		/// <summary>
		/// Private constructor, so no code outside this class can create an instance.
		/// </summary>
		private LicenseTextResources()
		{	
		}

		public static string GetText(int languageID, int textID)
		{
		    // TextIDAddProductKeyPrompt is int.MinValue, so it must be remapped before TEXT is
		    // indexed; it then returns the same text as ID 20.
		    if (textID == TextIDAddProductKeyPrompt)
		    {
		        textID = TextIDEnterTheProductKeyInTheFieldsBelow;
		    }

		    // After the remap, textID must lie in 0 to 31. TEXT[textID] is evaluated as the
		    // fallback before TextResource is called, so an ID outside that range throws
		    // IndexOutOfRangeException even if a localized text exists.
		    string ret = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

		    if (textID == TextIDTheProductKeyHasBeenAddedInfo)
			{
				// For ID 25, arguments 0, 3 and 4 become paragraph breaks, while 1 and 2 become
				// <b>{0}</b> and <b>{1}</b>, so the result is itself a format string. For example,
				// "A{0}B{1}" gives "A<br/><br/>B<b>{0}</b>". The English default contains no
				// braces and comes back unchanged.
				ret = String.Format(ret, "<br/><br/>", "<b>{0}</b>", "<b>{1}</b>", "<br/><br/>", "<br/><br/>");
			}
			else if (textID == TextIDAreYouSureThatYouWishToIncreaseMailboxCount)
			{
				// For ID 29, {0} is written back as {0} so the caller can fill in the number, and
				// {1} becomes a paragraph break.
				ret = String.Format(ret, "{0}", "<br/><br/>");
			}

			return ret;
		}




		#region IEnterpriseTextSection Members

		/// <summary>
		/// Return the text section name and the entire array of text strings.
		/// IMPORTANT: Must only be used at debug time, to generate text file resources!
		/// </summary>
		/// <param name="textSection">Text section name</param>
		/// <param name="text">Entire array of texts in the section</param>
		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			// Hands out the live TEXT array itself, not a copy.
			textSection = TEXT_SECTION;
			text = TEXT;
		}

		#endregion
	}
}
