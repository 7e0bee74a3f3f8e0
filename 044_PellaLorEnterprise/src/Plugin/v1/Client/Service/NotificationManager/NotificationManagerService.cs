/*
 * Schedules recurring notification e-mails and sends them to the recipients in a stored
 * notification list. Starting the service registers eight TaskTimer items whose run times come
 * from the configured send hour and minute. Each handler first removes its own item, does its work
 * only on the cluster master, and registers a fresh item in a finally block, so the schedule
 * continues after a failure. Handlers read the cached list under this class's own reader lock and
 * filter it by notification type. They build one HTML mail per usergroup through the solution
 * e-mail formatter and send a clone of it to each address. LoadSettingsCallback refreshes the send
 * time and list under the matching writer lock, and SetNotificationList persists the list as a
 * configuration value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Update;
using PellaLor.Common.Drawing;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics.Presentation;
using PellaLor.Enterprise.Data.Statistics.Presentation.JSON;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor;
using PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager.Resources.Text;
using PellaLor.Enterprise.Resources.Text;
using PellaLor.Enterprise.UserDirectory;

using MailboxData = PellaLor.Common.Net.Mail.MailStrategy.MailboxData;
using UpdateSettings = PellaLor.Common.Update.UpdateManagerService.UpdateSettings;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.NotificationManager {
	/// <summary>
	/// 	<para>
	/// 		Notification Manager Plugin Service.
	/// 	</para>
	/// </summary>
	public abstract class NotificationManagerService<TUserDirectory, TUserType> : PluginService,
		ISystemPlugin where TUserDirectory: IEnterpriseUserDirectory<TUserType> where TUserType: IEnterpriseUser {

		/// <summary>
		/// Mail directions a subclass supports. CreateStatisticsBody writes one statistics section
		/// per element, in array order, and one navigation link for each element other than
		/// Incoming. The Incoming link is always written first, whether or not Incoming is in the
		/// array.
		/// </summary>
		protected abstract PellaLor.Common.Plugin.v1.MailDirectionEnum[] SupportedMailDirections {
			get;
		}

		/// <summary>
		/// Text form of the module identifier. It is parsed once into MODULE_GUID and also passed
		/// to the information provider in the constructor, so those two uses always carry the same
		/// value.
		/// </summary>
		private const string SW_MODULE_GUID = "{F5CED6F7-B71D-4D81-A326-A97D005F8167}";
		/// <summary>
		/// 	<para>
		/// 		An unique identifier for the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		public static readonly Guid MODULE_GUID = new Guid(NotificationManagerService<TUserDirectory, TUserType>.SW_MODULE_GUID);

		/// <summary>
		/// Hour of day for every scheduled send. The hour defaults to 0 and _notificationMinute to
		/// 5, so tasks started before settings load run at 00:05. Every Start*Task method reads
		/// both fields afresh, so a changed time applies at each task's next reschedule.
		/// </summary>
		private int _notificationHour;
		private int _notificationMinute = 5;
		/// <summary>
		/// One TaskTimer item per notification kind. A non-null field means a task has been
		/// registered. The matching Stop method removes and releases it so that the Start method
		/// can register a replacement.
		/// </summary>
		private TaskItem _taskItemDailyStatistics;
		private TaskItem _taskItemWeeklyStatistics;
		private TaskItem _taskItemMonthlyStatistics;
		private TaskItem _taskItemUpdateAvailable;
		private TaskItem _taskItemImportantInformation;
		private TaskItem _taskItemLatestNews;
		private TaskItem _taskItemQuarantinedEmailCount;
		private TaskItem _taskItemSystemDiagnostics;
		/// <summary>
		/// Guards _notificationList and the send time against a concurrent reload, and subclasses
		/// reach it through SyncObject. StartInternal, StopInternal and Restart lock
		/// base.SyncObject, which is the base class's member and not this field.
		/// </summary>
		private IReaderWriterLock _readerWriterLock = new ReaderWriterLock();
		/// <summary>
		/// Cached copy of the stored list. It is replaced by LoadSettingsCallback and
		/// SetNotificationList and stays null until one of them runs. Every handler filters this
		/// one instance through BuildNotificationEntryList.
		/// </summary>
		private NotificationList _notificationList;

		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		protected NotificationManagerService() :
			base(
				new NotificationManagerServiceInformationProvider(SW_MODULE_GUID)) {
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the UpdateModuleGuid for this <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		public override Guid UpdateModuleGUID {
			get {
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Fallback that GetNotificationList uses when no list is stored, and subclasses may
		/// override it. The result is not saved, so each call builds a new one until
		/// SetNotificationList stores a list.
		/// </summary>
		protected virtual NotificationList CreateDefaultNotificationList() {
			return new NotificationList();
		}

		/// <summary>
		/// Writes the message to the enterprise database log as a Notification-type entry with the
		/// given level and user ID. No mail is sent here. The attribute lets any client invoke the
		/// method through the plugin host.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public void AddImportantInformation(
			Guid userID,
			string message,
			DatabaseLogLevelEnum level) {

			EnterpriseDataManager.Current.AddLogMessage(
				DatabaseLogTypeEnum.Notification,
				level,
				message,
				userID);
		}

		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public NotificationList GetNotificationList() {
			// Reads the value stored under section NotificationManagerService and name "list", the
			// same key SetNotificationList writes. If the value is missing or of another type, the
			// as-cast yields null and the default list is returned.
			NotificationList list = EnterpriseDataManager.Current.GetConfigurationValue(
				"NotificationManagerService", "list") as NotificationList;

			if (list == null) {
				list = CreateDefaultNotificationList();
			}

			return list;
		}

		[PluginMethodInvokeType(PluginInvokeTypeEnum.AnyClient)]
		public void SetNotificationList(NotificationList list) {

			// Stores the list wrapped in ClusterAwareData and tagged with ClusterObjectKeys[0],
			// the module GUID in "N" format. The local cache is updated afterwards, so the next
			// handler run uses the new recipients without a settings reload.
			EnterpriseDataManager.Current.SetConfigurationValue<NotificationList>(
				"NotificationManagerService",
				"list",
				new ClusterAwareData<NotificationList>(list, ClusterObjectKeys[0]));

			_notificationList = list;
		}

		/// <summary>
		/// 	<para>
		/// 		Gets a value whether the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/> is visible.
		/// 	</para>
		/// </summary>
		public bool Visible {
			get {
				return false;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Starts the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		protected override void StartPluginServiceCallback() {
			// Registers all eight built-in tasks and then the subclass hook. See StartInternal.
			this.StartInternal();
		}

		/// <summary>
		/// 	<para>
		/// 		Stops the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		protected override void StopPluginServiceCallback() {
			// Removes all tasks and then runs the subclass hook. See StopInternal.
			this.StopInternal();
		}

		/// <summary>
		/// 	<para>
		/// 		Loads the settings needed by the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>.
		/// 	</para>
		/// </summary>
		/// <param name="settings">
		/// 	The setting sthat needs to be loaded.
		/// </param>
		protected override void LoadSettingsCallback(IPluginServiceSettings settings) {
			// Settings of any other type are ignored, which leaves the hour, minute and list
			// unchanged.
			NotificationManagerSettings currentSettings = settings as NotificationManagerSettings;

			if (currentSettings != null) {
				// WRITER
				_readerWriterLock.AcquireWriterLock();
				try {
					_notificationHour = currentSettings.SendHour;
					_notificationMinute = currentSettings.SendMinute;
					// The list is reloaded while the writer lock is held. A handler enumerating
					// the list holds the reader lock, so the list is never swapped in the middle
					// of its iteration.
					_notificationList = GetNotificationList();
				}
				finally {
					_readerWriterLock.ReleaseWriterLock();
				}
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Creates default settings used by the <see cref="PluginBase{TSettings}"/>.
		/// 	</para>
		/// </summary>
		/// <returns>
		/// 	Returns a default settings instance used by the <see cref="PluginBase{TSettings}"/>.
		/// 	If no default settings are needed then <see langword="null"/> can be returned.
		/// </returns>
		public override IPluginServiceSettings CreateDefaultSettings() {
			// LoadSettingsCallback accepts only this type. A settings object of any other type
			// would never update the send time or the list.
			return new NotificationManagerSettings();
		}

		/// <summary>
		/// 	<para>
		/// 		Gets a value whether the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/> has access to the plugin administration section.
		/// 	</para>
		/// </summary>
		public override bool PluginAdmin {
			get {
				return false;
			}
		}

		/// <summary>
		/// 		<para>
		/// 			Provides description for this module through a specified language.
		/// 		</para>
		/// 	</summary>
		/// <param name="languageID">
		/// 		A language reference.
		/// 	</param>
		/// <returns>
		/// 		Returns a language reference string.
		/// 	</returns>
		public override string GetModuleDescription(int languageID) {
			return NotificationManagerServiceTextSection.GetText(languageID, 1); // 'Notification Manager Service - Handles notifications.'
		}

		/// <summary>
		/// 		<para>
		/// 			Provides a full name of this module through a specified language.
		/// 		</para>
		/// 	</summary>
		/// <param name="languageID">
		/// 		A language reference.
		/// 	</param>
		/// <returns>
		/// 		Returns a language reference string.
		/// 	</returns>
		public override string GetModuleFullName(int languageID) {
			return NotificationManagerServiceTextSection.GetText(languageID, 0); // 'Notification Manager Service'
		}

		/// <summary>
		/// 		<para>
		/// 			Gets the unique identifier of this module.
		/// 		</para>
		/// 	</summary>
		public override Guid ModuleGUID {
			get {
				// Returns the static MODULE_GUID parsed from SW_MODULE_GUID, shared by every
				// closed generic type built from the same string.
				return MODULE_GUID;
			}
		}

		/// <summary>
		/// 	<para>
		/// 		Gets the key of the cluster data of the <see cref="NotificationManagerService{TUserDirectory,TUserType}"/>
		/// 		(its notification list): the module GUID in "N" format.
		/// 	</para>
		/// </summary>
		public override string[] ClusterObjectKeys {
			get {
				// Builds a new one-element array on each call. The "N" format gives 32 hex digits
				// without braces or hyphens, and SetNotificationList uses element 0 as its cluster
				// key.
				return new string[] { MODULE_GUID.ToString("N") };
			}
		}

		/// <summary>
		/// Returns _readerWriterLock and hides the base class's SyncObject. Within this class,
		/// SyncObject and base.SyncObject are different members. OnQuarantinedEmailCountCheck locks
		/// through this property while the other handlers use the field, so both take the same
		/// lock.
		/// </summary>
		protected IReaderWriterLock SyncObject {
			get {
				return _readerWriterLock;
			}
		}

		/// <summary>
		/// Read-only view of the loaded send hour for subclasses. It has the same value the
		/// built-in Start methods pass to TaskTimer.
		/// </summary>
		protected int NotificationHour {
			get {
				return _notificationHour;
			}
		}

		protected int NotificationMinute {
			get {
				return _notificationMinute;
			}
		}

		/// <summary>
		/// The cached list itself, not a copy. It may be null before settings load. Subclasses get
		/// the same instance the built-in handlers filter.
		/// </summary>
		protected NotificationList NotificationList {
			get {
				return _notificationList;
			}
		}

		private void Restart() {
			base.SyncObject.AcquireWriterLock();
			try {
				this.StopInternal();
				this.LoadSettingsCallback(this.GetSettings());
				this.StartInternal();
			}
			finally {
				base.SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Hook that runs last inside StopInternal, while base.SyncObject's writer lock is held and
		/// after the eight built-in tasks are removed.
		/// </summary>
		protected virtual void StopInternalCallback() {

		}

		private void StopInternal() {
			// Each Stop method checks its own field for null. Running this before StartInternal,
			// or twice in a row, does nothing for tasks that are not registered.
			base.SyncObject.AcquireWriterLock();
			try {
				this.StopDailyStatisticsTask();
				this.StopWeeklyStatisticsTask();
				this.StopMonthlyStatisticsTask();
				this.StopUpdateAvailableTask();
				this.StopImportantInformationTask();
				this.StopLatestNewsTask();
				this.StopWeeklyQuarantinedEmailCountTask();
				this.StopSystemDiagnosticsCheckTask();
				this.StopInternalCallback();
			}
			finally {
				base.SyncObject.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Pattern shared by the first six Stop methods: unregister from TaskTimer.Current when a
		/// timer exists, dispose the item even if no timer does, then null the field. A repeated
		/// Stop is then a no-op, and the next Start registers a new item.
		/// </summary>
		private void StopDailyStatisticsTask() {
			if (_taskItemDailyStatistics != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemDailyStatistics);
				}

				_taskItemDailyStatistics.Dispose();
				_taskItemDailyStatistics = null;
			}
		}

		private void StopWeeklyStatisticsTask() {
			if (_taskItemWeeklyStatistics != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemWeeklyStatistics);
				}

				_taskItemWeeklyStatistics.Dispose();
				_taskItemWeeklyStatistics = null;
			}
		}

		private void StopMonthlyStatisticsTask() {
			if (_taskItemMonthlyStatistics != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemMonthlyStatistics);
				}

				_taskItemMonthlyStatistics.Dispose();
				_taskItemMonthlyStatistics = null;
			}
		}

		private void StopUpdateAvailableTask() {
			if (_taskItemUpdateAvailable != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemUpdateAvailable);
				}

				_taskItemUpdateAvailable.Dispose();
				_taskItemUpdateAvailable = null;
			}
		}

		private void StopImportantInformationTask() {
			if (_taskItemImportantInformation != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemImportantInformation);
				}

				_taskItemImportantInformation.Dispose();
				_taskItemImportantInformation = null;
			}
		}

		private void StopLatestNewsTask() {
			if (_taskItemLatestNews != null) {
				if (TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(_taskItemLatestNews);
				}

				_taskItemLatestNews.Dispose();
				_taskItemLatestNews = null;
			}
		}

		/// <summary>
		/// Uses the by-ref RemoveTaskItem overload with true. Unlike the first six Stop methods, it
		/// does nothing once Configuration.ShutdownFlag is set or when no timer exists.
		/// </summary>
		private void StopWeeklyQuarantinedEmailCountTask() {
			if (_taskItemQuarantinedEmailCount != null) {
				if (!Configuration.ShutdownFlag && TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(ref _taskItemQuarantinedEmailCount, true);
				}
			}
		}

		/// <summary>
		/// Same shutdown-aware, by-ref removal as the quarantined-count task.
		/// </summary>
		private void StopSystemDiagnosticsCheckTask() {
			if (_taskItemSystemDiagnostics != null) {
				if (!Configuration.ShutdownFlag && TaskTimer.Current != null) {
					TaskTimer.Current.RemoveTaskItem(ref _taskItemSystemDiagnostics, true);
				}
			}
		}

		/// <summary>
		/// Hook that runs last inside StartInternal, while base.SyncObject's writer lock is held
		/// and after the eight built-in tasks are registered.
		/// </summary>
		protected virtual void StartInternalCallback() {

		}

		private void StartInternal() {
			// Each Start method overwrites its field with a new item without looking at the old
			// one. StartInternal therefore follows StopInternal or a fresh instance, as in the
			// start and stop callbacks.
			base.SyncObject.AcquireWriterLock();
			try {
				this.StartDailyStatisticsTask();
				this.StartWeeklyStatisticsTask();
				this.StartMonthlyStatisticsTask();
				this.StartUpdateAvailableTask();
				this.StartImportantInformationTask();
				this.StartLatestNewsTask();
				this.StartWeeklyQuarantinedEmailCountTask();
				this.StartSystemDiagnosticsCheckTask();
				this.StartInternalCallback();
			}
			finally {
				base.SyncObject.ReleaseWriterLock();
			}
		}

		private void StartLatestNewsTask() {
			// Daily recurrence at the configured hour and minute. Each handler calls its Start
			// method again after running, so this computation also picks every later run.
			DateTime executionTime = TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

			_taskItemLatestNews = new TaskItem(executionTime, OnLatestNewsCheck);
			TaskTimer.Current.AddTaskItem(_taskItemLatestNews);
		}

		private void StartImportantInformationTask() {
			// Same daily schedule as the news task. All four daily tasks (statistics, update
			// check, important information, news) share one time of day.
			DateTime executionTime = TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

			_taskItemImportantInformation = new TaskItem(executionTime, OnImportantInformationCheck);
			TaskTimer.Current.AddTaskItem(_taskItemImportantInformation);
		}

		private void StartUpdateAvailableTask() {
			// Daily at the send time, like the other daily tasks. The update mail is built from
			// whatever the update manager reports at that moment.
			DateTime executionTime = TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

			_taskItemUpdateAvailable = new TaskItem(executionTime, OnUpdateAvailableCheck);
			TaskTimer.Current.AddTaskItem(_taskItemUpdateAvailable);
		}

		private void StartMonthlyStatisticsTask() {

			// Monthly recurrence built from the send hour and minute; the 1 and the trailing 0
			// pass through to TaskTimer's monthly overload.
			DateTime executeTime = TaskTimer.CalculateExecutionTime(
				TaskTimer.RecurrenceEnum.Monthly, 1, _notificationHour, _notificationMinute, 0);

			// Crate task
			_taskItemMonthlyStatistics = new TaskItem(executeTime, OnMonthlyStatistics);

			// Register task
			TaskTimer.Current.AddTaskItem(_taskItemMonthlyStatistics);
		}

		private void StartWeeklyStatisticsTask() {

			// Weekly on Monday at the send time. The quarantined-count and diagnostics tasks use
			// the same call, so all three weekly tasks fire together.
			DateTime executeTime = TaskTimer.CalculateExecutionTime(
				DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

			// Crate task
			_taskItemWeeklyStatistics = new TaskItem(executeTime, OnWeeklyStatistics);

			// Register task
			TaskTimer.Current.AddTaskItem(_taskItemWeeklyStatistics);
		}

		private void StartDailyStatisticsTask() {

			// Daily at the send time. The daily handler's report covers the previous calendar day.
			DateTime executeTime = TaskTimer.CalculateExecutionTime(
				TaskTimer.RecurrenceEnum.Daily, _notificationHour, _notificationMinute);

			// Crate task
			_taskItemDailyStatistics = new TaskItem(executeTime, OnDailyStatistics);

			// Register task
			TaskTimer.Current.AddTaskItem(_taskItemDailyStatistics);
		}

		private void StartWeeklyQuarantinedEmailCountTask() {

			// Monday at the send time, identical to the weekly statistics schedule.
			DateTime executeTime = TaskTimer.CalculateExecutionTime(
				DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

			// Crate task
			_taskItemQuarantinedEmailCount = new TaskItem(executeTime, OnQuarantinedEmailCountCheck);

			// Register task
			TaskTimer.Current.AddTaskItem(_taskItemQuarantinedEmailCount);
		}

		private void StartSystemDiagnosticsCheckTask() {

			// Monday at the send time, identical to the weekly statistics schedule.
			DateTime executeTime = TaskTimer.CalculateExecutionTime(
				DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly);

			// Crate task
			_taskItemSystemDiagnostics = new TaskItem(executeTime, OnSystemDiagnostics);

			// Register task
			TaskTimer.Current.AddTaskItem(_taskItemSystemDiagnostics);
		}

		/// <summary>
		/// Selects entries whose Type contains every bit of notificationType. For example, an entry
		/// typed DailyStatistics|LatestNews is picked by both the daily statistics handler and the
		/// news handler. It returns a new list, so callers can sort it without reordering the
		/// cache. The mailing handlers hold the reader lock while it runs.
		/// </summary>
		private List<NotificationEntry> BuildNotificationEntryList(
			NotificationTypeEnum notificationType) {
		
			List<NotificationEntry> notificationEntryList = new List<NotificationEntry>();
			foreach (NotificationEntry currentNotificationEntry in (List<NotificationEntry>)_notificationList) {

				// A bitwise AND compared with the requested value, so an entry whose Type holds
				// several flags matches each of them.
				if ((currentNotificationEntry.Type & notificationType) == notificationType) {

					notificationEntryList.Add(currentNotificationEntry);
				}
			}

			return notificationEntryList;
		}

		protected bool ShouldSendEmails() {

			// Only the node that is cluster master sends. The other nodes still fire and
			// reschedule their tasks but skip the work.
			return this.IsClusterMaster;
		}

		protected static string FormatNotificationEmailSubject(
			string subjectPrefix,
			IUsergroup usergroup) {

			// Joins the prefix and the local machine name. For example, the prefix "Daily
			// Statistics" on host MAILGW gives "Daily Statistics :: MAILGW".
			return subjectPrefix + " :: " + EnvironmentEx.MachineName;
		}

		protected static string FormatNotificationEmailHeader(int languageID) {

			// Builds four bold-labelled HTML lines, each ending in <br/>: company name, contact
			// and e-mail from Configuration, then the machine name. Labels come from CommonPhrases
			// in the given language. The update mail and the statistics body both use this header.
			StringBuilder builder = new StringBuilder(512);

			builder
				.Append("<b>")
				.Append(Common.Resources.Text.CommonPhrases.GetText(languageID, 207)) // 'Company', 
				.Append(":</b> ")
				.Append(Configuration.CompanyName)
				.Append("<br/><b>")
				.Append(Common.Resources.Text.CommonPhrases.GetText(languageID, 208)) // 'Contact', 
				.Append(":</b> ")
				.Append(Configuration.CompanyContact)
				.Append("<br/><b>")
				.Append(Common.Resources.Text.CommonPhrases.GetText(languageID, 209)) // 'Email', 
				.Append(":</b> ")
				.Append(Configuration.CompanyEmail)
				.Append("<br/><b>")
				.Append(Common.Resources.Text.CommonPhrases.GetText(languageID, 210)) // 'Server', 
				.Append(":</b> ")
				.Append(EnvironmentEx.MachineName)
				.Append("<br/>");

			return builder.ToString();
		}

		/// <summary>
		/// Removes its task first and registers it again in finally, so an exception cannot end the
		/// weekly schedule. Exceptions inside are published to the exception log when that log is
		/// enabled.
		/// </summary>
		private void OnSystemDiagnostics() {

			// Stop task
			this.StopSystemDiagnosticsCheckTask();

			try {

				if (ShouldSendEmails()) {

					try {

						BuildNotificationEntryList(
							NotificationTypeEnum.SystemDiagnostics);
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
				}
			}
			finally {

				// Reschedule the task to next execution time
				this.StartSystemDiagnosticsCheckTask();
			}
		}

		/// <summary>
		/// Daily statistics handler. It runs under the reader lock once the node is cluster master.
		/// A single outer catch wraps the recipient loop, so an exception for one recipient ends
		/// the run for all remaining recipients, though the task is still rescheduled.
		/// </summary>
		private void OnDailyStatistics() {
			// Stop task
			this.StopDailyStatisticsTask();

			try {

				if (this.ShouldSendEmails()) {

					// Shared mail for the current usergroup. It lives across loop iterations and
					// is disposed either when the usergroup changes or in the outer finally.
					IPluginMail email = null;

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						List<NotificationEntry> notificationEntryList =
							BuildNotificationEntryList(NotificationTypeEnum.DailyStatistics);

						// With no matching entries, nothing is built and only the lock release and
						// reschedule happen.
						if (notificationEntryList.Count != 0) {

							// Sort by usergroup
							notificationEntryList.Sort(
								delegate(NotificationEntry n1, NotificationEntry n2) {

									// Orders by UniqueID. This is the only sort key, so grouping
									// below depends on entries of one usergroup being adjacent in
									// that order.
									return n1.UniqueID.CompareTo(n2.UniqueID);
								});

							// usergroup and email carry over between iterations. A new mail is
							// built for the first entry, or when this entry's UsergroupID differs
							// from the previous entry's. Otherwise the previous mail is reused
							// with a new recipient.
							IUsergroup usergroup = null;
							foreach (NotificationEntry current in notificationEntryList) {

								// email == null is tested first, so on the first pass usergroup,
								// still null, is never dereferenced.
								if ((email == null) || (current.UsergroupID != usergroup.UsergroupID)) {

									if (email != null) {

										email.Dispose();
										email = null;
									}

									// Get the related usergroup
									usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

									// Format subject
									email = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>().CreateSolutionEmail(false, null);

									// Fetch date range
									DateTime startDate = DateTime.Today.AddDays(-1.0);
									// Range is yesterday. The start is today minus one day at
									// 00:00 and the end is 23 hours later. For example, a run on
									// day D reports D-1 00:00 to D-1 23:00.
									DateTime endDate = startDate.AddHours(23.0);

									// Fills the new mail's body and related image parts before the
									// subject and sender are set. Errors inside are logged there
									// and do not reach this handler.
									CreateStatisticsBody(
										email,
										startDate,
										endDate,
										usergroup);

									// Format email
									email.Subject = FormatNotificationEmailSubject(
										NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 2), // 'Daily Statistics'
										usergroup);

									// From is the usergroup's system address. The
									// X-Auto-Response-Suppress header asks receiving mail servers
									// not to return delivery reports, out-of-office notices or
									// other automatic replies.
									email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
									email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
								}

								// Set TOs
								List<MailboxData> tos = new List<MailboxData>(1);
								tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
								// Set on the shared mail before cloning, so the clone carries the
								// current recipient.
								email.To = tos;

								// Clone email
								IPluginMail currentMail = email.Clone() as IPluginMail;
								// The clone, not the shared mail, goes to SendMail and is disposed
								// in finally. The shared mail is kept for the next entry of the
								// same usergroup. SMTP forms of the usergroup's from address and
								// the entry's address are passed alongside the mail.
								try {
									// Send email
									bool success = base.PluginHost.SendMail<ISettings>(
										PluginHostCallbackProcessingTypeEnum.Direct,
										MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
										new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
										currentMail,
										null);

									// Only a true result is written to the activity log, and only
									// when that log is enabled. A false result records nothing.
									if (success) {

										if (ActivityLog.Enabled) {

											ActivityLog.LogActivityEvent(
												EnterpriseActivityTypeEnum.NotificationEmail,
												ActivityStatusEnum.Success,
												"Daily Statistics Notification E-mail sent to " + current.EmailAddress);
										}
									}
								}
								finally {

									if (currentMail != null) {

										currentMail.Dispose();
									}
								}
							}
						}
					}
					catch (Exception ex) {

						// Publishes the exception when the exception log is enabled. Otherwise the
						// exception is dropped and the run ends quietly.
						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						// Runs whether the run completed, threw, or had no entries. It also
						// disposes the mail still held for the last usergroup.
						_readerWriterLock.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {

				// Re-schedule task to next execution time
				this.StartDailyStatisticsTask();
			}
		}

		/// <summary>
		/// Weekly statistics handler. It has the same flow, locking and per-usergroup mail reuse as
		/// the daily handler, with the weekly type, subject text and seven-day range.
		/// </summary>
		private void OnWeeklyStatistics() {
			// Stop task
			this.StopWeeklyStatisticsTask();

			try {

				if (this.ShouldSendEmails()) {

					IPluginMail email = null;

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						List<NotificationEntry> notificationEntryList =
							BuildNotificationEntryList(NotificationTypeEnum.WeeklyStatistics);

						// With no WeeklyStatistics entries, the handler only releases the lock and
						// reschedules.
						if (notificationEntryList.Count != 0) {

							// Sort by usergroup
							notificationEntryList.Sort(
								delegate(NotificationEntry n1, NotificationEntry n2) {

									return n1.UniqueID.CompareTo(n2.UniqueID);
								});

							IUsergroup usergroup = null;
							foreach (NotificationEntry current in notificationEntryList) {

								if ((email == null) || (current.UsergroupID != usergroup.UsergroupID)) {

									if (email != null) {

										email.Dispose();
										email = null;
									}

									// Get the related usergroup
									usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

									// Format subject
									email = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>().CreateSolutionEmail(false, null);

									// Fetch date range
									DateTime startDate = DateTime.Today.AddDays(-7);
									// Range is the seven days before today. The start is today
									// minus 7 at 00:00 and the end is start plus 6 days and 23
									// hours. For a Monday run, that is the previous Monday 00:00
									// to Sunday 23:00.
									DateTime endDate = startDate.AddDays(6.0).AddHours(23.0);

									CreateStatisticsBody(
										email,
										startDate,
										endDate,
										usergroup);

									// Format email
									email.Subject = FormatNotificationEmailSubject(
										NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 3), // 'Weekly Statistics'
										usergroup);

									// Same sender and auto-reply suppression header as the daily
									// mail.
									email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
									email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
								}

								// Set TOs
								List<MailboxData> tos = new List<MailboxData>(1);
								tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
								email.To = tos;

								// Clone email
								IPluginMail currentMail = email.Clone() as IPluginMail;
								try {
									// Send email
									bool success = base.PluginHost.SendMail<ISettings>(
										PluginHostCallbackProcessingTypeEnum.Direct,
										MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
										new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
										currentMail,
										null);

									if (success) {

										if (ActivityLog.Enabled) {

											ActivityLog.LogActivityEvent(
												EnterpriseActivityTypeEnum.NotificationEmail,
												ActivityStatusEnum.Success,
												"Weekly Statistics Notification E-mail sent to " + current.EmailAddress);
										}
									}
								}
								finally {

									if (currentMail != null) {

										currentMail.Dispose();
									}
								}
							}
						}
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						// Releases the reader lock taken for this run and disposes the mail still
						// held for the last usergroup.
						_readerWriterLock.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {

				// Reschedule the task to next execution time
				this.StartWeeklyStatisticsTask();
			}
		}

		/// <summary>
		/// Monthly statistics handler. It has the same flow, locking and per-usergroup mail reuse
		/// as the daily handler, with the monthly type, subject text and a month-long range.
		/// </summary>
		private void OnMonthlyStatistics() {
			// Stop task
			this.StopMonthlyStatisticsTask();

			try {

				if (this.ShouldSendEmails()) {

					IPluginMail email = null;

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						List<NotificationEntry> notificationEntryList =
							BuildNotificationEntryList(NotificationTypeEnum.MonthlyStatistics);

						if (notificationEntryList.Count != 0) {

							// Sort by usergroup
							notificationEntryList.Sort(
								delegate(NotificationEntry n1, NotificationEntry n2) {

									return n1.UniqueID.CompareTo(n2.UniqueID);
								});

							IUsergroup usergroup = null;
							foreach (NotificationEntry current in notificationEntryList) {

								if ((email == null) || (current.UsergroupID != usergroup.UsergroupID)) {

									if (email != null) {

										email.Dispose();
										email = null;
									}

									// Get the related usergroup
									usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

									// Format subject
									email = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>().CreateSolutionEmail(false, null);

									// Fetch date range
									DateTime startDate = DateTime.Today.AddMonths(-1);
									// The end is one month after the start, minus one day, plus 23
									// hours. For a run on the 15th, that reports the 15th of the
									// previous month at 00:00 to the 14th of this month at 23:00.
									DateTime endDate = startDate.AddMonths(1).AddDays(-1.0).AddHours(23.0);

									CreateStatisticsBody(
										email,
										startDate,
										endDate,
										usergroup);

									// Format email
									email.Subject = FormatNotificationEmailSubject(
										NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 4), // 'Monthly Statistics'
										usergroup);

									email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
									email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
								}

								// Set TOs
								List<MailboxData> tos = new List<MailboxData>(1);
								tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
								email.To = tos;

								// Clone email
								IPluginMail currentMail = email.Clone() as IPluginMail;
								try {
									// Send email
									bool success = base.PluginHost.SendMail<ISettings>(
										PluginHostCallbackProcessingTypeEnum.Direct,
										MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
										new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
										currentMail,
										null);

									if (success) {

										if (ActivityLog.Enabled) {

											ActivityLog.LogActivityEvent(
												EnterpriseActivityTypeEnum.NotificationEmail,
												ActivityStatusEnum.Success,
												"Monthly Statistics Notification E-mail sent to " + current.EmailAddress);
										}
									}
								}
								finally {

									if (currentMail != null) {

										currentMail.Dispose();
									}
								}
							}
						}
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						// Releases the reader lock taken for this run and disposes the mail still
						// held for the last usergroup.
						_readerWriterLock.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {
				// Reschedule the task to next execution time
				this.StartMonthlyStatisticsTask();
			}
		}

		/// <summary>
		/// Update notification handler. For each usergroup, it asks the update manager, product by
		/// product, whether an update exists. It renders the hits plus any Windows Update extras
		/// into updateInfo and mails the result only when updateInfo is non-empty.
		/// </summary>
		private void OnUpdateAvailableCheck() {

			// Stop task
			this.StopUpdateAvailableTask();

			try {

				if (this.ShouldSendEmails()) {

					IPluginMail email = null;

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						// Invokes GetSettings on the update manager module by its GUID, with no
						// arguments. Any result that is not UpdateSettings yields null through the
						// as-cast, and the run then builds no mail.
						UpdateSettings updateSettings = this.PluginHost.PluginMethodInvocation(
							UpdateManagerService.MODULE_GUID, "GetSettings", null, true)
							as UpdateSettings;

						if (updateSettings != null) {

							List<NotificationEntry> notificationEntryList =
								BuildNotificationEntryList(NotificationTypeEnum.UpdateAvailable);

							if (notificationEntryList.Count != 0) {

								// Get
								ISolutionEmailFormatter emailFormatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();

								// Sort by usergroup
								notificationEntryList.Sort(
									delegate(NotificationEntry n1, NotificationEntry n2) {

										// Orders by UniqueID. As in the statistics handlers,
										// consecutive entries of one usergroup share a mail.
										return n1.UniqueID.CompareTo(n2.UniqueID);
									});

								IUsergroup usergroup = null;
								// updateInfo holds the current usergroup's HTML. It is non-empty
								// exactly when email was created for that usergroup, so clearing
								// it when email is disposed keeps the two in step.
								StringBuilder updateInfo = new StringBuilder();
								foreach (NotificationEntry current in notificationEntryList) {

									// A usergroup with nothing to report leaves email null. This
									// block then runs again for each further entry of that group
									// and re-queries the update manager each time.
									if ((email == null) || (current.UsergroupID != usergroup.UsergroupID)) {

										if (email != null) {

											email.Dispose();
											email = null;

											// Clerar update info
											updateInfo.Length = 0;
										}

										// Get the related usergroup
										usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

										// Available updates for this usergroup
										List<string> availableUpdates = new List<string>();

										// Check whether they are any updates available
										foreach (ProductUpdateSetting currentSetting in updateSettings) {

											if (currentSetting.IncludeUpdateSettings) {

												// CheckForUpdate receives the product module GUID
												// and the usergroup's language. results[0] is read
												// as an availability flag and results[1] as
												// descriptive text. For example, a result of [true,
												// text] adds one entry with the product name in bold
												// and the text below it.
												object[] results = base.PluginHost.PluginMethodInvocation(
													UpdateManagerService.MODULE_GUID, "CheckForUpdate",
													new object[] { currentSetting.ModuleGUID, usergroup.DefaultLanguageID },
													true) as object[];

												if ((results != null) && Convert.ToBoolean(results[0])) {

													availableUpdates.Add("<span style=\"font-weight:bold;font-size:13px;\">" +
														currentSetting.GetModuleFullName(usergroup.DefaultLanguageID) +
														"</span><br/><span style=\"font-size:11px;\">" + (results[1] as string) + "</span>");
												}
											}
										}

										// The first table holds the localized heading and the
										// company header. The second table is left open, receives
										// one row per update, and is closed after
										// GetAdditionalUpdateInfo has run.
										if (availableUpdates.Count != 0) {

											updateInfo.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"background-color:" +
										emailFormatter.StyleInformation.HexContentBackgroundColor + ";color:" + emailFormatter.StyleInformation.FontColor + ";\">" +
										"<tr><td style=\"font-family:Verdana;font-size:11px;\"><b>" +
										NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 8) + // 'The following updates are available'
										":</b><br/><br/>" + FormatNotificationEmailHeader(usergroup.DefaultLanguageID) + "</td></tr></table><br/>");

											updateInfo.Append("<table cellpadding=\"4\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"color:" +
										emailFormatter.StyleInformation.FontColor + ";\">");

											int i;
											int count;
											// A spacer row goes before every entry except the
											// first. Three updates give entry, spacer, entry,
											// spacer, entry.
											for (i = 0, count = availableUpdates.Count; i != count; ++i) {
												if (i != 0) {

													updateInfo.Append("<tr><td><br/></td></tr>");
												}

												updateInfo.Append("<tr><td style=\"font-family:Verdana;background-color:" +
													emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">").Append(availableUpdates[i]).Append("</td></tr>");
											}
										}

										// Get additional information
										GetAdditionalUpdateInfo(updateInfo, usergroup.DefaultLanguageID);

										// Checked after the extras, so a Thursday Windows Update
										// list alone is enough to send a mail. The closing tag
										// matches the table opened either above or by
										// GetAdditionalUpdateInfo.
										if (updateInfo.Length != 0) {

											updateInfo.Append("</table>");

											// Format email
											email = emailFormatter.CreateSolutionEmail(updateInfo, false, null);
											email.Subject = FormatNotificationEmailSubject(
												NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 6), // 'Update Notification'
												usergroup);

											email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
											email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
										}
									}

									// Null when this usergroup had nothing to report, in which
									// case the entry gets no mail.
									if (email != null) {
										// Set TOs
										List<MailboxData> tos = new List<MailboxData>(1);
										tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
										email.To = tos;

										// Clone email
										IPluginMail currentMail = email.Clone() as IPluginMail;
										try {
											// Send email
											bool success = base.PluginHost.SendMail<ISettings>(
												PluginHostCallbackProcessingTypeEnum.Direct,
												MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
												new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
												currentMail,
												null);

											if (success) {

												if (ActivityLog.Enabled) {

													ActivityLog.LogActivityEvent(
														EnterpriseActivityTypeEnum.NotificationEmail,
														ActivityStatusEnum.Success,
														"Update Notification E-mail sent to " + current.EmailAddress);
												}
											}
										}
										finally {

											if (currentMail != null) {

												currentMail.Dispose();
											}
										}
									}
								}
							}
						}
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						_readerWriterLock.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {

				// Reschedule the task to next execution time
				this.StartUpdateAvailableTask();
			}
		}

		/// <summary>
		/// Appends Windows Update entries only when all of these hold: the local day is Thursday,
		/// the cache yields a non-empty list, and the list's UTC timestamp is newer than eight days
		/// ago. A list 7 days old is used and one 9 days old is skipped. If updateInfo is empty,
		/// this opens the row table itself; otherwise it adds a spacer row, so the caller's closing
		/// tag matches in either case. Failures are logged as warnings, and anything appended
		/// before the failure stays in updateInfo.
		/// </summary>
		protected virtual void GetAdditionalUpdateInfo(
			StringBuilder updateInfo,
			int languageID) {

			// Get the current date & time
			DateTime now = DateTime.Now;

			if (now.DayOfWeek == DayOfWeek.Thursday) {

				try {

					// Try to get the windows update entry list
					WindowsUpdateEntryList list;
					// A false result from TryGet skips the section without logging. Entry titles
					// are HTML-encoded before they are placed in list items.
					if (ObjectContainer.ResolveSingleton<WindowsUpdateEntryCache>().TryGet(out list)) {

						// Make sure that the list is not null and that
						// the list has one or more objects.
						if ((list != null) && (list.Count > 0)) {

							// Make sure the cache has not expired
							if (list.UTCTimeStamp > DateTime.UtcNow.AddDays(-8)) {

								// Get the formatter
								ISolutionEmailFormatter emailFormatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();

								// Start update list.
								if (updateInfo.Length == 0) {

									// Start list
									updateInfo.Append("<table cellpadding=\"4\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"color:" +
										emailFormatter.StyleInformation.FontColor + ";\">");
								}
								else {

									// Add spacer
									updateInfo.Append("<tr><td><br/></td></tr>");
								}

								// Add update header
								updateInfo
									.Append("<tr><td style=\"font-family:Verdana;white-space:nowrap;background-color:" + emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">")
									.AppendFormat("<span style=\"font-size:13px;font-weight:bold;\">{0}</span><br/><span style=\"font-size:11px;\">{1}:</span><br/><br/>",
										WindowsUpdateMonitorServiceTextResource.GetText(languageID, 11), // 'Windows Update'
										WindowsUpdateMonitorServiceTextResource.GetText(languageID, 15)); // 'The following updates are available'

								// Add bullet list
								updateInfo.Append("<ul>");

								// Iterate though the items
								foreach (WindowsUpdateEntry currentEntry in list) {

									// Add item
									updateInfo.Append("<li style=\"font-size:11px;\">")
										.Append(Functions.HtmlEncode(currentEntry.Title))
										.Append("</li>");
								}

								// End bullet list and update item
								updateInfo.Append("</ul></td></tr>");
							}
						}
					}
				}
				catch (Exception ex) {

					if (ExceptionLog.Enabled) {

						ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning, false);
					}
				}
			}
		}

		/// <summary>
		/// Holds the reader lock while filtering for ImportantInformation entries and reschedules
		/// itself in finally, so exceptions do not end the daily schedule.
		/// </summary>
		private void OnImportantInformationCheck() {
			// Stop task
			this.StopImportantInformationTask();

			try {

				if (this.ShouldSendEmails()) {

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						BuildNotificationEntryList(NotificationTypeEnum.ImportantInformation);
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						_readerWriterLock.ReleaseReaderLock();
					}
				}
			}
			finally {
				
				// Reschedule the task to next execution time
				this.StartImportantInformationTask();
			}
		}

		/// <summary>
		/// Latest-news handler. It fetches the feed and keeps items published after the stored
		/// LastNewsDate. It renders them into one HTML table shared by all recipients and sends it
		/// per entry. After the loop it stores the newest publish time as a UTC file time, so the
		/// next run skips those items. Each recipient has its own catch, so one failing address
		/// does not stop the rest, and the date is still advanced.
		/// </summary>
		private void OnLatestNewsCheck() {
			// Stop task
			this.StopLatestNewsTask();

			try {

				if (this.ShouldSendEmails()) {

					IRssItemList itemList = null;
					IRssItemList rssItems = null;
					RssProvider rssProvider = null;
					string titleTime = String.Empty;
					IPluginMail email = null;

					try {

						// Acquire reader lock
						_readerWriterLock.AcquireReaderLock();

						List<NotificationEntry> notificationEntryList =
							BuildNotificationEntryList(NotificationTypeEnum.LatestNews);

						if (notificationEntryList.Count != 0) {

							// Fetch the value of the last news publish date
							string lastNewsDateValue = EnterpriseDataManager.Current.GetSolutionSetting("LastNewsDate");
							// Missing or empty setting: today's local midnight, as a UTC file
							// time, is used instead. Only items published after midnight today are
							// then sent.
							if (String.IsNullOrEmpty(lastNewsDateValue)) {

								// No last news date is available.
								// Use that for today.
								lastNewsDateValue = DateTime.Today.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
							}

							// Convert string value to a file time
							long lastNewsDate;
							// If the stored value does not parse as a 64-bit integer, the run
							// sends nothing and the setting is not rewritten.
							if (Int64.TryParse(lastNewsDateValue, out lastNewsDate)) {

								// Set the new newest date to the last date.
								// It will be updated if needed below.
								long newestNewsDate = lastNewsDate;
							
								// Create new provider instance
								rssProvider = new RssProvider();

								// Try to fetch the latest news
								bool success = rssProvider.GetLatestNews(out itemList, out titleTime);
								// A false result sends nothing and leaves LastNewsDate unchanged.
								// Otherwise only items strictly later than the stored time are
								// kept. An item whose publish time equals the saved value, the
								// newest one sent last time, is not sent again.
								if (success) {

									// Create new item list
									rssItems = new RssItemList();

									// Iterate though the items
									foreach (RssItem currentItem in itemList) {

										// Get the file time value of the publish date
										long currentPublishDate = currentItem.PubDate.ToFileTimeUtc();

										// Check if its after the last news date
										if (currentPublishDate > lastNewsDate) {

											// Add item to the list
											rssItems.Add(currentItem);

											// Check of the current date is after the last newest date
											if (currentPublishDate > newestNewsDate) {

												// Set the new newst news date
												newestNewsDate = currentPublishDate;
											}
										}
									}

									// Make sure that we should send news.
									if (rssItems.Count != 0) {

										// Fetch the email formatter
										ISolutionEmailFormatter emailFormatter =
											ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();

										// Setup "last" usergroup
										IUsergroup usergroup = null;

										// Format body
										StringBuilder newsInfo = new StringBuilder();

										// Start table
										newsInfo.Append("<table cellpadding=\"4\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"color:" +
											emailFormatter.StyleInformation.FontColor + ";\">");

										// Iterate through the news entries
										for (int i = 0; i != rssItems.Count; ++i) {

											// Cast item
											RssItem currentItem = rssItems[i] as RssItem;

											// A spacer row goes between items, never before the
											// first. Each item adds two rows: the title, linked
											// when Link is set, with a dd.MM.yyyy date, then the
											// description.
											if (i != 0) {

												// Add a spacer
												newsInfo.Append("<tr><td colspan=\"2\"><br/></td></tr>");
											}

											// Add item title with a link to the documentation if available
											newsInfo.Append("<tr><td width=\"99%\" style=\"font-family:Verdana;font-size:13px;white-space:nowrap;font-weight:bold;background-color:" +
												emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">");
											if (!String.IsNullOrEmpty(currentItem.Link)) {

												// Add with link
												newsInfo.AppendFormat("<a href=\"{0}\" target=\"_blank\">{1}</a>", currentItem.Link, currentItem.Title);
											}
											else {

												// Add without link
												newsInfo.Append(currentItem.Title);
											}
											newsInfo
												.Append("   </td><td width=\"1\" style=\"white-space:nowrap;font-family:Verdana;font-size:10px;background-color:" +
												emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">")
												.Append(currentItem.PubDate.ToString("dd.MM.yyyy"))
												.Append("</td></tr>")
												.Append("<tr><td colspan=\"2\" style=\"font-family:Verdana;font-size:11px;background-color:" +
												emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">")
												.Append(currentItem.Description)
												.Append("</td></tr>");
										}

										// Iterate though the usergroup
										foreach (NotificationEntry current in notificationEntryList) {

											// Per-recipient try. An exception here is logged and
											// the loop moves on to the next entry.
											try {

												// Entries are not sorted in this handler. A mail is
												// rebuilt whenever consecutive entries belong to
												// different usergroups. Every group's mail carries
												// the same body; only the subject language and the
												// sender differ.
												if ((email == null) || (current.UsergroupID != usergroup.UsergroupID)) {

													if (email != null) {

														email.Dispose();
														email = null;
													}

													// Get the related usergroup
													usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

													// Format email
													email = emailFormatter.CreateSolutionEmail(newsInfo, false, null);
													email.Subject = FormatNotificationEmailSubject(
														NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 9), // 'Latest News',
														usergroup);

													email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
													email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
												}

												// Remove old TOs
												email.AllHeaders.RemoveAll(MailHeaderTypeEnum.To);

												// Set TOs
												List<MailboxData> tos = new List<MailboxData>(1);
												// The previous recipient's To headers are removed
												// just above, because the mail is reused within a
												// usergroup.
												tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
												email.To = tos;

												// Clone email
												IPluginMail currentMail = email.Clone() as IPluginMail;
												try {
													// Send email
													bool sent = base.PluginHost.SendMail<ISettings>(
														PluginHostCallbackProcessingTypeEnum.Direct,
														MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
														new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
														currentMail,
														null);

													if (sent) {

														if (ActivityLog.Enabled) {

															ActivityLog.LogActivityEvent(
																EnterpriseActivityTypeEnum.NotificationEmail,
																ActivityStatusEnum.Success,
																"Latest News E-mail sent to " + current.EmailAddress);
														}
													}
												}
												finally {

													if (currentMail != null) {

														currentMail.Dispose();
													}
												}
											}
											catch (Exception ex) {

												if (ExceptionLog.Enabled) {

													ExceptionLog.Publish(ex);
												}
											}
										}

										// Update the solution setting
										EnterpriseDataManager.Current.SetSolutionSetting(
											"LastNewsDate", newestNewsDate.ToString(CultureInfo.InvariantCulture));
									}
								}
							}
						}
					}
					catch (Exception ex) {

						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						_readerWriterLock.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {

				// Reschedule the task to next execution time
				this.StartLatestNewsTask();
			}
		}

		/// <summary>
		/// Weekly quarantined-email report. Entries are sorted by UsergroupID, so each group's
		/// entries are adjacent. For each group, the counts are gathered once into userList by
		/// firing QUARANTINEDEMAILACOUNT for each eligible user, and that HTML serves every entry
		/// of the group. Failures are caught per entry and logged as warnings.
		/// </summary>
		private void OnQuarantinedEmailCountCheck() {

			// Stop task
			this.StopWeeklyQuarantinedEmailCountTask();

			try {

				if (this.ShouldSendEmails()) {

					IPluginMail email = null;

					try {

						// Acquire reader lock
						this.SyncObject.AcquireReaderLock();

						List<NotificationEntry> notificationEntryList =
							BuildNotificationEntryList(NotificationTypeEnum.QuarantinedEmailCount);

						if (notificationEntryList.Count != 0) {

							// Sort by usergroup
							notificationEntryList.Sort(
								delegate(NotificationEntry n1, NotificationEntry n2) {

									// Sorted by UsergroupID, unlike the other handlers, so a group
									// change seen below always starts a new group.
									return n1.UsergroupID.CompareTo(n2.UsergroupID);
								});

							// Get
							ISolutionEmailFormatter emailFormatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();

							IUsergroup usergroup = null;
							// Holds the current usergroup's rendered counts. Its length doubles as
							// the "already gathered" marker.
							StringBuilder userList = new StringBuilder(4 * 1024);
							foreach (NotificationEntry current in notificationEntryList) {

								try {

									// The usergroup null test covers the first pass and a failed
									// lookup. On a group change, userList is emptied so that the
									// counts are gathered for the new group.
									if ((email == null) || (usergroup == null) || (current.UsergroupID != usergroup.UsergroupID)) {

										if (email != null) {

											email.Dispose();
											email = null;
										}

										// Get the related usergroup
										usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(current.UsergroupID);

										userList.Length = 0;
									}

									// An empty userList, from a new group or from a group with no
									// counts, triggers collection. A group with no reportable
									// users is therefore collected again for each of its entries
									// and gets no mail.
									if (userList.Length == 0) {
										// Format subject
										List<Triplet<string, string, uint>> quarantinedEmailCounts = new List<Triplet<string, string, uint>>();

										// Fetch all users in this usergroup
										IEnumerable<IPluginUser> users = this.PluginHost.GetUserList(current.UsergroupID);

										// Iterate though the users
										foreach (IPluginUser currentUser in users) {
											// Cast
											TUserType user = (TUserType)currentUser;

											// Make sure this is not a monitor user and that the user is enabled
											if ((user.UserType != UserTypeEnum.MonitorUser) && ((user.UserState & (UserStateEnum.Active | UserStateEnum.Monitoring)) != 0)) {

												// Fire event and get inforamtion
												FeedbackObjectEventArgs eventArgs = new FeedbackObjectEventArgs(user);
												// Only users that are not MonitorUser and have the
												// Active or Monitoring state bit are asked. Event
												// handlers supply FeedbackResult, and users with no
												// answer stay out of the report. A value
												// Convert.ToUInt32 cannot convert, such as a
												// negative number, throws and is logged for this
												// entry.
												SolutionEventPool.Current.FireEvent("QUARANTINEDEMAILACOUNT", this, eventArgs);

												// Make sure the event exists for this user
												if (eventArgs.FeedbackResult != null) {

													// Cast the result to an unsigned integer
													uint quarantinedCount = Convert.ToUInt32(eventArgs.FeedbackResult);

													// Add to list
													quarantinedEmailCounts.Add(new Triplet<string, string, uint>(user.Username, user.PrimarySMTPAddress, quarantinedCount));
												}
											}
										}

										// Make sure they are any users
										if (quarantinedEmailCounts.Count != 0) {

											quarantinedEmailCounts.Sort(
												delegate(Triplet<string, string, uint> t1, Triplet<string, string, uint> t2) {

													// Users are ordered by username under invariant
													// culture. Each report line reads name (address):
													// count, for example "<br/>name (address): 3".
													return String.Compare(t1.First, t2.First, StringComparison.InvariantCulture);
												});

											// Start
											userList.Append("<table cellpadding=\"4\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"color:" + emailFormatter.StyleInformation.FontColor + ";\">" +
												"<tr><td style=\"font-family:Verdana;background-color:" + emailFormatter.StyleInformation.HexContentBackgroundColor + ";\">" +
												"<span style=\"font-size:13px;font-weight:bold;\">" + NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 11) + ":</span><br/>" + // 'Number of quarantined emails since last report'
												"<br/><span style=\"font-size:11px;\">");
												foreach (Triplet<string, string, uint> currentItem in quarantinedEmailCounts) {

													userList.AppendFormat("<br/>{0} ({1}): {2}", currentItem.First, currentItem.Second, currentItem.Third);
												}
												userList.Append("</span></td></tr></table>");
										}
									}

									// A mail is created from userList for each entry while
									// userList is non-empty, so each entry sends the group's
									// cached report.
									if (userList.Length != 0) {

										email = emailFormatter.CreateSolutionEmail(userList, false, null);

										// Format email
										email.Subject = FormatNotificationEmailSubject(
											NotificationManagerServiceTextSection.GetText(usergroup.DefaultLanguageID, 10), // 'Quarantined Emails'
											usergroup);

										email.From = new MailboxData(MailStrategy.ConvertToEmailAddress(usergroup.SystemFromAddress));
										email.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
									}

									if (email != null) {
										// Existing To headers are cleared before the current
										// recipient is set.
										email.AllHeaders.RemoveAll(MailHeaderTypeEnum.To);

										// Set TOs
										List<MailboxData> tos = new List<MailboxData>(1);
										tos.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(current.EmailAddress)));
										email.To = tos;

										// Clone email
										IPluginMail currentMail = email.Clone() as IPluginMail;
										try {
											// Send email
											bool success = base.PluginHost.SendMail<ISettings>(
												PluginHostCallbackProcessingTypeEnum.Direct,
												MailStrategy.ConvertToSMTPAddress(usergroup.SystemFromAddress),
												new string[] { MailStrategy.ConvertToSMTPAddress(current.EmailAddress) },
												currentMail,
												null);

											if (success) {

												if (ActivityLog.Enabled) {

													ActivityLog.LogActivityEvent(
														EnterpriseActivityTypeEnum.NotificationEmail,
														ActivityStatusEnum.Success,
														"Quarantined Email Count e-mail sent to " + current.EmailAddress);
												}
											}
										}
										finally {

											if (currentMail != null) {

												currentMail.Dispose();
											}
										}
									}
								}
								catch (Exception ex) {

									if (ExceptionLog.Enabled) {

										ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning, false);
									}
								}
							}
						}
					}
					catch (Exception ex) {
						
						if (ExceptionLog.Enabled) {

							ExceptionLog.Publish(ex);
						}
					}
					finally {

						// Releases the lock obtained through SyncObject, which is the same
						// _readerWriterLock the other handlers use.
						this.SyncObject.ReleaseReaderLock();

						if (email != null) {

							email.Dispose();
							email = null;
						}
					}
				}
			}
			finally {

				// Reschedule the task to next execution time
				this.StartWeeklyQuarantinedEmailCountTask();
			}
		}

		/// <summary>
		/// Fills mail with the HTML statistics report for one usergroup and date range. It writes a
		/// header block with the product name, company details, the range as yyyy-MM-dd and anchor
		/// links. Then it adds one section per supported mail direction, with graphs attached as
		/// related JPEG parts and colour-keyed counters. Any exception is logged and swallowed; the
		/// body is formatted into the mail only at the end, so a failure means
		/// FormatSolutionHtmlBody is not called for this mail.
		/// </summary>
		private void CreateStatisticsBody(
			IPluginMail mail,
			DateTime startDate,
			DateTime endDate,
			IUsergroup usergroup) {

			// Get
			int languageID = usergroup.DefaultLanguageID;

			try {

				// Add transparent image
				ISolutionEmailFormatter formatter = ObjectContainer.ResolveSingleton<ISolutionEmailFormatter>();
				// One transparent GIF is attached once and reused in every swatch. Each counter's
				// colour is the background of a 15×53 cell showing that GIF.
				string gifAttachment = formatter.AddTransparentGifAttachment(mail);

				MailDirectionEnum[] supportedMailDirections = SupportedMailDirections;

				using (IASCIIStringBuffer body = new ASCIIStringBuffer()) {
					// The usergroup name is appended after the product name unless the directory
					// holds exactly two usergroups.
					body.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"background-color:" +
						formatter.StyleInformation.HexContentBackgroundColor + ";color:" + formatter.StyleInformation.FontColor + ";\">" +
						"<tr><td colspan=\"4\" style=\"font-family:Verdana;font-size:11px;\"><b>" +
						WhitelabelConfiguration.ProductName +
						((ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.Count != 2) ? " :: " + usergroup.Name : String.Empty) + "</b><br/><br/>");

					// Format init text
					body.Append(NotificationManagerService<TUserDirectory, TUserType>.FormatNotificationEmailHeader(languageID) + "<br/><br/>");

					// Show which range we're showing
					body.Append("<b>" + String.Format(NotificationManagerServiceTextSection.GetText(languageID, 5), // 'Results between {0} to {1}'
						startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd")) +
						"</b><br/><br/><a name=\"TopOfMail\"></a>[<a href=\"#" + Enum.GetName(typeof(MailDirectionEnum), MailDirectionEnum.Incoming) + "\">" +
						Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[MailDirectionEnumIndexMapper.GetIndex(MailDirectionEnum.Incoming)] + "</a>]&nbsp;");

					// The Incoming link is already written. This loop adds links for the other
					// supported directions in array order. Anchors are the enum member names,
					// matching the named anchors at the head of each section below.
					foreach (MailDirectionEnum currentMailDirection in supportedMailDirections) {

						if (currentMailDirection != MailDirectionEnum.Incoming) {

							body.Append("[<a href=\"#" + Enum.GetName(typeof(MailDirectionEnum), currentMailDirection) + "\">" +
								Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[MailDirectionEnumIndexMapper.GetIndex(currentMailDirection)] + "</a>]&nbsp;");
						}
					}

					body.Append("</td></tr></table>");

					// One section per supported direction. Statistics are requested with the
					// range, the usergroup ID and two Guid.Empty arguments.
					foreach (MailDirectionEnum currentMailDirection in supportedMailDirections) {

						// Create data properties
						StatisticsPeriodRequestData data = new StatisticsPeriodRequestData(
							startDate,
							endDate,
							usergroup.UsergroupID,
							Guid.Empty,
							Guid.Empty,
							currentMailDirection);

						// Get
						PeriodStatisticsDataResponse statistics = StatisticsPresentationDataFactory.GetPeriodStatistics<TUserDirectory, TUserType>(
							data, usergroup, usergroup.DefaultLanguageID);

						// Get
						string jpgFilename = PellaLor.Common.Conversion.ToStringLookup(
							MailDirectionEnumIndexMapper.GetIndex(currentMailDirection)) + ".jpg";

						// Add main graph
						string mainGraph = mail.AddRelatedBodyPart(StatisticsPresentationDataFactory.CreateStatisticsMainGraphAsBytes(
							statistics, languageID), "mainGraph" + jpgFilename, "image/jpeg");

						// Add graphs
						string antivirusGraph = mail.AddRelatedBodyPart(
							statistics.PeriodStatistics.Antivirus.Graphs[0], "antivirus" + jpgFilename, "image/jpeg");

						// Part names join a graph prefix with the direction's lookup string and
						// ".jpg". The string returned by AddRelatedBodyPart becomes the img src.
						// Antivirus and spam use Graphs[0]; inbound Graphs[0], [1] and [2] feed
						// the ratio, processed and blocked images.
						string spamGraph = mail.AddRelatedBodyPart(
							statistics.PeriodStatistics.Spam.Graphs[0], "spam" + jpgFilename, "image/jpeg");

						string ratioGraph = mail.AddRelatedBodyPart(
							statistics.PeriodStatistics.Inbound.Graphs[0], "ratio" + jpgFilename, "image/jpeg");

						string processedGraph = mail.AddRelatedBodyPart(
							statistics.PeriodStatistics.Inbound.Graphs[1], "processed" + jpgFilename, "image/jpeg");

						// In the appended section, money saved is Blocked times
						// AdditionalInfo.MoneyRatio after the currency symbol. For example, 200
						// blocked at ratio 0.5 shows the symbol and 100 in the language's number
						// format. FormatTimeSaved derives time saved from Blocked, and only
						// non-Incoming sections get a back-to-top link.
						string blockedGraph = mail.AddRelatedBodyPart(
							statistics.PeriodStatistics.Inbound.Graphs[2], "blocked" + jpgFilename, "image/jpeg");

						// Add body part
						body.Append("<br/><br/><br/><br/><table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" width=\"100%\" style=\"background-color:" +
							formatter.StyleInformation.HexContentBackgroundColor + ";color:" + formatter.StyleInformation.FontColor + ";\">" +
							"<tr><td colspan=\"4\" style=\"font-family:Verdana;font-size:11px;\"><b><a name=\"" + Enum.GetName(typeof(MailDirectionEnum), currentMailDirection) +
							"\">" + Common.Resources.Text.CommonPhrases.GetMultipleEntryText(languageID, 201)[MailDirectionEnumIndexMapper.GetIndex(currentMailDirection)] +
							"</a></b>" + ((currentMailDirection != MailDirectionEnum.Incoming) ? "&nbsp;&nbsp;&nbsp;[<a href=\"#TopOfMail\">" +
							NotificationManagerServiceTextSection.GetText(languageID, 12) + // 'Back to top'
							"</a>]" : String.Empty) + "</td></tr>" +
							"<tr><td colspan=\"4\"><img src=\"" + mainGraph + "\"/></td></tr>" +
							"<tr><td colspan=\"2\"><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							StatisticsTextResource.GetText(languageID, -2147483643) + // 'Antivirus Statistics'
							"</span><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:10px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 72) + // 'Handling of virus emails'
							"</span></br/><img src=\"" + antivirusGraph + "\"/></td><td colspan=\"2\"><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							StatisticsTextResource.GetText(languageID, -2147483642) + // 'Spam Statistics'
							"</span><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:10px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 72) +
							"</span></br/><img src=\"" + spamGraph + "\"/></td></tr>" +
							"<tr><td colspan=\"2\"><br/><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.PieChartDetails.ProcessColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, -2147483646) + // 'Processed'
							" / " + StatisticsTextResource.GetText(languageID, 7) + // 'Inbound'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Processed, languageID) +
							"</span></td></tr></table></td><td colspan=\"2\" rowspan=\"3\"><img src=\"" + ratioGraph + "\"/></td></tr>" +
							"<tr><td><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.PieChartDetails.BlockColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 6) + // 'Blocked'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Blocked, languageID) +
							"</span></td></tr></table></td><td><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.BlacklistedColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, -2147483647) + // 'Blacklisted'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Blacklisted, languageID) +
							"</span></td></tr></table></td></tr><tr><td><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.PieChartDetails.IgnoreColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 5) + // 'Ignored'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Ignored, languageID) +
							"</span></td></tr></table></td><td><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.WhitelistedColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, Int32.MinValue) + // 'Whitelisted'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Whitelisted, languageID) +
							"</span></td></tr></table></td></tr><tr><td colspan=\"2\"><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							StatisticsTextResource.GetText(languageID, -2147483646) + // 'Processed'
							" / " + StatisticsTextResource.GetText(languageID, 7) + // 'Inbound'
							"</span><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:10px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 76) + // 'Emails processed */5/10 mins'
							"</span></br/><img src=\"" + processedGraph + "\"></td><td colspan=\"2\"><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							StatisticsTextResource.GetText(languageID, 6) + // 'Blocked'
							"</span><br/>&nbsp;&nbsp;&nbsp;&nbsp;<span style=\"font-family:Verdana;font-size:10px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 76) + // 'Emails processed */5/10 mins'
							"</span></br/><img src=\"" + blockedGraph + "\"></td></tr>" +
							"<tr><td colspan=\"2\"><br/><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.MoneySavedColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 74) + // 'Money Saved'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							statistics.AdditionalInfo.CurrencySymbol + " " +
							Common.Conversion.ConvertToCultureNumberFormat(statistics.PeriodStatistics.Inbound.Blocked * statistics.AdditionalInfo.MoneyRatio, languageID) +
							"</span></td></tr></table></td><td colspan=\"2\"><table cellpadding=\"0\" cellspacing=\"4\" border=\"0\" width=\"100%\"><tr><td style=\"background-color:#" +
							ColorHelper.ToHex(StatisticsPresentationDataFactory.GraphDetails.TimeSavedColor) + ";width:15px;\" width=\"15\"><img src=\"" + gifAttachment +
							"\" height=\"53\" width=\"15\" style=\"width:15px;height:53px;\"/></td><td><span style=\"font-family:Verdana;font-size:11px;font-weight:lighter;\">" +
							StatisticsTextResource.GetText(languageID, 75) + // 'Time Saved'
							"</span><br/><span style=\"font-family:Verdana;font-size:13px;font-weight:bold;\">" +
							StatisticsPresentationDataFactory.FormatTimeSaved(statistics.PeriodStatistics.Inbound.Blocked, languageID) +
							"</span></td></tr></table></td></tr></table>");
					}

					// Format body
					formatter.FormatSolutionHtmlBody(mail, body, false);
				}
			}
			catch (Exception ex) {

				if (ExceptionLog.Enabled) {

					ExceptionLog.Publish(ex);
				}
			}
		}

		/// <summary>
		/// Runs once while the lock exists. Under the writer lock, which ReaderWriterLockManager
		/// takes and releases through its using scope, it stops every task and drops the list. It
		/// then disposes and nulls the lock, so a repeated call goes straight to base.Dispose.
		/// Taking the writer lock waits for any handler still holding the reader lock.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if ((!this.IsDisposed) && (_readerWriterLock != null)) {
				using (ReaderWriterLockManager readerWriterLockManager = new ReaderWriterLockManager(_readerWriterLock, ReaderWriterLockTypeEnum.WriterLock)) {
					// WRITER
					this.StopInternal();
					_notificationList = null;
				}

				_readerWriterLock.Dispose();
				_readerWriterLock = null;
			}

			base.Dispose(disposing);
		}
	}
}
