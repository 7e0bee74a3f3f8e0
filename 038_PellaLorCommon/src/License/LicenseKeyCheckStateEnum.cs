using System;

namespace PellaLor.Common.License
{
  /// <summary>
  /// The result of LicenseDataList.HasValidLicense for one key type, as flags: the states of all
  /// keys of the type are merged, so a list with a valid and an expired key gives
  /// ValidKey | KeyExpired. The names after the first group are the names the administration
  /// pages and services test the same flags under.
  /// </summary>
  [Flags]
  public enum LicenseKeyCheckStateEnum : byte
  {
    /// <summary>
    /// Start state of a key type before its keys are judged: no flag set.
    /// </summary>
    Invalid = 0x00,

    /// <summary>
    /// No key of the type was found.
    /// </summary>
    NoInformation = 0x01,

    /// <summary>
    /// At least one key of the type is in use and not expired.
    /// </summary>
    ValidKey = 0x02,

    /// <summary>
    /// A key of the type is expired or not yet valid.
    /// </summary>
    KeyExpired = 0x04,

    /// <summary>
    /// A key in use has passed its ValidTo and no valid key of the type was seen.
    /// </summary>
    SubscriptionExpired = 0x08,

    /// <summary>
    /// A valid key expires within seven days.
    /// </summary>
    ActiveAndSoonExpires = 0x10,

    /// <summary>
    /// More mailboxes are active than the valid keys license.
    /// </summary>
    TooManyMailboxesAdded = 0x20,

    // The same flags under the names their callers test them by.
    NotFound = NoInformation,
    Missing = NoInformation,
    HasNoValidLicenseKey = NoInformation,
    LicenseMissingOrInvalid = NoInformation,
    GreatValueNoKey = NoInformation,
    ValidLicense = ValidKey,
    HasValidLicense = ValidKey,
    InLicenseLimit = ValidKey,
    Expired = KeyExpired,
    IsExpired = KeyExpired,
    HasExpired = KeyExpired,
    NonValidKey = KeyExpired,
    InvalidLicense = KeyExpired,
    WARN_KEY_EXPIRED = KeyExpired,
    ViolatesLicenseEulaState = KeyExpired,
    HasAllExpired = SubscriptionExpired,
    ProductKeyPrematurelyExpired = SubscriptionExpired,
    AboutToExpire = ActiveAndSoonExpires,
    HasAboutToExpire = ActiveAndSoonExpires,
    RenewalTimeLeftZero = ActiveAndSoonExpires,
    MissingLicenseCount = TooManyMailboxesAdded,
    // What the SMTP edition's filter list marks a filter licensed by a trial key with; the check reports no
    // trial state, so no filter is marked.
    TrialValid = 0x40
  }
}
