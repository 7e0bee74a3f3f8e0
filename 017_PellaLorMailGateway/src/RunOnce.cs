/*
 * Applies numbered one-time upgrade steps to the gateway's stored configuration, policies,
 * usergroups, users, domains, routing and license data. Execute, an override of the enterprise
 * base class, maps a step number to one of RunOnce_0 through RunOnce_29, and GetDataProvider gives
 * the base class the gateway's data manager. Several steps act only when a marker value exists
 * under the Installation registry key, and most of those delete the marker, so they do nothing on
 * later runs. The steps share no fields of their own. They work through process-wide singletons
 * such as the policy manager, the usergroup, user and domain directories and the data manager.
 * Each step writes an activity-log entry when it starts and when it ends.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;

using PellaLor.Common.License;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Policy;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory.LDAP;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.ActiveDirectory;

using PellaLor.Common.Plugin.v1.UserDirectory;

using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway
{
  /// <summary>
  /// Responsible to update db from major version update
  /// </summary>
  public sealed class RunOnce : PellaLor.Enterprise.EnterpriseRunOnce
  {
    /// <summary>
    /// Holds the single shared instance, which the static constructor creates. The constructor is
    /// private, so Current always returns this same object.
    /// </summary>
    private static readonly PellaLor.Common.IRunOnce _instance;
    private
      RunOnce
      ()
    {
    }
    /// <summary>
    /// The runtime runs a static constructor once, before the type is first used, so the instance
    /// is created exactly once without any explicit locking.
    /// </summary>
    static
      RunOnce
      ()
    {
      // This is the only place an instance is created, because the private constructor blocks
      // creation from outside the class.
      _instance = new
        RunOnce
        ();
    }
    /// <summary>
    /// Exposes the instance only as the common run-once interface, so callers reach Execute through
    /// that contract and never the private step methods.
    /// </summary>
    public static
      PellaLor.Common.IRunOnce
      Current
    {
      get
      {
        return _instance;
      }
    }
    /// <summary>
    /// Supplies the gateway's data manager singleton as the data provider for the run-once
    /// machinery.
    /// </summary>
    protected override
      PellaLor.Common.Data.IDataProvider
      GetDataProvider
      ()
    {
      // Returns the data manager's Current instance, which is the same object that steps 1, 6, 7
      // and 26 to 29 call directly.
      return PellaLor.MailGateway.Data.MailGatewayDataManager.Current;
    }
    /// <summary>
    /// Runs the step method that matches the number. Numbers 0 to 29 run their method and return
    /// true, even when the step finds no marker or only logs. Any other number, for example 30 or
    /// -1, runs nothing and returns false. Steps that have no try/catch of their own (for example 0
    /// to 8, 10, 13, 15, 23 and 24) let their exceptions escape from this method.
    /// </summary>
    protected override
      bool
      Execute
      (
      int
      iRunOnceVersion
      )
    {
      // Starts as true and only the default branch clears it. The result therefore tells whether
      // the number was known, not whether the step's work succeeded.
      bool
      bActionResult =
      true;
      switch
      (
      iRunOnceVersion
      )
      {
        case
        0:
        {
          RunOnce_0
          ();
          break;
        }
        case
        1:
        {
          RunOnce_1
          ();
          break;
        }
        case
        2:
        {
          RunOnce_2
          ();
          break;
        }
        case
        3:
        {
          RunOnce_3
          ();
          break;
        }
        case
        4:
        {
          RunOnce_4
          ();
          break;
        }
        case
        5:
        {
          RunOnce_5
          ();
          break;
        }
        case
        6:
        {
          RunOnce_6
          ();
          break;
        }
        case
        7:
        {
          RunOnce_7
          ();
          break;
        }
        case
        8:
        {
          RunOnce_8
          ();
          break;
        }
        case
        9:
        {
          RunOnce_9
          ();
          break;
        }
        case
        10:
        {
          RunOnce_10
          ();
          break;
        }
        case
        11:
        {
          RunOnce_11
          ();
          break;
        }
        case
        12:
        {
          RunOnce_12
          ();
          break;
        }
        case
        13:
        {
          RunOnce_13
          ();
          break;
        }
        case
        14:
        {
          RunOnce_14
          ();
          break;
        }
        case
        15:
        {
          RunOnce_15
          ();
          break;
        }
        case
        16:
        {
          RunOnce_16
          ();
          break;
        }
        case
        17:
        {
          RunOnce_17
          ();
          break;
        }
        case
        18:
        {
          RunOnce_18
          ();
          break;
        }
        case
        19:
        {
          RunOnce_19
          ();
          break;
        }
        case
        20:
        {
          RunOnce_20
          ();
          break;
        }
        case
        21:
        {
          RunOnce_21
          ();
          break;
        }
        case
        22:
        {
          RunOnce_22
          ();
          break;
        }
        case
        23:
        {
          RunOnce_23
          ();
          break;
        }
        case
        24:
        {
          RunOnce_24
          ();
          break;
        }
        case
        25:
        {
          RunOnce_25
          ();
          break;
        }
        case
        26:
        {
          RunOnce_26
          ();
          break;
        }
        case
        27:
        {
          RunOnce_27
          ();
          break;
        }
        case
        28:
        {
          RunOnce_28
          ();
          break;
        }
        case
        29:
        {
          RunOnce_29
          ();
          break;
        }
        // An unknown step number ends up here: nothing runs and the caller gets false.
        default:
        {
          bActionResult = false;
          break;
        }
      }
      return bActionResult;
    }
    // Repair https path
    private static
      void
      RunOnce_0
      ()
    {
      // Logs the start, then runs the enterprise layer's own step 0 before the usergroup addresses
      // are changed, so that shared step always happens first.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 0 Initialized");
      PellaLor.Enterprise.EnterpriseRunOnce.Enterprise_RunOnce_0();
      foreach
        (
        PellaLor.Common.UserDirectory.IUsergroup
        usergroup
        in
        PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
          .Current.Usergroups
        )
      {
        if
          (
          PellaLor.Common.Functions.StringStartsWith(usergroup.AdministrationModuleAddress, "https", true)
          )
          usergroup.AdministrationModuleAddress = "HTTP" + usergroup.AdministrationModuleAddress.Substring(5);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 0 Ended");
    }
    // Update usergroup domains, get rid of hardcoded strings
    private static
      void
      RunOnce_1
      ()
    {
      // Logs the start of the step. The usergroup list is resolved once below and reused, because
      // both the loop and the login-type choice depend on its Count.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 1 Initialized");
      PellaLor.Common.UserDirectory.IUsergroupList
      list =
      PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
        .Current.Usergroups;
      foreach
        (
        PellaLor.Common.UserDirectory.IUsergroup
        usergroup
        in
        list
        )
      {
        // Each usergroup gets its own new one-entry wildcard list holding only '*', which replaces
        // any top domains it had before. Creating a new list per group keeps groups from sharing
        // one list object.
        PellaLor.Common.Datatypes.WildcardList
        liTopDomains =
        new
          PellaLor.Common.Datatypes.WildcardList
          (1);
        liTopDomains.Add("*");
        usergroup.TopDomains = liTopDomains;
        // The default usergroup takes the configured company name only when there are exactly two
        // usergroups and it still has the literal name 'Default usergroup'. A default group that
        // was renamed earlier, or a setup with a different group count, keeps its name.
        if
          (
          usergroup.UsergroupID
          ==
          PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID
          &&
          list.Count
          ==
          2
          &&
          usergroup.Name
          ==
          "Default usergroup"
          )
          usergroup.Name = PellaLor.Common.Configuration.CompanyName;
      }
      // Exactly two usergroups selects single-tenant login. Any other count, for example one or
      // five, selects multi-tenant. The same two-group count also gates the rename inside the
      // loop.
      MailGatewayConfiguration.LoginType
      =
      list.Count
      ==
      2
      ?
      PellaLor.Enterprise.UserDirectory.EnterpriseLoginTypeEnum.SingleTenant
      :
      PellaLor.Enterprise.UserDirectory.EnterpriseLoginTypeEnum.MultiTenant;
      PellaLor.Common.IO.Serialization.FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new
        PellaLor.Common.IO.Serialization.VersionDeserializationBinderInformation("PellaLor.Common.License.LicenseManagement+LicenseDataList",
        "PellaLor.Common.License.LicenseDataList",
        "^(PellaLor.Common, Version=[0-9.]+)",
        "PellaLor.Common, Version="
        +
        typeof
        (
        PellaLor.Common.License.LicenseData
        ).Assembly.GetName().Version.ToString
        (
        4
        )
        ));
      // The same kind of mapping for the license data type itself. All four mappings are added
      // before the license list is read further down, so the binder already has them when that
      // stored value is deserialized.
      PellaLor.Common.IO.Serialization.FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new
        PellaLor.Common.IO.Serialization.VersionDeserializationBinderInformation("PellaLor.Common.License.LicenseManagement+LicenseData",
        "PellaLor.Common.License.LicenseData",
        "^(PellaLor.Common, Version=[0-9.]+)",
        "PellaLor.Common, Version="
        +
        typeof
        (
        PellaLor.Common.License.LicenseData
        ).Assembly.GetName().Version.ToString
        (
        4
        )
        ));
      // Covers the product key type nested inside the license data, so that nested type name is
      // also mapped when license objects are read.
      PellaLor.Common.IO.Serialization.FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new
        PellaLor.Common.IO.Serialization.VersionDeserializationBinderInformation("PellaLor.Common.License.LicenseManagement+LicenseData+ProductKeyData",
        "PellaLor.Common.License.LicenseData+ProductKeyData",
        "^(PellaLor.Common, Version=[0-9.]+)",
        "PellaLor.Common, Version="
        +
        typeof
        (
        PellaLor.Common.License.LicenseData
        ).Assembly.GetName().Version.ToString
        (
        4
        )
        ));
      // Maps the older SMTP license data type to its new name. Here the regex matches a different
      // assembly short name. The version is taken from the assembly that contains the gateway
      // license data type.
      PellaLor.Common.IO.Serialization.FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new
        PellaLor.Common.IO.Serialization.VersionDeserializationBinderInformation("PellaLor.SMTP.License.SMTPLicenseManagement+SMTPLicenseData",
        "PellaLor.SMTP.License.SMTPLicenseData",
        "^(SFSMTP, Version=[0-9.]+)",
        "SFSMTP, Version="
        +
        typeof
        (
        PellaLor.MailGateway.License.MailGatewayLicenseData
        ).Assembly.GetName().Version.ToString
        (
        4
        )
        ));
      // Reads the stored license list. The 'as' cast yields null when the value is absent or of
      // another type, and in that case nothing is written back.
      PellaLor.Common.License.LicenseDataList
      licenses =
      MailGatewayDataManager.Current.GetConfigurationValue("License",
      "Data")
      as
      PellaLor.Common.License.LicenseDataList;
      if
        (
        licenses
        !=
        null
        )
      {
        // Writes the same list back under the same section and key, so it is serialized again from
        // objects of the current types.
        MailGatewayDataManager.Current.SetConfigurationValue("License",
        "Data",
        licenses);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 1 Ended");
    }
    /// <summary>
    /// Set buffer pool segment entries by segment size
    /// </summary>
    private static
      void
      RunOnce_2
      ()
    {
      // Logs the start. The segment table is changed only when the configuration file exists;
      // otherwise the step only logs.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 2 Initialized");
      // Builds the file path from the configured folder and the file name in the
      // 'ConfigurationFile' app setting.
      string
      strConfigurationFileName
      =
      Path.Combine(PellaLor.Common.Configuration.ConfigurationPath,
      PellaLor.Common.Configuration.AppSettings["ConfigurationFile"]);
      if
        (
        FileHelper.FileExists(strConfigurationFileName)
        )
      {
        using
          (
          PellaLor.Common.Data.ConfigurationFileManager
          cFile
          =
          new
            PellaLor.Common.Data.ConfigurationFileManager
            (
            strConfigurationFileName
            )
          )
        {
          // Uses the first 'BufferPool' section, so at least one must exist. Every 'Segment' child
          // in it is visited, and the using block disposes the file manager when the loop ends.
          foreach
            (
            PellaLor.Common.Data.ConfigurationFileManager.ConfigurationFileSection
            bufferPoolSegments
            in
            cFile.GetSection
            (
            "BufferPool"
            )
            [
            0
            ].GetSection
            (
            "Segment"
            )
            )
          {
            // A segment with no 'Size' value reads as int.MinValue. That matches no case below, so
            // the segment is left alone.
            int
            iSize
            =
            bufferPoolSegments.GetInt32("Size",
            int.MinValue);
            // Sets the entry count from the segment size: 4096 gets 256 entries, 8192, 16384 and
            // 32768 get 64, and 65536 gets 32. Any other size, for example 2048, keeps its current
            // 'Entries' value. As a worked figure, the 4096 case gives 256 × 4096 = 1,048,576
            // bytes of pool for that segment size.
            switch
            (
            iSize
            )
            {
              case
              4096:
              {
                bufferPoolSegments.SetValue("Entries",
                256);
                break;
              }
              case
              8192:
              {
                bufferPoolSegments.SetValue("Entries",
                64);
                break;
              }
              case
              16384:
              {
                bufferPoolSegments.SetValue("Entries",
                64);
                break;
              }
              case
              32768:
              {
                bufferPoolSegments.SetValue("Entries",
                64);
                break;
              }
              case
              65536:
              {
                bufferPoolSegments.SetValue("Entries",
                32);
                break;
              }
            }
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 2 Ended");
    }
    //Remove all domains that belong to no existing usergroup.
    private static
      void
      RunOnce_3
      ()
    {
      // Logs the start, then removes domains whose owning usergroup no longer exists.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 3 Initialized");
      // Collects the ID of every existing usergroup first, so each domain can be checked against a
      // fixed list.
      List<System.Guid>
      enterpriseUsergroups
      =
      new
        List<System.Guid>();
      foreach
        (
        PellaLor.Common.UserDirectory.IUsergroup
        usergroup
        in
        ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
          .Current.Usergroups
        )
      {
        enterpriseUsergroups.Add(usergroup.UsergroupID);
      }
      {
        // Domains to delete are gathered in a separate list and removed only after the loop. This
        // way the domain directory is not changed while it is being enumerated.
        List<IDomain>
        domainsToBeDeleted
        =
        new
          List<IDomain>();
        foreach
          (
          IDomain
          domain
          in
          ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true)
            .Current
          )
        {
          // A domain whose usergroup ID is not in the collected list is marked for deletion.
          // Contains is a linear search, so the work grows with the number of usergroups times the
          // number of domains.
          if
            (
            !
            enterpriseUsergroups.Contains(domain.UsergroupID)
            )
          {
            domainsToBeDeleted.Add(domain);
          }
        }
        // Resolves the directory again for each deletion and casts it to DomainDirectory to reach
        // DeleteDomain.
        foreach
          (
          IDomain
          domain
          in
          domainsToBeDeleted
          )
        {
          (
            ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true)
              .Current
            as
            DomainDirectory
            ).DeleteDomain(domain);
        }
        // The end entry sits inside the inner block, but every path that does not throw still
        // reaches it.
        if
          (
          PellaLor.Common.Diagnostics.ActivityLog.Enabled
          )
          PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 3 Ended");
      }
    }
    /// <summary>
    /// Adds the IP filter to the policies. This Filter will place the users in the "Reauthenticate" state
    /// </summary>
    private static
      void
      RunOnce_4
      ()
    {
      // Logs the start, then adds a filter to every inbound filter list that lacks it and marks
      // the affected users.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 4 Initialized");
      // Identifier of the filter module this step adds. Steps 15, 23 and 24 use the same value.
      System.Guid ipFilterGuid =
      new
      System.Guid("{A2239AA9-A649-482f-BA0D-E982C02B606F}");
      PellaLor.Common.Policy.PolicyManager
      polMan =
      PellaLor.Common.Policy.PolicyManager.Current;
      PellaLor.Common.Policy.Settings.PolicySettingsListEx
      policyList =
      polMan.GetPolicyList();
      List<System.Guid>
      reAuthGUIDs =
      new
      List<System.Guid>();
      foreach
        (
        PellaLor.Common.Policy.Settings.PolicySettings
        currentEnt
        in
        policyList.Policies
        )
      {
        // Policies that appear in the settings list but that GetPolicy does not return are
        // skipped.
        PellaLor.Common.Policy.IPolicy
        pol =
        polMan.GetPolicy(currentEnt.PolicyGuid);
        if
          (
          pol
          !=
          null
          )
        {
          // The flag starts as true and is cleared when the filter is already in the inbound list.
          // If it is still true after the loop, the filter must be added.
          bool
          found =
          true;
          foreach
            (
            PellaLor.Common.Plugin.v1.Client.Filter.IMailFilter
            mf
            in
            pol.GetFilters(MailDirectionEnum.Inbound)
            )
          {
            System.Guid
            ivfguid =
            mf.ModuleGUID;
            if
              (
              ivfguid.Equals(ipFilterGuid)
              )
            {
              found =
              false;
              break;
            }
          }
          // Adds the filter to the inbound list and records the policy, so only users of policies
          // that actually changed are touched below.
          if
            (
            found
            )
          {
            (
            pol
            as
            PellaLor.Common.Policy.Policy
            ).AddMailFilter(ipFilterGuid,
            MailDirectionEnum.Inbound);
            reAuthGUIDs.Add(pol.PolicyGUID);
          }
        }
      }
      {
        {
          // The user directory is loaded only when at least one policy changed. Otherwise no user
          // list is read or written.
          if
            (
            reAuthGUIDs.Count
            !=
            0
            )
          {
            IMailGatewayUserDirectory<IMailGatewayUser>
            manager =
            ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
            PluginUserList
            users =
            manager.AllUsers;
            if
              (
              users.Count
              !=
              0
              )
            {
              foreach
                (
                IMailGatewayUser
                usr
                in
                users
                )
              {
                foreach
                  (
                  System.Guid
                  polGuid
                  in
                  reAuthGUIDs
                  )
                {
                  // A user is marked for reauthentication when it belongs to a changed policy and
                  // already has the MayHaveNewBlockListEntries bit set. The masked comparison
                  // tests that single bit. OR-ing in ReAuthenticate keeps every other bit, so a
                  // state holding only MayHaveNewBlockListEntries ends up with both flags.
                  if
                    (
                    usr.PolicyGUID.Equals
                    (
                    polGuid
                    )
                    &&
                    (
                    usr.UserState
                    &
                    PellaLor.Common.UserDirectory.UserStateEnum.MayHaveNewBlockListEntries
                    )
                    ==
                    PellaLor.Common.UserDirectory.UserStateEnum.MayHaveNewBlockListEntries
                    )
                  {
                    usr.UserState
                    |=
                    PellaLor.Common.UserDirectory.UserStateEnum.ReAuthenticate;
                  }
                }
              }
              // The whole list is written back once, after all users are processed, whether or not
              // any state changed. An empty user list is never written.
              manager.SetUserList(users);
            }
          }
          if
            (
            PellaLor.Common.Diagnostics.ActivityLog.Enabled
            )
            PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 4 Ended");
        }
      }
    }
    //Update LicenseKeyType to file based machineid
    private static
      void
      RunOnce_5
      ()
    {
      // Logs the start, then sets the remembered machine ID for both license key types, and the
      // last login user ID, to empty strings.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 5 Initialized");
      PellaLor.Common.Configuration.SetLastMachineID
      (
      PellaLor.MailGateway.License.MailGatewayLicenseKeyTypeEnum.SMTPGatewayServer.ToString(),
      string.Empty
      );
      PellaLor.Common.Configuration.SetLastMachineID
      (
      PellaLor.MailGateway.License.MailGatewayLicenseKeyTypeEnum.VIRUSfighterServer.ToString(),
      string.Empty
      );
      PellaLor.Common.Configuration.LastLoginUserID
      =
      string.Empty;
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 5 Ended");
    }
    // Unify timezone of all usergroups
    private static
      void
      RunOnce_6
      ()
    {
      // Logs the start. This step gives all usergroups one time zone and then copies the last news
      // date into the notification manager section.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 6 Initialized");
      // Reads the current time zone once. Every usergroup gets its time zone type, so afterwards
      // all usergroups share one time zone.
      PellaLor.Common.TimeZoneEx
      currentUTCTimeZone =
      PellaLor.Common.TimeZoneEx.CurrentTimeZone;
      foreach
        (
        PellaLor.Common.UserDirectory.IUsergroup
        usergroup
        in
        ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
          .Current.Usergroups
        )
      {
        usergroup.TimeZoneType
        =
        currentUTCTimeZone.TimeZoneType;
      }
      //Move the LastNewsDate to notificationmanager section
      {
        // The date is moved only when it is set. A null or empty value skips both the copy and the
        // delete.
        string
        lastNewsDate =
        MailGatewayDataManager.Current.GetSolutionSetting("LastNewsDate");
        if
          (
          !
          string.IsNullOrEmpty
          (
          lastNewsDate
          )
          )
        {
          foreach
            (
            PellaLor.Common.UserDirectory.IUsergroup
            usergroup
            in
            ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
              .Current.Usergroups
            )
          {
            // The loop above gave every usergroup the same time zone type, so each pass resolves
            // the same time zone and writes to the same key.
            PellaLor.Common.TimeZoneEx
            currentusergroupUTCTimeZone =
            PellaLor.Common.TimeZoneEx.GetTimeZoneEx
            (
            usergroup.TimeZoneType
            );
            // The key includes the UTC offset in minutes. For example, an offset of +1 hour gives
            // 'LastNewsDate\UTCOffsetMinutes\60', and −5 hours gives
            // 'LastNewsDate\UTCOffsetMinutes\-300'.
            MailGatewayDataManager.Current.SetConfigurationValue("NotificationManager",
            "LastNewsDate\\" + "UTCOffsetMinutes\\" + currentusergroupUTCTimeZone.CurrentUtcOffset.TotalMinutes,
            lastNewsDate);
          }
          // The old value is removed only after it has been copied for every usergroup.
          MailGatewayDataManager.Current.DeleteConfigurationValue("GeneralSetting",
          "LastNewsDate");
        }
        if
          (
          PellaLor.Common.Diagnostics.ActivityLog.Enabled
          )
          PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 6 Ended");
      }
    }
    // Move last news date from general setting to notification manager
    private static
      void
      RunOnce_7
      ()
    {
      // Logs the start, then copies the last news date into the notification manager section once
      // per usergroup.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 7 Initialized");
      // The value is copied only when it is non-empty. The key contains the usergroup's ID, so a
      // group with ID g gets 'LastNewsDate\g', and every group receives its own copy of the same
      // date.
      string
      lastNewsDate =
      MailGatewayDataManager.Current.GetSolutionSetting("LastNewsDate");
      if
        (
        !
        string.IsNullOrEmpty
        (
        lastNewsDate
        )
        )
      {
        foreach
          (
          PellaLor.Common.UserDirectory.IUsergroup
          usergroup
          in
          ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
            .Current.Usergroups
          )
        {
          PellaLor.Common.TimeZoneEx
          currentusergroupUTCTimeZone =
          PellaLor.Common.TimeZoneEx.GetTimeZoneEx
          (
          usergroup.TimeZoneType
          );
          MailGatewayDataManager.Current.SetConfigurationValue("NotificationManager",
          "LastNewsDate\\" + usergroup.UsergroupID,
          lastNewsDate);
        }
        // Runs after the loop. If enumerating the usergroups throws partway, the exception leaves
        // the step and the source value is kept.
        MailGatewayDataManager.Current.DeleteConfigurationValue("GeneralSetting",
        "LastNewsDate");
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 7 Ended");
    }
    /// <summary>
    /// Converts the "LdapCriterias" to the new "LDAPCriteriasEx" structure.
    /// </summary>
    private static
      void
      RunOnce_8
      ()
    {
      // Logs the start, then converts obsolete Active Directory usergroup criteria to the newer
      // criteria type.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 8 Initialized");
      // Runs only when the user directory settings are the Active Directory kind. For any other
      // settings type, 'as' yields null and no usergroup is changed.
      EnterpriseActiveDirectoryUserDirectorySettings
      userSettings =
      ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true)
        .Current
      as
      EnterpriseActiveDirectoryUserDirectorySettings;
      if
        (
        userSettings
        !=
        null
        )
      {
        foreach
          (
          PellaLor.Common.UserDirectory.IUsergroup
          usergroup
          in
          ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
            .Current.Usergroups
          )
        {
          // Only usergroups that still hold the obsolete criteria type are converted. Groups that
          // were already converted are skipped, so running the conversion again changes nothing.
          if
            (
            usergroup.Criteria
            is
            PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria
            )
          {
            PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx
            crit =
            new
              PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx();
            List<ActiveDirectoryUnitInformation>
            fittingInfos =
            new
              List<ActiveDirectoryUnitInformation>();
            // Each old criterion is a pair. Its Second value is compared with the AdsPath of the
            // configured organizational units.
            foreach
              (
              IPair<string, string>
              oldLdapCriteria
              in
              (
              usergroup.Criteria
              as
              PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria
              ).LDAPCriterias
              )
            {
              // Find returns the first unit whose path equals the old value, or null if none does.
              // string.Equals compares ordinally and is case-sensitive, so paths that differ only
              // in letter case do not match.
              ActiveDirectoryUnitInformation
              targetInfo =
              userSettings.OrganizationalUnits.Find
              (
              cur =>
              {
                return
                cur.AdsPath.Equals
                (
                oldLdapCriteria.Second
                );
              }
              );
              // Criteria with no matching unit are dropped. If none match, the group ends up with
              // an empty criteria array. The list receives the unit's Clone() result, not the
              // settings' own unit object.
              if
                (
                targetInfo
                !=
                null
                )
              {
                fittingInfos.Add
                (
                targetInfo.Clone()
                );
              }
            }
            // The matched units become the new criteria array, in the same order as the old pairs.
            crit.LDAPCriterias
            =
            fittingInfos.ToArray();
            // The converted criteria match a user who is found in any one of the listed units.
            // Assigning the new Criteria object is the only write this step makes to a usergroup.
            crit.EvaluationType
            =
            PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.UserInOneOf;
            usergroup.Criteria
            =
            crit;
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 8 Ended");
    }
    /*
    * This method registers a callback that restarts the administration engine once the service is running.
    */
    private static
      void
      RunOnce_9
      ()
    {
      // Logs the start. The step then checks for its marker and, if found, schedules a delayed
      // restart of the administration engine.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Initialized");
      try
      {
        // Opens the Installation key for writing, because the marker value is deleted here. A
        // missing key returns null, and the step then does nothing.
        RegistryKey
        regKey =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        if
          (
          regKey
          !=
          null
          )
        {
          // The marker is deleted before the callback is scheduled, so the restart is scheduled
          // only once, even if this step runs again.
          if
            (
            regKey.GetValue("SMTP3186Fix",
            null
            )
            !=
            null
            )
          {
            regKey.DeleteValue("SMTP3186Fix");
            // Schedules the callback 30 seconds from now, in UTC, on the shared task timer. The
            // step returns without waiting for the callback.
            PellaLor.Common.Threading.TaskItem
            item =
            new
              PellaLor.Common.Threading.TaskItem
              (
              DateTime.UtcNow.AddSeconds(30),
              RunOnce_9_Callback
              );
            PellaLor.Common.Threading.TaskTimer.Current.AddTaskItem
            (
            item
            );
            if
              (
              PellaLor.Common.Diagnostics.ActivityLog.Enabled
              )
              PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Callback registered");
          }
          // Closes the key once the marker is handled or found absent.
          regKey.Close();
          regKey
          =
          null;
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        // Any failure, such as a registry access error, is published to the exception log, and the
        // step still logs its end.
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.Normal);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Ended");
    }
    /// <summary>
    /// Restarts the enterprise administration once the solution service reports Running. In any
    /// other state, such as StartPending, it schedules itself again 30 seconds later, so it keeps
    /// checking at that interval until it sees Running. Stop and Start each sit in their own try
    /// block with an empty catch. A failing Stop still lets Start run, and neither failure is
    /// logged.
    /// </summary>
    private static
      void
      RunOnce_9_Callback
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Callback Initialized");
      System.ServiceProcess.ServiceControllerStatus
      status =
      PellaLor.Common.Platform.Service.ServiceHelper.GetServiceStatus
      (
      PellaLor.Common.WhitelabelConfiguration.SolutionServiceName
      );
      // Only the Running status leads to the restart. Every other status value leads to the
      // reschedule branch.
      if
        (
        status
        ==
        System.ServiceProcess.ServiceControllerStatus.Running
        )
      {
        try
        {
          // The administration object is resolved again inside each try. If resolution fails in
          // the Stop block, the Start block still makes its own attempt.
          PellaLor.Enterprise.Administration.IEnterpriseAdministration
          enterpriseAdmin =
          PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<PellaLor.Enterprise.Administration.IEnterpriseAdministration>(true);
          enterpriseAdmin.Stop();
        }
        catch
          (
          Exception
          )
        {
        }
        try
        {
          PellaLor.Enterprise.Administration.IEnterpriseAdministration
          enterpriseAdmin =
          PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<PellaLor.Enterprise.Administration.IEnterpriseAdministration>(true);
          enterpriseAdmin.Start();
        }
        catch
          (
          Exception
          )
        {
        }
      }
      else
      {
        if
          (
          PellaLor.Common.Diagnostics.ActivityLog.Enabled
          )
          PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Callback - waiting for service startup procedure end signal");
        // Creates a new task item with the same 30-second delay and this same method as the
        // target, so checking continues until the service is running.
        PellaLor.Common.Threading.TaskItem
        item =
        new
          PellaLor.Common.Threading.TaskItem
          (
          DateTime.UtcNow.AddSeconds(30),
          RunOnce_9_Callback
          );
        PellaLor.Common.Threading.TaskTimer.Current.AddTaskItem
        (
        item
        );
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 9 Callback Ended");
    }
    // Added DatabaseType configuration setting since it was missed in previous version.
    private static
      void
      RunOnce_10
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 10 Initialized");
      // Sets the database type without any condition, which replaces whatever value is stored.
      PellaLor.Common.Configuration.DatabaseType
      =
      PellaLor.Common.Data.DatabaseTypeEnum.MsqlServer;
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 10 Ended");
    }
    // Add an auto-detect domain for all mail when requested by the installation.
    private static
      void
      RunOnce_11
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 11 Initialized");
      // Declared before the try, so the finally block can close the key on every path.
      RegistryKey
      key =
      null;
      try
      {
        key
        =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        // The domain is created only when the Installation key exists and holds the marker value.
        if
          (
          key
          !=
          null
          &&
          key.GetValue("SMTP3220AutoDomain",
          null
          )
          !=
          null
          )
        {
          // The marker is deleted before the domain is built. If adding the domain then fails, the
          // failure is logged, and later runs do not repeat the step.
          key.DeleteValue("SMTP3220AutoDomain");
          // The new domain gets a fresh random ID, the wildcard name '*', the auto-detect mailbox
          // type and the default usergroup ID. Its date argument is 21 days after DateTime.Today,
          // which is local midnight, so a run on the 1st passes the 22nd.
          IDomain
          dom =
          new
            Domain
            (
            System.Guid.NewGuid
            (),
            "*",
            DomainTypeEnum.AutoDetectMailboxes,
            System.Guid.Empty,
            DateTime.Today.AddDays(21),
            false,
            false,
            false,
            PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID
            );
          (
            ObjectContainer.ResolveSingleton<DomainDirectoryProvider>(true)
              .Current
            as
            DomainDirectory
            ).AddDomain(dom);
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.Normal);
      }
      finally
      {
        if
          (
          key
          !=
          null
          )
        {
          // Closes the key in the finally block, so the handle is released even when adding the
          // domain throws.
          key.Close();
          key
          =
          null;
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 11 Ended");
    }
    /// <summary>
    /// Only logs its start and end. The number stays in the dispatch so that Execute still returns
    /// true for it.
    /// </summary>
    private static
      void
      RunOnce_12
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 12 Initialized");
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 12 Ended");
    }
    /// <summary>
    /// Delete the topdomain ip filter from all enterprise policies.
    /// </summary>
    private static
      void
      RunOnce_13
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 13 Initialized");
      // Identifier of the filter this step removes from inbound lists. It differs from the filter
      // handled by steps 4, 15, 23 and 24.
      System.Guid ipFilterGuid =
      new
      System.Guid("{EC35D1C2-9C1D-45EA-AE95-E80630C7078F}");
      PellaLor.Common.Policy.PolicyManager
      polMan =
      PellaLor.Common.Policy.PolicyManager.Current;
      PellaLor.Common.Policy.Settings.PolicySettingsListEx
      policyList =
      polMan.GetPolicyList();
      foreach
        (
        PellaLor.Common.Policy.Settings.PolicySettings
        currentEnt
        in
        policyList.Policies
        )
      {
        PellaLor.Common.Policy.IPolicy
        pol =
        polMan.GetPolicy(currentEnt.PolicyGuid);
        if
          (
          pol
          !=
          null
          )
        {
          // Search and deletion are kept apart. The loop only sets the flag, and DeleteMailFilter
          // runs after the enumeration ends, so the filter list is not changed while it is being
          // walked.
          bool
          found =
          false;
          foreach
            (
            PellaLor.Common.Plugin.v1.Client.Filter.IMailFilter
            mf
            in
            pol.GetFilters(MailDirectionEnum.Inbound)
            )
          {
            if
              (
              mf.ModuleGUID.Equals
              (
              ipFilterGuid
              )
              )
            {
              found =
              true;
              break;
            }
          }
          // Policies without the filter are left unchanged. Only the inbound list is searched and
          // changed.
          if
            (
            found
            )
          {
            (
            pol
            as
            PellaLor.Common.Policy.Policy
            ).DeleteMailFilter(ipFilterGuid,
            MailDirectionEnum.Inbound);
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 13 Ended");
    }
    /// <summary>
    /// Only logs its start and end, keeping the number valid for Execute.
    /// </summary>
    private static
      void
      RunOnce_14
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 14 Initialized");
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 14 Ended");
    }
    //Remove the IP filter from all policies when no antivirus engine is available.
    private static
      void
      RunOnce_15
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 15 Initialized");
      //if there is no AntivirusEngine
      if
        (
        !
        PellaLor.Common.Configuration.AntivirusEngineAvailable
        )
      {
        // With no antivirus engine, the filter that step 4 adds is removed again from each
        // direction where it appears.
        System.Guid ipFilterGuid =
        new
        System.Guid("{A2239AA9-A649-482f-BA0D-E982C02B606F}");
        PellaLor.Common.Policy.PolicyManager
        polMan =
        PellaLor.Common.Policy.PolicyManager.Current;
        PellaLor.Common.Policy.Settings.PolicySettingsListEx
        policyList =
        polMan.GetPolicyList();
        List<System.Guid>
        reAuthGUIDs =
        new
          List<System.Guid>();
        foreach
          (
          PellaLor.Common.Policy.Settings.PolicySettings
          currentEnt
          in
          policyList.Policies
          )
        {
          PellaLor.Common.Policy.IPolicy
          pol =
          polMan.GetPolicy(currentEnt.PolicyGuid);
          if
            (
            pol
            !=
            null
            )
          {
            bool
            found =
            false;
            // Each mail direction returned by the index mapper has its own filter list, and each
            // is searched separately.
            foreach
              (
              MailDirectionEnum
              direction
              in
              PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator()
              )
            {
              foreach
                (
                PellaLor.Common.Plugin.v1.Client.Filter.IMailFilter
                mf
                in
                pol.GetFilters(direction)
                )
              {
                System.Guid
                ivfguid =
                mf.ModuleGUID;
                if
                  (
                  ivfguid.Equals
                  (
                  ipFilterGuid
                  )
                  )
                {
                  found =
                  true;
                  break;
                }
              }
              if
                (
                found
                )
              {
                (
                pol
                as
                PellaLor.Common.Policy.Policy
                ).DeleteMailFilter(ipFilterGuid,
                direction);
                // Only removals from the inbound list are recorded, because those are the policies
                // whose users step 4 marked for reauthentication.
                if
                  (
                  direction
                  ==
                  MailDirectionEnum.Inbound
                  )
                  reAuthGUIDs.Add
                  (
                  pol.PolicyGUID
                  );
              }
            }
          }
        }
        {
          {
            if
              (
              reAuthGUIDs.Count
              !=
              0
              )
            {
              // The user directory is read only when at least one inbound removal happened.
              IMailGatewayUserDirectory<IMailGatewayUser>
              manager =
              ObjectContainer.ResolveSingleton<MailGatewayUserDirectoryProvider>(true).Current;
              PluginUserList
              users =
              manager.AllUsers;
              if
                (
                users.Count
                !=
                0
                )
              {
                foreach
                  (
                  IMailGatewayUser
                  usr
                  in
                  users
                  )
                {
                  foreach
                    (
                    System.Guid
                    polGuid
                    in
                    reAuthGUIDs
                    )
                  {
                    // Clears ReAuthenticate for users of the affected policies. AND with the
                    // complement removes only that bit, so a state with ReAuthenticate and
                    // MayHaveNewBlockListEntries keeps just MayHaveNewBlockListEntries. Users
                    // without the bit are not changed.
                    if
                      (
                      usr.PolicyGUID.Equals
                      (
                      polGuid
                      )
                      &&
                      (
                      usr.UserState
                      &
                      PellaLor.Common.UserDirectory.UserStateEnum.ReAuthenticate
                      )
                      ==
                      PellaLor.Common.UserDirectory.UserStateEnum.ReAuthenticate
                      )
                    {
                      usr.UserState
                      &=
                        ~
                        PellaLor.Common.UserDirectory.UserStateEnum.ReAuthenticate;
                    }
                  }
                }
                // Written back once after the loop, provided the list is not empty.
                manager.SetUserList(users);
              }
            }
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 15 Ended");
    }
    /// <summary>
    /// Updates the criterias in the usergroup settings.
    /// </summary>
    private static
      void
      RunOnce_16
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 16 Initialized");
      // Repeats the criteria conversion of step 8 inside a try block. After step 8 has run, no
      // obsolete criteria remain, so this loop finds nothing to convert. Failures are published at
      // the Degenerate level instead of leaving the step.
      try
      {
        EnterpriseActiveDirectoryUserDirectorySettings
        userSettings =
        ObjectContainer.ResolveSingleton<IEnterpriseUserDirectorySettingsProvider>(true)
          .Current
        as
        EnterpriseActiveDirectoryUserDirectorySettings;
        if
          (
          userSettings
          !=
          null
          )
        {
          foreach
            (
            PellaLor.Common.UserDirectory.IUsergroup
            usergroup
            in
            ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
              .Current.Usergroups
            )
          {
            if
              (
              usergroup.Criteria
              is
              PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria
              )
            {
              PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx
              crit =
              new
                PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx();
              List<ActiveDirectoryUnitInformation>
              fittingInfos =
              new
                List<ActiveDirectoryUnitInformation>();
              foreach
                (
                IPair<string, string>
                oldLdapCriteria
                in
                (
                usergroup.Criteria
                as
                PellaLor.Enterprise.UserDirectory.ActiveDirectory.Obsolete.EnterpriseActiveDirectoryUsergroupCriteria
                ).LDAPCriterias
                )
              {
                // Unit lookup by exact, case-sensitive AdsPath. A criterion with no matching unit
                // is dropped, as in step 8.
                ActiveDirectoryUnitInformation
                targetInfo =
                userSettings.OrganizationalUnits.Find
                (
                cur =>
                {
                  return
                  cur.AdsPath.Equals
                  (
                  oldLdapCriteria.Second
                  );
                }
                );
                if
                  (
                  targetInfo
                  !=
                  null
                  )
                {
                  fittingInfos.Add
                  (
                  targetInfo.Clone()
                  );
                }
              }
              crit.LDAPCriterias
              =
              fittingInfos.ToArray();
              crit.EvaluationType
              =
              PellaLor.Enterprise.UserDirectory.ActiveDirectory.EnterpriseActiveDirectoryUsergroupCriteriaEx.EvaluationTypeEnum.UserInOneOf;
              // Replacing the Criteria object is the only change made to each converted usergroup.
              usergroup.Criteria
              =
              crit;
            }
          }
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.Degenerate);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 16 Ended");
    }
    //Split the policy actions and filters of each policy into inbound, outbound and internal sections.
    private static
      void
      RunOnce_17
      ()
    {
      // Logs the start. The step splits each policy's actions and filters into inbound, outbound
      // and internal parts, both in the configuration file and in the policies held in memory.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 17 Initialized");
      try
      {
        // Opens the Installation key for writing. The whole conversion runs only when the
        // 'UseLegacySerialization' marker exists, and this step leaves that marker in place.
        RegistryKey
        regKey =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        if
          (
          regKey
          !=
          null
          )
        {
          if
            (
            regKey.GetValue("UseLegacySerialization",
            null
            )
            !=
            null
            )
          {
            //Update OLD Settings
            string
            strConfigurationFileName
            =
            Path.Combine(PellaLor.Common.Configuration.ConfigurationPath,
            PellaLor.Common.Configuration.AppSettings["ConfigurationFile"]);
            // First rewrites the configuration file, if it exists. Every Policy section under the
            // first Policies section loses its old layout and gets three direction sections filled
            // from fixed XML.
            if (FileHelper.FileExists(strConfigurationFileName))
            {
              using (PellaLor.Common.Data.ConfigurationFileManager cFile = new PellaLor.Common.Data.ConfigurationFileManager(strConfigurationFileName))
              {
                foreach
                  (
                  PellaLor.Common.Data.ConfigurationFileManager.ConfigurationFileSection
                  policySection
                  in
                  cFile.GetSection("Policies")[0].GetSection("Policy")
                  )
                {
                  // The old 'PolicyActions' and 'Filters' sections are deleted before the new
                  // sections are created, so a policy never holds both layouts.
                  policySection.DeleteSections("PolicyActions");
                  policySection.DeleteSections("Filters");
                  PellaLor.Common.Data.ConfigurationFileManager.ConfigurationFileSection
                  inbound
                  =
                  policySection.CreateNewSection("Inbound");
                  PellaLor.Common.Data.ConfigurationFileManager.ConfigurationFileSection
                  outbound
                  =
                  policySection.CreateNewSection("Outbound");
                  PellaLor.Common.Data.ConfigurationFileManager.ConfigurationFileSection
                  internals
                  =
                  policySection.CreateNewSection("Internal");
                  /*
                  * HARDCODED IDS INCOMING
                  */
                  inbound.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>2a6ca797-369d-4800-85c4-85b71a5f1785</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>2a6ca797-369d-4800-85c4-85b71a5f1785</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>A2239AA9-A649-482f-BA0D-E982C02B606F</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>D92DDB84-07D7-4788-9C85-E92AA7BE3AE5</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>4881EB23-2C55-44f8-AE1D-40BFE93693E1</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>11E5FDC8-B33A-4f60-B06C-A3046551BEA2</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>71E655A3-27F8-41de-A507-3DB26344810C</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>C3F1998C-982F-40ca-8B31-3EC3289939C4</MailFilterGUID></MailFilter></Filters>");
                  // Each direction section holds a PolicyActions list, whose entries pair an
                  // action identifier with a type of 0 or 1, and a Filters list of filter
                  // identifiers. The same XML goes into every policy.
                  outbound.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>C0A4293A-6725-4A64-AB00-986FB17E232B</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>C0A4293A-6725-4A64-AB00-986FB17E232B</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>5AC3A79D-640A-44D7-95F2-FBB75CA91120</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>58D446E1-C4B3-4C28-93AC-9A0B526D403A</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>E7A4B3C5-1AE0-4420-967E-4171CAD25814</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>18862777-F3E0-484C-9C3E-99A878532DDD</MailFilterGUID></MailFilter></Filters>");
                  internals.SetXml("<PolicyActions><PolicyAction><PolicyActionGUID>F09431BB-69C8-4836-89AE-2023C23B4A17</PolicyActionGUID><PolicyActionType>0</PolicyActionType></PolicyAction><PolicyAction><PolicyActionGUID>F09431BB-69C8-4836-89AE-2023C23B4A17</PolicyActionGUID><PolicyActionType>1</PolicyActionType></PolicyAction></PolicyActions><Filters><MailFilter><MailFilterGUID>87DFE133-827C-4B4F-8AE8-73F4858CC7C9</MailFilterGUID></MailFilter><MailFilter><MailFilterGUID>BF608BCF-335C-4580-A46C-513B9FACCF4A</MailFilterGUID></MailFilter></Filters>");
                }
              }
            }
            //Update current Memory
            PellaLor.Common.Policy.Settings.PolicySettingsListEx
            policyList =
            PolicyManager.Current.GetSettings()
            as
            PellaLor.Common.Policy.Settings.PolicySettingsListEx;
            /*
                  * HARDCODED IDS OUTGOING
            */
            foreach
              (
              PellaLor.Common.UserDirectory.IUsergroup
              usergroup
              in
              ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
                .Current.Usergroups
              )
            {
              // After the file, the loaded policies are updated as well. The settings list is
              // fetched once, and every policy of every usergroup gets fixed outbound and internal
              // actions and filters added.
              foreach
                (
                PellaLor.Common.Policy.Settings.PolicySettings
                settings
                in
                policyList.GetUsergroupPolicies(usergroup.UsergroupID)
                )
              {
                PellaLor.Common.Policy.Policy
                pol =
                PolicyManager.Current.GetPolicy(settings.PolicyGuid)
                as
                PellaLor.Common.Policy.Policy;
                // Outbound gets one action identifier both as Accept and as Block, and a second
                // identifier as Block only. The internal block below follows a similar pattern
                // with its own identifiers.
                pol.AddPolicyAction(new
                  Guid("C0A4293A-6725-4A64-AB00-986FB17E232B"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Accept,
                  MailDirectionEnum.Outbound);
                pol.AddPolicyAction(new
                  Guid("C0A4293A-6725-4A64-AB00-986FB17E232B"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block,
                  MailDirectionEnum.Outbound);
                pol.AddPolicyAction(new
                  Guid("5AC3A79D-640A-44D7-95F2-FBB75CA91120"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block,
                  MailDirectionEnum.Outbound);
                /*
                  * HARDCODED IDS INTERNAL
                  */
                pol.AddPolicyAction(new
                  Guid("F09431BB-69C8-4836-89AE-2023C23B4A17"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Accept,
                  MailDirectionEnum.Internal);
                pol.AddPolicyAction(new
                  Guid("9B490B5A-5D1B-4AF3-96DB-9F8EFFECB7B9"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block,
                  MailDirectionEnum.Internal);
                pol.AddPolicyAction(new
                  Guid("F09431BB-69C8-4836-89AE-2023C23B4A17"),
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block,
                  MailDirectionEnum.Internal);
                /*
                * HARDCODED IDS
                */
                pol.AddMailFilter(new
                  Guid("1FAEE5FC-F040-4ABF-9C1C-80FB7D140D33"),
                  MailDirectionEnum.Outbound);
                pol.AddMailFilter(new
                  Guid("58D446E1-C4B3-4C28-93AC-9A0B526D403A"),
                  MailDirectionEnum.Outbound);
                pol.AddMailFilter(new
                  Guid("E7A4B3C5-1AE0-4420-967E-4171CAD25814"),
                  MailDirectionEnum.Outbound);
                pol.AddMailFilter(new
                  Guid("18862777-F3E0-484C-9C3E-99A878532DDD"),
                  MailDirectionEnum.Outbound);
                pol.AddMailFilter(new
                  Guid("87DFE133-827C-4B4F-8AE8-73F4858CC7C9"),
                  MailDirectionEnum.Internal);
                pol.AddMailFilter(new
                  Guid("FE9755F3-9364-47EC-A1F4-F2CDFCDDDE2C"),
                  MailDirectionEnum.Internal);
                // Each changed policy copies itself back into the fetched settings list. That list
                // goes to the policy manager once, after all usergroups are done.
                pol.UpdatePolicyInPolicyList(policyList);
              }
            }
            PellaLor.Common.Policy.PolicyManager.Current.SetSettings
            (
            policyList
            );
          }
          regKey.Close();
          regKey
          =
          null;
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        // Failures are published at the FatalApplicationError level, and the step then logs its
        // end as usual.
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 17 Ended");
    }
    // Update Machine ID calculation
    private static
      void
      RunOnce_18
      ()
    {
      // Logs the start, then recomputes the stored machine IDs when the 'UpdateMachineID' marker
      // exists.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 18 Initialized");
      try
      {
        RegistryKey
        regKey =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        if
          (
          regKey
          !=
          null
          )
        {
          if
            (
            regKey.GetValue("UpdateMachineID",
            null
            )
            !=
            null
            )
          {
            // The operating system type is read once and used for every legacy machine ID computed
            // below.
            PellaLor.Common.Platform.OperatingSystemVersionEnum
            os =
            PellaLor.Common.Platform.OSInfoEx.GetOperatingSystemType();
            object
            enterpriseManager =
            PellaLor.Common.Datatypes.ObjectContainer.ResolveSingleton<PellaLor.Enterprise.License.EnterpriseLicenseManagementProvider>(true).Current;
            // The license manager's getter and setter are non-public instance methods. They are
            // found by reflection with exact parameter lists: (string, bool) for the getter and
            // (string, string) for the setter.
            MethodInfo
            getMethodInfo =
            enterpriseManager.GetType().GetMethod("GetLastMachineID",
            BindingFlags.NonPublic
            |
            BindingFlags.Instance,
            Type.DefaultBinder,
            new
              Type[]
            {
              typeof(string),
              typeof(bool)
            },
            null
            );
            MethodInfo
            setMethodInfo =
            enterpriseManager.GetType().GetMethod("SetLastMachineID",
            BindingFlags.NonPublic
            |
            BindingFlags.Instance,
            Type.DefaultBinder,
            new
              Type[]
            {
              typeof(string),
              typeof(string)
            },
            null
            );
            // IsFamily is true only for protected members. If either method is missing or has
            // other accessibility, no ID is changed, but the marker is still deleted below.
            if
              (
              getMethodInfo
              !=
              null
              &&
              getMethodInfo.IsFamily
              &&
              setMethodInfo
              !=
              null
              &&
              setMethodInfo.IsFamily
              )
            {
              bool
              updateOnePerformed =
              false;
              // Handles the two environment IDs in the order shown. For each one, the stored ID is
              // read with false as the second argument and compared with a freshly computed legacy
              // ID.
              foreach
                (
                string
                envId
                in
                new
                  string[]
                {
                  "SFSMTP",
                  "VFSMTP"
                }
                )
              {
                string
                existingMachineId =
                getMethodInfo.Invoke
                (
                enterpriseManager,
                new
                  object[]
                {
                  envId,
                  false
                }
                )
                as
                string;
                string
                updatedMachineId =
                MachineID.CreateLegacyMachineID
                (
                os
                );
                // Once one ID has been written, every later ID is written too. If the first stored
                // ID already equals the legacy value and the second differs, only the second is
                // set. If the first differs, both are set. The comparison is by string value, so a
                // null stored ID never equals a computed one.
                if
                  (
                  existingMachineId
                  !=
                  updatedMachineId
                  ||
                  updateOnePerformed
                  )
                {
                  setMethodInfo.Invoke
                  (
                  enterpriseManager,
                  new
                    object[]
                  {
                    envId,
                    updatedMachineId
                  }
                  );
                  // Set after a write, so the second environment ID is always written when the
                  // first one was.
                  updateOnePerformed
                  =
                  true;
                }
              }
            }
            // Deleted after the update attempt, so the step does not run again on later starts.
            regKey.DeleteValue("UpdateMachineID");
          }
          regKey.Close();
          regKey
          =
          null;
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 18 Ended");
    }
    // Replace the Czech language with English (United Kingdom) in usergroups and users
    private static
      void
      RunOnce_19
      ()
    {
      // Logs the start, then changes language code 0x0405 to 0x0809 for usergroup defaults and for
      // individual users.
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 19 Initialized");
      try
      {
        foreach
          (
          PellaLor.Common.UserDirectory.IUsergroup
          usergroup
          in
          ObjectContainer.ResolveSingleton<PellaLor.Common.UserDirectory.IUsergroupDirectoryProvider>(true)
            .Current.Usergroups
          )
        {
          // Only usergroups whose default language is exactly 0x0405 change. Every other value is
          // kept.
          if
            (
            usergroup.DefaultLanguageID
            ==
            0x0405
            )
          {
            usergroup.DefaultLanguageID
            =
            0x0809;
          }
        }
        //Users
        {
          // Users come from the enterprise user directory singleton. An empty list is neither
          // scanned nor written back.
          IMailGatewayUserDirectory<IMailGatewayUser>
          directory =
          ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
          {
            PluginUserList
            lstUser =
            directory.AllUsers;
            {
              if
                (
                lstUser.Count
                !=
                0
                )
              {
                bool
                changed =
                false;
                foreach
                  (
                  IMailGatewayUser
                  user
                  in
                  lstUser
                  )
                {
                  //Language
                  if
                    (
                    user.LanguageID
                    ==
                    0x0405
                    )
                  {
                    // Only the language of each user with the old code is replaced, and the
                    // changed flag records that a save is needed.
                    user.LanguageID
                    =
                    0x0809;
                    changed
                    =
                    true;
                  }
                }
                // The user list is written back only when at least one user's language changed.
                if
                  (
                  changed
                  )
                {
                  directory.SetUserList
                  (
                  lstUser
                  );
                }
              }
            }
          }
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 19 Ended");
    }
    // Update AutoDetectedBlacklist Threshold, cannot be changed.
    private static
      void
      RunOnce_20
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 20 Initialized");
      try
      {
        RegistryKey
        regKey =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        if
          (
          regKey
          !=
          null
          )
        {
          // Reads the marker once and deletes it before any policy is touched. A failure later in
          // the step is logged, and later runs do not repeat the step.
          bool
          update =
          regKey.GetValue("UpdateCommunityFilterThreshold",
          null
          )
          !=
          null;
          if
            (
            update
            )
          {
            regKey.DeleteValue("UpdateCommunityFilterThreshold");
            PellaLor.Common.Policy.PolicyManager
            polMan =
            PellaLor.Common.Policy.PolicyManager.Current;
            PellaLor.Common.Policy.Settings.PolicySettingsListEx
            policyList =
            polMan.GetPolicyList();
            // Identifiers of the three filter modules whose settings are offered this step's
            // action.
            System.Guid
            autodetectedBlocklist =
            new
            System.Guid("{71E655A3-27F8-41de-A507-3DB26344810C}");
            System.Guid
            blacklistV2 =
            new
            System.Guid("{A8538AB3-F7DE-451B-883C-50258255AB5B}");
            System.Guid
            blacklistV3 =
            new
            System.Guid("{084244CA-387A-45B0-A9AB-9A20A969E8E6}");
            foreach
              (
              PellaLor.Common.Policy.Settings.PolicySettings
              currentEnt
              in
              policyList.Policies
              )
            {
              // Policies of the global usergroup are skipped. Every other policy is checked in
              // every mail direction.
              if
                (
                currentEnt.UsergroupID
                !=
                PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID
                )
              {
                PellaLor.Common.Policy.IPolicy
                pol =
                polMan.GetPolicy(currentEnt.PolicyGuid);
                if
                  (
                  pol
                  !=
                  null
                  )
                {
                  foreach
                    (
                    MailDirectionEnum
                    direction
                    in
                    PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator()
                    )
                  {
                    foreach
                      (
                      PellaLor.Common.Plugin.v1.Client.Filter.IMailFilter
                      mf
                      in
                      pol.GetFilters(direction)
                      )
                    {
                      if
                        (
                        mf.ModuleGUID.Equals
                        (
                        autodetectedBlocklist
                        )
                        ||
                        mf.ModuleGUID.Equals
                        (
                        blacklistV2
                        )
                        ||
                        mf.ModuleGUID.Equals
                        (
                        blacklistV3
                        )
                        )
                      {
                        // Fetches the filter's settings through its configurable interface, and
                        // the settings object decides what step 20 changes. The settings are
                        // stored back only when they implement IRunOnceActor and
                        // PerformRunOnceAction(20, null) returns true. Null settings or a false
                        // result leave the filter unchanged.
                        PellaLor.Common.Plugin.v1.Client.Filter.IMailFilterSettings
                        settings =
                        (
                        mf
                        as
                        PellaLor.Common.Plugin.v1.IPluginConfigurable<PellaLor.Common.Plugin.v1.Client.Filter.IMailFilterSettings>
                        ).GetSettings();
                        if
                          (
                          settings
                          !=
                          null
                          &&
                          settings
                          is
                          PellaLor.Common.IRunOnceActor
                          &&
                          (
                          settings
                          as
                          PellaLor.Common.IRunOnceActor
                          ).PerformRunOnceAction(20,
                          null
                          )
                          )
                        {
                          (
                          mf
                          as
                          IPluginConfigurable<PellaLor.Common.Plugin.v1.Client.Filter.IMailFilterSettings>
                          ).SetSettings
                          (
                          settings
                          );
                        }
                        // Stops at the first matching filter in this direction, so at most one of
                        // the three filters is updated per direction.
                        break;
                      }
                    }
                  }
                }
              }
            }
          }
          regKey.Close();
          regKey
          =
          null;
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 20 Ended");
    }
    private static
      void
      RunOnce_21
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 21 Initialized");
      try
      {
        // Works only when the routing manager exists and its settings are a RoutingList. Otherwise
        // the step only logs.
        PellaLor.MailGateway.Net.Routing.RoutingManager
        man =
        PellaLor.MailGateway.Net.Routing.RoutingManager.Current;
        if
          (
          man
          !=
          null
          )
        {
          PellaLor.MailGateway.Net.Routing.RoutingList
          routings =
          man.GetSettings()
          as
          PellaLor.MailGateway.Net.Routing.RoutingList;
          if
            (
            routings
            !=
            null
            )
          {
            bool
            updated =
            false;
            foreach
              (
              PellaLor.MailGateway.Net.Routing.RoutingEntry
              entry
              in
              routings
              )
            {
              // Entries that support outbound mail but not internal mail get internal support
              // turned on. An outbound-only route becomes outbound plus internal, while an
              // inbound-only route is not changed.
              if
                (
                entry.OutboundMailDirectionSupported
                &&
                !
                entry.InternalMailDirectionSupported
                )
              {
                entry.InternalMailDirectionSupported
                =
                true;
                updated
                =
                true;
              }
            }
            // Settings are saved only when at least one entry changed.
            if
              (
              updated
              )
            {
              man.SetSettings
              (
              routings
              );
            }
          }
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 21 Ended");
    }
    private static
      void
      RunOnce_22
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 22 Initialized");
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 22 Ended");
    }
    private static
      void
      RunOnce_23
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 23 Initialized");
      // After this step the filter stays only in inbound lists. It is removed from every other
      // direction where it appears.
      System.Guid ipFilterGuid =
      new
      System.Guid("{A2239AA9-A649-482f-BA0D-E982C02B606F}");
      PellaLor.Common.Policy.PolicyManager
      polMan =
      PellaLor.Common.Policy.PolicyManager.Current;
      PellaLor.Common.Policy.Settings.PolicySettingsListEx
      policyList =
      polMan.GetPolicyList();
      foreach
        (
        PellaLor.Common.Policy.Settings.PolicySettings
        currentEnt
        in
        policyList.Policies
        )
      {
        PellaLor.Common.Policy.IPolicy
        pol =
        polMan.GetPolicy(currentEnt.PolicyGuid);
        if
          (
          pol
          !=
          null
          )
        {
          foreach
            (
            MailDirectionEnum
            direction
            in
            PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator()
            )
          {
            if
              (
              direction
              !=
              MailDirectionEnum.Inbound
              )
            {
              // The flag is reset for each direction, and the delete runs after the search loop,
              // so the list is not changed during enumeration.
              bool
              found =
              false;
              foreach
                (
                PellaLor.Common.Plugin.v1.Client.Filter.IMailFilter
                mf
                in
                pol.GetFilters(direction)
                )
              {
                if
                  (
                  mf.ModuleGUID.Equals
                  (
                  ipFilterGuid
                  )
                  )
                {
                  found =
                  true;
                  break;
                }
              }
              if
                (
                found
                )
              {
                (
                pol
                as
                PellaLor.Common.Policy.Policy
                ).DeleteMailFilter(ipFilterGuid,
                direction);
              }
            }
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 23 Ended");
    }
    private static
      void
      RunOnce_24
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 24 Initialized");
      //if there is an AntivirusEngine
      if
        (
        PellaLor.Common.Configuration.AntivirusEngineAvailable
        )
      {
        // When an antivirus engine is present, the filter is added to a policy's inbound list only
        // where GetMailFilter reports it missing, so policies that already have it are not
        // changed.
        System.Guid ipFilterGuid =
        new
        System.Guid("{A2239AA9-A649-482f-BA0D-E982C02B606F}");
        PellaLor.Common.Policy.PolicyManager
        polMan =
        PellaLor.Common.Policy.PolicyManager.Current;
        PellaLor.Common.Policy.Settings.PolicySettingsListEx
        policyList =
        polMan.GetPolicyList();
        foreach
          (
          PellaLor.Common.Policy.Settings.PolicySettings
          currentEnt
          in
          policyList.Policies
          )
        {
          PellaLor.Common.Policy.IPolicy
          pol =
          polMan.GetPolicy(currentEnt.PolicyGuid);
          if
            (
            pol
            !=
            null
            )
          {
            if
              (
              pol.GetMailFilter(ipFilterGuid,
              MailDirectionEnum.Inbound
              )
              ==
              null
              )
            {
              (
              pol
              as
              PellaLor.Common.Policy.Policy
              ).AddMailFilter(ipFilterGuid,
              MailDirectionEnum.Inbound);
            }
          }
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 24 Ended");
    }
    private static
      void
      RunOnce_25
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 25 Initialized");
      try
      {
        // Removes accept and block actions that do not fit the list they are in, for each policy
        // and each direction.
        PellaLor.Common.Policy.PolicyManager
        policyManager =
        PellaLor.Common.Policy.PolicyManager.Current;
        PellaLor.Common.Policy.Settings.PolicySettingsListEx
        policyList =
        policyManager.GetPolicyList();
        foreach
          (
          PellaLor.Common.Policy.Settings.PolicySettings
          currentEnt
          in
          policyList.Policies
          )
        {
          PellaLor.Common.Policy.Policy
          pol =
          policyManager.GetPolicy(currentEnt.PolicyGuid)
          as
          PellaLor.Common.Policy.Policy;
          if
            (
            pol
            !=
            null
            )
          {
            foreach
              (
              MailDirectionEnum
              direction
              in
              PellaLor.Common.Plugin.v1.MailDirectionEnumIndexMapper.GetMailDirectionEnumerator()
              )
            {
              // A new list for each direction. Module IDs are collected first and deleted
              // afterwards, so the action collection being enumerated is not changed during the
              // loop.
              List<System.Guid>
              removalPoints =
              new
                List<System.Guid>();
              foreach
                (
                PellaLor.Common.Policy.PolicyAction.IPolicyAction
                action
                in
                pol.GetAcceptActions(direction)
                )
              {
                PellaLor.Common.Policy.PolicyAction.PolicyActionInformationProviderBase
                informationProvider =
                action.InformationProvider;
                // An accept action is removed when its information provider does not support
                // Accept, or reports a direction other than the list's direction. For example, an
                // action whose provider reports Outbound but which sits in the Inbound accept list
                // is deleted.
                if
                  (
                  !
                  informationProvider.SupportsPolicyActionType
                  (
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Accept
                  )
                  ||
                  informationProvider.SupportedMailDirection
                  !=
                  direction
                  )
                {
                  removalPoints.Add
                  (
                  action.ModuleGUID
                  );
                }
              }
              if
                (
                removalPoints.Count
                !=
                0
                )
              {
                foreach
                  (
                  System.Guid
                  toDel
                  in
                  removalPoints
                  )
                {
                  // Each collected ID is deleted from the accept list of this direction only.
                  pol.DeletePolicyAction(toDel,
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Accept,
                  direction);
                }
                // Cleared so that the block pass starts with an empty list.
                removalPoints.Clear();
              }
              foreach
                (
                PellaLor.Common.Policy.PolicyAction.IPolicyAction
                action
                in
                pol.GetBlockActions(direction)
                )
              {
                PellaLor.Common.Policy.PolicyAction.PolicyActionInformationProviderBase
                informationProvider =
                action.InformationProvider;
                // The same test for block actions, with Block as the required type.
                if
                  (
                  !
                  informationProvider.SupportsPolicyActionType
                  (
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block
                  )
                  ||
                  informationProvider.SupportedMailDirection
                  !=
                  direction
                  )
                {
                  removalPoints.Add
                  (
                  action.ModuleGUID
                  );
                }
              }
              if
                (
                removalPoints.Count
                !=
                0
                )
              {
                foreach
                  (
                  System.Guid
                  toDel
                  in
                  removalPoints
                  )
                {
                  // Deletes the collected block actions for this direction. The list is created
                  // anew for the next direction.
                  pol.DeletePolicyAction(toDel,
                  PellaLor.Common.Policy.PolicyAction.PolicyActionTypeEnum.Block,
                  direction);
                }
              }
            }
          }
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 25 Ended");
    }
    private static
      void
      RunOnce_26
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 26 Initialized");
      try
      {
        // Hands the work to the data manager's own run-once handler with the same number, and that
        // handler decides what changes. Failures are logged at FatalApplicationError.
        PellaLor.MailGateway.Data.MailGatewayDataManager.Current.PerformRunOnceAction(26,
        null);
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 26 Ended");
    }
    private static
      void
      RunOnce_27
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 27 Initialized");
      try
      {
        // Same delegation as step 26, passing number 27 to the data manager.
        PellaLor.MailGateway.Data.MailGatewayDataManager.Current.PerformRunOnceAction(27,
        null);
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 27 Ended");
    }
    private static
      void
      RunOnce_28
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 28 Initialized");
      // Declared before the try, so the finally block can close the key on every path.
      RegistryKey
      regKey =
      null;
      try
      {
        regKey
        =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        // Calls data manager action 28 only when the 'SMGv4021Upgrade' marker exists. The marker
        // stays in place, so step 29 finds it too.
        if
          (
          regKey
          !=
          null
          &&
          regKey.GetValue("SMGv4021Upgrade",
          null
          )
          !=
          null
          )
        {
          PellaLor.MailGateway.Data.MailGatewayDataManager.Current.PerformRunOnceAction(28,
          null);
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      finally
      {
        if
          (
          regKey
          !=
          null
          )
        {
          regKey.Close();
          regKey
          =
          null;
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 28 Ended");
    }
    private static
      void
      RunOnce_29
      ()
    {
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 29 Initialized");
      // Declared before the try, so the finally block closes the key whether or not the action
      // throws.
      RegistryKey
      regKey =
      null;
      try
      {
        regKey
        =
        Registry.LocalMachine.OpenSubKey
        (
        PellaLor.Common.WhitelabelConfiguration.RegistryRootPath
        +
        "Installation",
        true
        );
        if
          (
          regKey
          !=
          null
          &&
          regKey.GetValue("SMGv4021Upgrade",
          null
          )
          !=
          null
          )
        {
          // Deletes the marker first and then calls data manager action 28 again. After the
          // deletion, neither this step nor step 28 finds the marker on a later run.
          regKey.DeleteValue("SMGv4021Upgrade");
          PellaLor.MailGateway.Data.MailGatewayDataManager.Current.PerformRunOnceAction(28,
          null);
        }
      }
      catch
        (
        Exception
        ex
        )
      {
        if
          (
          PellaLor.Common.Diagnostics.ExceptionLog.Enabled
          )
          PellaLor.Common.Diagnostics.ExceptionLog.Publish(ex, PellaLor.Common.Diagnostics.ExceptionLevelEnum.FatalApplicationError);
      }
      finally
      {
        if
          (
          regKey
          !=
          null
          )
        {
          regKey.Close();
          regKey
          =
          null;
        }
      }
      if
        (
        PellaLor.Common.Diagnostics.ActivityLog.Enabled
        )
        PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent(PellaLor.Common.Diagnostics.ActivityTypeEnum.Shutdown, PellaLor.Common.Diagnostics.ActivityStatusEnum.Info, "RunOnce 29 Ended");
    }
  }
}
