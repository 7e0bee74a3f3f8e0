/*
 * Holds license records in a serializable list and answers questions across all of them.
 * HasValidLicense folds every product key, optionally limited to one user group, into a
 * per-key-type table of state flags and summed mailbox counts, then reads out the requested type.
 * IsCandidateForMailboxCountUpgrade walks the same keys to total mailbox allowances and decides
 * whether enough paid keys exist to suggest an upgrade. The two lookups return the first record
 * whose user group or customer ID matches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using System.Xml.Serialization;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.License
{
  [Serializable]
  public class LicenseDataList : FastSerializableList<LicenseData>
  {
    /// <summary>
    /// Default minimum number of qualifying keys before IsCandidateForMailboxCountUpgrade returns
    /// true.
    /// </summary>
    public const int DEFAULT_MINIMUM_LICENSE_COUNT_REQUIRED_BEFORE_SUGGEST_UPGRADE = 2;

    public LicenseDataList()
    {
    }

    protected LicenseDataList(SerializationInfo info, StreamingContext context) : base(info, context) {}

    /// <summary>
    /// Passes zero active mailboxes, so TooManyMailboxesAdded is never set, and Guid.Empty, so keys
    /// from every user group count.
    /// </summary>
    public void HasValidLicense(LicenseKeyTypeEnum keyType, out LicenseKeyCheckStateEnum state,
                                out uint licensedMailboxCount)
    {
      HasValidLicense(keyType, 0, out state, out licensedMailboxCount, Guid.Empty);
    }

    /// <summary>
    /// The outputs stay NoInformation and 0 when no key maps to the requested type. Guid.Empty for
    /// usergroupID includes every record.
    /// </summary>
    public void HasValidLicense(LicenseKeyTypeEnum keyType, uint activeMailboxCount,
                                out LicenseKeyCheckStateEnum state,
                                out uint licensedMailboxCount, Guid usergroupID)
    {
      state = LicenseKeyCheckStateEnum.NoInformation;
      licensedMailboxCount = 0;

      // Keyed by type with the trial bit cleared, so trial and paid keys of one base type share an
      // entry. Each new entry starts as Invalid, and flags are only OR-ed in.
      var states = new Dictionary<LicenseKeyTypeEnum, Pair<LicenseKeyCheckStateEnum, uint>>();

      var now = DateTime.UtcNow;
      foreach (var licenseData in this)
      {
        foreach (var productKey in licenseData.ProductKeys)
        {
          if (usergroupID == Guid.Empty || licenseData.ExtendedProperties.UsergroupID == usergroupID)
          {
            var key = productKey.KeyType;

            // If checking for a base license type, check for the trial version as well.
            if ((key & LicenseKeyTypeEnum.TRIAL) == LicenseKeyTypeEnum.TRIAL)
            {
              // Subtracting clears the bit, because it is known to be set here.
              key -= LicenseKeyTypeEnum.TRIAL;
            }

            if (!states.ContainsKey(key))
            {
              states.Add(key, new Pair<LicenseKeyCheckStateEnum, uint>(LicenseKeyCheckStateEnum.Invalid));
            }

            // A key that has not started yet adds KeyExpired to this table, not a reserved state,
            // and contributes no mailboxes.
            if (productKey.ValidFrom > now)
            {
              states[key].First |= LicenseKeyCheckStateEnum.KeyExpired;
            }
            else if (productKey.InUse)
            {
              if (productKey.ValidTo < now)
              {
                //if active (in use) and keyvalidto < now, the subscription has expired
                if ((states[key].First & LicenseKeyCheckStateEnum.ValidKey) != LicenseKeyCheckStateEnum.ValidKey)
                {
                  states[key].First |= LicenseKeyCheckStateEnum.SubscriptionExpired;
                }
              }
              else if (productKey.ValidTo.AddDays(-7) < now)
              {
                //active keys, 7 days before expiry time
                states[key].First |= LicenseKeyCheckStateEnum.ActiveAndSoonExpires;
                // A soon-expiring key still counts as valid and adds its mailboxes.
                states[key].First |= LicenseKeyCheckStateEnum.ValidKey;
                states[key].Second += productKey.Mailboxes;
              }
              else
              {
                states[key].First |= LicenseKeyCheckStateEnum.ValidKey;
                states[key].Second += productKey.Mailboxes;
              }
            }
            else
            {
              // Any key whose Status is not InUse adds KeyExpired but no mailboxes.
              states[key].First |= LicenseKeyCheckStateEnum.KeyExpired;
            }
          }
        }
      }

      Pair<LicenseKeyCheckStateEnum, uint> keyState;
      // The lookup is by exact type. Entries are stored without the trial bit, so a keyType that
      // includes TRIAL finds nothing.
      if (states.TryGetValue(keyType, out keyState))
      {
        state = keyState.First;
        // Remove the subscription expired state if the user already has
        // been confirmed to have an active license
        if ((state & LicenseKeyCheckStateEnum.SubscriptionExpired)
            == LicenseKeyCheckStateEnum.SubscriptionExpired)
        {
          if (((state & LicenseKeyCheckStateEnum.TooManyMailboxesAdded) == LicenseKeyCheckStateEnum.TooManyMailboxesAdded)
              || ((state & LicenseKeyCheckStateEnum.ValidKey) == LicenseKeyCheckStateEnum.ValidKey))
          {
            state -= LicenseKeyCheckStateEnum.SubscriptionExpired;
          }
        }

        // Also check the number of active mailboxes
        if (keyState.Second < activeMailboxCount)
        {
          // For example, 50 licensed mailboxes against 60 active ones adds this flag; the state
          // can then hold ValidKey and TooManyMailboxesAdded together.
          state |= LicenseKeyCheckStateEnum.TooManyMailboxesAdded;
        }

        licensedMailboxCount = keyState.Second;
      }
    }

    /// <summary>
    /// Returns the first record whose user group matches, or null. Guid.Empty is matched literally
    /// here, not as a wildcard.
    /// </summary>
    public LicenseData GetLicenseDataByUsergroupID(Guid usergroupID)
    {
      foreach (var data in this)
      {
        if (data.ExtendedProperties.UsergroupID == usergroupID)
        {
          return data;
        }
      }
      return null;
    }

    /// <summary>
    /// String equality is ordinal and exact, and a null customerID matches a record whose
    /// CustomerID is null. Returns null when nothing matches.
    /// </summary>
    public LicenseData GetLicenseDataByCustomerID(string customerID)
    {
      foreach (var data in this)
      {
        if (data.ExtendedProperties.CustomerID == customerID)
        {
          return data;
        }
      }
      return null;
    }

    public bool IsCandidateForMailboxCountUpgrade(LicenseKeyTypeEnum keyType, Guid usergroupID,
                                                  out uint currentLicensedMailboxCount,
                                                  out uint suggestedUpgradeMailboxCount,
                                                  out uint minUpgradeMailboxCount,
                                                  out uint maxUpgradeMailboxCount)
    {
      return IsCandidateForMailboxCountUpgrade(keyType, usergroupID,
                                               DEFAULT_MINIMUM_LICENSE_COUNT_REQUIRED_BEFORE_SUGGEST_UPGRADE,
                                               out currentLicensedMailboxCount, out suggestedUpgradeMailboxCount,
                                               out minUpgradeMailboxCount, out maxUpgradeMailboxCount);
    }

    /// <summary>
    /// Counts keys that are not trial, not expired, and whose type contains every bit of keyType.
    /// The max output is the sum of their mailboxes, the min output is the smallest single
    /// allowance (uint.MaxValue when none qualify), and the suggestion starts as the sum. Example:
    /// an in-use key for 10 mailboxes ending in 20 days plus a reserved key for 25 gives keyCount
    /// 2, min 10, max 35 and current 10. The latest in-use end falls within 31 days, so the
    /// suggestion becomes 10, and the default minimum of 2 returns true.
    /// </summary>
    public bool IsCandidateForMailboxCountUpgrade(LicenseKeyTypeEnum keyType, Guid usergroupID,
                                                  int minimumNumberOfLicensesRequired,
                                                  out uint currentLicensedMailboxCount,
                                                  out uint suggestedUpgradeMailboxCount,
                                                  out uint minUpgradeMailboxCount,
                                                  out uint maxUpgradeMailboxCount)
    {
      minUpgradeMailboxCount = uint.MaxValue;
      maxUpgradeMailboxCount = 0U;

      currentLicensedMailboxCount = 0U;
      suggestedUpgradeMailboxCount = 0U;

      // Ends up holding the latest ValidTo among qualifying in-use keys; MinValue means none was
      // in use.
      var minExpiryTime = DateTime.MinValue;
      var keyCount = 0U;

      foreach (var licenseData in this)
      {
        foreach (var productKey in licenseData.ProductKeys)
        {
          if (usergroupID == Guid.Empty || licenseData.ExtendedProperties.UsergroupID == usergroupID)
          {
            var key = productKey.KeyType;

            // Don't count trial keys as being eligible for a possible upgrade
            if ((key & LicenseKeyTypeEnum.TRIAL) != LicenseKeyTypeEnum.TRIAL && !productKey.IsExpired && (key & keyType) == keyType)
            {
              keyCount++;

              minUpgradeMailboxCount = Math.Min(minUpgradeMailboxCount, productKey.Mailboxes);
              suggestedUpgradeMailboxCount += productKey.Mailboxes;
              maxUpgradeMailboxCount = suggestedUpgradeMailboxCount;

              //determine how many mailboxes are licensed for current (most recent) subscription
              if (productKey.InUse)
              {
                currentLicensedMailboxCount += productKey.Mailboxes;
                if (productKey.ValidTo > minExpiryTime)
                {
                  minExpiryTime = productKey.ValidTo;
                }
              }
            }
          }
        }
      }

      // Skipped when no qualifying key is in use, which leaves the suggestion at the full sum.
      if (minExpiryTime != DateTime.MinValue)
      {
        if (minExpiryTime < DateTime.UtcNow.AddDays(31))
        {
          //current license expiry is within 1 month to ensure it's not the first purchase for the customer
          suggestedUpgradeMailboxCount = currentLicensedMailboxCount;
        }
      }

      // The uint count is compared with an int minimum, so a minimum of 0 or less always returns
      // true.
      return keyCount >= minimumNumberOfLicensesRequired;
    }
  }
}
