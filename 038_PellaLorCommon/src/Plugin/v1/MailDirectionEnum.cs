namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// No member is 0, so an uninitialized field of this type matches no named direction.
    /// </summary>
    public enum MailDirectionEnum : byte
    {
        Inbound = 0x01,
        Outbound = 0x02,
        /// <summary>
        /// An mail which has been intercepted by the exchange rescan service.
        /// </summary>
        ExchangeRescanServiceMail = 0x03,
        /// <summary>
        /// An mail which has been intercepted by the exchange rescan service or is being an interal email.
        /// </summary>
        InternalMail = 0x04,
        /// <summary>
        /// A special case when Outlook Client Plugin moves emails in the Exchange Folder PellaLor.
        /// These mails becomes InternalMail again when the mail is restored by the toolbar, but at restore, they isn't being processed.
        /// </summary>
        ToolbarMail = 0x05,

        /// <summary>
        /// This is a separate value, not a bit combination: 1|2|4 would be 7.
        /// </summary>
        InboundOrOutboundOrInternalMail = 0x06,

        // The same directions under the names their callers use.
        Incoming = Inbound,
        Incomming = Inbound,
        RecievedExternally = Inbound,
        Outgoing = Outbound,
        SentToExternal = Outbound,
        Internal = InternalMail,
        InternalCom = InternalMail,
        InternalOutbound = InternalMail,
        /// <summary>
        /// The third direction of the statistics (phrase 201: "Inbound, Outbound, Internal").
        /// </summary>
        Web = InternalMail,
        /// <summary>
        /// The name the enterprise administration's plug-in details give the internal direction among the supported ones.
        /// </summary>
        InternalSpam = InternalMail,
        /// <summary>
        /// The name the enterprise administration's solution web methods give the direction of statistics read for every
        /// direction at once (<see cref="InboundOrOutboundOrInternalMail"/>).
        /// </summary>
        Unassigned = InboundOrOutboundOrInternalMail,
        /// <summary>
        /// The name the Exchange site's older keep-alive handler gives the same.
        /// </summary>
        Undefined = InboundOrOutboundOrInternalMail,
        /// <summary>
        /// The name the enterprise data layer's SQL Server statistics give every direction at once.
        /// </summary>
        Both = InboundOrOutboundOrInternalMail,
        /// <summary>
        /// The names the Mail Gateway gives the direction of a domain's mail: local to the usergroup (internal),
        /// relayed for no known user (outbound), and the third of the directions its plug-ins support beside inbound
        /// and outbound, the mail both sent and received by local users (internal).
        /// </summary>
        Local = InternalMail,
        Relay = Outbound,
        Bidirectional = InternalMail,
        // the names the Exchange edition gives the directions: in, sent out, and every direction
        IN = Inbound,
        INBOUND = Inbound,
        EmailIncoming = Inbound,
        Send = Outbound,
        EmailOutgoing = Outbound,
        AllDirections = InboundOrOutboundOrInternalMail,
        // the name the enterprise administration's add policy action control gives the incoming direction (its default)
        IncomingMail = Inbound
    }
}
