namespace PellaLor.Common.Policy.Filter.PrivacyInformation
{
    /// <summary>
    /// The names the privacy information filter's web dialog gives the texts of
    /// <see cref="PrivacyInformationFilterTextResource"/>.
    /// </summary>
    internal enum PrivacyInformationFilterTextEnum
    {
        PrivacyFilterTitle = PrivacyInformationFilterTextResource.TextIDModuleFullName,
        TabCreditCards = PrivacyInformationFilterTextResource.TextIDCreditCards,
        TabSocialSecurity = PrivacyInformationFilterTextResource.TextIDSocialSecurityNumbers,
        TabHelp = PrivacyInformationFilterTextResource.TextIDHelp,
        CreditCardNumbers = PrivacyInformationFilterTextResource.TextIDCreditCardHeader,
        SocialSecurityNumbers = PrivacyInformationFilterTextResource.TextIDSocialSecurityNumberHeaderModern,
        UnderlinedDescriptionTag = PrivacyInformationFilterTextResource.TextIDRiskWarning,
        HelpHtmlText = PrivacyInformationFilterTextResource.TextIDHelpDescriptionModern,
        InformationAboutPrecisionLevels = PrivacyInformationFilterTextResource.TextIDPrecisionLevels,
        InformationAboutPrecisionLevelsText = PrivacyInformationFilterTextResource.TextIDPrecisionIconDescriptionModern,
        VeryHighPrecision = PrivacyInformationFilterTextResource.TextIDVeryHighPrecision,
        MediumPrecision = PrivacyInformationFilterTextResource.TextIDMediumPrecision,
        LowPrecision = PrivacyInformationFilterTextResource.TextIDLowPrecision,
        PrivacyInformationLastRowText = PrivacyInformationFilterTextResource.TextIDConfigureWhatShouldBeDoneWithTheEmailIfPrivateInformationIsFound
    }
}
