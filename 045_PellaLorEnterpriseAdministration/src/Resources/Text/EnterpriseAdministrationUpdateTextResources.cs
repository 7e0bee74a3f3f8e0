/*
 * Supplies the texts of the product-update page. Each lookup goes through TextResource under the
 * EnterpriseAdministrationUpdate section, with the English entry at the same index of TEXT as the
 * default. The int overload does the work: it looks the text up and then, for two descriptions,
 * fills in partner and product names, line breaks and link markup with string.Format. The two enum
 * overloads only cast their value to an int and call it. The initiation-type overload reads a
 * single multi-entry text and picks one entry by position.
 */
namespace PellaLor.Enterprise.Administration.Resources.Text
{
    using PellaLor.Common;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.Update;

    
	/// <summary>
	/// Resources from EnterpriseAdministrationUpdate text section
	/// </summary>
    internal sealed class EnterpriseAdministrationUpdateTextResources : PellaLor.Enterprise.Resources.Text.IEnterpriseTextSection
	{
        /// <summary>
        /// Internal rather than private, so other code in the assembly can read the same section by
        /// name.
        /// </summary>
        internal const string TEXT_SECTION = "EnterpriseAdministrationUpdate";

        /// <summary>
        /// IDs are positions in TEXT. The constants run 0 to 18 and the array has 19 entries, one
        /// for each.
        /// </summary>
        internal const int TextIDPageTitle = 0;
        internal const int TextIDPageDescription = 1;
        internal const int TextIDPageGroup = 2;
        internal const int TextIDWorkspaceDescriptionHeader = 3;
        internal const int TextIDWorkspaceDescription = 4;
        internal const int TextIDProductUpdate = 5;
        internal const int TextIDNextScheduledUpdate = 6;
        internal const int TextIDUpdateType = 7;
        internal const int TextIDConfigureProductUpdate = 8;
        internal const int TextIDUpdateSchedule = 9;
        internal const int TextIDCheckForUpdate = 10;
        /// <summary>
        /// One ID holds three labels. The overload taking ProductUpdateInitiationTypeEnum reads
        /// them as entries 0, 1 and 2, in the order Disabled, Manual, Automatic.
        /// </summary>
        internal const int TextIDInitiationType = 11;
        internal const int TextIDNotScheduled = 12;
        internal const int TextIDInstallUpdate = 13;
        internal const int TextIDNoUpdateIsAvailable = 14;
        internal const int TextIDWarningThisUpdateWillRequireARestartOfTheService = 15;
        internal const int TextIDUpdateInProgress = 16;
        internal const int TextIDUpdateInProgressDescription = 17;
        internal const int TextIDUpdateFound = 18;

        /// <summary>
        /// Entry order must follow the ID constants exactly. The array is internal, so its defaults
        /// can be read outside this class.
        /// </summary>
        internal static readonly string[] TEXT = new string[] 
		{
            "Update",   // TextIDPageTitle
            "Check for product component updates and configure automatic update of product components",   // TextIDPageDescription
            "Administration",   //  TextIDPageGroup
            "Configure update service",   //  TextIDWorkspaceDescriptionHeader
            "|COMPANYNAME| will regularly send out various types of updates for |SOLUTIONNAME|.|BR||SOLUTIONNAME| is able to automatically check for new updates and install them in order to always provide the best possible protection.|BR|The system can be configured to either schedule the update for automatic execution at regular intervals - or you can choose to check and install updates manually throught the interface below.",    // TextIDWorkspaceDescription
            "Product update",   // TextIDProductUpdate
            "Next scheduled update check",   //  TextIDNextScheduledUpdate
            "Update type",   //  TextIDUpdateType
            "Configure Product Update",   //  TextIDConfigureProductUpdate
            "Update schedule",   //  TextIDUpdateSchedule
            "Check for update",   //  TextIDCheckForUpdate
            "Disabled, Manual, Automatic (recommended)",   //  TextIDInitiationType
            "Not scheduled",   //  TextIDNotScheduled
            "Install update",   //  TextIDInstallUpdate
            "The product is already up-to-date. No update is necessary.",   //  TextIDNoUpdateIsAvailable
            "WARNING: This update will require a restart of the service.",   //  TextIDWarningThisUpdateWillRequireARestartOfTheService
            "Update in progress :: Please wait", // TextIDUpdateInProgress
            "An update is currently in progress.|BR|Please wait while the update is being executed.|PROGRESSBAR||BR|This page will automatically reload when the update has finished.|BR|If the page does not automatically refresh within 5 minutes, click |LINK|here|/LINK| to refresh the page manually.", // TextIDUpdateInProgressDescription
            "A new update is available" // TextIDUpdateFound
		};

