/*
 * Schedules and sends notification e-mails for usergroups: daily, weekly and monthly statistics
 * reports, update-available notices, latest-news digests from an RSS feed and weekly
 * quarantined-mail counts, plus important-information and system-diagnostics tasks that select
 * their recipients. Starting the service arms one TaskTimer item per notification kind at the
 * configured hour and minute. Each handler removes its own item, works under the reader lock and
 * re-arms itself in a finally block, so the next run is computed afresh. Recipients come from a
 * NotificationList kept in configuration and filtered by type flag. A mail body is built per
 * usergroup and cloned for each address. Settings loading, task start and stop, and disposal take
 * writer locks, and subclasses supply the supported mail directions and optional start and stop
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Reflection;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Platform;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Update;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Data.Statistics.Visualization;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.Resources.Text;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager
{
    /// <summary>
    /// That class provides notification managing functionality.
    /// </summary>
    public abstract class NotificationManagerService<TUserType> : PluginService, ISystemPlugin
        where TUserType : IEnterpriseUser
    {
        #region MODULE INFORMATION    
        /// <summary>
        /// Module identity returned by the ModuleGUID property.
        /// </summary>
        public static readonly Guid MODULE_GUID = new Guid("{6BAE2BAC-E527-496e-AC8C-6925903E745E}");
        /// <summary>
        /// Same identifier as MODULE_GUID in string form; being a const string, it can be used
        /// where a compile-time constant is required, such as attribute arguments.
        /// </summary>
        private const string SW_MODULE_GUID = "{6BAE2BAC-E527-496e-AC8C-6925903E745E}";
        #endregion

        #region SETTINGS
        /// <summary>
        /// Persisted settings of this plugin: the time of day at which every notification task
        /// fires. LoadSettingsCallback copies SendHour and SendMinute into the service fields, and
        /// CreateDefaultSettings supplies an instance holding the defaults below.
        /// </summary>
        [Serializable()]
        private sealed class NotificationManagerSettings : Settings, IAutomateSerialization
        {
            /// <summary>
            /// The defaults give a send time of 00:05, five minutes past midnight.
            /// </summary>
            public const int DEFAULT_HOUR = 0;
            public const int DEFAULT_MINUTE = 5;
            public const int DEFAULT_SECOND = 0;

            /// <summary>
            /// Read as the hour of every schedule, including the weekly Monday runs and the monthly
            /// first-day run.
            /// </summary>
            public int SendHour = DEFAULT_HOUR;
            public int SendMinute = DEFAULT_MINUTE;

            #region ICStorable Members

            public NotificationManagerSettings() : base()
            {
            }

            /// <summary>
            /// Serialization constructor; all restoring of stored values is left to the base
            /// constructor.
            /// </summary>
            public NotificationManagerSettings(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
            #endregion
        }
        #endregion

        #region DELEGATES
        /// <summary>
        /// Each delegate type wraps one private handler when a TaskTimer.TaskItem is created, so
        /// the timer calls that handler with no arguments at the item's execution time.
        /// </summary>
        private delegate void DailyStatistics();
        private delegate void WeeklyStatistics();
        private delegate void MonthlyStatistics();
        private delegate void UpdateAvailableCheck();
        private delegate void ImportantInformationCheck();
        private delegate void LatestNewsCheck();
        private delegate void QuarantinedEmailCountCheck();
        private delegate void SystemDiagnosticsCheck();
        #endregion

        #region FIELDS
        #region EMAIL TEMPLATES
        /// <summary>
        /// Template file names are resolved against Configuration.EmailTemplatePath. The
        /// statistics, update and quarantine notices share one template, while latest news has its
        /// own with an extra image marker. {CONTENT} is replaced by the generated HTML body, and
        /// {TITLE} is replaced by the product name in statistics mails.
        /// </summary>
        private const string DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME = "NotificationManagerTemplate.eml";
        private const string DAILY_STATISTICS_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
        private const string NOTIFICATION_MAIL_TITLE_MARKER = "{TITLE}";
        private const string UPDATE_AVAILABLE_NOTIFICATION_MAIL_FILENAME = "NotificationManagerTemplate.eml";
        private const string UPDATE_AVAILABLE_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
        private const string LATEST_NEWS_NOTIFICATION_MAIL_FILENAME = "NotificationLatestNewsTemplate.eml";
        private const string LATEST_NEWS_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
        private const string LATEST_NEWS_NOTIFICATION_MAIL_IMAGE_MARKER = "{ARROWIMG}";
        private const string QUARANTINED_EMAIL_COUNT_NOTIFICATION_MAIL_FILENAME = "NotificationManagerTemplate.eml";
        private const string QUARANTINED_EMAIL_COUNT_NOTIFICATION_MAIL_MARKER = "{CONTENT}";
        #endregion

        /// <summary>
        /// Recurring time of sending notification messages
        /// </summary>
        private int _notificationHour;
        /// <summary>
        /// The hour field starts at the int default of 0 and the minute at DEFAULT_MINUTE, so
        /// before any settings are loaded the schedule already matches the settings defaults of
        /// 00:05.
        /// </summary>
        private int _notificationMinute = NotificationManagerSettings.DEFAULT_MINUTE;

        /// <summary>
        /// One timer item per notification kind, null when that kind is not scheduled. Start
        /// methods assign a new item and the matching stop methods remove and clear it. Each
        /// handler stops its own item before running and starts a new one when done.
        /// </summary>
        private TaskTimer.TaskItem _taskItemDailyStatistics;
        private TaskTimer.TaskItem _taskItemWeeklyStatistics;
        private TaskTimer.TaskItem _taskItemMonthlyStatistics;
        private TaskTimer.TaskItem _taskItemUpdateAvailable;
        private TaskTimer.TaskItem _taskItemImportantInformation;
        private TaskTimer.TaskItem _taskItemLatestNews;
        private TaskTimer.TaskItem _taskItemQuarantinedEmailCount;
        private TaskTimer.TaskItem _taskItemSystemDiagnostics;

        /// <summary>
        /// Cached notification list read by BuildNotificationEntryList. It is loaded in
        /// LoadSettingsCallback, replaced by SetNotificationList and cleared in Dispose; it stays
        /// null until settings have been loaded.
        /// </summary>
        private NotificationList _notificationList;
        /// <summary>
        /// Guards the send time and the cached list: handlers read under the reader lock and
        /// LoadSettingsCallback writes under the writer lock. Task start and stop lock
        /// base.SyncObject, the base class's lock, rather than this field.
        /// </summary>
        private IReaderWriterLock _readerWriterLock = new ReaderWriterLock();
        #endregion

        #region CONSTRUCTOR
        /// <summary>
        /// Protected because the class is abstract; a subclass supplies SupportedMailDirections and
        /// the user type used when counting quarantined mail.
        /// </summary>
        protected NotificationManagerService() : base()
        {
        }
        #endregion

        #region PLUGIN CALLBACK INTERFACE
        /// <summary>
        /// Starting the plugin.
        /// </summary>
        protected override void StartPluginServiceCallback()
        {
            // Arms every notification task at the currently loaded send time.
            StartInternal();
        }
        #endregion

        /// <summary>
        /// Fallback used by GetNotificationList when configuration holds no list. The base version
        /// returns an empty list, so every handler finds no recipients until a list is stored.
        /// </summary>
        protected virtual NotificationList CreateDefaultNotificationList()
        {
            return new NotificationList();
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.BoundUsergroup)]
        public void AddImportantInformation(Guid userID, string message, DatabaseLogLevelEnum level)
        {
            // Stores the message as a Notification-type database log entry at the given level for
            // the given user; no mail is sent from here.
            EnterpriseDataManager.Current.AddLogMessage(
                DatabaseLogTypeEnum.Notification,
                level,
                message,
                userID);
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.BoundUsergroup)]
        public NotificationList GetNotificationList()
        {
            // The "as" cast yields null both when nothing is stored under this section and key and
            // when the stored value has another type; either case falls back to the default list.
            NotificationList rv =
                EnterpriseDataManager.Current.GetConfigurationValue("NotificationManagerService", "list") as NotificationList;

            if (rv == null)
            {
                rv = CreateDefaultNotificationList();
            }

            return rv;
        }

        [PluginMethodInvokeType(PluginInvokeTypeEnum.BoundUsergroup)]
        public void SetNotificationList(NotificationList list)
        {
            // The list is persisted first and then cached, so handlers pick it up on their next
            // run; the schedules keep their current times.
            EnterpriseDataManager.Current.SetConfigurationValue("NotificationManagerService", "list", list);
            _notificationList = list;
        }

        public bool Visible
        {
            // The plugin reports itself as not visible; the getter returns false unconditionally.
            get { return false; }
        }

        /// <summary>
        /// Stopping the plugin
        /// </summary>
        protected override void StopPluginServiceCallback()
        {
            // Removes all scheduled notification tasks.
            StopInternal();
        }
        protected override void LoadSettingsCallback(ISettings settings)
        {
            // Settings of any other type are ignored, leaving the current send time and list as
            // they are.
            if (settings is NotificationManagerSettings)
            {
                NotificationManagerSettings pluginSettings =
                    settings as NotificationManagerSettings;

                // The writer lock waits until no handler holds the reader lock, so a running
                // notification sees either the old or the new list and send time, never a partial
                // update.
                _readerWriterLock.AcquireWriterLock();
                try
                {
                    _notificationHour = pluginSettings.SendHour;
                    _notificationMinute = pluginSettings.SendMinute;
                    // The list is re-read from configuration on every settings load, replacing
                    // anything cached earlier. A new hour and minute only affect runs scheduled
                    // after this point: an armed task keeps its time until its handler re-arms it
                    // or Restart runs.
                    _notificationList = GetNotificationList();
                }
                finally
                {
                    _readerWriterLock.ReleaseWriterLock();
                }
            }
        }

        protected override ISettings CreateDefaultSettings()
        {
            // Default settings send at 00:05.
            return new NotificationManagerSettings();
        }

        public override Type PluginAdmin
        {
            // No administration type is offered for this plugin.
            get { return null; }
        }

        public override string GetModuleDescription(int languageID)
        {
            // Description text in the requested language, taken from the plugin's own text
            // section.
            return NotificationManagerServiceTextSection.GetText(
                languageID,
                NotificationManagerServiceTextSection.DESCRIPTION);
        }

        public override string GetModuleFullName(int languageID)
        {
            return NotificationManagerServiceTextSection.GetText(
                languageID,
                NotificationManagerServiceTextSection.MODULENAME);
        }

        public override System.Guid ModuleGUID
        {
            get { return MODULE_GUID; }
        }

        public override Guid UpdateModuleGUID
        {
            // An empty GUID is returned as the update module identifier.
            get { return Guid.Empty; }
        }
        #region PROPERTIES
        /// <summary>
        /// This property hides the base SyncObject. Inside this class an unqualified SyncObject, as
        /// used by the quarantine handler, is _readerWriterLock, while base.SyncObject is the base
        /// class's lock used by start, stop and Restart.
        /// </summary>
        protected IReaderWriterLock SyncObject
        {
            get { return _readerWriterLock; }
        }
        /// <summary>
        /// Send time as read by the schedules, exposed for subclasses.
        /// </summary>
        protected int NotificationHour
        {
            get { return _notificationHour; }
        }

        protected int NotificationMinute
        {
            get { return _notificationMinute; }
        }

        /// <summary>
        /// Cached list for subclasses; it may be null until settings have been loaded.
        /// </summary>
        protected NotificationList NotificationList
        {
            get { return _notificationList; }
        }
        #endregion

        #region OTHER METHODS
        /// <summary>
        /// Applies a settings change. Tasks are stopped, settings are reloaded through
        /// LoadSettingsCallback, and tasks are started again, so every schedule is recalculated
        /// from the new hour and minute. The base writer lock is held across all three steps so no
        /// other start or stop can run in between.
        /// </summary>
        private void Restart()
        {
            base.SyncObject.AcquireWriterLock();
            try
            {
                StopInternal();

                LoadSettingsCallback(GetSettings());

                StartInternal();
            }
            finally
            {
                base.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Hook for subclasses, called after the built-in tasks are stopped while base.SyncObject
        /// is held for writing.
        /// </summary>
        protected virtual void StopInternalCallback()
        {
        }
        private void StopInternal()
        {
            base.SyncObject.AcquireWriterLock();
            try
            {
                // Each of the eight stop methods tolerates a task that was never started, so
                // StopInternal may run before StartInternal or twice in a row.
                StopDailyStatisticsTask();
                StopWeeklyStatisticsTask();
                StopMonthlyStatisticsTask();
                StopUpdateAvailableTask();
                StopImportantInformationTask();
                StopLatestNewsTask();
                StopWeeklyQuarantinedEmailCountTask();
                StopSystemDiagnosticsCheckTask();

                // Runs last, after every built-in task has been removed.
                StopInternalCallback();
            }
            finally
            {
                base.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The null check makes a repeated stop harmless. The item is removed from the timer only
        /// when a timer exists, but it is disposed and cleared either way, so a later start creates
        /// a fresh item.
        /// </summary>
        private void StopDailyStatisticsTask()
        {
            if (_taskItemDailyStatistics != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemDailyStatistics);
                }

                _taskItemDailyStatistics.Dispose();
                _taskItemDailyStatistics = null;
            }
        }
        private void StopWeeklyStatisticsTask()
        {
            if (_taskItemWeeklyStatistics != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemWeeklyStatistics);
                }

                _taskItemWeeklyStatistics.Dispose();
                _taskItemWeeklyStatistics = null;
            }
        }
        private void StopMonthlyStatisticsTask()
        {
            if (_taskItemMonthlyStatistics != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemMonthlyStatistics);
                }

                _taskItemMonthlyStatistics.Dispose();
                _taskItemMonthlyStatistics = null;
            }
        }

        private void StopUpdateAvailableTask()
        {
            if (_taskItemUpdateAvailable != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemUpdateAvailable);
                }

                _taskItemUpdateAvailable.Dispose();
                _taskItemUpdateAvailable = null;
            }
        }

        private void StopImportantInformationTask()
        {
            if (_taskItemImportantInformation != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemImportantInformation);
                }

                _taskItemImportantInformation.Dispose();
                _taskItemImportantInformation = null;
            }
        }

        private void StopLatestNewsTask()
        {
            if (_taskItemLatestNews != null)
            {
                if (TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(_taskItemLatestNews);
                }

                _taskItemLatestNews.Dispose();
                _taskItemLatestNews = null;
            }
        }

        /// <summary>
        /// Unlike the first six stop methods, this one does nothing while
        /// Configuration.ShutdownFlag is set or when no timer exists. It removes the item through
        /// the ref overload with true, leaving clearing and disposal of the field to that call.
        /// </summary>
        private void StopWeeklyQuarantinedEmailCountTask()
        {
            if ((_taskItemQuarantinedEmailCount != null) &&
                (!Configuration.ShutdownFlag) &&
                (TaskTimer.Current != null))
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItemQuarantinedEmailCount, true);
            }
        }

        /// <summary>
        /// Same conditions and removal path as the quarantine stop method above.
        /// </summary>
        private void StopSystemDiagnosticsCheckTask()
        {
            if ((_taskItemSystemDiagnostics != null) &&
                (!Configuration.ShutdownFlag) &&
                (TaskTimer.Current != null))
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItemSystemDiagnostics, true);
            }
        }

        /// <summary>
        /// Hook for subclasses, called after all built-in tasks are scheduled while base.SyncObject
        /// is held for writing.
        /// </summary>
        protected virtual void StartInternalCallback()
        {
        }
        private void StartInternal()
        {
            // Held for writing so a concurrent stop or Restart cannot interleave with scheduling.
            base.SyncObject.AcquireWriterLock();
            try
            {
                StartDailyStatisticsTask();
                StartWeeklyStatisticsTask();
                StartMonthlyStatisticsTask();
                StartUpdateAvailableTask();
                StartImportantInformationTask();
                StartLatestNewsTask();
                StartWeeklyQuarantinedEmailCountTask();
                StartSystemDiagnosticsCheckTask();

                // Runs last, after every built-in task has been armed.
                StartInternalCallback();
            }
            finally
            {
                base.SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Schedules the next latest-news check at the next daily occurrence of the send time; with
        /// the defaults that is the next 00:05. Unlike the stop methods there is no check on
        /// TaskTimer.Current, so a timer must exist whenever any start method runs. The field is
        /// overwritten, so the previous item must already have been stopped.
        /// </summary>
        private void StartLatestNewsTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

            _taskItemLatestNews = new TaskTimer.TaskItem(executionTime, new LatestNewsCheck(OnLatestNewsCheck));
            TaskTimer.Current.AddTaskItem(_taskItemLatestNews);
        }

        private void StartImportantInformationTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

            _taskItemImportantInformation = new TaskTimer.TaskItem(executionTime, new ImportantInformationCheck(OnImportantInformationCheck));
            TaskTimer.Current.AddTaskItem(_taskItemImportantInformation);
        }

        private void StartUpdateAvailableTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

            _taskItemUpdateAvailable = new TaskTimer.TaskItem(executionTime, new UpdateAvailableCheck(OnUpdateAvailableCheck));
            TaskTimer.Current.AddTaskItem(_taskItemUpdateAvailable);
        }

        /// <summary>
        /// Monthly recurrence on day 1 at the send time with seconds 0; the argument order differs
        /// from the weekly overload below.
        /// </summary>
        private void StartMonthlyStatisticsTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Monthly, 1, _notificationHour, _notificationMinute, 0);

            _taskItemMonthlyStatistics = new TaskTimer.TaskItem(executionTime, new MonthlyStatistics(OnMonthlyStatistics));
            TaskTimer.Current.AddTaskItem(_taskItemMonthlyStatistics);
        }

        private void StartWeeklyStatisticsTask()
        {
            // Weekly recurrence on Monday at the send time with seconds 0.
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

            _taskItemWeeklyStatistics = new TaskTimer.TaskItem(executionTime, new WeeklyStatistics(OnWeeklyStatistics));
            TaskTimer.Current.AddTaskItem(_taskItemWeeklyStatistics);
        }

        private void StartDailyStatisticsTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

            _taskItemDailyStatistics = new TaskTimer.TaskItem(executionTime, new DailyStatistics(OnDailyStatistics));
            TaskTimer.Current.AddTaskItem(_taskItemDailyStatistics);
        }

        /// <summary>
        /// Quarantine counts use the same Monday schedule and time as the weekly statistics.
        /// </summary>
        private void StartWeeklyQuarantinedEmailCountTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

            _taskItemQuarantinedEmailCount = new TaskTimer.TaskItem(executionTime, new QuarantinedEmailCountCheck(OnQuarantinedEmailCountCheck));
            TaskTimer.Current.AddTaskItem(_taskItemQuarantinedEmailCount);
        }

        /// <summary>
        /// System diagnostics also run on the Monday schedule at the send time.
        /// </summary>
        private void StartSystemDiagnosticsCheckTask()
        {
            DateTime executionTime =
                TaskTimer.CalculateExecutionTime(DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

            _taskItemSystemDiagnostics = new TaskTimer.TaskItem(executionTime, new SystemDiagnosticsCheck(OnSystemDiagnostics));
            TaskTimer.Current.AddTaskItem(_taskItemSystemDiagnostics);
        }

        /// <summary>
        /// Returns the entries whose Type contains every bit of the requested type. For example, an
        /// entry of type DailyStatistics | WeeklyStatistics is returned for either of those, but an
        /// entry of DailyStatistics alone is not returned for WeeklyStatistics. Callers hold the
        /// reader lock. If the cached list is null, the foreach throws and the handler's catch
        /// block publishes the exception.
        /// </summary>
        private List<NotificationEntry> BuildNotificationEntryList(NotificationTypeEnum notificationType)
        {
            List<NotificationEntry> rv = new List<NotificationEntry>();

            foreach (NotificationEntry entry in _notificationList)
            {
                if ((entry.Type & notificationType) ==
                    notificationType)
                {
                    rv.Add(entry);
                }
            }

            return rv;
        }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Mail directions that get their own section and graph in the statistics report. Incoming
        /// is linked and graphed in the overview whether or not it is listed here.
        /// </summary>
        protected abstract MailDirectionEnum[] SupportedMailDirections { get; }

        /// <summary>
        /// The subject is the prefix, " :: " and the machine name. For example, the prefix "Latest
        /// news" on host SRV1 gives "Latest news :: SRV1".
        /// </summary>
        protected static string FormatNotificationEmailSubject(string subjectPrefix, IUsergroup usergroup)
        {
            return subjectPrefix + " :: " + EnvironmentEx.MachineName;
        }

        /// <summary>
        /// Builds an HTML block of four bold-labelled lines: company name, contact, company e-mail
        /// address and server host name, each followed by a line break. Labels come from
        /// CommonPhrases in the given language and values from Configuration and the machine name.
        /// </summary>
        protected static string FormatNotificationEmailHeader(int languageID)
        {
            StringBuilder sb = new StringBuilder(512);
            sb
                .Append("<b>").Append(CommonPhrases.GetText(languageID, CommonPhrases.MESSAGE_COMPANY)).Append(":</b> ").Append(Configuration.CompanyName)
                .Append("<br/><b>").Append(CommonPhrases.GetText(languageID, CommonPhrases.MESSAGE_CONTACT)).Append(":</b> ").Append(Configuration.CompanyContact)
                .Append("<br/><b>").Append(CommonPhrases.GetText(languageID, CommonPhrases.MESSAGE_COMPANYEMAILADDRESS)).Append(":</b> ").Append(Configuration.CompanyEmail)
                .Append("<br/><b>").Append(CommonPhrases.GetText(languageID, CommonPhrases.MESSAGE_SERVERHOST)).Append(":</b> ").Append(EnvironmentEx.MachineName)
                .Append("<br/>");

            return sb.ToString();
        }
        #endregion



        #region UPDATE AVAILABLE
        /// <summary>
        /// Sends the update notice. Recipients are grouped by usergroup. For each group, the update
        /// state of every included product is queried, and a body is built only when there is
        /// something to report; the shared group mail is then cloned per recipient. Any exception
        /// ends the run, while the finally block releases the lock, disposes the mail and template
        /// and re-arms the daily task.
        /// </summary>
        private void OnUpdateAvailableCheck()
        {
            // Removing the item first keeps the timer from firing this handler again while it
            // runs; the finally block schedules the next day.
            StopUpdateAvailableTask();

            #region DECL
            IASCIIStringBuffer mailTemplate = null;
            IPluginMail mail = null;
            #endregion

            try
            {
                // The reader lock keeps the cached list stable while the run reads it.
                _readerWriterLock.AcquireReaderLock();

                mailTemplate = new ASCIIStringBuffer();
                // The template is loaded once per run and reused for every group's mail.
                FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, UPDATE_AVAILABLE_NOTIFICATION_MAIL_FILENAME), mailTemplate, false);

                // Update settings are fetched from the update manager plugin by GUID. If the call
                // returns nothing or another type, no notice is sent at all in this run.
                UpdateManagerService.UpdateSettings updateSettings = PluginHost.PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "GetSettings", null, true) as UpdateManagerService.UpdateSettings; 
                if (updateSettings != null)
                {
                    List<NotificationEntry> updateList = BuildNotificationEntryList(NotificationTypeEnum.UpdateAvailable);
                    if (updateList.Count > 0)
                    {
                        IUsergroup usergroup = null;

                        // Recipients are ordered by UniqueID. A new mail is built each time the
                        // usergroup differs from the previous entry's, so entries of one group
                        // share a mail only while they are adjacent in this order.
                        updateList.Sort(
                            delegate(NotificationEntry n1, NotificationEntry n2)
                            { return n1.UniqueID.CompareTo(n2.UniqueID); });

                        foreach (NotificationEntry notificationEntry in updateList)
                        {
                            // On the first entry mail is null, so the usergroup comparison is
                            // skipped and the still-null usergroup is not dereferenced. When the
                            // previous group produced no body, mail stays null and the body is
                            // recomputed for the next entry, even within the same group.
                            if ((mail == null) || (notificationEntry.UsergroupID != usergroup.UsergroupID))
                            {
                                if (mail != null)
                                {
                                    mail.Dispose();
                                    mail = null;
                                }

                                // The usergroup is resolved from the directory provider, and its
                                // default language is used for every text in this group's mail.
                                usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(notificationEntry.UsergroupID);

                                StringBuilder updateInfo = new StringBuilder(1024);
                                foreach (ProductUpdateSetting setting in updateSettings)
                                {
                                    // Only products flagged IncludeUpdateSettings are reported.
                                    if (setting.IncludeUpdateSettings)
                                    {
                                        // The update manager returns an object array. Element 0 is
                                        // converted to a Boolean saying an update exists, and
                                        // element 1 is read as the update text.
                                        object[] checkForUpdateResult =
                                             PluginHost.PluginMethodInvocation(
                                                UpdateManagerService.MODULE_GUID,
                                                "CheckForUpdate",
                                                new object[] { setting.ModuleGUID, usergroup.DefaultLanguageID },
                                                true) as object[];

                                        if ((checkForUpdateResult != null) &&
                                            Convert.ToBoolean(checkForUpdateResult[0]))
                                        {
                                            // Blocks are separated by two line breaks only when
                                            // something already precedes them, so the collected
                                            // text never starts with a blank gap.
                                            if (updateInfo.Length > 0)
                                            {
                                                updateInfo.Append("<br/><br/>");
                                            }

                                            updateInfo.Append(setting.GetModuleFullName(usergroup.DefaultLanguageID) + ":<br/><i>" + (checkForUpdateResult[1] as string) + "</i>");
                                        }

                                        // A warning line is added once missed updates exceed a
                                        // positive threshold. With a threshold of 3, a count of 4
                                        // adds the line and a count of 3 does not. A threshold of
                                        // 0 disables the check.
                                        if ((setting.MissedUpdateCountNotificationThreshold > 0) &&
                                            (setting.MissedUpdateCount > setting.MissedUpdateCountNotificationThreshold))
                                        {
                                            if (updateInfo.Length > 0)
                                            {
                                                updateInfo.Append("<br/><br/>");
                                            }

                                            // The localized message is used as a format string
                                            // that receives the module name and the missed count
                                            // as arguments 0 and 1, wrapped in red font tags.
                                            updateInfo.Append(
                                                string.Format(
                                                    "<font color=\"#ff0000\">" +
                                                    NotificationManagerServiceTextSection.GetText(
                                                        usergroup.DefaultLanguageID,
                                                        NotificationManagerServiceTextSection.MANY_MISSED_UPDATE_MESSAGE) +
                                                    "</font>",
                                                    setting.GetModuleFullName(usergroup.DefaultLanguageID),
                                                    setting.MissedUpdateCount));
                                        }
                                    }
                                }

                                // Subclasses may append further text. The base version adds
                                // Windows update titles on Thursdays.
                                GetAdditionalUpdateInfo(updateInfo, usergroup.DefaultLanguageID);

                                // With nothing to report no mail is built, mail remains null and
                                // no recipient of this group is sent anything.
                                if (updateInfo.Length > 0)
                                {
                                    StringBuilder sb = new StringBuilder(512);

                                    // The body consists of a bold heading, the company header
                                    // block and then the collected update text.
                                    sb
                                        .Append("<b>").Append(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.UPDATE_NOTIFICATION_HEADER))
                                        .Append(":</b><br/><br/>")
                                        .Append(FormatNotificationEmailHeader(usergroup.DefaultLanguageID))    
                                        .Append("<br/><br/>")
                                        .Append(updateInfo.ToString());

                                    mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);
                                    // The template's content marker is replaced with the body, and
                                    // the From address is set to the usergroup's system sender.
                                    mail.HtmlBody = mail.HtmlBody.Replace(UPDATE_AVAILABLE_NOTIFICATION_MAIL_CONTENT_MARKER, sb.ToString());
                                    mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.NEW_UPDATE_AVAILABLE), usergroup);
                                    mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));

                                    // X-Auto-Response-Suppress asks Exchange-compatible servers
                                    // not to send delivery, non-delivery, read or out-of-office
                                    // receipts or automatic replies for this notice.
                                    mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                                }
                            }

                            if (mail != null)
                            {
                                List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);

                                to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(notificationEntry.EmailAddress)));
                                // To is replaced for each entry, so the group mail carries only
                                // the current recipient when it is cloned.
                                mail.To = to;

                                // Each recipient gets a clone, which is solution-formatted, sent
                                // and disposed, while the group mail is kept for the next entry of
                                // the same group.
                                IPluginMail mailForSending = mail.Clone() as IPluginMail;
                                try
                                {
                                    PluginHost.FormatSolutionEmail(mailForSending, usergroup.UsergroupID);

                                    // Success is logged to the activity log only when SendMail
                                    // returns true; a false result is not logged anywhere.
                                    if (PluginHost.SendMail(
                                            PluginHostCallbackProcessingTypeEnum.SendMail,
                                            MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                            new string[] { MailStrategy.ConvertToSMTPAddress(notificationEntry.EmailAddress) },
                                            mailForSending,
                                            null))
                                    {
                                        if (ActivityLog.Enabled)
                                        {
                                            ActivityLog.LogActivityEvent(
                                                EnterpriseActivityTypeEnum.adNotificationEmail,
                                                ActivityStatusEnum.Successful,
                                                "Update Notification E-mail sent to " + notificationEntry.EmailAddress);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (mailForSending != null)
                                    {
                                        mailForSending.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are published when the exception log is enabled and otherwise
                // dropped. In either case the remaining recipients are skipped for this run.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                // Cleanup and re-arming run whether or not the run failed, so the daily check
                // keeps recurring.
                _readerWriterLock.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartUpdateAvailableTask();
            }
        }

        /// <summary>
        /// Appends Windows update titles on Thursdays only, and only when the cached list is
        /// non-empty and its UTC timestamp is less than 8 days old: a list stamped 7 days ago is
        /// included, while one stamped 9 days ago is not. Errors are published at error level and
        /// are not passed to the caller, so a failing cache does not stop the update notice.
        /// </summary>
        protected virtual void GetAdditionalUpdateInfo(StringBuilder updateInfo, int languageID)
        {
            DateTime now = DateTime.Now;
            if (now.DayOfWeek == DayOfWeek.Thursday)
            {
                try
                {
                    WindowsUpdateEntryList updateList;
                    if (ObjectContainer.ResolveSingleton<WindowsUpdateEntryCache>().TryGet(out updateList) &&
                        (updateList != null) &&
                        (updateList.Count > 0))
                    {
                        if (updateList.UTCTimeStamp > DateTime.UtcNow.AddDays(-8))
                        {
                            if (updateInfo.Length > 0)
                            {
                                updateInfo.Append("<br/><br/>");
                            }

                            updateInfo.AppendFormat(
                                "<b>{0}</b><br/>{1}:<br/><br/>",
                                WindowsUpdateMonitorServiceTextResource.GetText(languageID, WindowsUpdateMonitorServiceTextResource.WINDOWS_UPDATE_NOTIFICATION_HEADER),
                                WindowsUpdateMonitorServiceTextResource.GetText(languageID, WindowsUpdateMonitorServiceTextResource.WINDOWS_UPDATE_SECURITY_INFORMATION));

                            // Each cached entry becomes one HTML list item holding its title,
                            // inserted as it is.
                            updateInfo.Append("<ul>");

                            foreach (WindowsUpdateEntry entry in updateList)
                            {
                                updateInfo.Append("<li>");
                                updateInfo.Append(entry.Title);
                                updateInfo.Append("</li>");
                            }

                            updateInfo.Append("</ul>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, false);
                    }
                }
            }
        }
        #endregion

        #region IMPORTANT INFORMATION
        private void OnImportantInformationCheck()
        {
            // Like the other handlers, this removes its item, selects the matching entries under
            // the reader lock, publishes any exception and re-arms the daily task in finally, so
            // it keeps recurring even after a failure.
            StopImportantInformationTask();

            try
            {
                _readerWriterLock.AcquireReaderLock();

                BuildNotificationEntryList(NotificationTypeEnum.ImportantInformation);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                _readerWriterLock.ReleaseReaderLock();

                StartImportantInformationTask();
            }
        }
        #endregion

        #region LATEST NEWS
        /// <summary>
        /// Mails RSS items published since the last recorded news time stamp to every latest-news
        /// recipient, then stores the newest item time. The stamp is a UTC file time kept as
        /// invariant text in the solution setting "LastNewsDate".
        /// </summary>
        private void OnLatestNewsCheck()
        {
            IRssItemList items = null;
            IRssItemList latestItems = null;
            RssProvider rssProvider = null;
            string rssUrl = string.Empty;

            #region DECL
            IPluginMail mail = null;
            IASCIIStringBuffer mailTemplate = null;
            #endregion

            // Removed first so the timer does not fire this handler again while it runs.
            StopLatestNewsTask();

            try
            {
                _readerWriterLock.AcquireReaderLock();

                mailTemplate = new ASCIIStringBuffer();
                // The template is loaded before recipients are checked, so it is loaded even when
                // nobody subscribes to latest news.
                FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, LATEST_NEWS_NOTIFICATION_MAIL_FILENAME), mailTemplate, false);

                List<NotificationEntry> list = BuildNotificationEntryList(NotificationTypeEnum.LatestNews);
                if (list.Count > 0)
                {
                    string lastNewsDateTimeStamp = EnterpriseDataManager.Current.GetSolutionSetting("LastNewsDate");

                    // With no stored stamp, the start of today in file time is used, so the first
                    // run mails only items published since local midnight.
                    if (string.IsNullOrEmpty(lastNewsDateTimeStamp))
                    {
                        lastNewsDateTimeStamp = DateTime.Today.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
                    }

                    long latestDateTimeStampUtc;
                    // An unparsable stored stamp skips the whole run, so nothing is sent and the
                    // stamp is not updated.
                    if (long.TryParse(lastNewsDateTimeStamp, out latestDateTimeStampUtc))
                    {
                        long newLatestDateTimeStampUtc = latestDateTimeStampUtc;

                        rssProvider = new RssProvider();
                        // When GetLatestNews returns false, nothing is sent and the stored stamp
                        // is kept.
                        bool result = rssProvider.GetLatestNews(out items, out rssUrl);
                        if (result)
                        {
                            latestItems = new RssItemList();

                            foreach (RssItem item in items)
                            {
                                long itemDateTimeStampUtc = item.PubDate.ToFileTimeUtc();

                                // Take a stored stamp S and items at S-1, S+5 and S+3: the last
                                // two are collected and the new stamp becomes S+5. An item exactly
                                // at S is not sent again, since the comparison is strict.
                                if (itemDateTimeStampUtc > latestDateTimeStampUtc)
                                {
                                    latestItems.Add(item);

                                    if (itemDateTimeStampUtc > newLatestDateTimeStampUtc)
                                    {
                                        newLatestDateTimeStampUtc = itemDateTimeStampUtc;
                                    }
                                }
                            }

                            // When no newer items exist, nothing is sent and the stored stamp
                            // stays unchanged.
                            if (latestItems.Count > 0)
                            {
                                // Unlike the other handlers, this list is not sorted, so a mail is
                                // rebuilt whenever the usergroup differs from the preceding
                                // entry's.
                                IUsergroup usergroup = null;
                                string itemBody = string.Empty;
                                foreach (NotificationEntry entry in list)
                                {
                                    // The per-entry try keeps a failing recipient from stopping
                                    // the others; its exception is published and the loop
                                    // continues.
                                    try
                                    {
                                        if ((mail == null) || (entry.UsergroupID != usergroup.UsergroupID))
                                        {
                                            if (mail != null)
                                            {
                                                mail.Dispose();
                                                mail = null;
                                                // itemBody is reset along with the old mail, so each
                                                // group's body is rebuilt from the same latest items
                                                // instead of growing.
                                                itemBody = string.Empty;
                                            }

                                            usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(entry.UsergroupID);

                                            foreach (RssItem item in latestItems)
                                            {
                                                // Each item contributes a line break plus its
                                                // Outlook-style HTML. The body text is the same for
                                                // every group; only subject language and sender
                                                // differ.
                                                itemBody = itemBody + "<br/>" + item.GetOutlookOutput();
                                            }

                                            if (!string.IsNullOrEmpty(itemBody))
                                            {
                                                // The arrow image marker inside the item HTML is
                                                // replaced by a fixed cid: reference.
                                                itemBody = itemBody.Replace(LATEST_NEWS_NOTIFICATION_MAIL_IMAGE_MARKER, "cid:424b6aa5-5251-4a7f-8bcb-202c0ea7d4fc@enterprise.pellalor.com");

                                                mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);
                                                mail.HtmlBody = mail.HtmlBody.Replace(LATEST_NEWS_NOTIFICATION_MAIL_CONTENT_MARKER, itemBody);
                                                mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.LATEST_NEWS), usergroup);
                                                mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));

                                                mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                                            }
                                        }

                                        if (mail != null)
                                        {
                                            // Headers classified as Unknown are removed from the
                                            // group mail before each send.
                                            foreach (MailHeaderItem mhi in mail.AllHeaders.GetMailHeaderByType(MailHeaderTypeEnum.Unknown))
                                            {
                                                mail.AllHeaders.Remove(mhi);
                                            }

                                            List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);

                                            to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(entry.EmailAddress)));
                                            mail.To = to;

                                            IPluginMail mailForSending = mail.Clone() as IPluginMail;
                                            try
                                            {
                                                PluginHost.FormatSolutionEmail(mailForSending, usergroup.UsergroupID);

                                                if (PluginHost.SendMail(
                                                        PluginHostCallbackProcessingTypeEnum.SendMail,
                                                        MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                                        new string[] { MailStrategy.ConvertToSMTPAddress(entry.EmailAddress) },
                                                        mailForSending,
                                                        null))
                                                {
                                                    if (ActivityLog.Enabled)
                                                    {
                                                        ActivityLog.LogActivityEvent(
                                                            EnterpriseActivityTypeEnum.adNotificationEmail,
                                                            ActivityStatusEnum.Successful,
                                                            "Latest News E-mail sent to " + entry.EmailAddress);
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                if (mailForSending != null)
                                                {
                                                    mailForSending.Dispose();
                                                }
                                            }
                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        if (ExceptionLog.Enabled)
                                        {
                                            ExceptionLog.Publish(ex);
                                        }
                                    }
                                }
                                // The new stamp is saved after the loop even if some recipients
                                // failed, so failed sends are not retried with the same items on
                                // the next run.
                                EnterpriseDataManager.Current.SetSolutionSetting("LastNewsDate", newLatestDateTimeStampUtc.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                // The lock is released, mail and template are disposed, and the next daily check
                // is armed, whatever happened above.
                _readerWriterLock.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartLatestNewsTask();
            }
        }
        #endregion

        #region QUARANTINED EMAIL COUNT
        /// <summary>
        /// Weekly quarantine report. For each usergroup with recipients, it collects per-user
        /// quarantined mail counts through a solution event and mails a list sorted by username.
        /// Any error in one recipient's entry is published and the loop moves on.
        /// </summary>
        private void OnQuarantinedEmailCountCheck()
        {
            StopWeeklyQuarantinedEmailCountTask();

            #region DECL
            IASCIIStringBuffer mailTemplate = null;
            IPluginMail mail = null;
            #endregion

            try
            {
                // SyncObject here is this class's property, so this takes the same reader lock as
                // the other handlers.
                SyncObject.AcquireReaderLock();

                List<NotificationEntry> list = BuildNotificationEntryList(NotificationTypeEnum.QuarantinedEmailCount);
                if (list.Count > 0)
                {
                    mailTemplate = new ASCIIStringBuffer();
                    // Unlike the other handlers, the template is loaded only when there are
                    // recipients, and the run stops when FileLoad returns false.
                    if (FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, QUARANTINED_EMAIL_COUNT_NOTIFICATION_MAIL_FILENAME), mailTemplate, false))
                    {
                        // Sorting by UsergroupID makes all entries of a group adjacent, so the
                        // counts are gathered once per group rather than per recipient.
                        list.Sort(
                            delegate(NotificationEntry n1, NotificationEntry n2)
                            { return n1.UsergroupID.CompareTo(n2.UsergroupID); });

                        IUsergroup usergroup = null;
                        StringBuilder quarantinedEmailCountBody = new StringBuilder(4096);
                        foreach (NotificationEntry entry in list)
                        {
                            try
                            {
                                // On the first entry both mail and usergroup are null, so the
                                // group is resolved and the body cleared before anything reads the
                                // usergroup.
                                if ((mail == null) ||
                                    (usergroup == null) ||
                                    (entry.UsergroupID != usergroup.UsergroupID))
                                {
                                    if (mail != null)
                                    {
                                        mail.Dispose();
                                        mail = null;
                                    }

                                    usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(entry.UsergroupID);

                                    // Clearing the body on a group change forces the counts to be
                                    // gathered again for the new group.
                                    quarantinedEmailCountBody.Length = 0;
                                }

                                // Counts are gathered whenever the body is empty. That happens on
                                // the first entry of a group, and again for later entries of the
                                // same group when the first gathering found no counts.
                                if (quarantinedEmailCountBody.Length == 0)
                                {
                                    // Each triplet holds the username, the primary SMTP address
                                    // and the quarantined count.
                                    List<Triplet<string, string, UInt32>> quarantinedEmailCountList = new List<Triplet<string, string, uint>>();
                                    foreach (IPluginUser pluginUser in PluginHost.GetUserList(entry.UsergroupID))
                                    {
                                        // The plugin user is cast to TUserType through object. A
                                        // user of another type throws InvalidCastException, which
                                        // the per-entry catch publishes, and that recipient gets
                                        // nothing.
                                        TUserType user = (TUserType)((object)pluginUser);
                                        // System users and users whose state is not a mailbox
                                        // route are skipped.
                                        if ((user.UserType != UserTypeEnum.System) &&
                                            (UserHelper.IsMailboxRoute(user.UserState)))
                                        {
                                            FeedbackObjectEventArgs arg = new FeedbackObjectEventArgs(user);
                                            // The count is obtained by firing a solution event
                                            // with the user wrapped in feedback arguments. A
                                            // handler that sets FeedbackResult supplies the
                                            // number, and users left with a null result are
                                            // omitted from the list.
                                            SolutionEventPool.Current.FireEvent(
                                                "QUARANTINEDEMAILACOUNT",
                                                this,
                                                arg);

                                            if (arg.FeedbackResult != null)
                                            {
                                                // Convert.ToUInt32 throws for negative, too large or
                                                // unconvertible values, which ends this recipient's
                                                // entry in the per-entry catch.
                                                UInt32 quarantinedEmailCount = Convert.ToUInt32(arg.FeedbackResult);

                                                quarantinedEmailCountList.Add(
                                                    new Triplet<string, string, UInt32>(
                                                        user.Username,
                                                        user.PrimarySMTPAddress,
                                                        quarantinedEmailCount));
                                            }
                                        }
                                    }

                                    // Users are ordered by username using an invariant-culture
                                    // comparison.
                                    quarantinedEmailCountList.Sort(
                                        delegate(Triplet<string, string, UInt32> t1, Triplet<string, string, UInt32> t2)
                                        { return string.Compare(t1.First, t2.First, StringComparison.InvariantCulture); });

                                    foreach (Triplet<string, string, UInt32> user in quarantinedEmailCountList)
                                    {
                                        // Each user becomes one line. For example, user u1 at
                                        // address a1 with three quarantined mails gives "<br/>u1
                                        // (a1): 3".
                                        quarantinedEmailCountBody.AppendFormat(
                                            "<br/>{0} ({1}): {2}",
                                            user.First,
                                            user.Second,
                                            user.Third);
                                    }
                                }

                                // A fresh mail is created from the template for each entry whose
                                // group body is non-empty. The localized intro in the group's
                                // language precedes the lines.
                                if (quarantinedEmailCountBody.Length > 0)
                                {
                                    mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);
                                    mail.HtmlBody = mail.HtmlBody.Replace(
                                        QUARANTINED_EMAIL_COUNT_NOTIFICATION_MAIL_MARKER,
                                        NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.QUARANTINED_EMAIL_COUNT_INTRO) +
                                        "<br/><br/>" +
                                        quarantinedEmailCountBody.ToString());
                                    mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.QUARANTINED_EMAIL_COUNT), usergroup);
                                    mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));

                                    mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                                }

                                // With an empty body and no earlier mail for this group, nothing
                                // is sent to this recipient.
                                if (mail != null)
                                {
                                    foreach (MailHeaderItem mhi in mail.AllHeaders.GetMailHeaderByType(MailHeaderTypeEnum.Unknown))
                                    {
                                        mail.AllHeaders.Remove(mhi);
                                    }

                                    List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);
                                    to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(entry.EmailAddress)));
                                    mail.To = to;

                                    IPluginMail mailForSending = mail.Clone() as IPluginMail;
                                    try
                                    {
                                        PluginHost.FormatSolutionEmail(mailForSending, usergroup.UsergroupID);

                                        if (PluginHost.SendMail(
                                                PluginHostCallbackProcessingTypeEnum.SendMail,
                                                MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                                new string[] { MailStrategy.ConvertToSMTPAddress(entry.EmailAddress) },
                                                mailForSending,
                                                null))
                                        {
                                            if (ActivityLog.Enabled)
                                            {
                                                ActivityLog.LogActivityEvent(
                                                    EnterpriseActivityTypeEnum.adNotificationEmail,
                                                    ActivityStatusEnum.Successful,
                                                    "Quarantined Email Count e-mail sent to " + entry.EmailAddress);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        if (mailForSending != null)
                                        {
                                            mailForSending.Dispose();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ExceptionLog.Enabled)
                                {
                                    // A failure for one recipient is published at error level, and
                                    // the loop goes on with the next entry.
                                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                SyncObject.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartWeeklyQuarantinedEmailCountTask();
            }
        }
        #endregion

        #region SYSTEM DIAGNOSTICS
        private void OnSystemDiagnostics()
        {
            // Like the other handlers, this removes its item, selects the matching entries,
            // publishes any exception and re-arms the weekly task in finally.
            StopSystemDiagnosticsCheckTask();

            try
            {
                BuildNotificationEntryList(NotificationTypeEnum.SystemDiagnostics);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                StartSystemDiagnosticsCheckTask();
            }
        }
        #endregion
        #region DAILY STATISTICS
        /// <summary>
        /// Daily statistics: one report per usergroup covering yesterday, built by
        /// CreateStatisticsBody and cloned for each recipient. An exception for any recipient ends
        /// the run, and the task is re-armed in finally.
        /// </summary>
        private void OnDailyStatistics()
        {
            StopDailyStatisticsTask();

            #region DECL
            IASCIIStringBuffer mailTemplate = null;
            IPluginMail mail = null;
            #endregion

            try
            {
                _readerWriterLock.AcquireReaderLock();

                mailTemplate = new ASCIIStringBuffer();
                FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), mailTemplate, false);

                List<NotificationEntry> list = BuildNotificationEntryList(NotificationTypeEnum.DailyStatistics);
                if (list.Count > 0)
                {
                    IUsergroup usergroup = null;

                    list.Sort(
                        delegate(NotificationEntry n1, NotificationEntry n2)
                        { return n1.UniqueID.CompareTo(n2.UniqueID); });

                    foreach (NotificationEntry entry in list)
                    {
                        // mail is null on the first entry, so the usergroup comparison is skipped
                        // until a group has been resolved.
                        if ((mail == null) || 
                            (entry.UsergroupID != usergroup.UsergroupID))
                        {
                            if (mail != null)
                            {
                                mail.Dispose();
                                mail = null;
                            }

                            usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(entry.UsergroupID);

                            // Each group gets a new mail created from the template loaded once for
                            // this run.
                            mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);

                            // For a run on day D, startDate is D-1 at 00:00 and endDate is D-1 at
                            // 23:00, both local times derived from DateTime.Today.
                            DateTime startDate = DateTime.Today.AddDays(-1);
                            DateTime endDate = startDate.AddHours(23);

                            // CreateStatisticsBody fills the content and title markers and
                            // attaches graphs and icons. An exception inside it is published
                            // there, the markers stay unreplaced, and sending continues.
                            CreateStatisticsBody(mail, startDate, endDate, usergroup);
                            mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.DAILY_STATISTICS_NOTIFICATION_MAIL_SUBJECT), usergroup);
                            mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));

                            mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                        }

                        // The recipient list is replaced for each entry, so every clone goes to
                        // exactly one address.
                        List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);

                        to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(entry.EmailAddress)));
                        mail.To = to;

                        IPluginMail mailForSending = mail.Clone() as IPluginMail;
                        try
                        {
                            // The daily handler formats each clone with FormatSolutionEmail,
                            // whereas the weekly and monthly handlers format the group mail once
                            // before building its body.
                            PluginHost.FormatSolutionEmail(mailForSending, usergroup.UsergroupID);

                            if (PluginHost.SendMail(
                                    PluginHostCallbackProcessingTypeEnum.SendMail,
                                    MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                    new string[] { MailStrategy.ConvertToSMTPAddress(entry.EmailAddress) },
                                    mailForSending,
                                    null))
                            {
                                if (ActivityLog.Enabled)
                                {
                                    ActivityLog.LogActivityEvent(
                                        EnterpriseActivityTypeEnum.adNotificationEmail,
                                        ActivityStatusEnum.Successful,
                                        "Daily Statistics Notification E-mail sent to " + entry.EmailAddress);
                                }
                            }
                        }
                        finally
                        {
                            if (mailForSending != null)
                            {
                                mailForSending.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                _readerWriterLock.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartDailyStatisticsTask();
            }
        }
        #endregion

        #region WEEKLY STATISTICS
        /// <summary>
        /// Weekly statistics: the same flow as the daily report, covering the seven days before
        /// today and scheduled every Monday.
        /// </summary>
        private void OnWeeklyStatistics()
        {
            StopWeeklyStatisticsTask();

            #region DECL
            IASCIIStringBuffer mailTemplate = null;
            IPluginMail mail = null;
            #endregion

            try
            {
                _readerWriterLock.AcquireReaderLock();

                mailTemplate = new ASCIIStringBuffer();
                FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), mailTemplate, false);

                List<NotificationEntry> list = BuildNotificationEntryList(NotificationTypeEnum.WeeklyStatistics);
                if (list.Count > 0)
                {
                    IUsergroup usergroup = null;

                    list.Sort(
                        delegate(NotificationEntry n1, NotificationEntry n2)
                        { return n1.UniqueID.CompareTo(n2.UniqueID); });

                    foreach (NotificationEntry entry in list)
                    {
                        if ((mail == null) || 
                            (entry.UsergroupID != usergroup.UsergroupID))
                        {
                            if (mail != null)
                            {
                                mail.Dispose();
                                mail = null;
                            }

                            usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(entry.UsergroupID);

                            mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);
                            // Solution formatting is applied once to the group mail before the
                            // body is built, and the clones are sent without further formatting.
                            PluginHost.FormatSolutionEmail(mail, usergroup.UsergroupID); 

                            // For a run on Monday M, startDate is M-7 at 00:00 and endDate is M-1
                            // at 23:00, covering the previous Monday through Sunday.
                            DateTime startDate = DateTime.Today.AddDays(-7);
                            DateTime endDate = startDate.AddDays(6).AddHours(23);

                            CreateStatisticsBody(mail, startDate, endDate, usergroup);

                            mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.WEEKLY_STATISTICS_NOTIFICATION_MAIL_SUBJECT), usergroup);
                            mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
                            mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                        }

                        List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);

                        to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(entry.EmailAddress)));
                        mail.To = to;

                        IPluginMail mailForSending = mail.Clone() as IPluginMail;
                        try
                        {
                            if (PluginHost.SendMail(
                                    PluginHostCallbackProcessingTypeEnum.SendMail,
                                    MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                    new string[] { MailStrategy.ConvertToSMTPAddress(entry.EmailAddress) },
                                    mailForSending,
                                    null))
                            {
                                if (ActivityLog.Enabled)
                                {
                                    ActivityLog.LogActivityEvent(
                                        EnterpriseActivityTypeEnum.adNotificationEmail,
                                        ActivityStatusEnum.Successful,
                                        "Weekly Statistics Notification E-mail sent to " + entry.EmailAddress);
                                }
                            }
                        }
                        finally
                        {
                            if (mailForSending != null)
                            {
                                mailForSending.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                _readerWriterLock.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartWeeklyStatisticsTask();
            }
        }
        #endregion

        #region MONTHLY STATISTICS
        /// <summary>
        /// Monthly statistics: the same flow, covering the month before today and scheduled on day
        /// 1.
        /// </summary>
        private void OnMonthlyStatistics()
        {
            StopMonthlyStatisticsTask();

            #region DECL
            IASCIIStringBuffer mailTemplate = null;
            IPluginMail mail = null;
            #endregion

            try
            {
                _readerWriterLock.AcquireReaderLock();

                mailTemplate = new ASCIIStringBuffer();
                FileHelper.FileLoad(Path.Combine(Configuration.EmailTemplatePath, DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), mailTemplate, false);

                List<NotificationEntry> list = BuildNotificationEntryList(NotificationTypeEnum.MonthlyStatistics);
                if (list.Count > 0)
                {
                    IUsergroup usergroup = null;

                    list.Sort(
                        delegate(NotificationEntry n1, NotificationEntry n2)
                        { return n1.UniqueID.CompareTo(n2.UniqueID); });

                    foreach (NotificationEntry entry in list)
                    {
                        if ((mail == null) || 
                            (entry.UsergroupID != usergroup.UsergroupID))
                        {
                            if (mail != null)
                            {
                                mail.Dispose();
                                mail = null;
                            }

                            usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(entry.UsergroupID);

                            mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(mailTemplate);
                            PluginHost.FormatSolutionEmail(mail, usergroup.UsergroupID); 

                            // For a run on day 1 of month N, startDate is day 1 of month N-1.
                            // endDate adds one month, subtracts one day and adds 23 hours, landing
                            // on the last day of month N-1; for a 30-day month that is day 30 at
                            // 23:00.
                            DateTime startDate = DateTime.Today.AddMonths(-1);
                            DateTime endDate = startDate.AddMonths(1).AddDays(-1).AddHours(23);

                            CreateStatisticsBody(mail, startDate, endDate, usergroup);
                            mail.Subject = FormatNotificationEmailSubject(NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, NotificationManagerServiceTextSection.MONTHLY_STATISTICS_NOTIFICATION_MAIL_SUBJECT), usergroup);
                            mail.From = new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
                            mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
                        }

                        List<MailStrategy.MailboxData> to = new List<MailStrategy.MailboxData>(1);

                        to.Add(new MailStrategy.MailboxData(MailStrategy.ConvertToEmailAddress(entry.EmailAddress)));
                        mail.To = to;

                        IPluginMail mailForSending = mail.Clone() as IPluginMail;
                        try
                        {
                            if (PluginHost.SendMail(
                                    PluginHostCallbackProcessingTypeEnum.SendMail,
                                    MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
                                    new string[] { MailStrategy.ConvertToSMTPAddress(entry.EmailAddress) },
                                    mailForSending,
                                    null))
                            {
                                if (ActivityLog.Enabled)
                                {
                                    ActivityLog.LogActivityEvent(
                                        EnterpriseActivityTypeEnum.adNotificationEmail,
                                        ActivityStatusEnum.Successful,
                                        "Monthly Statistics Notification E-mail sent to " + entry.EmailAddress);
                                }
                            }
                        }
                        finally
                        {
                            if (mailForSending != null)
                            {
                                mailForSending.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                _readerWriterLock.ReleaseReaderLock();

                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }

                if (mailTemplate != null)
                {
                    mailTemplate.Dispose();
                    mailTemplate = null;
                }

                StartMonthlyStatisticsTask();
            }
        }

        /// <summary>
        /// Builds the HTML statistics report for one usergroup and period and puts it into the
        /// mail. Graphs and icons are added as related body parts. The HTML first refers to them by
        /// placeholders such as "cid:graphImage" plus a slot number, and at the end every
        /// placeholder is swapped for the content ID returned when its part was added. Any
        /// exception is published and leaves the HTML body untouched, since the body is replaced
        /// only at the very end.
        /// </summary>
        private void CreateStatisticsBody(IMail mail, DateTime startDate, DateTime endDate, IUsergroup usergroup)
        {
            int languageID = usergroup.DefaultLanguageID;
            Guid usergroupID = usergroup.UsergroupID;
            string statCurrencySymbol = usergroup.StatisticalCurrencySymbol;
            double statMoneyRatio = usergroup.StatisticalMoneyRatio;

            IASCIIStringBuffer content = null;
            PeriodStatisticsList periodStatistics = null;
            Stream outStream = null;
            BasePluginAdministration pluginAdmin = null;
            IPlugin mailFilterPlugin = null;
            try
            {
                content = new ASCIIStringBuffer();

                // Icon content IDs stay null until the first direction section adds them, so each
                // icon is attached once per mail however many directions are listed.
                string processedIconGuid = null;
                string ignoredIconGuid = null;
                string blockedIconGuid = null;
                string moneySavedIconGuid = null;
                string timeSavedIconGuid = null;
                string spamRatioIconGuid = null;

                MailDirectionEnum[] supportedMailDirections = SupportedMailDirections;

                // The heading is the product name in bold, with " :: " and the usergroup name
                // appended unless the directory holds exactly two usergroups.
                content.Append("<b>" + WhitelabelConfiguration.ProductName + (ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.Count != 2 ? " :: " + usergroup.Name : string.Empty) + "</b><br/><br/>");
                content.Append(FormatNotificationEmailHeader(languageID) + "<br/><br/>");

                #region PERIOD
                content.Append("<b>");
                // The localized STATISTICS_INFO format receives the start and end dates as
                // yyyy-MM-dd.
                content.Append(
                    string.Format(
                        NotificationManagerServiceTextSection.GetText(
                            languageID,
                            NotificationManagerServiceTextSection.STATISTICS_INFO),
                        startDate.ToString("yyyy-MM-dd"),
                        endDate.ToString("yyyy-MM-dd")
                            )
                );
                content.Append("</b><br/>");
                #endregion

                #region LINKS
                // The TopOfMail anchor is the target of the back-to-top link in each direction
                // section.
                content.Append("<br/><a name=\"TopOfMail\"></a>");

                content.Append("[<a href=\"#Overview\">" + StatisticsTextResource.GetText(languageID, StatisticsTextResource.MAIL_FILTER_STATISTICS) + "</a>]&nbsp;");
                // The Incoming link is added unconditionally, and the loop adds the other
                // supported directions, skipping Incoming so it is not linked twice. Link targets
                // are the enum names, matching the anchors written for each direction section.
                content.Append("[<a href=\"#" + Enum.GetName(typeof(MailDirectionEnum), MailDirectionEnum.Incoming) + "\">" + CommonPhrases.GetMultipleEntryText(languageID, CommonPhrases.MAILDIRECTIONENUM_MULTIPLE)[MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Incoming)] + "</a>]&nbsp;");
                foreach (MailDirectionEnum mailDirection in supportedMailDirections)
                {
                    if (mailDirection != MailDirectionEnum.Incoming)
                    {
                        content.Append("[<a href=\"#" + Enum.GetName(typeof(MailDirectionEnum), mailDirection) + "\">" + CommonPhrases.GetMultipleEntryText(languageID, CommonPhrases.MAILDIRECTIONENUM_MULTIPLE)[MailDirectionEnumIndexMapper.GetIndex(mailDirection)] + "</a>]&nbsp;");
                    }
                }

                #endregion

                // Seven image slots. Slots 4, 5 and 6 hold the overview spline, the gauge and the
                // per-filter bar chart, while the slot for each mail direction is given by
                // MailDirectionEnumIndexMapper.GetIndex.
                string[] graphImageContentIDs =
                    new string[7];

                // One parameter object is reused for every graph, so the fields changed before
                // each CreateGraph call decide its type, size and direction, and every other field
                // carries over from the previous graph.
                GraphCacheEntry parameters = new GraphCacheEntry(usergroupID);
                parameters.StartDate = startDate;
                parameters.EndDate = endDate;
                parameters.LanguageID = languageID;
                parameters.TimeZone = TimeZoneEx.CurrentTimeZone;
                parameters.GraphType = GraphTypeEnum.Spline;
                parameters.MailDirection = MailDirectionEnum.Incoming;
                parameters.Width = 450;
                parameters.Height = 300;

                content.Append("<br/><br/><table cellspacing=\"20\" style=\"border-width:0px;padding:2px;\">");
                // Overview section header row, with the anchor named after the localized
                // filter-statistics title.
                content.Append("<tr><td colspan=\"2\" style=\"font-family:Verdana;font-size:11px;font-weight:normal;text-align:left;\"><b><a name=\"" + StatisticsTextResource.GetText(languageID, StatisticsTextResource.MAIL_FILTER_STATISTICS) + "\">" + StatisticsTextResource.GetText(languageID, StatisticsTextResource.MAIL_FILTER_STATISTICS) + "</a></b>");
                content.Append("</td></tr>");

                // Overview statistics for incoming mail over the report period, shifted into the
                // usergroup's time zone before graphing.
                periodStatistics = EnterpriseDataManager.Current.GetPeriodStatistics(
                    startDate,
                    endDate,
                    usergroupID,
                    Guid.Empty,
                    Guid.Empty,
                    MailDirectionEnum.Incoming);

                periodStatistics.TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(usergroup.TimeZoneType));

                // Each graph is rendered into its own memory stream, rewound to position 0 so
                // AddRelatedBodyPart reads it from the start, and disposed right after.
                outStream = new MemoryStream();

                GraphBitmap.CreateGraph(periodStatistics, parameters, outStream);
                outStream.Position = 0;

                // The content ID returned for the overview spline is kept in slot 4 for the final
                // placeholder swap.
                graphImageContentIDs[4] = mail.AddRelatedBodyPart(outStream, "graphOverview.png", "image/png");

                outStream.Dispose();
                outStream = null;

                // The img tag refers to the placeholder cid:graphImage plus slot 4; the real
                // content ID replaces it at the end.
                content.Append("<tr><td><img src=\"cid:graphImage" + Conversion.ToStringLookup(4) + "\" width=\"450\" height=\"300\"/></td>");

                // The gauge reuses the incoming period statistics at 222 by 300 pixels and goes
                // into slot 6.
                parameters.GraphType = GraphTypeEnum.RatioGauge;
                parameters.Width = 222;

                outStream = new MemoryStream();

                GraphBitmap.CreateGraph(periodStatistics, parameters, outStream);
                outStream.Position = 0;

                graphImageContentIDs[6] = mail.AddRelatedBodyPart(outStream, "graphOverviewGauge.png", "image/png");

                outStream.Dispose();
                outStream = null;

                content.Append("<td><img src=\"cid:graphImage" + Conversion.ToStringLookup(6) + "\" width=\"222\" height=\"300\"/></td></tr>");

                #region PER CATEGORY
                // index numbers the filters in identifierList consecutively from 0, in the order
                // they are first met.
                int index = 0;

                PolicySettingsListEx policies =
                    PolicyManager.Current.GetPolicyList();

                List<Guid> mailFilters = new List<Guid>();

                List<Triplet<Guid, string, int>> identifierList =
                    new List<Triplet<Guid, string, int>>();

                // For the global usergroup, the policies of all other usergroups are used; for any
                // other usergroup, only its own policies are used.
                foreach (PolicySettings policySettings in
                    policies.Policies.FindAll(
                        delegate(PolicySettings ps)
                        {
                            return (
                                ((IPluginUsergroup)usergroup).UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ?
                                    ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID :
                                    ps.UsergroupID == ((IPluginUsergroup)usergroup).UsergroupID);
                        }))
                {
                    foreach (PolicyMailFilterSettings mailFilterSettings in
                        policySettings.GetMailFilterSettings(MailDirectionEnum.Incoming))
                    {
                        // mailFilters gathers distinct filters allowed for the usergroup.
                        // Array.BinarySearch requires usergroup.PluginsAllowed to be sorted;
                        // otherwise allowed filters may be missed.
                        if (!mailFilters.Contains(mailFilterSettings.MailFilterGuid) &&
                            (Array.BinarySearch(usergroup.PluginsAllowed, mailFilterSettings.MailFilterGuid) >= 0))
                        {
                            mailFilters.Add(mailFilterSettings.MailFilterGuid);
                        }

                        // A filter already in identifierList is skipped, so each filter GUID
                        // appears there at most once, whether or not it is allowed.
                        Triplet<Guid, string, int> identifier = identifierList.Find(
                            delegate(Triplet<Guid, string, int> current)
                            {
                                return (current.First.Equals(mailFilterSettings.MailFilterGuid));
                            });

                        if (identifier == null)
                        {
                            // A temporary instance is created only to read its administration
                            // module's short name in the report language; the admin is disposed
                            // and the instance released right away.
                            IPlugin mailFilter =
                                PluginManager.Current.NewInstanceOf(mailFilterSettings.MailFilterGuid);

                            if (mailFilter != null)
                            {
                                if ((mailFilter is IMailFilter) &&
                                    BasePluginAdministration.CreatePluginAdmin(
                                            Assembly.GetAssembly((mailFilter as IMailFilter).InformationProvider.WebGlobalSettingsAdministration).Location,
                                            (mailFilter as IMailFilter).InformationProvider.WebGlobalSettingsAdministration.FullName,
                                            null,
                                            out pluginAdmin))
                                {
                                    pluginAdmin.LanguageID = languageID;

                                    string title = pluginAdmin.ModuleShortName;

                                    pluginAdmin.Dispose();
                                    pluginAdmin = null;

                                    identifierList.Add(new Triplet<Guid, string, int>(mailFilterSettings.MailFilterGuid, title, index));

                                    // Filters that are not IMailFilter, or whose administration
                                    // cannot be created, get no entry and use no index.
                                    ++index;
                                }

                                PluginManager.Current.ReleaseInstanceOf(mailFilter);
                                mailFilter = null;
                            }
                        }
                    }
                }

                // The per-filter stacked bar chart is 700 pixels wide, receives identifierList
                // alongside the statistics and goes into slot 5.
                parameters.GraphType = GraphTypeEnum.StackedBarPerFilter;
                parameters.Width = 700;

                outStream = new MemoryStream();

                GraphBitmap.CreateGraph(periodStatistics, identifierList, parameters, outStream);
                outStream.Position = 0;

                graphImageContentIDs[5] = mail.AddRelatedBodyPart(outStream, "graphOverviewFilters.png", "image/png");

                outStream.Dispose();
                outStream = null;

                content.Append("<tr><td colspan=\"2\"><img src=\"cid:graphImage" + Conversion.ToStringLookup(5) + "\" width=\"700\" height=\"300\"/></td></tr></table>");
                #endregion

                PeriodStatisticsList listPeriodStatistics = null;

                // One section per supported direction, containing a spline graph with ratio, an
                // all-time list, a period list and one list per allowed filter in plugin order.
                foreach (MailDirectionEnum md in supportedMailDirections)
                {
                    parameters.MailDirection = md;
                    parameters.Width = 700;
                    parameters.GraphType = GraphTypeEnum.Spline;
                    parameters.ShowRatio = true;

                    content.Append("<br/><br/><table cellspacing=\"20\" style=\"border-width:0px;padding:2px;\">");
                    content.Append("<tr><td colspan=\"2\" style=\"font-family:Verdana;font-size:11px;font-weight:normal;text-align:left;\"><b><a name=\"" + Enum.GetName(typeof(MailDirectionEnum), md) + "\">" + CommonPhrases.GetMultipleEntryText(languageID, CommonPhrases.MAILDIRECTIONENUM_MULTIPLE)[MailDirectionEnumIndexMapper.GetIndex(md)] + "</a></b>");

                    content.Append("&nbsp;&nbsp;&nbsp;[<a href=\"#TopOfMail\">" + NotificationManagerServiceTextSection.GetText(languageID, NotificationManagerServiceTextSection.BACK_TO_TOP_LINK) + "</a>]");
                    content.Append("</td></tr>");

                    try
                    {
                        // Cleared so the finally block below disposes only a stream opened in this
                        // iteration.
                        outStream = null;

                        // All-time statistics for the direction, from MinValue to MaxValue, feed
                        // the first column. The period statistics feed the graph and the other
                        // columns.
                        listPeriodStatistics = EnterpriseDataManager.Current.GetPeriodStatistics(
                            DateTime.MinValue,
                            DateTime.MaxValue,
                            usergroupID,
                            Guid.Empty,
                            Guid.Empty,
                            md);

                        periodStatistics = EnterpriseDataManager.Current.GetPeriodStatistics(
                            startDate,
                            endDate,
                            usergroupID,
                            Guid.Empty,
                            Guid.Empty,
                            md);

                        periodStatistics.TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(usergroup.TimeZoneType));

                        outStream = new MemoryStream();

                        GraphBitmap.CreateGraph(periodStatistics, parameters, outStream);
                        outStream.Position = 0;

                        // The direction's graph goes into the slot given by the index mapper and
                        // is named graphN.png after that slot.
                        graphImageContentIDs[MailDirectionEnumIndexMapper.GetIndex(md)] = mail.AddRelatedBodyPart(outStream, "graph" + MailDirectionEnumIndexMapper.GetIndex(md) + ".png", "image/png");

                        outStream.Dispose();
                        outStream = null;

                        content.Append("<tr><td colspan=\"2\"><img src=\"cid:graphImage" + Conversion.ToStringLookup(MailDirectionEnumIndexMapper.GetIndex(md)) + "\" width=\"700\" height=\"300\"/></td></tr>");




                        content.Append("<tr><td style=\"vertical-align:top;width:250px;\">");

                        #region BLOCKED,IGNORED,PROCESSED

                        ListData listData = new ListData();
                        listData.ShowInformationIcon = false;
                        listData.LanguageID = languageID;
                        listData.MoneySavedRatio = statMoneyRatio;
                        listData.MoneySavedCurrencySymbol = statCurrencySymbol;
                        listData.Title =
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.ACTIVITY_STATISTICS);

                        // The first column lists activity over the all-time statistics fetched
                        // above.
                        listData.PeriodStatistics = listPeriodStatistics;

                        listData.DataBind();

                        // Every inline style attribute in the generated list HTML is prefixed with
                        // Verdana 11px left-aligned formatting, so the lists match the rest of the
                        // report.
                        content.Append(
                            listData.InnerHtml.Replace(
                                "style=\"",
                                "style=\"font-family:Verdana;font-size:11px;font-weight:normal;text-align:left;"));

                        content.Append("<br/><br/>");
                        content.Append("</td>");

                        listPeriodStatistics = null;

                        // Icons are taken from the first list's streams; once a content ID exists,
                        // that icon is not added again. Each stream is disposed after it is
                        // attached.
                        if (blockedIconGuid == null)
                        {
                            outStream = listData.BlockedIconStream;
                            blockedIconGuid = mail.AddRelatedBodyPart(outStream, "Blocked.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }


                        if (ignoredIconGuid == null)
                        {
                            outStream = listData.IgnoredIconStream;
                            ignoredIconGuid = mail.AddRelatedBodyPart(outStream, "Ignored.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }


                        if (moneySavedIconGuid == null)
                        {
                            outStream = listData.MoneySavedIconStream;
                            moneySavedIconGuid = mail.AddRelatedBodyPart(outStream, "MoneySaved.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }


                        if (processedIconGuid == null)
                        {
                            outStream = listData.ProcessedIconStream;
                            processedIconGuid = mail.AddRelatedBodyPart(outStream, "Processed.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }


                        if (spamRatioIconGuid == null)
                        {
                            outStream = listData.SpamRatioIconStream;
                            spamRatioIconGuid = mail.AddRelatedBodyPart(outStream, "SpamRatio.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }


                        if (timeSavedIconGuid == null)
                        {
                            outStream = listData.TimeSavedIconStream;
                            timeSavedIconGuid = mail.AddRelatedBodyPart(outStream, "TimeSaved.gif", "image/gif");
                            outStream.Dispose();
                            outStream = null;
                        }

                        #endregion



                        content.Append("<td style=\"vertical-align:top;width:250px;\">");

                        #region BLOCKED,IGNORED,PROCESSED PER MAILSERVER
                        // The second column lists the period statistics restricted to startDate
                        // through endDate.
                        listData = new ListData();
                        listData.ShowInformationIcon = false;
                        listData.LanguageID = languageID;
                        listData.MoneySavedRatio = statMoneyRatio;
                        listData.MoneySavedCurrencySymbol = statCurrencySymbol;
                        listData.Title =
                            StatisticsTextResource.GetText(languageID, StatisticsTextResource.ACTIVITY_STATISTICS_PER_MAILSERVER);

                        listData.PeriodStatistics = periodStatistics.Select(startDate, endDate);

                        listData.DataBind();

                        content.Append(
                            listData.InnerHtml.Replace(
                                "style=\"",
                                "style=\"font-family:Verdana;font-size:11px;font-weight:normal;text-align:left;"));

                        content.Append("<br/><br/>");
                        content.Append("</td></tr>");

                        #endregion

                        List<Guid> listFilters = new List<Guid>();
                        // Uses the same policy selection as the overview, but collects the filters
                        // configured for this direction.
                        List<PolicySettings> policyList1 = policies.Policies.FindAll(
                            delegate(PolicySettings ps)
                            {
                                return (
                                    ((IPluginUsergroup)usergroup).UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID ?
                                        ps.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID :
                                        ps.UsergroupID == ((IPluginUsergroup)usergroup).UsergroupID);
                            });

                        foreach (PolicySettings ps in policyList1)
                        {
                            foreach (PolicyMailFilterSettings mailFilterSettings in ps.GetMailFilterSettings(md))
                            {
                                if (!listFilters.Contains(mailFilterSettings.MailFilterGuid) &&
                                    (Array.BinarySearch(usergroup.PluginsAllowed, mailFilterSettings.MailFilterGuid) >= 0))
                                {
                                    listFilters.Add(mailFilterSettings.MailFilterGuid);
                                }
                            }
                        }


                        // Filter lists are laid out two per row: newRow flips after each list, and
                        // column counts opened rows. With three filters A, B and C, the output is
                        // <tr>, A, B, </tr><tr>, C, then the closing </tr> below. With no filters,
                        // no row is opened and none is closed.
                        bool newRow = true;
                        int column = 0;
                        string filterTitle = string.Empty;

                        // The plugin order decides the order of the filter lists.
                        foreach (Guid mailFilter in PluginManager.Current.PluginOrder)
                        {
                            if (listFilters.Contains(mailFilter))
                            {
                                mailFilterPlugin =
                                    PluginManager.Current.NewInstanceOf(mailFilter);

                                if ((mailFilterPlugin is IMailFilter) &&
                                    BasePluginAdministration.CreatePluginAdmin(
                                        mailFilterPlugin as IMailFilter,
                                        null,
                                        ref pluginAdmin))
                                {
                                    pluginAdmin.LanguageID = languageID;
                                    filterTitle = pluginAdmin.ModuleShortName;
                                    pluginAdmin.Dispose();
                                    pluginAdmin = null;

                                    if (newRow)
                                    {
                                        // The first row opens with <tr>; every later row first
                                        // closes the previous one.
                                        content.Append(column == 0 ? "<tr>" : "</tr><tr>");
                                        ++column;
                                    }

                                    listData = new ListData();
                                    listData.ShowInformationIcon = false;
                                    listData.LanguageID = languageID;
                                    listData.MoneySavedRatio = statMoneyRatio;
                                    listData.MoneySavedCurrencySymbol = statCurrencySymbol;
                                    listData.Title = filterTitle;
                                    // Each filter's list holds the period entries selected for
                                    // that filter's module GUID.
                                    listData.PeriodStatistics = periodStatistics.SelectFilterEntries(
                                        startDate,
                                        endDate,
                                        mailFilterPlugin.ModuleGUID);

                                    listData.DataBind();

                                    content.Append("<td style=\"vertical-align:top;width:250;\">");
                                    content.Append(
                                        listData.InnerHtml.Replace(
                                        "style=\"",
                                        "style=\"font-family:Verdana;font-size:11px;font-weight:normal;text-align:left;"));

                                    content.Append("<br/><br/></td>");

                                    newRow = !newRow;
                                }

                                // The instance is released even when no administration could be
                                // created for it.
                                PluginManager.Current.ReleaseInstanceOf(mailFilterPlugin);
                                mailFilterPlugin = null;
                            }
                        }

                        // Closes the last open row only when at least one row was opened.
                        if (column > 0)
                        {
                            content.Append("</tr>");
                        }

                        content.Append("</table>");
                    }
                    finally
                    {
                        // Releases whatever this iteration left open if an exception interrupted
                        // it; the exception then reaches the outer catch.
                        if (outStream != null)
                        {
                            outStream.Dispose();
                            outStream = null;
                        }
                        if (mailFilterPlugin != null)
                        {
                            PluginManager.Current.ReleaseInstanceOf(mailFilterPlugin);
                            mailFilterPlugin = null;
                        }
                        if (pluginAdmin != null)
                        {
                            pluginAdmin.Dispose();
                            pluginAdmin = null;
                        }
                        listPeriodStatistics = null;
                        periodStatistics = null;
                    }
                }

                // Placeholders are swapped for the real content IDs: the three direction slots,
                // slots 4 to 6, and the six icon placeholders such as "cid:processed". The
                // resulting content then replaces the content marker in the mail body.
                mail.HtmlBody = mail.HtmlBody.Replace(DAILY_STATISTICS_NOTIFICATION_MAIL_CONTENT_MARKER,
                    Functions.Replace(
                        content.ToString(),
                        new IPair<string, string>[] 
                        { 
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Incoming)), graphImageContentIDs[MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Incoming)]),
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Outgoing)), graphImageContentIDs[MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Outgoing)]),
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Web)), graphImageContentIDs[MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Web)]),
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(5), graphImageContentIDs[5]),
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(6), graphImageContentIDs[6]),
                            new Pair<string, string>("cid:graphImage" + Conversion.ToStringLookup(4), graphImageContentIDs[4]),
                            new Pair<string, string>("cid:processed", processedIconGuid),
                            new Pair<string, string>("cid:ignored", ignoredIconGuid),
                            new Pair<string, string>("cid:blocked", blockedIconGuid),
                            new Pair<string, string>("cid:moneysaved", moneySavedIconGuid),
                            new Pair<string, string>("cid:timesaved", timeSavedIconGuid),
                            new Pair<string, string>("cid:spamratio", spamRatioIconGuid)
                        }));

                // The title marker becomes the product name.
                mail.HtmlBody = mail.HtmlBody.Replace(NOTIFICATION_MAIL_TITLE_MARKER, WhitelabelConfiguration.ProductName);
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                // Disposes a stream and the content buffer left open by an exception, after the
                // exception has been published.
                if (outStream != null)
                {
                    outStream.Dispose();
                    outStream = null;
                }

                if (content != null)
                {
                    content.Dispose();
                    content = null;
                }

                periodStatistics = null;
            }
        }
        #endregion




        #region DISPOSE
        /// <summary>
        /// Runs its block only while not yet disposed and while the lock exists. It stops every
        /// task and clears the list under the writer lock, then disposes the lock and clears the
        /// field, so a second call skips the block before handing over to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed &&
                (_readerWriterLock != null))
            {
                // The lock manager holds the writer lock for the block and releases it on leaving,
                // before the lock itself is disposed.
                using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_readerWriterLock, ReaderWriterLockTypeEnum.Writer))
                {
                    StopInternal();

                    _notificationList = null;
                }

                _readerWriterLock.Dispose();
                _readerWriterLock = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
