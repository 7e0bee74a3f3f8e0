/*
 * Tests in the background whether the outbound route for a recipient's domain accepts a given
 * sender and recipient pair, and caches the outcome per pair. Enqueue refuses pairs in the reject
 * set, while ProcessQueueObject asks each route address in turn. An accepted pair is dropped from
 * the in-flight map and may get an auto-created user. A refused or exhausted pair is blocked for
 * six hours. An undecided pair waits in a pause queue that a timer moves back into the base queue.
 * A second timer expires blocks and stale map entries, and the reject structures and the map each
 * use their own reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PellaLor.Common;
using static PellaLor.Common.Configuration;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using static PellaLor.Common.Net.Mail.MailStrategy;
using PellaLor.Common.Policy;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using static PellaLor.Common.Threading.TaskTimer;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.SMTP.Data;
using PellaLor.SMTP.Net;
using PellaLor.SMTP.Net.Mail;
using PellaLor.SMTP.UserDirectory;

namespace PellaLor.SMTP.Processing
{
	/// <summary>
	/// This class is an accept recipients test processing engine.
	/// </summary>
	internal sealed class SMTPAcceptRecipientsTestQueue : QueueProcessor<SMTPAcceptRecipientsTestQueue.SMTPQueueItem>, ICachingObject
	{
		#region SMTPQueueItem subclass

		/// <summary>
		/// One test request; RetryCount and LastTry change each time the item is re-queued, and
		/// LastTry starts at MinValue so a first pulse always releases it.
		/// </summary>
		public sealed class SMTPQueueItem
		{
			public readonly string MailFrom;
			public readonly EmailAddressData EmailData;
			public readonly Guid UsergroupID;
			public ushort RetryCount;
			public DateTime LastTry;

			private SMTPQueueItem()
			{
			}

			public SMTPQueueItem(string mailFrom, EmailAddressData emailData, Guid usergroupID)
			{
				MailFrom = mailFrom;
				EmailData = emailData;
				UsergroupID = usergroupID;
				RetryCount = 0;
				LastTry = DateTime.MinValue;
			}
		}

		#endregion

		#region EnqueueStatus subclass

		/// <summary>
		/// In-flight status of one key in _enqueuedMap; ExpirationTimeStamp is a UTC file time, and
		/// the expiry sweep only deletes entries whose IsProcessing is still false.
		/// </summary>
		private sealed class EnqueueStatus
		{
			internal readonly long ExpirationTimeStamp;
			internal bool IsProcessing;

			internal EnqueueStatus(long expirationTimeStamp)
			{
				ExpirationTimeStamp = expirationTimeStamp;
				IsProcessing = false;
			}
		}

		#endregion

		private const int DEFAULT_THREAD_COUNT = 4;
		private const int DEFAULT_MAX_REJECTSET_SIZE = 1000;
		/// <summary>
		/// A block lasts 6*60*60 = 21600 seconds, six hours.
		/// </summary>
		private const int DEFAULT_REJECT_INVALIDATION_SECONDS = 6 * 60 * 60;
		/// <summary>
		/// The expiry sweep runs every 30*60 = 1800 seconds.
		/// </summary>
		private const int DEFAULT_REJECT_INVALIDATION_CHECK_SECONDS = 30 * 60;
		/// <summary>
		/// Counted in minutes: the pulse runs every 1*60+5 = 65 seconds, and an item must wait at
		/// least one minute after LastTry.
		/// </summary>
		private const int DEFAULT_RETRY_WAIT_INTERVAL = 1;
		private const int DEFAULT_ENQUEUE_SECONDS = 6 * 60 * 60;
		/// <summary>
		/// The count is incremented before the comparison, so an item is re-queued at counts 1 to 9
		/// and blocked when it reaches 10.
		/// </summary>
		private const int DEFAULT_RETRY_COUNT = 10;

		/// <summary>
		/// Key and expiry pairs in insertion order; every block gets the same lifetime, so expiries
		/// ascend and the sweep can stop at the first unexpired one.
		/// </summary>
		private readonly Queue<Pair<string, long>> _rejectQueue;
		private readonly PellaLor.Common.Datatypes.Collections.C5.HashSet<string> _rejectSet;
		private readonly Dictionary<string, EnqueueStatus> _enqueuedMap;
		private IReaderWriterLock _rejectSyncObject;
		private readonly IReaderWriterLock _enqueuedSyncObject;
		private TaskTimer.TaskItem _taskItem;
		private TaskTimer.TaskItem _pulseTaskItem;
		/// <summary>
		/// Guarded by the base SyncObject and replaced wholesale on each pulse, which is why it is
		/// not readonly.
		/// </summary>
		private Queue<SMTPQueueItem> _pauseQueue;


		internal SMTPAcceptRecipientsTestQueue()
			: base("SMTPAcceptRecipientsTestQueue", false, ThreadPriority.BelowNormal)
		{
			_rejectQueue = new Queue<Pair<string, long>>();
			_rejectSet = new PellaLor.Common.Datatypes.Collections.C5.HashSet<string>();
			_enqueuedMap = new Dictionary<string, EnqueueStatus>();
			_rejectSyncObject = new PellaLor.Common.Threading.ReaderWriterLock();
			_enqueuedSyncObject = new MonitorReaderWriterLock();
			_pauseQueue = new Queue<SMTPQueueItem>();

			// Convert.ToByte throws OverflowException if the configured count is above 255.
			ThreadCount = Convert.ToByte(Configuration.DefaultProcessingThreadCount);

			StartInvalidationTimer();
			InitializeQueue();
		}

		public override void InitializeQueue()
		{
			base.InitializeQueue();
			// The first pulse is scheduled 65 seconds out and PulseQueueThread then reschedules
			// itself.
			_pulseTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds(DEFAULT_RETRY_WAIT_INTERVAL * 60 + 5),
													new NoParamDelegate(PulseQueueThread));
			TaskTimer.Current.AddTaskItem(_pulseTaskItem);
		}

		public override void StopQueue()
		{
			try
			{
				// Failures while removing the pulse task are swallowed so base.StopQueue always
				// runs.
				if (_pulseTaskItem != null && !Configuration.ShutdownFlag)
				{
					TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
				}
			}
			catch
			{
			}

			base.StopQueue();
		}

		/// <summary>
		/// The first route address that completes a test without throwing decides the outcome; a
		/// throwing address is logged and the next one is tried, and a domain without an outbound
		/// route is blocked at once.
		/// </summary>
		protected override void ProcessQueueObject(ref SMTPQueueItem item)
		{
			bool done = false;
			RoutingEntry routeConfig;
			bool routeFlag;

			if (RoutingManager.Current.GetOutboundRouteConfiguration(item.EmailData.Domain, out routeConfig, out routeFlag))
			{
				foreach (RoutingEntry.RouteAddressInformation address in routeConfig.AddressList)
				{
					SMTPClientAcceptRecipientTest client = null;

					try
					{
						client = new SMTPClientAcceptRecipientTest(address.IPAddress, address.Port);

						// False blocks the pair, True accepts it, and any other state sends the
						// item back through the retry path.
						TriState acceptState =
							client.TestConnection(item.MailFrom, item.EmailData.EmailAddress);
						if (acceptState == TriState.False)
						{
							// Unaccepted recipient
							BlockKey(GenerateKey(item.MailFrom, item.EmailData.EmailAddress));
						}
						else if (acceptState == TriState.True)
						{
							// Accepted recipient
							IUserDirectory userDirectory = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current;
							// The lowercased address serves as user name and mail address of an
							// auto-created user.
							string unifiedEmailAdress = item.EmailData.EmailAddress.ToLower();
							IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>().Current.Usergroups.GetUsergroup(item.UsergroupID);
							IPolicy defaultPolicy = PolicyManager.Current.GetDefaultPolicy(item.UsergroupID);

							// automatic user creation
							if (userDirectory.UserDirectoryType == UserDirectoryTypeEnum.DatabaseDirectory && usergroup != null && defaultPolicy != null)
							{
								PluginUserList userList = new PluginUserList();
								ISMTPUser user = new DatabaseDirectoryUser(Guid.NewGuid(), unifiedEmailAdress, "[Auto generated " + unifiedEmailAdress + "]",
									PellaLor.SMTP.UserDirectory.SMTPDatabaseUserDirectory.EncryptPassword(PellaLor.Common.Security.Password.GeneratePassword()),
									unifiedEmailAdress, null, item.UsergroupID, usergroup.DefaultUserState, UserTypeEnum.Admin, defaultPolicy.PolicyGUID,
									Guid.Empty, usergroup.DefaultLanguageID, PellaLor.Common.Plugin.v1.UserDirectory.SecurityTypeEnum.DynamicPasswords);

								userList.Add(user);

								bool created = false;
								// Lookup and insert happen under the directory's writer lock, so
								// two concurrent tests for the same recipient, say with different
								// senders, create only one user.
								using(var ul = new ReaderWriterLockManager(((UserDirectory.UserDirectory)userDirectory).SyncObject, ReaderWriterLockTypeEnum.WriterLock))
								{
									if (userDirectory.GetUser(unifiedEmailAdress) == null)
									{
										userDirectory.SetUserList(userList);
										created = true;
									}
								}

								// Removing the key lets a later Enqueue of the same pair start a
								// fresh test.
								RemoveKey(GenerateKey(item.MailFrom, item.EmailData.EmailAddress));

								if (created && ActivityLog.Enabled)
								{
									ActivityLog.LogActivityEvent(Common.Diagnostics.ActivityTypeEnum.Unspecified, Common.Diagnostics.ActivityStatusEnum.Success, "Auto-create mailbox <" + item.EmailData.EmailAddress + ">");
								}
							}
							else
							{
								RemoveKey(GenerateKey(item.MailFrom, item.EmailData.EmailAddress));
							}
						}
						else
						{
							// Unknown
							item.LastTry = DateTime.Now;
							EnqueueWithoutPulse(item);
						}

						// An undecided answer also ends the loop, so the remaining addresses are
						// not asked for it.
						done = true;
						break;
					}
					catch (Exception exception)
					{
						if (ExceptionLog.Enabled)
						{
							ExceptionLog.Publish(exception, ExceptionLevelEnum.Error);
						}
					}
					finally
					{
						if (client != null)
						{
							client.Dispose();
							client = null;
						}
					}
				}
				// Reached only when every address threw; the item then counts as one retry.
				if (!done && item != null)
				{
					item.LastTry = DateTime.Now;
					EnqueueWithoutPulse(item);
				}

			}
			else
			{
				BlockKey(GenerateKey(item.MailFrom, item.EmailData.EmailAddress));
			}
			// The item is passed by ref, so this clears the caller's reference too.
			item = null;
		}

		/// <summary>
		/// Returns false only for a blocked pair. The first call for a key just records it with a
		/// six-hour expiry and queues nothing. A later call while the key is not processing queues
		/// the test and marks it processing, and further calls return true without queuing again.
		/// </summary>
		internal bool Enqueue(string mailFrom, EmailAddressData rcptTo, Guid usergroupID)
		{
			string key = GenerateKey(mailFrom, rcptTo.EmailAddress);

			using (var lm = new ReaderWriterLockManager(_rejectSyncObject, ReaderWriterLockTypeEnum.ReaderLock))
			{
				if (_rejectSet.Contains(key))
				{
					return false;
				}
			}

			using (var lm = new ReaderWriterLockManager(_enqueuedSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				EnqueueStatus value;
				if (!_enqueuedMap.TryGetValue(key, out value))
				{
					_enqueuedMap.Add(key, new EnqueueStatus(DateTime.UtcNow.AddSeconds(DEFAULT_ENQUEUE_SECONDS).ToFileTimeUtc()));
				}
				else if (!value.IsProcessing)
				{
					value.IsProcessing = true;
					Enqueue(new SMTPQueueItem(mailFrom, rcptTo, usergroupID));
				}
			}

			return true;
		}

		/// <summary>
		/// Items go to the pause queue rather than the base queue, so no worker wakes until
		/// PulseQueueThread releases them.
		/// </summary>
		public override void EnqueueWithoutPulse(SMTPQueueItem item)
		{
			if (item != null)
			{
				if (++item.RetryCount < DEFAULT_RETRY_COUNT)
				{
					lock (SyncObject)
					{
						_pauseQueue.Enqueue(item);
					}
				}
				else
				{
					string key = GenerateKey(item.MailFrom, item.EmailData.EmailAddress);

					BlockKey(key);
				}
			}
		}

		private void RemoveKey(string key)
		{
			using (var lm = new ReaderWriterLockManager(_enqueuedSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				_enqueuedMap.Remove(key);
			}
		}

		/// <summary>
		/// The expiry entry is appended on every call, but the set holds each key once. The reject
		/// lock is released before RemoveKey takes the enqueued lock.
		/// </summary>
		private void BlockKey(string key)
		{
			using (var lm = new ReaderWriterLockManager(_rejectSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				_rejectQueue.Enqueue(new Pair<string, long>(key, DateTime.UtcNow.AddSeconds(DEFAULT_REJECT_INVALIDATION_SECONDS).ToFileTimeUtc()));
				if (!_rejectSet.Contains(key))
				{
					_rejectSet.Add(key);
				}
			}

			RemoveKey(key);
		}

		private static string GenerateKey(string mailFrom, string rcptTo)
		{
			return (mailFrom + rcptTo).ToLowerInvariant();
		}

		/// <summary>
		/// Holds SyncObject for the whole pass, including rescheduling, so Enqueue and the workers
		/// wait meanwhile.
		/// </summary>
		private void PulseQueueThread()
		{
			try
			{
				Monitor.Enter(SyncObject);
				int count = _pauseQueue.Count;

				if (count > 0)
				{
					var now = DateTime.Now;
					var tempQueue = new Queue<SMTPQueueItem>(count);

					// Items not yet due go into a new queue in their original order, which then
					// replaces _pauseQueue.
					for (int i = 0; i != count; i++)
					{
						SMTPQueueItem item = _pauseQueue.Dequeue();
						if (item != null)
						{
							// With LastTry at 10:00:00 and now at 10:01:05, the item is moved back
							// into the base queue.
							if (item.LastTry.AddMinutes(DEFAULT_RETRY_WAIT_INTERVAL) < now)
							{
								base.Enqueue(item);
							}
							else
							{
								tempQueue.Enqueue(item);
							}
						}
					}

					_pauseQueue = tempQueue;

					// Waiting workers are woken only if the base queue holds work after the
					// transfer.
					if (_enqueued.Count > 0)
					{
						Monitor.PulseAll(SyncObject);
					}
				}
			}
			catch(ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, Common.Diagnostics.ExceptionLevelEnum.Critical);
				}
			}
			finally
			{
				if (!Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					_pulseTaskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds(DEFAULT_RETRY_WAIT_INTERVAL * 60 + 5),
													new NoParamDelegate(PulseQueueThread));
					TaskTimer.Current.AddTaskItem(_pulseTaskItem);
				}
				Monitor.Exit(SyncObject);
			}
		}

		private void StartInvalidationTimer()
		{
			StopInvalidationTimer();
			_taskItem = new TaskTimer.TaskItem(DateTime.Now.AddSeconds(DEFAULT_REJECT_INVALIDATION_CHECK_SECONDS),
												new NoParamDelegate(RejectSetInvalidationTimeoutCallback));
			TaskTimer.Current.AddTaskItem(_taskItem);
		}

		private void StopInvalidationTimer()
		{
			if (_taskItem != null && !Configuration.ShutdownFlag)
			{
				TaskTimer.Current.RemoveTaskItem(_taskItem);
				_taskItem = null;
			}
		}

		private void RejectSetInvalidationTimeoutCallback()
		{
			// The fired task is forgotten first, so StartInvalidationTimer at the end does not try
			// to remove it.
			_taskItem = null;
			long now = DateTime.UtcNow.ToFileTimeUtc();

			using (var lm = new ReaderWriterLockManager(_rejectSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				while (_rejectQueue.Count > 0)
				{
					Pair<string, long> reject = _rejectQueue.Peek();
					if (reject.Second >= now)
					{
						break;
					}

					_rejectSet.Remove(reject.First);
					_rejectQueue.Dequeue();
				}
			}

			using (var lm = new ReaderWriterLockManager(_enqueuedSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				// Keys are collected first because a Dictionary cannot be changed while it is
				// being enumerated.
				List<string> needDelete = new List<string>();
				foreach (var entry in _enqueuedMap)
				{
					if (!entry.Value.IsProcessing && entry.Value.ExpirationTimeStamp < now)
					{
						needDelete.Add(entry.Key);
					}
				}

				foreach (string key in needDelete)
				{
					_enqueuedMap.Remove(key);
				}
			}

			StartInvalidationTimer();
		}

		public void ClearCache()
		{
			// Takes the enqueued lock, then the reject lock, then SyncObject to clear the base
			// queue.
			using (var enqueuedLock = new ReaderWriterLockManager(_enqueuedSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			using (var rejectLock = new ReaderWriterLockManager(_rejectSyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				_rejectQueue.Clear();
				_rejectSet.Clear();
				_enqueuedMap.Clear();

				lock (SyncObject)
				{
					base.ClearQueue();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			StopInvalidationTimer();
			if(_rejectSyncObject != null)
			{
				_rejectSyncObject.Dispose();
				_rejectSyncObject = null;
			}
			base.Dispose(disposing);
		}
	}
}
