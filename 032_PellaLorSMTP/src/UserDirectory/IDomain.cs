using System;
using System.Collections;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.SMTP.UserDirectory
{
    /// <summary>
    /// What to do with mail for a recipient that no mailbox matches.
    /// </summary>
    public enum DomainTypeEnum : byte
    {
        PassThrough = 0x00,
        /// <summary>
        /// Uses CatchAllMailboxID as the target.
        /// </summary>
        UseCatchAllMailbox = 0x01,
        RejectUnknownRecipients = 0x02,
        /// <summary>
        /// Goes with AutoDetectMailboxesExpirationDateTime.
        /// </summary>
        AutoDetectMailboxes = 0x03,
        // The name the hosted trial gives its domains: their mailboxes are detected until the trial's date
        TrialSolution = AutoDetectMailboxes,
        // The name the mail processor's recipient test gives a domain whose recipients pass through when the domain has a route
        KnownMailboxes = PassThrough,
        // The names the administration site gives the types: its domain dialog's choices, and its domain grid's
        // older names, each shown with the text of the type it stands for (pass through, reject unknown, catch-all
        // mailbox, auto-detect mailboxes)
        UseCatchAll = UseCatchAllMailbox,
        RejectAllUnknown = RejectUnknownRecipients,
        BiDirectional = PassThrough,
        Out = RejectUnknownRecipients,
        In = UseCatchAllMailbox,
        Communigate = AutoDetectMailboxes
    }

    /// <summary>
    /// A mail domain that belongs to one user group.
    /// </summary>
    public interface IDomain : PellaLor.Common.IO.Serialization.IFastSerializableObject
    {
        #region Public Properties
        //---PROPERTIES---
        DomainTypeEnum DomainType { get; set; }
        /// <summary>
        /// Used when DomainType is UseCatchAllMailbox.
        /// </summary>
        Guid CatchAllMailboxID { get; set; }
        String DomainName { get; set; }
        Guid UsergroupID { get; }
        Guid UniqueID { get; }
        /// <summary>
        /// Used with the AutoDetectMailboxes type.
        /// </summary>
        DateTime AutoDetectMailboxesExpirationDateTime { get; set; }

        void SaveToStore();
        void DeleteFromStore();
        #endregion Public Properties
    }

    /// <summary>
    /// Look-up of domains by name, optionally by wildcard, or by unique ID.
    /// </summary>
    public interface IDomainDirectory : PellaLor.Common.IO.Serialization.IFastSerializableObject, IEnumerable<IDomain>
    {
        #region Public Properties
        //---METHODS---
        Boolean DomainExists(String name);
        /// <summary>
        /// wildcardMatch lets the name match a wildcard domain entry.
        /// </summary>
        Boolean DomainExists(String name, Boolean wildcardMatch);
        IDomain GetDomain(String name);
        IDomain GetDomain(String name, Boolean wildcardMatch);
        IDomain GetDomain(Guid uniqueID);
        /// <summary>
        /// Returns all domains of one user group.
        /// </summary>
        List<IDomain> GetDomainsByUsergroup(Guid usergroupID);
        #endregion Public Properties
    }
}
