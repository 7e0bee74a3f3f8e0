/*
 * Runs a daily scheduled check of usergroups, on weekdays other than Monday, and deletes a group
 * whose delete process started 21 or more days ago, or which is 51 or more days old and has no
 * valid license. A group is kept when any of its top domains has an MX record pointing at a server
 * in the configured domain list. Groups due for deletion in about two days, groups deleted, and
 * unlicensed groups kept because of their MX records are collected as HTML lines and mailed to the
 * configured notification addresses. Each run schedules the next one through StartTimer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using PellaLor.Common.Net;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;

using PellaLor.Enterprise.License;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.UserDirectory;

namespace PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker
{
  /// <summary>
  /// PellaLor Email Filter &amp; Server: BRAVORO Service for UsergroupDataChecker
  /// </summary>
  public sealed class UsergroupDataCheckerService : PluginService
  {
    private const string SW_MODULE_GUID = "{DC833C97-205F-4c7a-ADF5-FDABC6AE7E0E}";

    private static readonly Guid MODULE_GUID = new Guid("{DC833C97-205F-4c7a-ADF5-FDABC6AE7E0E}");

    /// <summary>
    /// Hour and minute passed to TaskTimer.CalculateExecutionTime with Daily recurrence, which
    /// gives a run time of 05:15.
    /// </summary>
    private const int CHECKTIME_HOUR = 5;
    private const int CHECKTIME_MINUTE = 15;

    /// <summary>
    /// DELETE_DAYS is both the grace period after a delete process starts and the overdue period
    /// after a license's latest ValidTo. Together with TRIAL_DAYS it sets the age limit for
    /// unlicensed groups: 21 + 30 = 51 days.
    /// </summary>
    private const int DELETE_DAYS = 21;
    private const int TRIAL_DAYS = 30;

    /// <summary>
    /// The currently scheduled run. StopTimer removes it from TaskTimer, and StartTimer replaces it
    /// each time it schedules the next run.
    /// </summary>
    private TaskItem _taskItem;

    /// <summary>
    /// Defaults apply until the host loads settings through LoadSettingsCallback.
    /// </summary>
    private UsergroupDataCheckerSettings _settings = new UsergroupDataCheckerSettings();

    /// <summary>
    /// Initializes a new instance of the <see cref="UsergroupDataCheckerService"/> class.
    /// </summary>
    public UsergroupDataCheckerService()
      : base(new UsergroupDataCheckerServiceInformationProvider(MODULE_GUID))
    {
    }

    /// <summary>
    /// Gets the plugin visible to.
    /// </summary>
    /// <value>The plugin visible to.</value>
    public override SecurityTypeEnum PluginVisibleTo
    {
      get
      {
        return SecurityTypeEnum.MailGateway;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [plugin allowed].
    /// </summary>
    /// <value><c>true</c> if [plugin allowed]; otherwise, <c>false</c>.</value>
    public override bool PluginAllowed
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Gets the update module GUID.
    /// </summary>
    /// <value>The update module GUID.</value>
    public override Guid UpdateModuleGUID
    {
      get
      {
        return Guid.Empty;
      }
    }

    /// <summary>
    /// Starts the plugin service callback.
    /// </summary>
    protected override void StartPluginServiceCallback()
    {
      StartTimer();
    }

    /// <summary>
    /// Stops the plugin service callback.
    /// </summary>
    protected override void StopPluginServiceCallback()
    {
      StopTimer();
    }

    /// <summary>
    /// Starts the timer.
    /// </summary>
    private void StartTimer()
    {
      // No new run is scheduled once shutdown has begun, so the chain of daily runs ends there.
      if (!Configuration.ShutdownFlag)
      {
        // CheckUsergroups calls StartTimer again when it finishes, so each run schedules the one
        // that follows it.
        _taskItem = new TaskItem(
          TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, CHECKTIME_HOUR, CHECKTIME_MINUTE),
          new Action(CheckUsergroups));

        TaskTimer.Current.AddTaskItem(_taskItem);
      }
    }

    /// <summary>
    /// Stops the timer.
    /// </summary>
    private void StopTimer()
    {
      // There is nothing to remove if no run was ever scheduled, and removal is skipped during
      // shutdown.
      if (_taskItem != null && !Configuration.ShutdownFlag)
      {
        TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
      }
    }

    /// <summary>
    /// Called when [load settings callback].
    /// </summary>
    /// <param name="settings">The settings.</param>
    protected override void LoadSettingsCallback(IPluginServiceSettings settings)
    {
      // Settings of any other type are ignored, and the current settings stay in place.
      if (settings is UsergroupDataCheckerSettings)
      {
        LoadSettingsCallback(settings as UsergroupDataCheckerSettings);
      }
    }

    /// <summary>
    /// Called when [load settings callback].
    /// </summary>
    /// <param name="settings">The settings.</param>
    private void LoadSettingsCallback(UsergroupDataCheckerSettings settings)
    {
      // A null value keeps the previous settings, so _settings is never null.
      if (settings != null)
      {
        _settings = settings;
      }
    }

    /// <summary>
    /// Creates the default settings.
    /// </summary>
    /// <returns></returns>
    public override IPluginServiceSettings CreateDefaultSettings()
    {
      return new UsergroupDataCheckerSettings();
    }

    /// <summary>
    /// Gets a value indicating whether the plugin can be administered through the web.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if plugin admin; otherwise, <c>false</c>.
    /// </value>
    public override bool PluginAdmin
    {
      get
      {
        return true;
      }
    }

    public override string GetModuleDescription(int languageID)
    {
      return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextType.ModuleDescription);
    }

    public override string GetModuleFullName(int languageID)
    {
      return UsergroupDataCheckerTextSection.GetText(languageID, UsergroupDataCheckerTextSection.TextType.ModuleFullname);
    }

    /// <summary>
    /// Gets the module GUID.
    /// </summary>
    public override Guid ModuleGUID
    {
      get
      {
        return UsergroupDataCheckerService.MODULE_GUID;
      }
    }

    #region Check for usergroups which do not comform with requirements

    /// <summary>
    /// Holds the reader lock for the whole pass and does the real work only from Tuesday to Friday.
    /// Errors are logged rather than thrown. The next run is scheduled at the end whatever the
    /// outcome, unless shutdown has begun.
    /// </summary>
    private void CheckUsergroups()
    {
      try
      {
        // The lock is released in the finally block below, including on the weekend days and when
        // an error occurs.
        SyncObject.AcquireReaderLock();

        DateTime now = DateTime.Now;
        // On Saturday, Sunday and Monday the switch does nothing, but the method still reaches
        // StartTimer, so the daily schedule goes on.
        switch (now.DayOfWeek)
        {
          case DayOfWeek.Saturday:
          case DayOfWeek.Sunday:
          case DayOfWeek.Monday:
            break;
          default:
            try
            {
              // License data is fetched once per pass, and every HasValidLicense call in the loop
              // reuses it.
              LicenseDataList licenseDataList = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.GetLicenseData();

              // Load servers
              List<string> serverList = new List<string>();
              try
              {
                // DNS servers from the local IP configuration are used for the MX lookups. A
                // failure here is swallowed and can leave the list empty, and an empty list skips
                // the whole pass.
                foreach (IPAddress dnsServer in new IPConfig().DnsServers)
                {
                  serverList.Add(dnsServer.ToString());
                }
              }
              catch (Exception)
              {
              }

              // Both lists are needed. Without DNS servers no MX lookup can be made, and without
              // server domains no MX record could ever match, so every candidate group would be
              // deleted.
              if (serverList.Count != 0 &&
                _settings.ServerDomainList.Count != 0)
              {
                // These three buffers hold the groups deleted in this pass, the groups nearing
                // deletion, and the unlicensed groups kept because their MX records point here.
                StringBuilder emailOutputDELETED = new StringBuilder(256);
                StringBuilder emailOutputDELETE = new StringBuilder(256);
                StringBuilder emailOutputNOLICENSE = new StringBuilder(256);

                bool usergroupsDone = false;

                foreach (IUsergroup usergroup in new IterationIsolate<IUsergroup>(System.Linq.Enumerable.Cast<IUsergroup>(base.PluginHost.UsergroupList)))
                {
                  // Shutdown stops the scan, but the names collected so far are still mailed
                  // below.
                  if (Configuration.ShutdownFlag) break;

                  // The global and default usergroups are never checked or deleted.
                  if (usergroup.UsergroupID != PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.GLOBAL_USERGROUPID &&
                    usergroup.UsergroupID != PellaLor.Common.Plugin.v1.UserDirectory.PluginUsergroupConstants.DEFAULT_USERGROUPID)
                  {
                    TimeSpan fromCreationToNow = now - usergroup.ExtendedProperties.UsergroupCreated;
                    // DateTime.MinValue means no delete process has started. TimeSpan.MinValue
                    // then has a hugely negative TotalDays, which fails every day-count test
                    // below.
                    TimeSpan fromDeleteProcessToNow = usergroup.DeleteTime == DateTime.MinValue ? TimeSpan.MinValue : now - usergroup.DeleteTime;

                    // For example, a group whose delete time is 21 days ago is a candidate
                    // whatever its license. A group created 52 days ago is a candidate only if
                    // HasValidLicense returns false, because 52 >= 51.
                    if (fromDeleteProcessToNow.TotalDays >= UsergroupDataCheckerService.DELETE_DAYS ||
                      (fromCreationToNow.TotalDays >= UsergroupDataCheckerService.DELETE_DAYS + UsergroupDataCheckerService.TRIAL_DAYS &&
                      !HasValidLicense(licenseDataList, usergroup)))
                    {
                      // Check MX Records of TopDomains
                      bool delete = true;
                      // delete stays true when the group has no top domains or when every lookup
                      // fails or finds no match. Wildcard domains are never looked up.
                      foreach (string TopDomain in usergroup.TopDomains)
                      {
                        if (!WildcardList.HasWildCard(TopDomain))
                        {
                          try
                          {
                            // Lookup errors for one domain are swallowed and count as no match, so
                            // the next domain is tried.
                            foreach (MXRecord record in MXLookup.GetMXRecords(TopDomain, serverList))
                            {
                              // Does MX Record point to our own server?
                              if (_settings.ServerDomainList.Contains(record.Exchange.ToLower()))
                              {
                                // One matching MX record is enough to keep the group. The inner
                                // and outer breaks make sure the group is listed only once in the
                                // no-license report.
                                delete = false;
                                emailOutputNOLICENSE.Append(usergroup.Name + "<br/>");
                                break;
                              }
                            }
                          }
                          catch (Exception)
                          {
                          }
                        }

                        if (!delete) break;
                      }

                      // Shutdown is checked again right before the destructive step.
                      if (delete && !Configuration.ShutdownFlag)
                      {
                        // This is set before the deletion is attempted, so the cache-clear event
                        // fires even if the deletion below fails.
                        usergroupsDone = true;

                        IMailGatewayUserDirectory<IMailGatewayUser> userDir =
                          ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>
                          (true).Current;
                        try
                        {
                          // Delete users from usergroup
                          PluginUserList pluginUserList = new PluginUserList();
                          // Only the users of this group are collected, each set to
                          // UserTypeEnum.Status, and written back in a single SetUserList call.
                          foreach (IMailGatewayUser user in userDir.GetUserList())
                          {
                            if (user.UsergroupID.Equals(usergroup.UsergroupID))
                            {
                              user.UserType = UserTypeEnum.Status;
                              pluginUserList.Add(user);
                            }
                          }

                          userDir.SetUserList(pluginUserList);

                          // The group is removed only after its users have been written back. If
                          // either step fails, the error is logged and the group is not listed as
                          // deleted.
                          ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Remove(usergroup.UsergroupID);
                          emailOutputDELETED.Append(usergroup.Name + "<br/>");
                        }
                        catch (Exception ex)
                        {
                          base.PluginHost.PublishToErrorLog(this, ex);
                        }
                      }
                    }
                    else
                    {
                      // This is the two-day warning. Convert.ToInt32 rounds TotalDays, so a delete
                      // time 19.3 days ago gives 19 and is reported, on that day only. Unlicensed
                      // groups aged 49 or 50 days are reported on every weekday run until they
                      // reach 51 days.
                      if (Convert.ToInt32(fromDeleteProcessToNow.TotalDays) == UsergroupDataCheckerService.DELETE_DAYS - 2 ||
                        (fromCreationToNow.TotalDays >= UsergroupDataCheckerService.DELETE_DAYS + UsergroupDataCheckerService.TRIAL_DAYS - 2 && !HasValidLicense(licenseDataList, usergroup)))
                      {
                        emailOutputDELETE.Append(usergroup.Name + "<br/>");
                      }
                    }
                  }
                }

                // The deletion mail is sent only when either list has entries. An empty section
                // reads NO USERGROUPS.
                if (emailOutputDELETED.Length != 0 ||
                  emailOutputDELETE.Length != 0)
                {
                  IPluginMail mail = null;
                  try
                  {
                    ISolutionEmailFormatter formatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true);

                    string messageDELETE =
                      "<b>The following usergroups are eligible for deletion in 2 days:</b><br/><br/>" +
                      (emailOutputDELETE.Length == 0 ? "<i>NO USERGROUPS</i>" : emailOutputDELETE.ToString()) +
                      "<br/><br/><br/><b>The following usergroups have been deleted:</b><br/><br/>" +
                      (emailOutputDELETED.Length == 0 ? "<i>NO USERGROUPS</i>" : emailOutputDELETED.ToString());

                    mail = formatter.CreateSolutionEmail(messageDELETE, true, null);
                    mail.Subject = "Usergroup Data Checker Notification - DELETE USERGROUPS";
                    mail.From = MailStrategy.MailboxData.Empty;
                    // The X-Auto-Response-Suppress header asks receiving systems not to answer
                    // with delivery reports, out-of-office notices or auto-replies.
                    mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));

                    // Each configured address is converted to SMTP form. With no addresses the
                    // mail is built but never sent, and it is still disposed.
                    string[] notificationEmailAddresses = new string[_settings.NotificationEmailAddresses.Count];
                    for (int i = 0; i != notificationEmailAddresses.Length; i++)
                    {
                      notificationEmailAddresses[i] = MailStrategy.ConvertToSMTPAddress(_settings.NotificationEmailAddresses[i]);
                    }

                    if (notificationEmailAddresses.Length != 0)
                    {
                      base.PluginHost.SendMail<ISettings>(
                        PluginHostCallbackProcessingTypeEnum.None,
                        MailStrategy.ConvertToSMTPAddress("<noreply@mailgateway.example>"),
                        notificationEmailAddresses,
                        mail,
                        null);
                    }
                  }
                  finally
                  {
                    // The mail is disposed whether sending succeeded or threw.
                    if (mail != null)
                    {
                      mail.Dispose();
                      mail = null;
                    }
                  }
                }

                // The no-license mail is independent of the deletion mail and goes out whenever
                // any group was kept only because of its MX records.
                if (emailOutputNOLICENSE.Length != 0)
                {
                  IPluginMail mail = null;
                  try
                  {
                    ISolutionEmailFormatter formatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>(true);

                    string messageNOLICENSE =
                      "<b>The following usergroups are missing a license, but haven't changed their MX-record:</b><br/><br/>" +
                      emailOutputNOLICENSE.ToString();

                    mail = formatter.CreateSolutionEmail(messageNOLICENSE, true, null);
                    mail.Subject = "Usergroup Data Checker Notification";
                    mail.From = MailStrategy.MailboxData.Empty;
                    mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));

                    string[] notificationEmailAddresses = new string[_settings.NotificationEmailAddresses.Count];
                    for (int i = 0; i != notificationEmailAddresses.Length; i++)
                    {
                      notificationEmailAddresses[i] = MailStrategy.ConvertToSMTPAddress(_settings.NotificationEmailAddresses[i]);
                    }

                    if (notificationEmailAddresses.Length != 0)
                    {
                      base.PluginHost.SendMail<ISettings>(
                        PluginHostCallbackProcessingTypeEnum.None,
                        MailStrategy.ConvertToSMTPAddress("<noreply@mailgateway.example>"),
                        notificationEmailAddresses,
                        mail,
                        null);
                    }
                  }
                  finally
                  {
                    if (mail != null)
                    {
                      mail.Dispose();
                      mail = null;
                    }
                  }
                }

                // The cache-clear event is fired only when at least one deletion was attempted in
                // this pass.
                if (usergroupsDone)
                {
                  SolutionEventPool.Current.FireEvent("CLEARWEBADMINCACHE");
                }
              }
            }
            catch (Exception ex)
            {
              // An error in the weekday work is logged here, so the rest of the method, including
              // the rescheduling, still runs.
              base.PluginHost.PublishToErrorLog(this, ex);
            }

            break;
        }
      }
      catch (Exception ex)
      {
        base.PluginHost.PublishToErrorLog(this, ex);
      }
      finally
      {
        base.SyncObject.ReleaseReaderLock();
      }

      // Rescheduling happens after the lock is released, whatever the day or outcome, unless
      // shutdown has begun.
      if (!Configuration.ShutdownFlag)
      {
        StartTimer();
      }
    }

    /// <summary>
    /// Returns false only when the group has license data and its latest product-key ValidTo is 21
    /// or more days before now in UTC. For example, a latest ValidTo 25 days ago gives false, and
    /// one 10 days ago gives true. A group with no license data counts as valid.
    /// </summary>
    private static bool HasValidLicense(LicenseDataList licenseList, IUsergroup usergroup)
    {
      LicenseData licenseData = licenseList.GetLicenseDataByUsergroupID(usergroup.UsergroupID);

      if (licenseData != null)
      {
        // With no product keys, validTo stays DateTime.MinValue, the span is huge, and the license
        // counts as invalid.
        DateTime validTo = DateTime.MinValue;
        foreach (LicenseData.ProductKeyData productKey in licenseData.ProductKeys)
        {
          if (productKey.ValidTo > validTo)
          {
            validTo = productKey.ValidTo;
          }
        }

        TimeSpan fromValidDeleteToNow = DateTime.UtcNow - validTo;

        if (fromValidDeleteToNow.TotalDays >= UsergroupDataCheckerService.DELETE_DAYS)
        {
          return false;
        }
      }

      return true;
    }

    #endregion

    /// <summary>
    /// The scheduled run is removed before the base class disposes, so a disposed service is not
    /// called back by TaskTimer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      StopTimer();
      base.Dispose(disposing);
    }
  }
}
