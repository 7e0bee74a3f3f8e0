/*
 * Checks unknown recipients by asking the routed SMTP server whether it accepts them. It applies a
 * greylisting delay and caches a verdict for each sender/recipient pair. TryEnqueue tracks each
 * pair in a state map behind a reader-writer lock: the first sighting opens a two-minute pending
 * window, a later attempt after it queues a probe, and a cached Reject is answered at once.
 * ProcessQueueObject runs the probe, then blocks the key, removes it, or parks the item in a pause
 * queue. A pulse task every 65 seconds returns due items to the work queue, and a 30-minute timer
 * drops map entries whose time has passed.
 */
namespace PellaLor.MailGateway.Net.Mail
{
	using PellaLor.Common;
	using PellaLor.Common.Datatypes;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.Net.Mail;
	using static PellaLor.Common.Net.Mail.MailStrategy;
	using PellaLor.Common.Plugin.v1.UserDirectory;
	using PellaLor.Common.Policy;
	using PellaLor.Common.UserDirectory;
	using PellaLor.Common.Threading;
	using PellaLor.Enterprise.UserDirectory;
	using PellaLor.MailGateway.Net.Routing;
	using PellaLor.MailGateway.UserDirectory;
	using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;
	using System.Collections.Generic;
	using System;

	internal sealed class SMTPAcceptRecipientsTestQueue : QueueProcessor<SMTPAcceptRecipientsTestQueue.SMTPQueueItem>, ICachingObject
	{
		#region Sub classes

		/// <summary>
		/// Work item for one sender/recipient probe. RetryCount and LastTry are mutable so the same
		/// instance can be parked and re-queued: RetryCount limits how often it is parked, and
		/// LastTry decides when the pulse releases it.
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
				this.MailFrom = mailFrom;
				this.EmailData = emailData;
				this.UsergroupID = usergroupID;

				this.RetryCount = 0;
				this.LastTry = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Stored per key with a DateTime whose meaning depends on the state: for EnqueuePending it
		/// is the end of the waiting window, and for Reject it is when the verdict expires. An
		/// entry moved to Enqueue keeps its already passed pending time, so the next invalidation
		/// sweep removes it.
		/// </summary>
		private enum EnqueueStateEnum : int
		{
			/// <summary>
			/// Reject the message because the recipient is not received.
			/// </summary>
			Reject = 0,

			/// <summary>
			/// Wait before next request because this item once was not treated.
			/// </summary>
			EnqueuePending = 1,

			/// <summary>
			/// Enqueued the item for validation requests.
			/// </summary>
			Enqueue = 2,
		}

		#endregion

		#region Members

		private const int DEFAULT_REJECT_INVALIDATION_SECONDS = 6 * 60 * 60; // 6 hours
		private const int DEFAULT_REJECT_INVALIDATION_CHECK_SECONDS = 30 * 60; // 30 minutes
		/// <summary>
		/// A parked item becomes due one minute after LastTry, but it is only released at the next
		/// 65-second pulse, so the real wait is between about 60 and 125 seconds.
		/// </summary>
		private const int DEFAULT_RETRY_WAIT_INTERVAL = 1; // 1 minute
		/// <summary>
		/// EnqueueWithoutPulse increments before comparing, so an item is parked for counts 1
		/// through 9 and the tenth call blocks the key instead.
		/// </summary>
		private const int DEFAULT_RETRY_COUNT = 10;
		private const int DEFAULT_GREYLISTING_MINUTES_BEFORE_WE_WILL_CHECK_FOR_NEW_MAILBOX = 2; // 2 minutes
		private TaskItem _taskItem;
		private TaskItem _pulseTaskItem;
		/// <summary>
		/// Keyed by GenerateKey. Pair values are mutated in place by TryEnqueue, BlockKey and the
		/// probe path, so every read or change must hold _enqueueStateMapSyncObject.
		/// </summary>
		private readonly Dictionary<string, Pair<EnqueueStateEnum, DateTime>> _enqueueStateMap = new Dictionary<string, Pair<EnqueueStateEnum, DateTime>>();
		private IReaderWriterLock _enqueueStateMapSyncObject = new SpinReaderWriterLock();
		/// <summary>
		/// Items waiting for their retry interval, guarded by SyncObject; PulseQueueThread replaces
		/// the instance with a rebuilt queue on each pass.
		/// </summary>
		private Queue<SMTPQueueItem> _pauseQueue = new Queue<SMTPQueueItem>();

		#endregion

		internal SMTPAcceptRecipientsTestQueue()
			:
			base
			(
			"SMTPAcceptRecipientsTestQueue", false,
			System.Threading.ThreadPriority.BelowNormal,
			Convert.ToByte(Configuration.DefaultProcessingThreadCount)
			)
		{
			StartInvalidationTimer();
			InitializeQueue();
		}

