using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Distributed.Messaging;

using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.Diagnostics;

namespace PellaLor.SMTP.Datatypes
{
    /// <summary>
    /// Flags: settings combine bitwise, for example UseExistingRoutings plus RetryOnFailure is
    /// 0x09.
    /// </summary>
    [Flags]
    public enum RoutingSettingEnum : byte
    {
        /// <summary>
        /// There is no zero member, so a value of 0 has no name.
        /// </summary>
        UseExistingRoutings = 0x01,
        DnsAutoDiscovery = 0x02,
        SaveAutoDiscovery = 0x04,
        RetryOnFailure = 0x08,
        SuppressNDRIfFailed = 0x10,
        // The names the routing manager, the mail processor, the outbound queue and the plug-in host use: discovery by DNS and saving what it found, only the routes that are set up (the recipient test of a domain), retrying a failed delivery, and a transaction that ends without error move, NDR or delay message; the plug-in host's mails may skip the SPF check or take the outbound header changes
        AutoDiscoverRoutes = DnsAutoDiscovery,
        CreateNewRoutes = SaveAutoDiscovery,
        Outbound = UseExistingRoutings,
        KeepQueueEntry = RetryOnFailure,
        SyncDontDeleteTransaction = SuppressNDRIfFailed,
        IgnoreSpfVerification = 0x20,
        ApplyOutboundHeaderModifications = 0x40
    }

    /// <summary>
    /// Not flags: exactly one of the values applies.
    /// </summary>
    public enum OutboundTransactionTypeEnum : byte
    {
        None = 0x00,
        Processed = 0x01,
        Bypassed = 0x02,
        /// <summary>
        /// A non-delivery report, of which the queue sends no report in turn.
        /// </summary>
        NDR = 0x03
    }

    /// <summary>
    /// Reference counted, so one outbound transaction can be shared and is disposed only when the
    /// last holder releases it.
    /// </summary>
    public interface IOutboundTransactionData : IExDisposable, ITransactionData, IMailTransaction, IReferenceCounter
    {
        IMailFilterResult FilterResult { get; set; }
        RoutingSettingEnum RoutingSetting { get; set; }
        OutboundTransactionTypeEnum TransactionType { get; set; }
        DateTime UtcCreateTime { get; }
        /// <summary>
        /// Separate from InboundTransactionID, which still links the message to its inbound
        /// transaction.
        /// </summary>
        Int64 OutboundTransactionID { get; }
        /// <summary>
        /// Recipients of this outbound copy; they can differ from the inbound recipient list.
        /// </summary>
        List<String> MailTo { get; }
        void SetMail(IPluginMail mail);
    }
}
