namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// What applying a policy action did to the mail.
  /// </summary>
  public enum PolicyActionApplyActionResultEnum : byte
  {
    /// <summary>
    /// No action was applied (or none is known); the mail goes on.
    /// </summary>
    NothingDone = 0x00,

    /// <summary>
    /// The action was applied; the mail goes on to the next action and is delivered.
    /// </summary>
    MainActionApplied = 0x01,

    /// <summary>
    /// The action was applied and the mail is held back: the other actions of the current
    /// policy action list are not applied and the mail is not delivered.
    /// </summary>
    MainActionAppliedStopCurrentPolicyCollection = 0x02,

    /// <summary>
    /// The action deleted the mail: it is not delivered.
    /// </summary>
    DELETE_EMAIL = 0x03,

    // The names the engines use for the same results (the enterprise mail processor names the
    // held mail as MailProcessor's HOLD_EMAIL_MESSAGE: Quarantined; the SMTP edition's mail
    // processor names it IgnoreMessage).

    NoResult = NothingDone,
    Success = MainActionApplied,
    IgnoreMessage = MainActionAppliedStopCurrentPolicyCollection,
    HOLD_EMAIL_MESSAGE = MainActionAppliedStopCurrentPolicyCollection,
    Quarantined = MainActionAppliedStopCurrentPolicyCollection,
    Deleted = DELETE_EMAIL,
    DeleteMessage = DELETE_EMAIL,
    // The names the Exchange edition's rescan and toolbar give the results on a stored mail: an action applied to it
    // (moved or changed: the stored item goes), and the mail deleted
    Modify = MainActionApplied,
    Modified = MainActionApplied,
    MailDeleted = DELETE_EMAIL
  }
}
