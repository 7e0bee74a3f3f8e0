namespace PellaLor.Common.Algorithms.GreyListing.Service.Data
{
    /// <summary>
    /// The result of a greylisting (linger) check of a triplet (sender IP address, sender,
    /// recipient). The filters and mail processors of the editions name the same results
    /// differently; those names stand here as aliases of the same values.
    /// </summary>
    public enum GreyListingResultEnum
    {
        /// <summary>
        /// No check was made (greylisting is off for the policy, or no filter answered).
        /// </summary>
        NotApplicable = 0,

        /// <summary>
        /// The triplet is new, or its delay has not passed yet: the mail is to be retried later.
        /// </summary>
        MailDelayed = 1,

        /// <summary>
        /// The triplet is known and its delay has passed: the sender is accepted.
        /// </summary>
        MailBoxInGreylistingTable = 2,

        /// <summary>
        /// The triplet is new, but a sender of the same domain has delivered mail from the same
        /// IP address: the domain is accepted.
        /// </summary>
        DomainInGreylistingTable = 3,

        /// <summary>
        /// The mail is to be rejected.
        /// </summary>
        RejectMessage = 4,

        /// <summary>
        /// The mail is to be deferred.
        /// </summary>
        DeferMessage = 5,

        /// <summary>Alias of MailDelayed.</summary>
        Greylisted = MailDelayed,
        /// <summary>Alias of MailDelayed.</summary>
        GreyListed = MailDelayed,
        /// <summary>Alias of MailDelayed.</summary>
        SenderUnknown = MailDelayed,
        /// <summary>Alias of MailDelayed: the mail is greylisted.</summary>
        AddMessageIdentifierToQueue = MailDelayed,
        /// <summary>Alias of MailBoxInGreylistingTable.</summary>
        AllowSender = MailBoxInGreylistingTable,
        /// <summary>Alias of MailBoxInGreylistingTable.</summary>
        AcceptSender = MailBoxInGreylistingTable,
        /// <summary>Alias of DomainInGreylistingTable.</summary>
        AllowDomain = DomainInGreylistingTable,
        /// <summary>Alias of DomainInGreylistingTable (the domain of the sender is in the table).</summary>
        RejectDomain = DomainInGreylistingTable,
        /// <summary>Alias of NotApplicable.</summary>
        DoNotGreylist = NotApplicable,
        /// <summary>Alias of NotApplicable: the mail passes greylisting unchecked.</summary>
        MessagePassThroughGreyList = NotApplicable
    }
}
