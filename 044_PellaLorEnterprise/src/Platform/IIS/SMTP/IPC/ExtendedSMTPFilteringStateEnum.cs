using System;

namespace PellaLor.Enterprise.Platform.IIS.SMTP.IPC
{
    /// <summary>
    /// Flags enum held in a byte. All eight bits are used, so adding another flag would need a
    /// wider type.
    /// </summary>
    [Flags]
    public enum ExtendedSMTPFilteringStateEnum : byte
    {
        Unknown = 0,
        HoneyPot = 1,
        CatchAll = 2,
        IntelligentRouting = 4,
        GreyList = 8,
        RevokeHoneypottedEmail = 16,
        DoNotHoneypot = 32,
        SuppressNDR = 64,
        WildcardAddress = 128,
        /// <summary>
        /// No state reported yet (the report data before the event sink sets one).
        /// </summary>
        NOT_AVAILABLE = Unknown,
        // the report states the honeypot manager reads: a mail to report to the honeypot, and one whose report is withdrawn
        HoneypotResendRequest = HoneyPot,
        IsTerminate_AND_HoneypotResendRequest = HoneyPot | RevokeHoneypottedEmail,
        // the names the Mail Gateway's SMTP client handler gives the states it reports of a recipient: a honeypot,
        // a greylisted one, an honeypotted mail the engine revokes, and one not to honeypot
        SpamHoneypot = HoneyPot,
        SpamGreylisting = GreyList,
        SFEngineRejectedMail = RevokeHoneypottedEmail,
        SpamDoNotHoneypot = DoNotHoneypot,
        // and the names its inbound queue reads: a mail to report (honeypot), the mailbox validation of the intelligent
        // routing (not reported), a dictionary attack guard bounce, and a sender to greylist: a greylisted honeypot
        // recipient (the client handler's GreyList | Honeypot answers), whose mail is deferred as a whole; a guarded
        // unknown recipient alone (SpamGreylisting) is bounced with a non-delivery report and the rest delivered
        IsInbound = HoneyPot,
        IsValidationProcess = IntelligentRouting,
        IsGuardAgainstDictionaryAttacksBounce = WildcardAddress,
        ShouldBeGreylisted = GreyList | HoneyPot,
        // the names the Exchange edition's extended SMTP filtering gives the states it hands the sinks
        Disabled = Unknown,
        HoneypotEnabled = HoneyPot,
        CatchAllEnabled = CatchAll,
        IntelligentRoutingEnabled = IntelligentRouting,
        MailboxGreyListingEnabled = GreyList,
        HoneypotGreyListingEnabled = GreyList | HoneyPot,
        HoneypotDeprecateEnabled = RevokeHoneypottedEmail,
        HoneypotSuppressNDR = SuppressNDR,
        WildcardAddressEnabled = WildcardAddress,
        // the names the Exchange transport agents give them: no state, a honeypot, the routers that answer with an
        // address (catch-all, intelligent routing, wildcard address), a greylisted recipient, a suppressed NDR, and a
        // deprecated honeypot address (not reported)
        None = Unknown,
        Honeypot = HoneyPot,
        Catchall = CatchAll,
        Ndr = CatchAll,
        Spf = IntelligentRouting,
        Blacklist = WildcardAddress,
        Greylisting = GreyList,
        SuppressNdr = SuppressNDR,
        SPLReloading = RevokeHoneypottedEmail
    }
}
