#region Imports

using System;

#endregion

namespace PellaLor.Common.Plugin.v1.Client.Filter
{
    /// <summary>
    /// Each member is its own bit, so values combine with bitwise OR and are tested by mask.
    /// </summary>
    [Flags]
    public enum MailFilterProcessingResultTypeEnum : int
    {
        None = 0x01,
        Block = 0x02,
        Ignore = 0x04,
        Whitelist = 0x08,
        Blacklist = 0x10,
        Allow = 0x20,
        CriticalBlock = 0x40,
        Error = 0x80,

        // The names the mail filters use for the same result types.
        Accepted = Allow,
        Allowed = Allow,
        NeverBlock = Allow,
        Denied = Block,
        Rejected = Block,
        Deleted = Block,
        Email = Block,
        Disinfected = Ignore,
        NoResult = None,
        Unknown = None,
        TrustedSender = Whitelist,
        /// <summary>
        /// The filter delays mail of unknown senders (greylisting).
        /// </summary>
        Greylisting = 0x100,
        /// <summary>
        /// The name the Mail Gateway's linger filter gives <see cref="Greylisting"/>: it receives the sender and delays.
        /// </summary>
        ReceiveSender = Greylisting,
        /// <summary>
        /// Antivirus filters that apply the virus action of a filter run before them ('delegate' filters) and those that
        /// must have run on every mail ('entry' filters), as the enterprise engine's data provider plug-in information groups them: new
        /// meanings, their own bits.
        /// </summary>
        FilterReferenceProcessed = 0x200,
        EntryMustHaveFilterProcessed = 0x400
    }
}
