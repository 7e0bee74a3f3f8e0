/*
 * Supplies the localized texts of the usergroup dialog from the
 * "SMTPModalDialogConfigureUsergroup" section. English fallbacks sit in TEXT at the index each
 * TextID constant names, 0 to 51 without gaps. GetText fills format placeholders for three texts.
 * GetMultipleEntryText splits one text into parts at ':' and returns a single part. Unlike the
 * other text classes here, GetText takes the text ID before the language ID.
 */
namespace PellaLor.SMTP.Administration.Resources.Text {
	using System;

	using PellaLor.SMTP.Resources.Text;
	using PellaLor.Common.Resources.Text;


	internal sealed class ConfigureUsergroupTextResources : ISMTPTextSection {
		/// <summary>
		/// The private constructor means the class is only used through its static members.
		/// </summary>
		private ConfigureUsergroupTextResources() {}


		private const string TEXT_SECTION = "SMTPModalDialogConfigureUsergroup";

		internal const int TextIDConfigureUsergroup = 0;
		internal const int TextIDCreateNewUsergroup = 1;
		internal const int TextIDUsergroup = 2;
		internal const int TextIDEnterTheNameOfTheUsergroup = 3;
		internal const int TextIDEnterTheAddressOfTheUsergroupAdministrationModule = 4;
		internal const int TextIDEnterThePortOfTheUsergroupAdministrationModule = 5;
		internal const int TextIDEnterTheSystemMailAddressOfTheUsergroup = 6;
		internal const int TextIDDefaultLanguage = 7;
		internal const int TextIDName = 8;
		internal const int TextIDAdministrationModuleAddress = 9;
		internal const int TextIDSystemMailAddress = 10;
		internal const int TextIDStatistics = 11;
		internal const int TextIDEnterTheStatisticalMoneyRatio = 12;
		internal const int TextIDHelpDescription = 13;
		internal const int TextIDPleaseEnterAName = 14;
		internal const int TextIDPleaseEnterTheAddressOfTheAdministrationModule = 15;
		internal const int TextIDPleaseEnterThePortOfTheAdministrationModule = 16;
		internal const int TextIDPleaseEnterTheStatisticalMoneyRatio = 17;
		internal const int TextIDPleaseEnterTheDefaultSystemMailAddress = 18;
		internal const int TextIDCompanyName = 19;
		internal const int TextIDCompanyContact = 20;
		internal const int TextIDCompanyContactEmail = 21;
		internal const int TextIDPluginsAllowedForUseInUsergroup = 22;
		internal const int TextIDPluginsAllowed = 23;
		internal const int TextIDPluginsAvailable = 24;
		internal const int TextIDDefaultFilterState = 25;
		internal const int TextIDAvailableOrganizationalUnits = 26;
		internal const int TextIDOrganizationalUnits = 27;
		internal const int TextIDActiveDirectoryHeader = 28;
		internal const int TextIDActiveDirectoryUpdateUserList = 29;
		internal const int TextIDNewTopDomain = 30;
		internal const int TextIDTopDomains = 31;
		internal const int TextIDEnterANewTopDomain = 32;
		internal const int TextIDPleaseEnterATopDomainName = 33;
		internal const int TextIDTheTopDomainAlreadyExist = 34;
		internal const int TextIDEnterWildcardToAllowAllDomains = 35;
		internal const int TextIDPleaseEnterAUniqueNameForTheUsergroup = 36;
		internal const int TextIDEnableNewPluginsAutomatically = 37;
		internal const int TextIDAdministrationModulePortInvalidFormat = 38;
		internal const int TextIDStatisticsMoneySavedRatioInvalidFormat = 39;
		internal const int TextIDInvalidEmail = 40;
		internal const int TextIDEnterCompanyName = 41;
		internal const int TextIDEnterCompanyContact = 42;
		internal const int TextIDEnterCompanyContactEmail = 43;
		internal const int TextIDInvalidCompanyContactEmail = 44;
		internal const int TextIDInvalidSystemMailAddress = 45;
		internal const int TextIDActivate = 46;
		internal const int TextIDCreated = 47;
		internal const int TextIDTimeZone = 48;
		internal const int TextIDAssignUsersManuallyToUsergroup = 49;
		internal const int TextIDAssignUsersAutomaticallyToUsergroup = 50;
		internal const int TextIDAssignUsersToUsergroupBasedOnOrganizationalUnitMembership = 51;