		public override void InitializeQueue()
		{
			base.InitializeQueue();

			// The task fires once; PulseQueueThread schedules the next one in its finally block,
			// which keeps the 65-second cycle running.
			_pulseTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(65), PulseQueueThread);
			TaskTimer.Current.AddTaskItem(_pulseTaskItem);
		}

		public override void StopQueue()
		{
			try
			{
				// Removal is skipped during shutdown or when no task timer exists, and any
				// exception is swallowed so that base.StopQueue still runs.
				if (_pulseTaskItem != null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					TaskTimer.Current.RemoveTaskItem(ref _pulseTaskItem, true);
				}
			}
			catch // Just in case. (Never need to display this error.)
			{
			}

			base.StopQueue();
		}

		/// <summary>
		/// Tries the route's addresses in order, and the first server that answers without throwing
		/// decides the outcome. False blocks the key so later TryEnqueue calls reject, True may
		/// auto-create a mailbox and then forgets the key, and Unknown parks the item. If no
		/// address answers, the item is parked as well.
		/// </summary>
		protected override void ProcessQueueObject(ref SMTPQueueItem item)
		{
			bool successfulRequest = false;
			RoutingEntry routingEntry;
			bool routingIsLocal;
			string mapKey = GenerateKey(item.MailFrom, item.EmailData.EmailAddress);
			// Without an outbound route no probe is possible, so the pair is treated as rejected.
			if (RoutingManager.Current.GetOutboundRouteConfiguration(item.EmailData.Domain, out routingEntry, out routingIsLocal))
			{
				foreach (RoutingEntry.RouteAddressInformation addr in routingEntry.AddressList)
				{
					SMTPClientAcceptRecipientTest smtpClient = null;
					try
					{
						smtpClient = new SMTPClientAcceptRecipientTest(addr.IPAddress, addr.Port);
						TriState result = smtpClient.TestConnection(item.MailFrom, item.EmailData.EmailAddress);
						switch (result)
						{
							case TriState.False:
								BlockKey(mapKey);
								break;
							case TriState.True:
								#region Auto-create mailbox
								IMailGatewayUserDirectory<IMailGatewayUser> userDirectory = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true).Current;
								// Auto-creation happens only with the database directory; with any
								// other directory a True result only removes the key.
								if (userDirectory is MailGatewayDatabaseUserDirectory) // Auto create is only valid for Database Directories
								{
									string userMail = item.EmailData.EmailAddress.ToLowerInvariant();

									// Get Usergroup
									IUsergroup usergroup = ObjectContainer.ResolveSingleton<IUsergroupDirectoryProvider>(true).Current.Usergroups.GetUsergroup(item.UsergroupID);
									IPolicy policy = PolicyManager.Current.GetDefaultPolicy(item.UsergroupID);

									// If the usergroup or its default policy cannot be found, no
									// mailbox is created, but the key is still removed below.
									if (usergroup != null && policy != null)
									{
										// Define mailbox created
										PluginUserList userAutoList = new PluginUserList();
										// The generated password is hashed right away and its
										// plain text is not kept, so the mailbox is created
										// without a usable known password.
										MailGatewayDatabaseUser dbUser = new MailGatewayDatabaseUser
										(
											Guid.NewGuid(),
											userMail,
											"[Auto generated " + userMail + "]",
											Common.Security.Password.HashPassword(Common.Security.Password.GeneratePassword()),
											userMail,
											null,
											item.UsergroupID,
											usergroup.DefaultUserState,
											UserTypeEnum.Normal,
											policy.PolicyGUID,
											Guid.Empty,
											usergroup.DefaultLanguageID,
											SecurityTypeEnum.SMTPPOP3
										);
										userAutoList.Add(dbUser);

										// Just in case if this was thast user by other thread at the wrong time.
										if (userDirectory.GetUserFromSMTPAddress(userMail) == null)
										{
											userDirectory.SetUserList(userAutoList);
										}
										if (ActivityLog.Enabled) ActivityLog.LogActivityEvent(ActivityTypeEnum.Unspecified, ActivityStatusEnum.Unspecified, "Auto-create mailbox <" + item.EmailData.EmailAddress + ">");
									}
								}
								#endregion

								RemoveKey(mapKey);
								break;
							default: //TriState.Unknown:
								item.LastTry = DateTime.UtcNow;
								this.EnqueueWithoutPulse(item);
								break;
						}
						// Any answer, including False and Unknown, counts as a completed request
						// and stops the loop. Only an exception moves on to the next address.
						successfulRequest = true;
						break;
					}
					#region Error handling
					catch (Exception ex)
					{
						if (ExceptionLog.Enabled) ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
					}
					#endregion
					finally
					{
						if (smtpClient != null)
						{
							smtpClient.Dispose();
							smtpClient = null;
						}
					}
				}
				// This point is reached when every address threw or the address list was empty;
				// the item is then parked like an Unknown result.
				if (!successfulRequest && item != null)
				{
					item.LastTry = DateTime.UtcNow;
					this.EnqueueWithoutPulse(item);
				}
			}
			else
			{
				// Routing config not found
				BlockKey(mapKey);
			}
			item = null;
		}

		#region public methods

		/// <summary>
		/// Example, without honeypot: a first call at 10:00 adds a pending entry until 10:02 and
		/// returns SendAgain. A call at 10:01 falls through to the final return. A call at 10:03
		/// flips the entry to Enqueue and queues one probe. Calls after that return SendAgain until
		/// the probe blocks or removes the key. A Reject entry returns UnknownMailbox together with
		/// the domain's flags.
		/// </summary>
		internal AcceptRecipientResultEnum TryEnqueue(string mailFrom, EmailAddressData rcptTo, IDomain domain)
		{
			// The mailbox do not exist or the there was a temporary error

			string mapKey = GenerateKey(mailFrom, rcptTo.EmailAddress);
			Pair<EnqueueStateEnum, DateTime> EnqueueState = null;

			#region Check if it is not on Enqueue Pending state (not rejected).
			// A reader lock is enough for the common reject check. EnqueueState found here is
			// reused under the writer lock, because the pair object is shared and mutated in
			// place.
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Reader))
			{
				if (_enqueueStateMap.TryGetValue(mapKey, out EnqueueState) && EnqueueState.First == EnqueueStateEnum.Reject)
				{
					AcceptRecipientResultEnum result = AcceptRecipientResultEnum.UnknownMailbox;
					if (domain.HoneypotEnabled) result |= AcceptRecipientResultEnum.Honeypot;
					if (domain.GuardAgainstDictionaryAttacks == true) result |= AcceptRecipientResultEnum.DictionaryAttackGuard;
					return result;
				}
			}
			#endregion

			DateTime now = DateTime.UtcNow;

			#region Check in dictionary for enqueue this recipient.
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				// Null means the key was missing during the reader pass. Another thread may have
				// added it since then, so ContainsKey keeps an existing entry from being replaced.
				if (EnqueueState == null)
				{
					if (!_enqueueStateMap.ContainsKey(mapKey))
					{
						EnqueueState = new Pair<EnqueueStateEnum, DateTime>(
							EnqueueStateEnum.EnqueuePending,
							now.AddMinutes(DEFAULT_GREYLISTING_MINUTES_BEFORE_WE_WILL_CHECK_FOR_NEW_MAILBOX));
						_enqueueStateMap.Add(mapKey, EnqueueState);
					}
					return domain.HoneypotEnabled ? AcceptRecipientResultEnum.AcceptAndBlock : AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox;
				}
				else if (EnqueueState.First == EnqueueStateEnum.EnqueuePending && EnqueueState.Second < now)
				{
					// The flip happens under the writer lock, so only one of several concurrent
					// callers past the window queues a probe.
					EnqueueState.First = EnqueueStateEnum.Enqueue;
					this.Enqueue(new SMTPQueueItem(mailFrom, rcptTo, domain.UsergroupID));
					return domain.HoneypotEnabled ? AcceptRecipientResultEnum.HoneypotFound : AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox;
				}
			}
			#endregion

			return AcceptRecipientResultEnum.SendAgainWhileWeSearchForTheMailbox;
		}

		/// <summary>
		/// Retries go to the pause queue instead of straight into the work queue, so the pulse can
		/// enforce the wait interval.
		/// </summary>
		public override void EnqueueWithoutPulse(SMTPQueueItem item)
		{
			if (item != null)
			{
				#region Re-Call
				// Once the retry limit is reached, the key is set to Reject; BlockKey changes
				// nothing if the key is no longer in the map.
				if (++item.RetryCount < DEFAULT_RETRY_COUNT)
				{
					lock (this.SyncObject)
					{
						_pauseQueue.Enqueue(item);
					}
				}
				#endregion
				else // Error on call
				{
					// Set Invalidation and on test reject message
					BlockKey(GenerateKey(item.MailFrom, item.EmailData.EmailAddress));
				}
			}
		}

		private void RemoveKey(string key)
		{
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				_enqueueStateMap.Remove(key);
			}
		}

		/// <summary>
		/// Only an existing entry is changed. The Reject verdict lasts six hours and is then
		/// removed by the invalidation sweep.
		/// </summary>
		private void BlockKey(string key)
		{
			Pair<EnqueueStateEnum, DateTime> item;
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				if (_enqueueStateMap.TryGetValue(key, out item))
				{
					item.First = EnqueueStateEnum.Reject;
					item.Second = DateTime.UtcNow.AddSeconds(DEFAULT_REJECT_INVALIDATION_SECONDS);
				}
			}
		}

		private static string GenerateKey(string mailFrom, string rcptTo)
		{
			return (mailFrom + rcptTo).ToLowerInvariant();
		}

		#endregion

		#region Threads

		/// <summary>
		/// Holds SyncObject for the whole pass. Exactly the initial number of items is dequeued:
		/// due items move to the work queue and the rest are kept in order in a new queue. PulseAll
		/// wakes waiting workers only when the work queue has items.
		/// </summary>
		private void PulseQueueThread()
		{
			try
			{
				System.Threading.Monitor.Enter(this.SyncObject);
				int size = _pauseQueue.Count;
				if (size > 0)
				{
					DateTime now = DateTime.UtcNow;
					Queue<SMTPQueueItem> newQueue = new Queue<SMTPQueueItem>(size);
					for (int i = 0; i != size; i++)
					{
						SMTPQueueItem item = _pauseQueue.Dequeue();
						if (item != null)
						{
							if (item.LastTry.AddMinutes(DEFAULT_RETRY_WAIT_INTERVAL) < now)
							{
								this.Enqueue(item);
							}
							else
							{
								newQueue.Enqueue(item);
							}
						}
					}
					_pauseQueue = newQueue;

					if (_enqueued.Count > 0)
					{
						System.Threading.Monitor.PulseAll(this.SyncObject);
					}
				}
			}
			#region Error handling
			catch (System.Threading.ThreadAbortException) //Nothing to do
			{
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled) ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
			}
			#endregion
			finally
			{
				// Rescheduling happens before the monitor is released and is skipped during
				// shutdown, which ends the pulse cycle.
				if (!Configuration.ShutdownFlag && TaskTimer.Current != null)
				{
					_pulseTaskItem = new TaskItem(DateTime.UtcNow.AddSeconds(65), PulseQueueThread);
					TaskTimer.Current.AddTaskItem(_pulseTaskItem);
				}
				System.Threading.Monitor.Exit(this.SyncObject);
			}
		}

		#endregion

		#region Invalidation Timers

		private void StartInvalidationTimer()
		{
			// Stops any pending sweep first, so at most one invalidation task is ever scheduled.
			StopInvalidationTimer();

			_taskItem = new TaskItem(DateTime.UtcNow.AddSeconds(DEFAULT_REJECT_INVALIDATION_CHECK_SECONDS), RejectSetInvalidationTimeoutCallback);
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

		/// <summary>
		/// This timer is executed to remove expired entries from the enqueue state map.
		/// </summary>
		private void RejectSetInvalidationTimeoutCallback()
		{
			// The task has already fired, so the reference is cleared; otherwise
			// StartInvalidationTimer would try to remove a task that is no longer scheduled.
			_taskItem = null;
			try
			{
				DateTime now = DateTime.UtcNow;
				List<string> removeKeyList = null;
				using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Writer))
				{
					// Keys are collected first and removed afterwards, because a Dictionary cannot
					// be changed while it is being enumerated.
					foreach (KeyValuePair<string, Pair<EnqueueStateEnum, DateTime>> item in _enqueueStateMap)
					{
						if (item.Value.Second < now)
						{
							if (removeKeyList == null)
							{
								removeKeyList = new List<string>();
							}
							removeKeyList.Add(item.Key);
						}
					}
					if (removeKeyList != null)
					{
						foreach (string key in removeKeyList)
						{
							_enqueueStateMap.Remove(key);
						}
					}
				}
			}
			finally
			{
					// Runs even if the sweep throws, so the 30-minute cycle continues.
					StartInvalidationTimer();
			}
		}

		#endregion

		#region ICacheObject

		public void ClearCache()
		{
			// Takes the map's writer lock before SyncObject; the map and the queued work are
			// cleared together.
			using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(_enqueueStateMapSyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				_enqueueStateMap.Clear();
				lock (SyncObject)
				{
					ClearQueue();
				}
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			StopInvalidationTimer();
			if (_enqueueStateMapSyncObject != null)
			{
				((IDisposable)_enqueueStateMapSyncObject).Dispose();
				_enqueueStateMapSyncObject = null;
			}

			base.Dispose(disposing);
		}
	}
}
