namespace PellaLor.Enterprise.Administration.Resources.Text
{
    /// <summary>
    /// The names the WebForms usergroup dialog (ModalDialogConfigureUsergroup) gives the texts of the
    /// configure-usergroup section: its ids in <see cref="EnterpriseConfigureUsergroupTextResources"/>, read with the text
    /// id first.
    /// </summary>
    internal static class ConfigureUsergroupTextResources
    {
        internal const int ConfigureUsergroup = 0;
        internal const int NewUsergroup = 1;
        internal const int Header = 2;
        internal const int UsergroupNameWatermarkText = 3;
        internal const int CompleteAddressWatermarkText = 4;
        internal const int PortWatermarkText = 5;
        internal const int SystemEmailWatermarkText = 6;
        internal const int DefaultLanguage = 7;
        internal const int UsergroupName = 8;
        internal const int ProtocolAddressPort = 9;
        internal const int SystemEmail = 10;
        internal const int StatisticalCurrencySymbol = 11;
        internal const int MonetaryAmountAsWatermarkText = 12;
        internal const int HelpMessage = 13;
        internal const int Error_NameIsEmpty = 14;
        internal const int Error_AdministrationModuleAddressIsEmpty = 15;
        internal const int Error_AdministrationModulePortIsEmpty = 16;
        internal const int Error_StatisticalMoneyRatioIsEmpty = 17;
        internal const int Error_SystemEmailAddressIsEmpty = 18;
        internal const int CompanyName = 19;
        internal const int CompanyContactPersonFullName = 20;
        internal const int EmailOfTheCompanyContactPerson = 21;
        internal const int SelectPlugins = 22;
        internal const int Activated = 23;
        internal const int Available = 24;
        internal const int DefaultUserStates = 25;
        internal const int MultipleEntryConfirmation = 29;
        internal const int MultipleEntryTitle = 0;
        internal const int MultipleEntryMessage = 1;
        internal const int AddNewTopDomain = 30;
        internal const int TopDomains = 31;
        internal const int AddTopDomainWatermarkText = 32;
        internal const int InvalidTopDomain = 33;
        internal const int DuplicedTopDomain = 34;
        internal const int AddNewTopDomainExample = 35;
        internal const int Error_UsergroupNameExists = 36;
        internal const int AutomaticallyEnableNewPlugins = 37;
        internal const int Error_AdministrationModulePortIsInvalid = 38;
        internal const int Error_CompanyNameIsEmpty = 41;
        internal const int Error_CompanyContactPersonFullnameIsEmpty = 42;
        internal const int Error_CompanyContactPersonEmailIsEmpty = 43;
        internal const int Error_CompanyContactPersonEmailIsInvalid = 44;
        internal const int Error_SystemEmailAddressIsInvalid = 45;
        internal const int Enable = 46;
        internal const int NoAutomaticMembershipDetermination = 49;
        internal const int DetermineNewUserAutomatically = 50;
        internal const int DetermineExistingUsersAutomatically = 51;
        internal const int Error_AdministrationModuleAddressIsInvalid = 70;
        internal const int UseTheFollowingUserTypes = 71;
        internal const int OnlyApplicableWhenTheAdministrationUsergroupIsUsingActiveDirectory = 72;

        internal static string GetText(int textID, int languageID)
        {
            return EnterpriseConfigureUsergroupTextResources.GetText(languageID, textID);
        }

        internal static string GetMultipleEntryText(int textID, int index, int languageID)
        {
            return EnterpriseConfigureUsergroupTextResources.GetMultipleEntryText(textID, index, languageID);
        }
    }
}