        /// <summary>
        /// Private constructor, so the class cannot be instantiated; all access goes through its
        /// static members.
        /// </summary>
        private EnterpriseAdministrationUpdateTextResources()
        {
        }

		/// <summary>
		/// Get a text resource
		/// </summary>
		/// <param name="languageID">Language ID to retrieve resource from</param>
		/// <param name="textID">Text ID to retieve resource from</param>		
		/// <returns></returns>
        internal static string GetText(int languageID, int textID)
        {
            // Indexing TEXT throws IndexOutOfRangeException for an ID outside 0 to 18.
            string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);

            // Only the workspace description and the in-progress description are formatted; every
            // other ID returns the looked-up text unchanged.
            if (textID == TextIDWorkspaceDescription)
            {
                // The arguments follow the markers of the default text in order: |COMPANYNAME|,
                // |SOLUTIONNAME|, |BR|, |SOLUTIONNAME|, |BR|. So the partner short name stands
                // where the company name goes.
                text = string.Format(text, WhitelabelConfiguration.PartnerShortName, WhitelabelConfiguration.ProductName, "<br/><br/>", WhitelabelConfiguration.ProductName, "<br/><br/>");
            }
            else if (textID == TextIDUpdateInProgressDescription)
            {
                // The markers |BR|, |PROGRESSBAR|, |BR|, |BR|, |LINK| and |/LINK| receive breaks,
                // an empty string and anchor tags. The anchor argument carries a literal {0}, so
                // the returned text still holds a placeholder for the refresh link's address.
                text = string.Format(text, "<br/><br/>", "", "<br/><br/>", "<br/><br/>", "<a href=\"{0}\">", "</a>");
            }
            
            return text; ;
        }


        /// <summary>
        /// Get a text resource by the name the update page and its dialogs give it.
        /// </summary>
        internal static string GetText(int languageID, EnterpriseAdministrationUpdateTextEnum text)
        {
            // The cast passes the enum's number straight through as the text ID. The enum's
            // values, not its names, pick the entry.
            return GetText(languageID, (int)text);
        }

        internal static string GetText(int languageID, ProductUpdateInitiationTypeEnum type)
        {
            // Fetches all three initiation-type labels in one call; the array is expected to hold
            // at least three entries.
            string[] types = TextResource.GetMultipleEntryText(languageID, TEXT_SECTION, TextIDInitiationType, TEXT[TextIDInitiationType]);

            switch (type)
            {
                // Each case returns the entry at the position its label takes in the default text
                // "Disabled, Manual, Automatic (recommended)".
                case ProductUpdateInitiationTypeEnum.Disabled:
                    return types[0]; ;

                case ProductUpdateInitiationTypeEnum.Manual:
                    return types[1]; ;

                case ProductUpdateInitiationTypeEnum.Automatic:
                    return types[2]; ;

                // Any other enum value, including an undefined cast number, yields an empty string
                // instead of throwing.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get a text resource by the name the enterprise administration's legacy product update dialog gives it.
        /// </summary>
        internal static string GetText(int languageID, EnterpriseAdministrationUpdateTextPhraseEnum text)
        {
            // Same cast-through as the other enum overload, so this enum's numbers must also fall
            // in 0 to 18.
            return GetText(languageID, (int)text);
        }
	}
}
