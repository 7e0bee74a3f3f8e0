namespace PellaLor.Common.Policy.Filter.Sender
{
    /// <summary>
    /// The names the trusted sender filter's web dialog gives the texts of <see cref="SenderFilterTextResource"/>.
    /// </summary>
    internal static class SenderFilterTextResourceItems
    {
        internal const int MODULE_FULLNAME = SenderFilterTextResource.TextIDTrustedSenderModuleFullName;
        internal const int EXPLANATION = SenderFilterTextResource.TextIDAutomaticallyTrustOutboundRecipientDescriptionModern;
        internal const int ADD_NEW_ENTRY = SenderFilterTextResource.TextIDAddNewEmail;
        internal const int ADD_NEW_ENTRY_TOOLTIP = SenderFilterTextResource.TextIDEnterAEmailAddressToAdd;
        internal const int ADD_NEW_ENTRY_INFORMATION = SenderFilterTextResource.TextIDTrustedEmailAddressInformation;
        internal const int ADD = SenderFilterTextResource.TextIDAdd;
        internal const int CLEAR_TRUSTLIST = SenderFilterTextResource.TextIDClearTrustList;
    }
}
