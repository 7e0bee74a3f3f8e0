using PellaLor.Common.Resources.Text;
using PellaLor.SMTP.Resources.Text;

namespace PellaLor.SMTP.Administration.Resources.Text
{
	/// <summary>
	/// The text resources used administration update page for SMTP users
	/// </summary>
	internal sealed class AdministrationUpdateTextResources : ISMTPTextSection
	{
		// Cannot create instances of this class
		private AdministrationUpdateTextResources()
		{
		}


		// The name of the section as it appears in the database
		internal const string TEXT_SECTION = "SMTPAdministrationUpdate";

		// These should match the case in the database

		// Update
		internal const int	TextIDPageTitle 				= 0;
		internal const int	TextIDPageDescription			= 1;
		internal const int	TextIDPageGroup					= 2;
		
		// Update
		internal const int	TextIDWorkspaceDescriptionHeader = 3;
		internal const int	TextIDWorkspaceDescription		= 4;
		internal const int	TextIDProductUpdate  			= 5;
		internal const int	TextIDNextScheduledUpdate		= 6;
		internal const int	TextIDUpdateType				= 7;
		internal const int	TextIDConfigureProductUpdate	= 8;
		internal const int	TextIDUpdateSchedule			= 9;
		internal const int	TextIDCheckForUpdate			= 10;
		internal const int	TextIDInitiationType			= 11;
		internal const int	TextIDNotScheduled				= 12;
		internal const int	TextIDInstallUpdate				= 13;
		internal const int	TextIDNoUpdateIsAvailable		= 14;
		internal const int	TextIDWarningThisUpdateWillRequireARestartOfTheService = 15;
		internal const int	TextIDUpdateInProgress			= 16;
		internal const int	TextIDUpdateInProgressDescription = 17;

		// The names the update page, its dialog and its repeater give the texts.
		internal const int	TextIDFormatTitle				= TextIDPageTitle;
		internal const int	TextIDFormatDescription			= TextIDPageDescription;
		internal const int	TextIDDownload					= TextIDPageGroup;
		internal const int	TextIDPageHeader				= TextIDPageTitle;
		internal const int	TextIDStaticWorkSpaceDescriptionHeader = TextIDWorkspaceDescriptionHeader;
		internal const int	TextIDStaticWorkSpaceDescription = TextIDWorkspaceDescription;
		internal const int	TextIDUpdateAvailable			= TextIDProductUpdate;
		internal const int	TextIDInstall					= TextIDInstallUpdate;
		internal const int	TextIDNoUpdateContent			= TextIDNoUpdateIsAvailable;
		internal const int	TextIDWarningUpdateRequireRestart = TextIDWarningThisUpdateWillRequireARestartOfTheService;
		internal const int	UpdateSettingsColumnConfigure	= TextIDConfigureProductUpdate;
		internal const int	UpdateSettingsColumnUpdateCheck	= TextIDCheckForUpdate;
		internal const int	UpdateSettingsColumnNextCheck	= TextIDNextScheduledUpdate;
		internal const int	UpdateSettingsColumnType		= TextIDUpdateType;
		internal const int	UpdateSettingsColumnUpdateVisit	= TextIDNotScheduled;


		// Cached text array
		internal static readonly string[] TEXT =
		new string[] {
// Text ID 0 - 2 - Update page
"Update",
"Check for product component updates and configure automatic update of product components",
"Administration",
// Text ID 3 - 15 - Update page
"Configure update service",
@"|COMPANYNAME| will regularly send out various types of updates for |SOLUTIONNAME|.|BR||SOLUTIONNAME| is able to automatically check for new updates and install them in order to always provide the best possible protection.|BR|The system can be configured to either schedule the update for automatic execution at regular intervals - or you can choose to check and install updates manually throught the interface below.",
"Product update" ,
"Next scheduled update check",
"Update type",
"Configure Product Update",
"Update schedule",
"Check for update",
"Disabled, Manual, Automatic (recommended)",
"Not scheduled",
"Install update",
"The product is already up-to-date. No update is necessary.",
"WARNING: This update will require a restart of the service.",
// Text ID 16 - 17 - Update check page
"Update in progress :: Please wait",
"An update is currently in progress.|BR|Please wait while the update is being executed.|PROGRESSBAR||BR|This page will automatically reload when the update has finished.|BR|If the page does not automatically refresh within 5 minutes, click |LINK|here|/LINK| to refresh the page manually."
		};
		
		/// <summary>
		/// Gets the text specified by the textID
		/// </summary>
		/// <param name="languageID">The language ID</param>
		/// <param name="textID">The text ID</param>
		/// <returns>The text as string</returns>
		internal static string GetText(int languageID, int textID)
		{
			// TEXT[textID] is read first, so textID must be within 0..17 or an
			// IndexOutOfRangeException is thrown.
			string txt = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
			switch (textID)
			{
				case TextIDWorkspaceDescription:
					// Five arguments in placeholder order: company name, solution name, break,
					// solution name, break. A translated text must keep this count and order.
					txt = string.Format(txt, "PellaLor", "PellaLor Mail Gateway", "<br/><br/>", "PellaLor Mail Gateway", "<br/><br/>");
					break;

				case TextIDUpdateInProgressDescription:
					// Six arguments in placeholder order: break, progress bar marker, break,
					// break, link open, link close. The |PROGRESSBAR| marker and {FINISHURL} are
					// left in the result for the page to replace.
					txt = string.Format(txt, "<br/><br/>", "|PROGRESSBAR|", "<br/><br/>", "<br/><br/>", "<a href=\"{FINISHURL}\">", "</a>");
					break;
			}
			return txt;
		}

		/// <summary>
		/// Gets the text specified by the textID
		/// </summary>
		/// <param name="languageID">The language ID</param>
		/// <param name="type">The product update initiation type</param>
		/// <returns>The text as string</returns>
		internal static string GetText(int languageID, PellaLor.Common.Update.ProductUpdateInitiationTypeEnum type)
		{
			// The single entry is split into one entry per initiation type. Entry positions 0, 1
			// and 2 map to Off, Manual and Automatic, so a translation must keep that order.
			string[] initiationTypes = TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, TextIDInitiationType, TEXT[TextIDInitiationType]);
			switch (type)
			{
				case PellaLor.Common.Update.ProductUpdateInitiationTypeEnum.Off:
					return initiationTypes[0];

				case PellaLor.Common.Update.ProductUpdateInitiationTypeEnum.Manual:
					return initiationTypes[1];
							
				case PellaLor.Common.Update.ProductUpdateInitiationTypeEnum.Automatic:
					return initiationTypes[2];
			}
			// Enum values not listed above get an empty string instead of an exception.
			return "";
		}
		#region ITextSection Members

		public void DebugOnlyGetTextSectionStrings(out string textSection, out string[] text)
		{
			textSection = TEXT_SECTION;
			text = TEXT;
		}

		#endregion
	}
}
