namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// The set of policy actions of a policy an action belongs to: the actions applied to accepted
  /// mail, to blocked mail, to mail that is only classified, or to mail for which blocking is
  /// recommended.
  /// </summary>
  public enum PolicyActionTypeEnum : byte
  {
    /// <summary>
    /// Actions applied to mail the filters accepted.
    /// </summary>
    Accept = 0x00,

    /// <summary>
    /// Actions applied to mail the filters blocked.
    /// </summary>
    Block = 0x01,

    /// <summary>
    /// Actions that only classify the mail (e.g. a header), whatever the verdict.
    /// </summary>
    Classify = 0x02,

    /// <summary>
    /// Actions applied to mail the filters recommend to block.
    /// </summary>
    Recommend = 0x03,

    // The names the engines use for the same sets.

    Ham = Accept,
    AcceptAction = Accept,
    INCOMING_MAIL_SPAM = Accept,
    ProcessedOrBypassedAction = Accept,

    Spam = Block,
    BlockAction = Block,
    OUTGOING_MAIL_SPAM = Block,

    // The name the enterprise administration's legacy range dialog gives the block actions, whose advanced ranges it creates.
    AdvancedBlockList = Block,

    // The names the SMTP edition's site gives the sets: its policies page's accept and block tabs, the spam
    // level ranges of the advanced block actions (whose dialog offers the filters that blocked the mail), and the
    // range repeater's default (Approval, the advanced block ranges it shows) and the set whose ranges it describes
    // by a filter that accepted the mail (Denial).
    Forwarding = Accept,
    Blocking = Block,
    SpamLevel = Block,
    Approval = Block,
    Denial = Accept,
    // the names the Exchange edition gives the actions on filtered (accepted) mails, and the set of its move-to-folder
    // action, which moves the mails the policy's filters blocked (its upgrade keeps a block action whose provider supports Block)
    Filter = Accept,
    FilterAllPolicy = Block,
    // the name the enterprise administration's legacy range dialog gives the set whose ranges apply to mail a chosen filter blocked (its default)
    ListPolicy = Block,
    // the names the enterprise administration's advanced action repeater gives the sets whose ranges apply when a filter accepted the mail (Inbound)
    // or blocked it (Outbound, its default), and the add action control's default set
    Inbound = Accept,
    Outbound = Block,
    IncomingMessageHandler = Accept
  }
}
