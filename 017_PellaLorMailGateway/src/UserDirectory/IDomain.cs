namespace PellaLor.MailGateway.UserDirectory
{
    using System;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.IO.Serialization.JSON;

    /// <summary>
    /// Explicit values; keep them stable wherever they are saved as numbers.
    /// </summary>
    public enum DomainTypeEnum
    {
        PassThrough = 0,
        UseCatchAllMailbox = 1,
        RejectUnknownRecipients = 2,
        AutoDetectMailboxes = 3,
        /// <summary>
        /// The type a domain's JSON record without DomainType loads as; none of the types above
        /// applies, so its unknown recipients get the unknown-recipient answer.
        /// </summary>
        DiscardTemporarily = 4,
        /// <summary>
        /// The names the domain pages of the web administration give UseCatchAllMailbox and PassThrough.
        /// </summary>
        CatchAll = UseCatchAllMailbox,
        PassThroughAll = PassThrough,
    }

    public interface IDomain :
        IDatatype
    {
        DomainTypeEnum DomainType { get; set; }

        /// <summary>
        /// Mailbox that receives mail for unknown recipients when DomainType is UseCatchAllMailbox.
        /// </summary>
        Guid CatchAllMailboxID { get; set; }

        string DomainName { get; set; }

        /// <summary>
        /// Read-only in this contract: owner group and identity cannot be reassigned through it.
        /// </summary>
        Guid UsergroupID { get; }

        Guid UniqueID { get; }

        /// <summary>
        /// Deadline for the AutoDetectMailboxes mode.
        /// </summary>
        DateTime AutoDetectMailboxesExpirationDateTime { get; set; }

        bool HoneypotEnabled { get; set; }

        bool GuardAgainstDictionaryAttacks { get; set; }

        bool GreylistingEnabled { get; set; }

        /// <summary> Saves the current object to the store. </summary> 
        void SaveToStore();

        /// <summary>
        /// Pairs with SaveToStore; changes made through setters are stored only when SaveToStore is
        /// called.
        /// </summary>
        void DeleteFromStore();

        JsonAttributeSerializer[] GetJsonAttributeSerializers(JsonWriter writer);
    }
}
