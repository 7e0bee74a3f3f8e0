/*
 * Schedules and sends notification e-mails per usergroup: daily, weekly and monthly statistics,
 * update notices and latest-news digests, plus an important-information type that only gathers its
 * mailing list. Starting the service subscribes to usergroup and user events and schedules one
 * TaskTimer item per notification type. For each type, CalculateNextSendTime picks the earliest
 * future send time across the usergroups in the cached notification list, and that item's callback
 * receives the usergroups due at that moment. Each callback removes its own item, selects the
 * subscribed rows through GetNotificationRows, builds one mail per usergroup from a template file,
 * sends a clone to every address and reschedules itself in its finally block. The cached list is
 * shared by the timer callbacks, the manager methods and the event handlers and is guarded by
 * _readerWriterLock. Any change made through SetNotificationList persists the list and restarts
 * all tasks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Web.UI;

using Plugin = PellaLor.Common.Plugin;
using Server = PellaLor.Common.Plugin.v1.Server;

using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Notifications;
using PellaLor.Common.Plugin.v1.Client.Web.Controls;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;
using TaskItem = PellaLor.Common.Threading.TaskTimer.TaskItem;
using PellaLor.Common.Data.Schemas;

using PellaLor.SMTP.Resources.Text;
using PellaLor.SMTP.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Diagnostics;

using PellaLor.Common.Diagnostics;
using PellaLor.Common.Update;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Datatypes;
using PellaLor.Common.IO;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls.Statistics;
using PellaLor.Common.Web.Controls.Resources.Text;

using MailboxData = PellaLor.Common.Net.Mail.MailStrategy.MailboxData;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.NotificationManager
{
	public sealed partial class NotificationManagerService : PluginService, ISystemPlugin
	{
		#region DLL Constants.
		/// <summary>
		/// Fixed identity of this service; MODULE_GUID parses it once and ModuleGUID returns it.
		/// </summary>
		private const string SW_MODULE_GUID = "{6BAE2BAC-E527-496e-AC8C-6925903E745E}";
		public static readonly Guid MODULE_GUID = new(SW_MODULE_GUID);
		#endregion

		#region Constants.
		/// <summary>
		/// Templates are read on every run from the Emails folder under
		/// Configuration.ResourcesPath. The statistics and update notices share one template file,
		/// and the content marker in its HTML body is replaced by the generated content.
		/// </summary>
		private const string DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME = "NotificationManagerTemplate.eml";
		private const string DAILY_STATISTICS_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
		private const string UPDATE_AVAILABLE_NOTIFICATION_MAIL_FILENAME = "NotificationManagerTemplate.eml";
		private const string UPDATE_AVAILABLE_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
		private const string LATEST_NEWS_NOTIFICATION_MAIL_FILENAME = "NotificationLatestNewsTemplate.eml";
		private const string LATEST_NEWS_NOTIFICATION_MAIL_CONTENT_MARKER = "{CONTENT}";
		/// <summary>
		/// Used only in the news body generated from RSS items: each occurrence is swapped for a
		/// fixed cid reference before the body goes into the news template.
		/// </summary>
		private const string LATEST_NEWS_NOTIFICATION_MAIL_IMAGE_MARKER = "{ARROWIMG}";
		#endregion

		#region Public properties.
		/// <summary>
		/// Always Guid.Empty, unlike ModuleGUID.
		/// </summary>
		public override Guid UpdateModuleGUID
		{
			get
			{
				return Guid.Empty;
			}
		}

		#region Manager access functions.
		/// <summary>
		/// Writes the message to the SMTP data log as a Notification entry at the given level for
		/// the user; nothing in this method sends mail.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Manager)]
		public void AddImportantInformation(Guid userID, string message, DatabaseLogLevelEnum level)
		{
			SMTPDataManager.Current.AddLogMessage(DatabaseLogTypeEnum.Notification, level, message, userID);
		}

		/// <summary>
		/// Reads the list from the data store on each call instead of returning the cached
		/// _notificationList.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Manager)]
		public NotificationListEx GetNotificationList()
		{
			return SMTPDataManager.Current.GetNotificationList();
		}

		/// <summary>
		/// Persists the list first, then makes it the cached copy and restarts every task so send
		/// times are recomputed from the new rows. The user and usergroup delete handlers call this
		/// while holding the writer lock on _readerWriterLock.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.Manager)]
		public void SetNotificationList(NotificationListEx list)
		{
			SMTPDataManager.Current.SetNotificationList(list);
			_notificationList = list;

			RestartTasks();
		}
		#endregion

		#region ISystemPlugin implementation.
		public bool Visible
		{
			get
			{
				return false;
			}
		}
		#endregion
		#endregion

		#region Protected methods.
		/// <summary>
		/// The host's start and stop hooks forward to StartInternal and StopInternal. These
		/// subscribe or unsubscribe the events and schedule or remove the tasks under the writer
		/// lock on SyncObject.
		/// </summary>
		protected override void StartPluginServiceCallback()
		{
			StartInternal();
		}

		protected override void StopPluginServiceCallback()
		{
			StopInternal();
		}

		/// <summary>
		/// Acts only when the settings are a NotificationManagerSettings; anything else leaves the
		/// state untouched. Under the writer lock it takes hour and minute from the class constants
		/// SendHour and SendMinute, not from the passed instance, and reloads the list from the
		/// store. Tasks are not restarted here, so items already scheduled keep their times.
		/// </summary>
		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{
			NotificationManagerSettings? __settings = settings as NotificationManagerSettings;

			if (__settings != null)
			{
				_readerWriterLock.AcquireWriterLock();
				try
				{
					_notificationHour = NotificationManagerSettings.SendHour;
					_notificationMinute = NotificationManagerSettings.SendMinute;

					_notificationList = GetNotificationList();
				}
				finally
				{
					_readerWriterLock.ReleaseWriterLock();
				}
			}
		}

		/// <summary>
		/// The returned object carries no values, as the send time comes from constants.
		/// </summary>
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new NotificationManagerSettings();
		}
		#endregion

		#region Public methods.
		/// <summary>
		/// Both texts come from the service's own text section in the requested language, with
		/// built-in English defaults as fallback.
		/// </summary>
		public override string GetModuleDescription(int languageID)
		{
			return SMTPNotificationManagerServiceTextSection.GetText(languageID, SMTPNotificationManagerServiceTextSection.TextIDModuleDescription);
		}

		public override string GetModuleFullName(int languageID)
		{
			return SMTPNotificationManagerServiceTextSection.GetText(languageID, SMTPNotificationManagerServiceTextSection.TextIDModuleFullName);
		}
		#endregion

		#region IModule implementation.
		public override bool PluginAdmin
		{
			get
			{
				return false;
			}
		}

		public override Guid ModuleGUID
		{
			get
			{
				return MODULE_GUID;
			}
		}
		#endregion

		#region Private methods.
		/// <summary>
		/// Only the minute is set here; the hour keeps the field default 0, which matches
		/// DEFAULT_HOUR. The lock must exist before any callback or event handler runs, because
		/// they all acquire it.
		/// </summary>
		public NotificationManagerService() : base()
		{
			_notificationMinute = NotificationManagerSettings.SendMinute;
			_readerWriterLock = new ReaderWriterLock();
		}

		/// <summary>
		/// The finalizer takes the Dispose(false) path, which still stops tasks and disposes the
		/// list and lock if they were not released earlier.
		/// </summary>
		~NotificationManagerService()
		{
			Dispose(false);
		}

		/// <summary>
		/// Mirrors StartInternal: it unsubscribes the three events unless the configuration is
		/// shutting down or no event pool exists, then removes every scheduled task.
		/// </summary>
		private void StopInternal()
		{
			using (ReaderWriterLockManager __readerWriterLockManager = new(SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				if (!Configuration.ShutdownFlag && SolutionEventPool.Current != null)
				{
					SolutionEventPool.Current.Unsubscribe("USERGROUPDIRECTORYDELETEINTERNAL", UserpoolDeleteFired);
					SolutionEventPool.Current.Unsubscribe("USERDIRECTORYDELETEUSERS", UserDeleteFired);
					SolutionEventPool.Current.Unsubscribe("USERGROUPDIRECTORYUPDATEINTERNAL", OnUsergroupUpdated);
				}

				StopTasks();
			}
		}

		/// <summary>
		/// Each Stop method follows the same steps: remove the item from the timer when one exists,
		/// dispose it and null the field. A later Start then finds no item, and calling Stop twice
		/// is harmless.
		/// </summary>
		private void StopTasks()
		{
			StopDailyStatisticsTask();
			StopWeeklyStatisticsTask();
			StopMonthlyStatisticsTask();
			StopUpdateAvailableTask();
			StopImportantInformationTask();
			StopLatestNewsTask();
		}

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
				_taskItemLatestNews= null;
			}
		}

		/// <summary>
		/// Subscribes to usergroup deletion, user deletion and usergroup update events, then
		/// schedules every notification task, all under the writer lock on SyncObject.
		/// </summary>
		private void StartInternal()
		{
			using (ReaderWriterLockManager __readerWriterLockManager = new(SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				if (!Configuration.ShutdownFlag && SolutionEventPool.Current != null)
				{
					SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYDELETEINTERNAL", UserpoolDeleteFired);
					SolutionEventPool.Current.Subscribe("USERDIRECTORYDELETEUSERS", UserDeleteFired);
					SolutionEventPool.Current.Subscribe("USERGROUPDIRECTORYUPDATEINTERNAL", OnUsergroupUpdated);
				}

				StartTasks();
			}
		}

		private void StartTasks()
		{
			StartDailyStatisticsTask();
			StartWeeklyStatisticsTask();
			StartMonthlyStatisticsTask();
			StartUpdateAvailableTask();
			StartImportantInformationTask();
			StartLatestNewsTask();
		}

		/// <summary>
		/// Stopping first matters: each Start method overwrites its field. Starting without
		/// stopping would leave the previous item in the TaskTimer with no reference left to remove
		/// it.
		/// </summary>
		private void RestartTasks()
		{
			StopTasks();
			StartTasks();
		}

		/// <summary>
		/// Each Start method asks CalculateNextSendTime for the next time of its type.
		/// DateTime.MaxValue means no usergroup has a future time, and then no item is scheduled.
		/// The TaskItem carries the due usergroup list, which the timer hands to the callback
		/// delegate.
		/// </summary>
		private void StartLatestNewsTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.LatestNews, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemLatestNews = new TaskItem(__executionTime, __nextSendUsergroupList, new LatestNewsCheck(OnLatestNewsCheck));
				TaskTimer.Current.AddTaskItem(_taskItemLatestNews);
			}
		}
		
		private void StartImportantInformationTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.ImportantInformation, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemImportantInformation = new TaskItem(__executionTime, __nextSendUsergroupList, new ImportantInformationCheck(OnImportantInformationCheck));
				TaskTimer.Current.AddTaskItem(_taskItemImportantInformation);
			}
		}

		private void StartUpdateAvailableTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.UpdateAvailable, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemUpdateAvailable = new TaskItem(__executionTime, __nextSendUsergroupList, new UpdateAvailableCheck(OnUpdateAvailableCheck));
				TaskTimer.Current.AddTaskItem(_taskItemUpdateAvailable);
			}
		}

		private void StartMonthlyStatisticsTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.MonthlyStatistics, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemMonthlyStatistics = new TaskItem(__executionTime, __nextSendUsergroupList, new MonthlyStatistics(OnMonthlyStatistics));
				TaskTimer.Current.AddTaskItem(_taskItemMonthlyStatistics);
			}
		}

		private void StartWeeklyStatisticsTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.WeeklyStatistics, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemWeeklyStatistics = new TaskItem(__executionTime, __nextSendUsergroupList, new WeeklyStatistics(OnWeeklyStatistics));
				TaskTimer.Current.AddTaskItem(_taskItemWeeklyStatistics);
			}
		}

		private void StartDailyStatisticsTask()
		{
			List<Guid> __nextSendUsergroupList;

			DateTime __executionTime = CalculateNextSendTime(NotificationTypeEnum.DailyStatistics, out __nextSendUsergroupList);
			if (__executionTime != DateTime.MaxValue)
			{
				_taskItemDailyStatistics = new TaskItem(__executionTime, __nextSendUsergroupList, new DailyStatistics(OnDailyStatistics));
				TaskTimer.Current.AddTaskItem(_taskItemDailyStatistics);
			}
		}

		/// <summary>
		/// Finds the earliest machine-local moment after now at which any usergroup in the cached
		/// list reaches the send hour and minute, and returns the usergroups due then through
		/// nextSendUsergroupList. Every row is visited whatever its type; the type only picks the
		/// recurrence: Monday for weekly, day 1 for monthly, otherwise daily. Rows whose usergroup
		/// no longer exists are skipped. With no rows, or no future time, the result is
		/// DateTime.MaxValue and an empty list.
		/// </summary>
		private DateTime CalculateNextSendTime(NotificationTypeEnum notificationType, out List<Guid> nextSendUsergroupList)
		{
			nextSendUsergroupList = new List<Guid>();

			DateTime __returnVal = DateTime.MaxValue;

			NotificationList.NotificationRow[] __notificationRowArray = _notificationList.Notification.Select() as NotificationList.NotificationRow[];

			if (__notificationRowArray.Length > 0)
			{
				ObjectContainer.ResolveSingleton<PellaLor.SMTP.UserDirectory.UserDirectoryProvider>().Current.GetUserList();
				IUsergroupList __usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups;
			
				// Now is captured once, so every usergroup is measured against the same instant.
				DateTime __utcNow = DateTime.UtcNow;
				DateTime __localNow = __utcNow.ToLocalTime();

				foreach (NotificationList.NotificationRow __notificationRow in __notificationRowArray)
				{
					IUsergroup? __usergroup = __usergroupDirectory.GetUsergroup(__notificationRow.usergroupID);
					if (__usergroup != null)
					{
						TimeZoneEx __usergroupTimeZoneEx = TimeZoneEx.GetTimeZoneEx(__usergroup.TimeZoneType);

						TimeSpan __usergroupUtcOffset = __usergroupTimeZoneEx.CurrentUtcOffset;
						// Adding the group's current offset to UTC gives the wall-clock time in
						// the group's zone. The send hour and minute are therefore applied in that
						// zone, not the machine's.
						DateTime __usergroupUtcNow = __utcNow.Add(__usergroupUtcOffset);
	
						DateTime __triggerTime = DateTime.MinValue;
						
						if (notificationType == NotificationTypeEnum.WeeklyStatistics)
						{
							__triggerTime = TaskTimer.CalculateExecutionTime(DayOfWeek.Monday, _notificationHour, _notificationMinute, 0, TaskTimer.RecurrenceEnum.Weekly, __usergroupUtcNow);
						}
						else if (notificationType == NotificationTypeEnum.MonthlyStatistics)
						{
							__triggerTime = TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Monthly, 1, _notificationHour, _notificationMinute, 0, __usergroupUtcNow);
						}
						else
						{
							__triggerTime = TaskTimer.CalculateExecutionTime(TaskTimer.RecurrenceEnum.Daily, __usergroupUtcNow.Day, _notificationHour, _notificationMinute, 0, __usergroupUtcNow);
						}

						// The distance from the group's now to its trigger is added to local now,
						// which converts the trigger to machine-local time. Example: at 10:00 UTC
						// a group at UTC+2 sees 12:00. A daily trigger at 00:05 the next day is
						// then 12h05m away, so the result is local now plus 12h05m, whatever the
						// machine's zone.
						DateTime __executionTime = __localNow.Add(__triggerTime - __usergroupUtcNow);
						// A strictly earlier future time resets the list; a time equal to the
						// current earliest adds the group. A usergroup with several rows is added
						// once per row, which is harmless because GetNotificationRows only tests
						// membership.
						if (__executionTime < __returnVal && __executionTime > __localNow)
						{
							__returnVal = __executionTime;
							nextSendUsergroupList.Clear();
						}
						if (__executionTime == __returnVal)
						{
							nextSendUsergroupList.Add(__usergroup.UsergroupID);
						}
					}
				}
			}

			return __returnVal;
		}

		/// <summary>
		/// Returns the rows whose type mask includes notificationType and whose usergroup is in
		/// nextSendUsergroupList, sorted by usergroupID. An empty input list gives an empty result
		/// without touching the table. The sort matters to the send callbacks, which build one mail
		/// per run of equal usergroupIDs.
		/// </summary>
		private List<NotificationList.NotificationRow> GetNotificationRows(List<Guid> nextSendUsergroupList, NotificationTypeEnum notificationType)
		{
			if (nextSendUsergroupList.Count > 0)
			{
				IUsergroupList __usergroupDirectory = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups;

				List<NotificationList.NotificationRow> __mailingList = new();

				// The predicate is created once on first use. It captures __notificationRow, which
				// is declared outside the loop, so each call compares against the row being
				// examined at that moment.
				Predicate<Guid>? __predicate = null;
				NotificationList.NotificationRow __notificationRow;

				DataRow[] __findRow = _notificationList.Notification.Select(string.Empty, "usergroupID");
				for (int __i = 0; __i < __findRow.Length; __i++)
				{
					__notificationRow = (NotificationList.NotificationRow)__findRow[__i];
					// The row's notificationType is a bit mask: a row matches when all bits of the
					// requested type are set, so one row can subscribe to several types. Example:
					// a row whose mask holds the bits of two types is returned for either of them.
					if ((__notificationRow.notificationType & ((byte)notificationType)) == ((byte)notificationType) && nextSendUsergroupList.Exists(__predicate ??= (Guid g) => { return (g.Equals(__notificationRow.usergroupID)); }))
					{						
						__mailingList.Add(__notificationRow);
					}
				}

				return __mailingList;
			}

			return new List<NotificationList.NotificationRow>(0);
		}

		/// <summary>
		/// Runs on the timer when the daily item is due. The item is removed first and a new one is
		/// scheduled in the finally block, so the next run is computed afresh even when this one
		/// fails. The reader lock keeps the cached list stable while it is read. A failure for one
		/// recipient is logged without stopping the others.
		/// </summary>
		private void OnDailyStatistics(List<Guid> usergroupList)
		{
			StopDailyStatisticsTask();

			IASCIIStringBuffer? __template = null;
			IPluginMail? __mail = null;

			try
			{
				_readerWriterLock.AcquireReaderLock();

				__template = new ASCIIStringBuffer();
				FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), __template, false);

				List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.DailyStatistics);

				if (__mailingList.Count > 0)
				{
					IUsergroup? __usergroup = null;
					foreach (NotificationList.NotificationRow row in __mailingList)
					{
						try
						{
							// Rows arrive sorted by usergroup, so a new mail is built only when
							// the usergroup changes and is reused for later rows of the same
							// group. If GetUsergroup returns null, the dereferences below throw,
							// and that row is logged and skipped.
							if (__mail == null || row.usergroupID != __usergroup.UsergroupID)
							{
								if (__mail != null)
								{
									__mail.Dispose();
									__mail = null;
								}

								__usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(row.usergroupID);

								__mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(__template);
								
								// The period is the previous day, from the start of the current
								// hour. Run at 00:05, now minus one day is 00:05 yesterday; the
								// start truncates to 00:00 yesterday and the end is 23:00
								// yesterday.
								DateTime __now = DateTime.Now.AddDays(-1);
								DateTime __startDate = new(__now.Year, __now.Month, __now.Day, __now.Hour, 0, 0);
								DateTime __endDate = __startDate.AddHours(23);
								
								// Inserts the statistics HTML and inline images into the template
								// body. On failure it logs and returns false, and the mail is sent
								// as it stands.
								CreateStatisticsBody(__mail, __startDate, __endDate, __usergroup);

								__mail.Subject = SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDDailyStatisticsSubject);
								__mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(__usergroup.SystemFromAddress));
								// X-Auto-Response-Suppress asks receiving servers and clients not
								// to answer with delivery reports, out-of-office notices or other
								// automatic replies.
								__mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
							}

							List<MailboxData> __toList = new(1);
							__toList.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(row.emailAddress)));

							// Only To changes per row; subject, sender and body stay as built for
							// the usergroup.
							__mail.To = __toList;

							// Each recipient gets a clone, so the shared mail can be readdressed
							// for the next row; the clone is disposed once SendMail returns. The
							// activity entry is written only when SendMail reports success and
							// activity logging is on.
							IPluginMail? __sendMail = __mail.Clone() as IPluginMail;
							try
							{
								if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.AsyncInFilter, MailStrategy.ConvertToSMTPAddress(__usergroup.SystemFromAddress), new string[] { MailStrategy.ConvertToSMTPAddress(row.emailAddress) }, __sendMail, null) && ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.NotificationEmail, ActivityStatusEnum.None, "Daily Statistics Notification E-mail sent to " + row.emailAddress);
								}
							}
							finally
							{
								if (__sendMail != null)
								{
									__sendMail.Dispose();
								}
							}
						}
						catch (Exception e)
						{
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				// Cleanup and rescheduling run on every path, including when the template load or
				// the row lookup throws.
				_readerWriterLock.ReleaseReaderLock();
				if (__mail != null)
				{
					__mail.Dispose();
					__mail = null;
				}
				if (__template != null)
				{
					__template.Dispose();
					__template = null;
				}

				StartDailyStatisticsTask();
			}
		}

		/// <summary>
		/// Same flow as OnDailyStatistics, with a weekly period and the weekly subject; it loads
		/// the same template file.
		/// </summary>
		private void OnWeeklyStatistics(List<Guid> usergroupList)
		{
			StopWeeklyStatisticsTask();

			IASCIIStringBuffer? __template = null;
			IPluginMail? __mail = null;

			try
			{
				_readerWriterLock.AcquireReaderLock();
			
				__template = new ASCIIStringBuffer();
				FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), __template, false);
				
				List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.WeeklyStatistics);

				if (__mailingList.Count > 0)
				{
					IUsergroup? __usergroup = null;
					foreach (NotificationList.NotificationRow row in __mailingList)
					{
						try
						{
							if (__mail == null || row.usergroupID != __usergroup.UsergroupID)
							{
								if (__mail != null)
								{
									__mail.Dispose();
									__mail = null;
								}

								__usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(row.usergroupID);
								
								__mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(__template);

								// Example: run on a Monday at 00:05, the start is 00:00 on the
								// previous Monday. The end, start plus six days and 23 hours, is
								// 23:00 on the Sunday just past.
								DateTime __now = DateTime.Now.AddDays(-7);
								DateTime __startDate = new(__now.Year, __now.Month, __now.Day, __now.Hour, 0, 0);
								DateTime __endDate = __startDate.AddDays(6).AddHours(23);

								CreateStatisticsBody(__mail, __startDate, __endDate, __usergroup);

								__mail.Subject = SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDWeeklyStatisticsSubject);
								__mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(__usergroup.SystemFromAddress));
								__mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
							}

							List<MailboxData> __toList = new(1);
							__toList.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(row.emailAddress)));

							__mail.To = __toList;

							IPluginMail? __sendMail = __mail.Clone() as IPluginMail;
							try
							{
								if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.AsyncInFilter, MailStrategy.ConvertToSMTPAddress(__usergroup.SystemFromAddress), new string[] { MailStrategy.ConvertToSMTPAddress(row.emailAddress) }, __sendMail, null) && ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.NotificationEmail, ActivityStatusEnum.None, "Weekly Statistics Notification E-mail sent to " + row.emailAddress);
								}
							}
							finally
							{
								if (__sendMail != null)
								{
									__sendMail.Dispose();
								}
							}
						}
						catch (Exception e)
						{
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				_readerWriterLock.ReleaseReaderLock();
				if (__mail != null)
				{
					__mail.Dispose();
					__mail = null;
				}
				if (__template != null)
				{
					__template.Dispose();
					__template = null;
				}

				StartWeeklyStatisticsTask();
			}
		}

		/// <summary>
		/// Same flow as OnDailyStatistics, over the previous month.
		/// </summary>
		private void OnMonthlyStatistics(List<Guid> usergroupList)
		{
			StopMonthlyStatisticsTask();

			IASCIIStringBuffer? __template = null;
			IPluginMail? __mail = null;

			try
			{
				_readerWriterLock.AcquireReaderLock();
			
				__template = new ASCIIStringBuffer();
				FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + DAILY_STATISTICS_NOTIFICATION_MAIL_FILENAME), __template, false);
				
				List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.MonthlyStatistics);

				if (__mailingList.Count > 0)
				{
					IUsergroup? __usergroup = null;
					foreach (NotificationList.NotificationRow row in __mailingList)
					{
						try
						{
							if (__mail == null || row.usergroupID != __usergroup.UsergroupID)
							{
								if (__mail != null)
								{
									__mail.Dispose();
									__mail = null;
								}

								__usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(row.usergroupID);

								__mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(__template);
								
								// Example: run on the 1st at 00:05, the start is 00:00 on the 1st
								// of the previous month. The end, one month on, minus a day, plus
								// 23 hours, is 23:00 on that month's last day.
								DateTime __now = DateTime.Now.AddMonths(-1);
								DateTime __startDate = new(__now.Year, __now.Month, __now.Day, __now.Hour, 0, 0);
								DateTime __endDate = __startDate.AddMonths(1).AddDays(-1).AddHours(23);
								
								CreateStatisticsBody(__mail, __startDate, __endDate, __usergroup);

								__mail.Subject = SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDMonthlyStatisticsSubject);
								__mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(__usergroup.SystemFromAddress));
								__mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
							}

							List<MailboxData> __toList = new(1);
							__toList.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(row.emailAddress)));

							__mail.To = __toList;

							IPluginMail? __sendMail = __mail.Clone() as IPluginMail;
							try
							{
								if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.AsyncInFilter, MailStrategy.ConvertToSMTPAddress(__usergroup.SystemFromAddress), new string[] { MailStrategy.ConvertToSMTPAddress(row.emailAddress) }, __sendMail, null) && ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.NotificationEmail, ActivityStatusEnum.None, "Monthly Statistics Notification E-mail sent to " + row.emailAddress);
								}
							}
							finally
							{
								if (__sendMail != null)
								{
									__sendMail.Dispose();
								}
							}
						}
						catch (Exception e)
						{
							if (ExceptionLog.Enabled)
							{
								ExceptionLog.Publish(e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				_readerWriterLock.ReleaseReaderLock();
				if (__mail != null)
				{
					__mail.Dispose();
					__mail = null;
				}
				if (__template != null)
				{
					__template.Dispose();
					__template = null;
				}

				StartMonthlyStatisticsTask();
			}
		}

		/// <summary>
		/// Same per-usergroup flow, but the body lists products with an available update or too
		/// many missed updates, taken from the UpdateManager service through plugin method calls.
		/// If those settings cannot be obtained, nothing is sent. A usergroup whose list comes out
		/// empty gets no mail.
		/// </summary>
		private void OnUpdateAvailableCheck(List<Guid> usergroupList)
		{
			StopUpdateAvailableTask();

			IASCIIStringBuffer? __template = null;
			IPluginMail? __mail = null;

			try
			{
				_readerWriterLock.AcquireReaderLock();

				__template = new ASCIIStringBuffer();
				FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + UPDATE_AVAILABLE_NOTIFICATION_MAIL_FILENAME), __template, false);

				// The settings are fetched by method name through PluginMethodInvocation; a result
				// of any other type gives null and skips sending.
				UpdateManagerService.UpdateSettings __settings = (PluginHost.PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "GetSettings", null, true) as UpdateManagerService.UpdateSettings);
				if (__settings != null)
				{
					List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.UpdateAvailable);

					if (__mailingList.Count > 0)
					{
						IUsergroup? __usergroup = null;
						foreach (NotificationList.NotificationRow row in __mailingList)
						{
							try
							{
								if (__mail == null || row.usergroupID != __usergroup.UsergroupID)
								{
									if (__mail != null)
									{
										__mail.Dispose();
										__mail = null;
									}

									__usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(row.usergroupID);

									StringBuilder __html = new(1024);
									foreach (ProductUpdateSetting __productUpdateSetting in __settings)
									{
										// CheckForUpdate is invoked per product in the group's
										// language. The result is read as an array whose first
										// item tells whether an update exists and whose second
										// holds its text.
										object[] __result = PluginHost.PluginMethodInvocation(UpdateManagerService.MODULE_GUID, "CheckForUpdate", new object[] { __productUpdateSetting.ModuleGUID, __usergroup.DefaultLanguageID }, true) as object[];
										if (__result != null && Convert.ToBoolean(__result[0]))
										{
											if (__html.Length > 0)
											{
												__html.Append("<br/><br/>");
											}
											__html.Append(__productUpdateSetting.GetModuleFullName(__usergroup.DefaultLanguageID) + ":<br/><i>" + (__result[1] as string) + "</i>");
										}
										// A zero threshold turns the missed-update warning off;
										// otherwise the warning appears once the missed count
										// exceeds it. For example, threshold 3 warns from the
										// fourth missed update.
										if (__productUpdateSetting.MissedUpdateCountNotificationThreshold > 0 && __productUpdateSetting.MissedUpdateCount > __productUpdateSetting.MissedUpdateCountNotificationThreshold)
										{
											if (__html.Length > 0)
											{
												__html.Append("<br/><br/>");
											}
											__html.Append(string.Format("<font color=\"#ff0000\">" + SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDAnUpdateForUpdateProductNameHasBeenMissedNumberTimes), __productUpdateSetting.GetModuleFullName(__usergroup.DefaultLanguageID), __productUpdateSetting.MissedUpdateCount) + "</font>");
										}
									}

									// With no content, __mail stays null and nothing is sent for
									// this row. The next row of the same group runs the checks
									// again, because the rebuild test sees a null mail.
									if (__html.Length > 0)
									{
										__mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(__template);
								
										// The template body must already hold HTML, as the
										// null-forgiving operator assumes.
										__mail.HtmlBody = __mail.HtmlBody!.Replace(UPDATE_AVAILABLE_NOTIFICATION_MAIL_CONTENT_MARKER, "<div style=\"font-family:Verdana;font-size:11px;\"><b>" + SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDAvailableUpdatesWasFoundForTheFollowingProducts) + ":</b><br/><br/>" + __html.ToString() + "</div>");
										__mail.Subject = SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDUpdateNotificationSubject);
										__mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(__usergroup.SystemFromAddress));
										__mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
									}
								}

								if (__mail != null)
								{
									List<MailboxData> __toList = new(1);
									__toList.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(row.emailAddress)));

									__mail.To = __toList;

									IPluginMail? __sendMail = __mail.Clone() as IPluginMail;
									try
									{
										if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.AsyncInFilter, MailStrategy.ConvertToSMTPAddress(__usergroup.SystemFromAddress), new string[] { MailStrategy.ConvertToSMTPAddress(row.emailAddress) }, __sendMail, null) && ActivityLog.Enabled)
										{
											ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.NotificationEmail, ActivityStatusEnum.None, "Update Notification E-mail sent to " + row.emailAddress);
										}
									}
									finally
									{
										if (__sendMail != null)
										{
											__sendMail.Dispose();
										}
									}
								}
							}
							catch (Exception e)
							{
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(e);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				_readerWriterLock.ReleaseReaderLock();
				if (__mail != null)
				{
					__mail.Dispose();
					__mail = null;
				}
				if (__template != null)
				{
					__template.Dispose();
					__template = null;
				}

				StartUpdateAvailableTask();
			}
		}

		/// <summary>
		/// Rebuilds the mailing list for this type under the reader lock and reschedules its task;
		/// no mail is sent from here.
		/// </summary>
		private void OnImportantInformationCheck(List<Guid> usergroupList)
		{
			StopImportantInformationTask();

			try
			{
				_readerWriterLock.AcquireReaderLock();

				List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.ImportantInformation);
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				_readerWriterLock.ReleaseReaderLock();

				StartImportantInformationTask();
			}
		}

		/// <summary>
		/// Fetches the latest news once per run. For each usergroup it mails only items published
		/// after that group's stored timestamp, then moves the stamp to now. As in the statistics
		/// callbacks, the task is removed before any work and rescheduled in the finally block.
		/// </summary>
		private void OnLatestNewsCheck(List<Guid> usergroupList)
		{
			IRssItemList? __latestNewsList = null;
			IRssItemList? __mailNews = null;
			RssProvider? __rssProvider = null;
			string __guid = string.Empty;

			IPluginMail? __mail = null;
			IASCIIStringBuffer? __template = null;

			StopLatestNewsTask();

			try
			{
				_readerWriterLock.AcquireReaderLock();

				__template = new ASCIIStringBuffer();
				FileHelper.FileLoad(Path.Combine(Configuration.ResourcesPath, "Emails\\" + LATEST_NEWS_NOTIFICATION_MAIL_FILENAME), __template, false);

				List<NotificationList.NotificationRow> __mailingList = GetNotificationRows(usergroupList, NotificationTypeEnum.LatestNews);

				if (__mailingList.Count > 0)
				{
					__rssProvider = new();
					if (__rssProvider.GetLatestNews(out __latestNewsList, out __guid))
					{
						IUsergroup? __usergroup = null;
						string __body = string.Empty;
						foreach (NotificationList.NotificationRow row in __mailingList)
						{
							try
							{
								if (__mail == null || row.usergroupID != __usergroup.UsergroupID)
								{
									if (__mail != null)
									{
										__mail.Dispose();
										__mail = null;
										__body = string.Empty;
									}

									__usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(row.usergroupID);

									// The stamp is kept per usergroup in the configuration store
									// as text holding a UTC file time. Without one, midnight today
									// is used, so a first run mails only items published since
									// then.
									string? __timeStamp = SMTPDataManager.Current.GetConfigurationValue("NotificationManager", "LastNewsDate\\" + row.usergroupID) as string;
									if (string.IsNullOrEmpty(__timeStamp))
									{
										__timeStamp = DateTime.Today.ToFileTimeUtc().ToString();
									}

									long __lNewsTimestamp;

									// A stamp that does not parse as a number leaves __mail null,
									// so no news goes to that group.
									if (long.TryParse(__timeStamp, out __lNewsTimestamp))
									{
										__mailNews = new RssItemList();

										// Publication times are compared as UTC file times, so
										// only items strictly newer than the stamp are kept.
										foreach (RssItem __item in __latestNewsList)
										{
											if (__item.PubDate.ToFileTimeUtc() > __lNewsTimestamp)
											{
												__mailNews.Add(__item);
											}
										}

										if (__mailNews.Count > 0)
										{
											// The stamp moves to now as soon as new items are
											// found, before the mail is built or sent. Later rows
											// of the same group reuse the built mail, so the new
											// stamp does not cut them off.
											SMTPDataManager.Current.SetConfigurationValue("NotificationManager", "LastNewsDate\\" + row.usergroupID, DateTime.Now.ToFileTimeUtc().ToString());

											foreach (RssItem item in __mailNews)
											{
												__body += "<br/>" + item.GetHtmlOutput();
											}

											if (!string.IsNullOrEmpty(__body))
											{
												__body = __body.Replace(LATEST_NEWS_NOTIFICATION_MAIL_IMAGE_MARKER, "cid:424b6aa5-5251-4a7f-8bcb-202c0ea7d4fc@mailgateway.example");
												
												__mail = ObjectContainer.ResolveSingleton<MailFactory>().CreateMail(__template);
												
												__mail.HtmlBody = __mail.HtmlBody!.Replace(LATEST_NEWS_NOTIFICATION_MAIL_CONTENT_MARKER, __body);
												__mail.Subject = SMTPNotificationManagerServiceTextSection.GetText(__usergroup.DefaultLanguageID, SMTPNotificationManagerServiceTextSection.TextIDLatestNewsSubject);
												__mail.From = new MailboxData(MailStrategy.ConvertToEmailAddress(__usergroup.SystemFromAddress));
												__mail.AllHeaders.Add(new MailHeaderItem("X-Auto-Response-Suppress", "DR, OOF, NDR, RN, NRN, AutoReply"));
											}
										}
									}
								}

								if (__mail != null)
								{
									// Headers of the Delivered type are taken out of the shared
									// mail before each recipient is addressed, so the copy sent
									// carries none.
									foreach (MailHeaderItem headerItem in __mail.AllHeaders.GetMailHeaderByType(MailHeaderTypeEnum.Delivered))
									{
										__mail.AllHeaders.Remove(headerItem);
									}

									List<MailboxData> __toList = new(1);
									__toList.Add(new MailboxData(MailStrategy.ConvertToEmailAddress(row.emailAddress)));

									__mail.To = __toList;

									IPluginMail? __sendMail = __mail.Clone() as IPluginMail;
									try
									{
										if (PluginHost.SendMail(PluginHostCallbackProcessingTypeEnum.AsyncInFilter, MailStrategy.ConvertToSMTPAddress(__usergroup.SystemFromAddress), new string[] { MailStrategy.ConvertToSMTPAddress(row.emailAddress) }, __sendMail, null) && ActivityLog.Enabled)
										{
											ActivityLog.LogActivityEvent(SMTPActivityTypeEnum.NotificationEmail, ActivityStatusEnum.None, "Latest News E-mail sent to " + row.emailAddress);
										}
									}
									finally
									{
										if (__sendMail != null)
										{
											__sendMail.Dispose();
										}
									}
								}
							}
							catch (Exception e)
							{
								if (ExceptionLog.Enabled)
								{
									ExceptionLog.Publish(e);
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
			}
			finally
			{
				// As in the other callbacks, the lock, mail and template are released and the task
				// is rescheduled on every path.
				_readerWriterLock.ReleaseReaderLock();

				if (__mail != null)
				{
					__mail.Dispose();
					__mail = null;
				}
				if (__template != null)
				{
					__template.Dispose();
					__template = null;
				}

				StartLatestNewsTask();
			}
		}

		/// <summary>
		/// Fills the mail's HTML body for one usergroup and period. The body holds a heading, a
		/// graph image, a totals table over all time, a table for the period and one table per mail
		/// filter used by the group's policies. Images are attached as related body parts, and the
		/// placeholder cid names in the generated HTML are replaced by the IDs those calls return.
		/// On any exception it logs and returns false, leaving the body unchanged; the finally
		/// block disposes whatever is still held.
		/// </summary>
		private static bool CreateStatisticsBody(IMail mail, DateTime startDate, DateTime endDate, IUsergroup usergroup)
		{
			bool __returnVal = true;

			int __languageID = usergroup.DefaultLanguageID;
			Guid __usergroupID = usergroup.UsergroupID;

			string __currencySymbol = usergroup.StatisticalCurrencySymbol;
			double __moneySavedRatio = usergroup.StatisticalMoneyRatio;
	
			IASCIIStringBuffer? __text = null;
			PeriodStatisticsEx? __statisticsTotal = null;
			PeriodStatisticsEx? __statistics = null;
			Stream? __blockedStream = null;
			Stream? __ignoredStream = null;
			Stream? __moneySavedStream = null;
			Stream? __processedStream = null;
			Stream? __spamRatioStream = null;
			Stream? __timeSavedStream = null;
			Bitmap? __bitmap = null;
			MemoryStream? __memoryStream = null;

			try
			{
				TimeZoneEx __usergroupTimeZoneEx = TimeZoneEx.GetTimeZoneEx(usergroup.TimeZoneType);
				
				const string LINE_BREAK = "<br/>";

				__text = new ASCIIStringBuffer();

				// The totals span all stored statistics. The period statistics are shifted to the
				// usergroup's time zone before the graph and tables use them.
				__statisticsTotal = SMTPDataManager.Current.GetPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, __usergroupID, Guid.Empty);
				__statistics = SMTPDataManager.Current.GetPeriodStatistics(startDate, endDate, __usergroupID, Guid.Empty);
				__statistics.TimeShiftPeriodStatistics(TimeZoneEx.GetTimeZoneEx(usergroup.TimeZoneType));

				__text.Append("<div style=\"font-family:Verdana;font-size:11px;\"><b>PellaLor Mail Gateway");
				__text.Append((ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.Count != 2 ? " :: " + usergroup.Name : "") + LINE_BREAK + LINE_BREAK);
				// The heading dates are the period bounds moved by the zone's offset from machine
				// time and printed as year-month-day.
				__text.Append(string.Format(SMTPNotificationManagerServiceTextSection.GetText(__languageID, SMTPNotificationManagerServiceTextSection.TextIDStatisticsForThePeriodStartDateToEndDate), startDate.Add(__usergroupTimeZoneEx.CurrentMachineTimeOffset).ToString("yyyy-MM-dd"), endDate.Add(__usergroupTimeZoneEx.CurrentMachineTimeOffset).ToString("yyyy-MM-dd")));

				__text.Append("</b>");
				__text.Append(LINE_BREAK + LINE_BREAK + "</div>");

				__text.Append("<table cellspacing=\"20\" style=\"border-width:0px;padding:2px;\">");

				// The graph is rendered at 450 by 300 and saved as JPEG. The stream is rewound to
				// 0 so AddRelatedBodyPart reads it from the start. The stream and the bitmap are
				// then released and nulled, so the finally block skips them.
				__bitmap = GraphBitmap.CreateGraph(__statistics, startDate, endDate, __languageID, __usergroupID, 450, 300, true, true, true, true, __usergroupTimeZoneEx);
				__memoryStream = new MemoryStream();
				__bitmap.Save(__memoryStream, ImageFormat.Jpeg);
				__memoryStream.Position = 0;
				string __graphImageID = mail.AddRelatedBodyPart(__memoryStream, "graph.jpg", "image/jpeg");
				__memoryStream.Dispose();
				__memoryStream = null;
				__bitmap.Dispose();
				__bitmap = null;

				__text.Append("<tr><td colspan=\"2\"><img src=\"cid:graphImage\" width=\"450\" height=\"300\"/></td></tr>");

				__text.Append("<tr><td style=\"vertical-align:top;width:250px;\">");
				
				ListData __listData = new();
				__listData.ShowInformationIcon = false;
				__listData.LanguageID = __languageID;
				__listData.MoneySavedRatio = __moneySavedRatio;
				__listData.MoneySavedCurrencySymbol = __currencySymbol;
				__listData.Title = StatisticsTextResource.GetText(__languageID, 17);
				__listData.DataSource = __statisticsTotal;
				__listData.DataBind();
				__statisticsTotal.Dispose();
				__statisticsTotal = null;
				// The Verdana 11px font is prepended to every inline style in the list HTML.
				__text.Append(__listData.InnerHtml.Replace("style=\"", "style=\"font-family:Verdana;font-size:11px;"));
				__text.Append(LINE_BREAK + LINE_BREAK + "</td>");

				// Each icon stream from the list control is attached and disposed right away. The
				// returned IDs replace the matching cid placeholders when the body is assembled at
				// the end.
				__blockedStream = __listData.BlockedIconStream;
				string __blockedImageID = mail.AddRelatedBodyPart(__blockedStream, "Blocked.gif", "image/gif");
				__blockedStream.Dispose();
				__blockedStream = null;

				__ignoredStream = __listData.IgnoredIconStream;
				string __ignoredImageID = mail.AddRelatedBodyPart(__ignoredStream, "Ignored.gif", "image/gif");
				__ignoredStream.Dispose();
				__ignoredStream = null;

				__moneySavedStream = __listData.MoneySavedIconStream;
				string __moneySavedImageID = mail.AddRelatedBodyPart(__moneySavedStream, "MoneySaved.gif", "image/gif");
				__moneySavedStream.Dispose();
				__moneySavedStream = null;

				__processedStream = __listData.ProcessedIconStream;
				string __processedImageID = mail.AddRelatedBodyPart(__processedStream, "Processed.gif", "image/gif");
				__processedStream.Dispose();
				__processedStream = null;

				__spamRatioStream = __listData.SpamRatioIconStream;
				string __spamRatioImageID = mail.AddRelatedBodyPart(__spamRatioStream, "SpamRatio.gif", "image/gif");
				__spamRatioStream.Dispose();
				__spamRatioStream = null;

				__timeSavedStream = __listData.TimeSavedIconStream;
				string __timeSavedImageID = mail.AddRelatedBodyPart(__timeSavedStream, "TimeSaved.gif", "image/gif");
				__timeSavedStream.Dispose();
				__timeSavedStream = null;

				__text.Append("<td style=\"vertical-align:top;width:250px;\">");
				
				__listData = new ListData();
				__listData.ShowInformationIcon = false;
				__listData.LanguageID = __languageID;
				__listData.MoneySavedRatio = __moneySavedRatio;
				__listData.MoneySavedCurrencySymbol = __currencySymbol;
				__listData.Title = StatisticsTextResource.GetText(__languageID, 36);
				// DataTable filter with # date literals in the invariant culture. The start is
				// inclusive and the end exclusive, so statistics stamped exactly at the end hour
				// are left out.
				__listData.DataSource = __statistics.StatisticsData.Select("TimeStamp>=#" + startDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "# AND TimeStamp<#" + endDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "#");
				__listData.DataBind();
				__text.Append(__listData.InnerHtml.Replace("style=\"", "style=\"font-family:Verdana;font-size:11px;"));
				__text.Append(LINE_BREAK + LINE_BREAK + "</td></tr>");
				
				int __tableColumnCount = 0;
				string __pluginResult = string.Empty;
				bool __firstColumn = true;

				BasePluginAdministration<ISettings>? __pluginAdministration = null;
				PolicySettingsListEx __policyList = PolicyManager.Current.GetPolicyList();
				
				List<Guid> __usergroupModules = new();

				// Collects, each once, the mail filter GUIDs from this usergroup's policies that
				// the usergroup is allowed to run. Policies of other usergroups are skipped. For
				// the global usergroup the condition skips every policy, so it gets no per-filter
				// tables.
				foreach (PolicySettings __policySettings in __policyList.Policies)
				{
					if ((usergroup.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID && __policySettings.UsergroupID == usergroup.UsergroupID) || __policySettings.UsergroupID != usergroup.UsergroupID)
					{
						continue;
					}

					foreach (PolicyMailFilterSettings __policyMailFilterSettings in __policySettings.MailFilterSettings)
					{
						// Array.BinarySearch finds entries reliably only when PluginsAllowed is
						// sorted.
						if (!__usergroupModules.Contains(__policyMailFilterSettings.MailFilterGuid) && Array.BinarySearch(usergroup.PluginsAllowed, __policyMailFilterSettings.MailFilterGuid) >= 0)
						{
							__usergroupModules.Add(__policyMailFilterSettings.MailFilterGuid);
						}
					}
				}

				// Filters are laid out in PluginManager's order, not in policy order.
				foreach (Guid __moduleGuid in PluginManager.Current.PluginOrder)
				{
					if (__usergroupModules.Contains(__moduleGuid))
					{
						IMailFilter? __plugin = PluginManager.Current.NewMailFilterInstance(__moduleGuid);
						// The filter's short display name comes from its web administration class,
						// created from the assembly that defines it. A filter whose administration
						// cannot be created gets no table but is still released.
						if (__plugin is IMailFilter && BasePluginAdministrationHelper.CreatePluginAdmin(Assembly.GetAssembly((__plugin as IMailFilter)!.InformationProvider.WebGlobalSettingsAdministration)!.Location, (__plugin as IMailFilter)!.InformationProvider.WebGlobalSettingsAdministration.FullName, null, out __pluginAdministration))
						{
							__pluginAdministration.LanguageID = __languageID;
							__pluginResult = __pluginAdministration.ModuleShortName;
							__pluginAdministration.Dispose();
							__pluginAdministration = null;

							// Tables sit two per row: __firstColumn flips after each table, and a
							// row is opened before every first column, closing the previous row.
							// __tableColumnCount counts the rows opened. Example: three filters
							// give <tr>, two cells, </tr><tr>, one cell, then the closing </tr>
							// below.
							if (__firstColumn)
							{
								__text.Append(__tableColumnCount == 0 ? "<tr>": "</tr><tr>");
								__tableColumnCount++;
							}
							
							__listData = new ListData();
							__listData.ShowInformationIcon = false;
							__listData.LanguageID = __languageID;
							__listData.MoneySavedRatio = __moneySavedRatio;
							__listData.MoneySavedCurrencySymbol = __currencySymbol;
							__listData.Title = __pluginResult;
							// The per-filter rows also match FilterGUID against the module's GUID
							// as text.
							__listData.DataSource = __statistics.StatisticsData.Select("TimeStamp>=#" + startDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "# AND TimeStamp<#" + endDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "# AND FilterGUID='" + __plugin.ModuleGUID + "'");
							__listData.DataBind();
							__text.Append("<td style=\"vertical-align:top;width:250;\">");
							__text.Append(__listData.InnerHtml.Replace("style=\"", "style=\"font-family:Verdana;font-size:11px;"));
							__text.Append(LINE_BREAK + LINE_BREAK + "</td>");

							__firstColumn = !__firstColumn;
						}
						PluginManager.Current.ReleaseInstanceOf(__plugin);
						__plugin = null;
					}
				}

				if (__tableColumnCount != 0)
				{
					__text.Append("</tr>");
				}
				__text.Append("</table>");
				// The finished HTML replaces the content marker in the template. Functions.Replace
				// swaps each cid placeholder for the ID returned when its image was attached.
				mail.HtmlBody = mail.HtmlBody!.Replace(DAILY_STATISTICS_NOTIFICATION_MAIL_CONTENT_MARKER, Functions.Replace(__text.ToString(), new IPair<string, string>[] {new Pair<string, string>("cid:graphImage", __graphImageID), new Pair<string, string>("cid:processed", __processedImageID), new Pair<string, string>("cid:ignored", __ignoredImageID), new Pair<string, string>("cid:blocked", __blockedImageID), new Pair<string, string>("cid:moneysaved", __moneySavedImageID), new Pair<string, string>("cid:timesaved", __timeSavedImageID), new Pair<string, string>("cid:spamratio", __spamRatioImageID)}));
			}
			catch (Exception e)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(e);
				}
				__returnVal = false;
			}
			finally
			{
				// Objects released inside the try block were nulled there, so these checks catch
				// only what an exception left behind.
				if (__memoryStream != null)
				{
					__memoryStream.Dispose();
					__memoryStream = null;
				}
				if (__bitmap != null)
				{
					__bitmap.Dispose();
					__bitmap = null;
				}
				if (__blockedStream != null)
				{
					__blockedStream.Dispose();
					__blockedStream = null;
				}
				if (__ignoredStream != null)
				{
					__ignoredStream.Dispose();
					__ignoredStream = null;
				}
				if (__moneySavedStream != null)
				{
					__moneySavedStream.Dispose();
					__moneySavedStream = null;
				}
				if (__processedStream != null)
				{
					__processedStream.Dispose();
					__processedStream = null;
				}
				if (__spamRatioStream != null)
				{
					__spamRatioStream.Dispose();
					__spamRatioStream = null;
				}
				if (__timeSavedStream != null)
				{
					__timeSavedStream.Dispose();
					__timeSavedStream = null;
				}
				if (__statisticsTotal != null)
				{
					__statisticsTotal.Dispose();
					__statisticsTotal = null;
				}
				if (__statistics != null)
				{
					__statistics.Dispose();
					__statistics = null;
				}
				if (__text != null)
				{
					__text.Dispose();
					__text = null;
				}
			}
			return __returnVal;
		}

		/// <summary>
		/// Handles a usergroup deletion. The event carries the usergroup ID, and every notification
		/// row for it is deleted, matched by converting usergroupID to a string in the DataTable
		/// filter. AcceptChanges drops the deleted rows before SetNotificationList persists the
		/// list and restarts all tasks, all under the writer lock.
		/// </summary>
		private void UserpoolDeleteFired(object sender, EventArgs e)
		{
			using (ReaderWriterLockManager __readerWriterLockManager = new(_readerWriterLock, ReaderWriterLockTypeEnum.Writer))
			{
				Guid __usergroupID = (Guid)((ObjectEventArgs)e).Result;
				
				foreach (DataRow __row in _notificationList.Notification.Select("Convert(usergroupID,'System.String')='" + __usergroupID.ToString() + "'"))
				{
					NotificationList.NotificationRow __notificationRow = (NotificationList.NotificationRow)__row;
					__notificationRow.Delete();
				}

				_notificationList.Notification.AcceptChanges();
				SetNotificationList(_notificationList);
			}
		}

		/// <summary>
		/// Handles user deletion. The event result is either a single Guid or an array of them;
		/// anything else is ignored. A row is deleted when its address matches, ignoring case, the
		/// primary or any secondary SMTP address of one of those users. The list is saved and the
		/// tasks restarted only when a row was deleted.
		/// </summary>
		private void UserDeleteFired(object sender, EventArgs e)
		{
			using ReaderWriterLockManager __readerWriterLockManage = new(_readerWriterLock, ReaderWriterLockTypeEnum.Writer);

			ObjectEventArgs? __object = e as ObjectEventArgs;
			if (__object != null)
			{
				Guid[]? guids = null;
				if (__object.Result is Guid[])
				{
					guids = (Guid[])__object.Result;
				}
				else if (__object.Result is Guid)
				{
					guids = new Guid[] { (Guid)__object.Result };
				}

				if (guids != null)
				{
					List<Guid> __guidsList = new(guids);
					bool __changed = false;

					foreach (DataRow __row in _notificationList.Notification.Select())
					{
						NotificationList.NotificationRow __notificationRow = (NotificationList.NotificationRow)__row;
						// The user lookup is repeated for every notification row.
						foreach (IPluginUser user in PluginHost.GetUserList().GetUniqueIDUsers(__guidsList))
						{
							if (Functions.StringCompareIgnoreCase(__notificationRow.emailAddress, user.PrimarySMTPAddress))
							{
								__notificationRow.Delete();
								__changed = true;
								break;
							}
							else
							{
								foreach (string address in user.SecondarySMTPAddresses)
								{
									if (Functions.StringCompareIgnoreCase(__notificationRow.emailAddress, address))
									{
										__notificationRow.Delete();
										__changed = true;
										break;
									}
								}
								// Leaves the user loop once a secondary-address match has deleted
								// the row, since the inner break only leaves the address loop.
								if (__notificationRow.RowState == DataRowState.Deleted)
								{
									break;
								}
							}
						}
					}

					if (__changed)
					{
						_notificationList.Notification.AcceptChanges();
						SetNotificationList(_notificationList);
					}
				}
			}
		}

		/// <summary>
		/// Any usergroup update reschedules every task, since send times depend on each group's
		/// time zone.
		/// </summary>
		private void OnUsergroupUpdated(object sender, EventArgs e)
		{
			RestartTasks();
		}

		/// <summary>
		/// The work runs once: IsDisposed and the nulled lock keep a second call from repeating it.
		/// Tasks are stopped and the list is disposed under the writer lock, and only then is the
		/// lock itself disposed. The base class is disposed on every call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed && _readerWriterLock != null)
			{
				using (ReaderWriterLockManager __readerWriterLockManager = new(_readerWriterLock, ReaderWriterLockTypeEnum.Writer))
				{
					StopInternal();

					if (_notificationList != null)
					{
						_notificationList.Dispose();
						_notificationList = null;
					}
				}
				_readerWriterLock.Dispose();
				_readerWriterLock = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Send time of day, applied in each usergroup's own zone by CalculateNextSendTime.
		/// </summary>
		private int _notificationHour;
		private int _notificationMinute;
		/// <summary>
		/// One scheduled TaskTimer item per notification type. Each is null when nothing is
		/// scheduled and is set only by the matching Start method.
		/// </summary>
		private TaskItem? _taskItemDailyStatistics;
		private TaskItem? _taskItemWeeklyStatistics;
		private TaskItem? _taskItemMonthlyStatistics;
		private TaskItem? _taskItemUpdateAvailable;
		private TaskItem? _taskItemImportantInformation;
		private TaskItem? _taskItemLatestNews;
		/// <summary>
		/// Cached notification rows used by scheduling, sending and the delete handlers. Guarded by
		/// _readerWriterLock and replaced through SetNotificationList or LoadSettingsCallback.
		/// </summary>
		private NotificationListEx? _notificationList;
		private IReaderWriterLock _readerWriterLock;

        /// <summary>
        /// Localised texts for this service, looked up in a named resource section, with the
        /// English defaults in TEXT as fallback.
        /// </summary>
        private sealed class SMTPNotificationManagerServiceTextSection : ISMTPTextSection
        {
	        private const string TEXT_SECTION = "SMTPNotificationManager";

	        internal const int TextIDModuleFullName = 0;							/* "PellaLor Notification Manager Service" */
	        internal const int TextIDModuleDescription = 1;							/* "Handles sending of notification e-mails" */
	        internal const int TextIDDailyStatisticsSubject = 2;					/* "|SOLUTION NAME| Daily Statistics" */
	        internal const int TextIDWeeklyStatisticsSubject = 3;					/* "|SOLUTION NAME| Weekly Statistics" */
	        internal const int TextIDMonthlyStatisticsSubject = 4;                  /* "|SOLUTION NAME| Monthly Statistics" */
	        internal const int TextIDStatisticsForThePeriodStartDateToEndDate = 5;	/* "Statistics for the period |START DATE| to |END DATE|" */
	        internal const int TextIDUpdateNotificationSubject = 6;					/* "|SOLUTION NAME| Update Notification" */
	        internal const int TextIDAnUpdateForUpdateProductNameHasBeenMissedNumberTimes = 7; /* "An update for |UPDATE PRODUCT NAME| has been missed |NUMBER| times." */
	        internal const int TextIDAvailableUpdatesWasFoundForTheFollowingProducts = 8; /* "Available updates was found for the following products" */
	        internal const int TextIDLatestNewsSubject = 9;							/* "|SOLUTION NAME| Latest News" */

	        private static readonly string[] TEXT = new string[] { "PellaLor Notification Manager Service", "Handles sending of notification e-mails", "|SOLUTION NAME| Daily Statistics", "|SOLUTION NAME| Weekly Statistics", "|SOLUTION NAME| Monthly Statistics", "Statistics for the period |START DATE| to |END DATE|", "|SOLUTION NAME| Update Notification", "An update for |UPDATE PRODUCT NAME| has been missed |NUMBER| times.", "Available updates was found for the following products", "|SOLUTION NAME| Latest News"};

            /// <summary>
            /// textID indexes TEXT directly, so only IDs 0 to 9 are valid; any other ID throws
            /// before the lookup. For the subject texts, string.Format inserts the product name
            /// only where the looked-up text holds a {0} item.
            /// </summary>
            internal static string GetText(int languageID, int textID)
            {
                string text = TextResource.GetText(languageID, TEXT_SECTION, textID, TEXT[textID]);
                if (textID == TextIDDailyStatisticsSubject || textID == TextIDWeeklyStatisticsSubject || textID == TextIDMonthlyStatisticsSubject || textID == TextIDLatestNewsSubject)
                {
                    text = string.Format(text, "PellaLor Mail Gateway");
                }
                else if (textID == TextIDUpdateNotificationSubject)
                {
                    text = string.Format(text, "PellaLor Mail Gateway");
                }
                return text;
            }
        }
		
		/// <summary>
		/// Settings type of the service. It holds no values, and the send time comes from the
		/// constants below, 00:05 by default.
		/// </summary>
		private sealed class NotificationManagerSettings : Settings, IAutomateSerialization, IPluginServiceSettings
		{
			public const int DEFAULT_HOUR = 0;
			public const int DEFAULT_MINUTE = 5;
			public const int DEFAULT_SECOND = 0;

			public NotificationManagerSettings() : base()
			{}

			public NotificationManagerSettings(SerializationInfo info, StreamingContext context) : base(info, context)
			{}

			/// <summary>
			/// These are constants, so every settings instance yields the same send hour and
			/// minute.
			/// </summary>
			public const int SendHour = NotificationManagerSettings.DEFAULT_HOUR;
            public const int SendMinute = NotificationManagerSettings.DEFAULT_MINUTE;

			// The plug-in service settings the service manager hands on: nothing to write, copy or check, as the send
			// time is fixed.
			public void JsonSerialize(PellaLor.Common.IO.Serialization.JSON.JsonWriter writer)
			{
				writer.Serialize();
			}

			public void JsonDeserialize(PellaLor.Common.IO.Serialization.JSON.JsonReader reader)
			{
				reader.Deserialize();
			}

			public IPluginServiceSettings Clone()
			{
				return new NotificationManagerSettings();
			}

			public bool Validate()
			{
				return true;
			}
        }
		#endregion
	}
}