		/// <summary>
		/// Fifty-two fallbacks whose positions must match the constants above; inserting an entry
		/// shifts every later text.
		/// </summary>
		private static readonly string[] TEXT = {
			"Configure usergroup",
			"Create new usergroup",
			"Usergroup",
			"Enter the name of the usergroup",
			"Enter the address of the usergroup administration module",
			"Enter the port of the usergroup administrtaion module",
			"Enter the system mail address of the usergroup",
			"Default language",
			"Name",
			"Administration Module address",
			"System mail address",
			"Statistics money saved ratio",
			"Enter the money saved ratio per email",
			"|ITALIC|Configure Usergroup|/ITALIC| serves as a way to split a |SOLUTIONNAME| installation up into independent solutions with separate mailbox settings, policy settings, contact information and basic plugin access settings for each usergroup.|BR||ITALIC|The 'Configuration' tab|/ITALIC| holds information about a company and its contact person as well as information about public access to the usergroup's Administration Module.|BR||ITALIC|The 'Plugin' tab|/ITALIC| enables the Solution Administrator to configure which plugins that are available for the usergroup.",
			"Please enter a name",
			"Please enter the address of the administration module",
			"Please enter the port of the administration module",
			"Please enter the statistical money ratio",
			"Please enter the default system mail address",
			"Company name",
			"Company contact",
			"Company contact e-mail",
			"Plugins available section: All plugins available for this usergroup.|BR|Plugins allowed section: Plugins selected for using in this usergroup.",
			"Plugins allowed",
			"Plugins available",
			"Default filter state",
			"Available organizational units",
			"Organizational units",
			"Organizatonal units used as filter criteria for this usergroup",
			"Update user list: Active Directory filter criteria has been changed. Should the user list be updated to reflect these changes? Please note, existing users in other usergroups will be moved to this usergroup.",
			"New top domain",
			"Top domains",
			"Enter a new top domain allowed for this usergroup",
			"Please enter a valid top domain name",
			"The top domain already exist in the list",
			"Enter * to allow all domains to be used in this usergroup.|BR|Use * as wildcard character (*.domain.com)",
			"Please enter a unique name for the usergroup",
			"Enable new plugins automatically",
			"Administration module port is not in a valid format. It must be a number between 0 and 65535.",
			"Statistics money saved ratio is not in a valid format. It must be a decimal number.",
			"Invalid e-mail address",
			"Please enter the company name",
			"Please enter the company contact",
			"Please enter the company contact e-mail",
			"The company contact e-mail is not valid",
			"The system mail address is not valid",
			"Enable",
			"Created",
			"Time zone",
			"Assign users manually to this usergroup",
			"Assign users to this usergroup automatically",
			"Only assign users to this usergroup based on domain or organizational unit membership"
		};
		
		/// <summary>
		/// Arguments come in the order textID then languageID; swapping them compiles but looks up
		/// the wrong text.
		/// </summary>
		internal static string GetText(int textID, int languageID) {
			string retVal = default;

			// Any textID outside 0 to 51 throws IndexOutOfRangeException when the fallback is
			// read.
			retVal = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

			if(textID == TextIDHelpDescription) {
				// The nine arguments follow the order of the markers in the fallback: italic on
				// and off, a product name, a break, italic on and off, a break, then italic on and
				// off.
				retVal = String.Format(retVal, "<i><b>", "</b></i>", "PellaLor Mail Gateway", "<br/><br/>", "<i><b>", "</b></i>", "<br /><br />", "<i><b>", "</b></i>");
			} else if((textID == TextIDPluginsAllowedForUseInUsergroup) || (textID == TextIDEnterWildcardToAllowAllDomains)) {
				// These two texts take a single {0}, which becomes an HTML line break.
				retVal = String.Format(retVal, "<br/>");
			}

			return retVal;
		}

		internal static string GetMultipleEntryText(int textID, int index, int languageID) {
			string[] retVal = null;
			// Only TextIDActiveDirectoryUpdateUserList is handled; for any other ID retVal stays
			// null, and indexing it throws NullReferenceException.
			if(textID == TextIDActiveDirectoryUpdateUserList) {
				retVal = TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, textID, TEXT[textID], new char[]{ ':' });
			}
			// The fallback holds one ':', giving a heading before it and a question after it; an
			// index past the returned entries throws IndexOutOfRangeException.
			return retVal[index];
		}
	}
}
