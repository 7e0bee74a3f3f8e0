namespace PellaLor.Common.Policy.Filter.Sender
{
    /// <summary>
    /// The names the web dialogs of the sender and recipient filters give the texts of
    /// <see cref="SenderFilterTextResource"/>.
    /// </summary>
    internal enum SenderFilterTextEnum
    {
        EmailAddress = SenderFilterTextResource.TextIDEmailAddress,
        Domain = SenderFilterTextResource.TextIDDomain,
        Example = SenderFilterTextResource.TextIDExample,
        JohnSmithEmail = SenderFilterTextResource.TextIDExampleEmailAddress,
        ExampleComCom = SenderFilterTextResource.TextIDExampleDomain,
        AddDescription = SenderFilterTextResource.TextIDEnterAEmailAddressToAdd,
        SpecifyDescription = SenderFilterTextResource.TextIDEnterADomainToAdd,
        HelpHtmlText = SenderFilterTextResource.TextIDAboutDescription,
        InvalidEmailAddressSpecified = SenderFilterTextResource.TextIDNotAValidEmailAddress,
        InvalidDomainSpecified = SenderFilterTextResource.TextIDNotAValidDomain,
        InvalidEmailAddressSpecifiedMessageBox = SenderFilterTextResource.TextIDThisIsNotAValidEmailDoYouWishToAddTheEmailToTheListAnyway,
        InvalidDomainSpecifiedMessageBox = SenderFilterTextResource.TextIDThisIsNotAValidDomainDoYouWishToAddTheDomainToTheListAnyway,
        InvalidEmailAddressExistsInBlacklistEmails = SenderFilterTextResource.TextIDEmailAddressExistsInBlacklistEmails,
        InvalidEmailAddressExistsInWhitelistEmails = SenderFilterTextResource.TextIDEmailAddressExistsInWhitelistEmails,
        InvalidEmailAddressExistsInBlacklistDomain = SenderFilterTextResource.TextIDDomainExistsInBlacklistDomain,
        InvalidEmailAddressExistsInWhitelistDomain = SenderFilterTextResource.TextIDDomainExistsInWhitelistDomain,
        RecipientFilterTitle = SenderFilterTextResource.TextIDRecipientModuleFullName
    }
}
