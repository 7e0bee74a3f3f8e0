/*
 * Runs a background loop that periodically enqueues due POP3 mailboxes on a Pop3Queue. The queue
 * hands each fetched mail back to Pop3Queue_ProcessMailEventHandler, which resends it through the
 * plugin host to the mailbox's delivery user. StartPluginServiceCallback starts the thread running
 * PluginLoop, which sleeps on an auto-reset wait handle for the poll interval.
 * LoadSettingsCallback copies new settings into fields and into the live queue, and signals the
 * handle when the interval changes. Service methods read and replace the stored user list under
 * the base SyncObject reader/writer lock. ForceRetrieve and ForceRetrieveAll skip the due check
 * and use a temporary queue when no loop queue exists.
 */
#region Using


using System;
using System.Runtime.Serialization;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Threading;
using PellaLor.Common.IO;
using PellaLor.Common.PluginService.Pop3Connector.Resources.Text;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.PluginService.Pop3Connector.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.PluginService.Pop3Connector.Datatypes;

#endregion

namespace PellaLor.Common.PluginService.Pop3Connector.Service
{
	public sealed class Pop3ConnectorService : PellaLor.Common.Plugin.v1.Client.Service.PluginService
	{
		#region Constructor


		/// <summary>
		/// Registers a type-name mapping so that Pop3ConnectorSettings serialized under the
		/// PellaLor.Plugin.Pop3Connector namespace and assembly, of any version, deserialize as the
		/// current type, with the assembly part rewritten to this assembly's four-part version.
		/// </summary>
		static Pop3ConnectorService()
		{
			FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(
				new VersionDeserializationBinderInformation(
					"PellaLor.Plugin.Pop3Connector.Data.Pop3ConnectorSettings",
					"PellaLor.Common.PluginService.Pop3Connector.Data.Pop3ConnectorSettings",
					@"^(PellaLor.Plugin.Pop3Connector, Version=[0-9.]+)",
					"PellaLor.Common.PluginService, Version=" + typeof(Pop3ConnectorService).Assembly.GetName().Version.ToString(4)));

			// Redirects loads of a PellaLor.Plugin.Pop3Connector assembly to the assembly holding
			// this service; the regex accepts any version and anything after it in the full name.
			AssemblyLoader.AssemblyBindingRedirectInfo.Add(
				new AssemblyBindingRedirectInformation(
				@"^(PellaLor.Plugin.Pop3Connector, Version=[0-9.]+.*)",
				typeof(Pop3ConnectorService).Assembly.FullName));
		}


		/// <summary>
		/// Passes the same GUID that ModuleGUID returns, so the information provider and the
		/// running service name the same module.
		/// </summary>
		public Pop3ConnectorService() : base
			(new Pop3ConnectorServiceInformationProvider("{55B64F00-6020-4180-8598-835922DF4F21}"))
		{
		}

		#endregion


		public override Guid UpdateModuleGUID
		{
			get
			{
				return new Guid("{358D64CC-3032-4263-9C22-9DD023D0948A}");
			}
		}


		public override bool NotifyOnDeletedUsers
		{
			get
			{
				return true;
			}
		}


		/// <summary>
		/// Holds the writer lock so readers never see the list between row removal and storage.
		/// Each row whose recipientID, converted to a string, equals a deleted user's GUID is
		/// marked deleted. AcceptChanges then removes the marked rows from the table, and
		/// SetUserList stores the result and clears the cached host user list.
		/// </summary>
		protected override void UsersDeleteCallback(Guid[] uniqueUserIDList)
		{
			ReaderWriterLockManager writerLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Writer);

			try
			{
				// Get current userlist
				UserList userList = GetUserList();

				// Update datarow for each deleted user
				foreach (Guid removeID in uniqueUserIDList)
				{
					foreach (System.Data.DataRow delRow in userList.User.Select("Convert(recipientID,'System.String')='" + removeID + "'"))
					{
						UserList.UserRow row = (UserList.UserRow) delRow;

						row.Delete();
					}
				}

				// Accept changes
				userList.User.AcceptChanges();

				// Store new userlist
				SetUserList(userList);
			}
			finally
			{
				writerLock.Dispose();
			}
		}


		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new PellaLor.Common.PluginService.Pop3Connector.Data.Pop3ConnectorSettings();
		}


		/// <summary>
		/// The as-cast yields null for settings of any other type, and the typed overload ignores
		/// null.
		/// </summary>
		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{
			this.LoadSettingsCallback(settings as PellaLor.Common.PluginService.Pop3Connector.Data.Pop3ConnectorSettings);
		}


		private void LoadSettingsCallback(PellaLor.Common.PluginService.Pop3Connector.Data.Pop3ConnectorSettings settings)
		{
			if (settings != null)
			{
				// Compared before the field is overwritten, so only a real change of interval
				// wakes the loop.
				bool updateWaitHandle = (_pollInterval != settings.PollInterval);

				// Update local variables
				_pollInterval = settings.PollInterval;
				_threadCount = settings.ThreadCount;

				_addHeader = settings.AddHeader;
				_headerName = settings.HeaderName;
				_headerValue = settings.HeaderValue;

				// Update queue
				if (_queue != null)
				{
					// A running queue gets the header settings at once; a queue created later
					// receives them from these fields through its constructor.
					_queue.AddHeader = _addHeader;
					_queue.HeaderName = _headerName;
					_queue.HeaderValue = _headerValue;
				}

				// Reset yield time
				if (updateWaitHandle)
				{
					// Wakes PluginLoop so it restarts its wait with the new interval instead of
					// finishing the old one; a change from 60 to 5 minutes therefore applies
					// without waiting out the hour.
					_pluginLoopWaitHandle.Set();
				}
			}
		}


		/// <summary>
		/// Thread body that keeps one queue for its whole life. It returns quietly on abort or
		/// interrupt. On any other exception it logs the error and disposes the queue, setting
		/// _queue to null so that later forced retrievals build temporary queues; no loop runs
		/// again until the service is stopped and started.
		/// </summary>
		private void PluginLoop()
		{
			try
			{
				// Create and initialize queue
				_queue = new Pop3Queue(_addHeader, _headerName, _headerValue, this);
				_queue.InitializeQueue();

				// Add MailEventHandler to eventhandler  on the queue
				_queue.ProcessMailEventHandler += new ProcessPop3Mail(Pop3Queue_ProcessMailEventHandler);

				// The idle check below skips a poll while this queue is still working on a forced
				// retrieval; the next poll then comes one interval later.
				while (!this.IsDisposed)
				{
					if (_pollInterval != 0)
					{
						// If pollInterval is set, wait to specified interval (in minutesd) or until waken
						_pluginLoopWaitHandle.WaitOne((int) Math.Min(_pollInterval * 60L * 1000L, int.MaxValue), true);
					}
					else
					{
						// Wait indefinately until we are waken
						_pluginLoopWaitHandle.WaitOne();
					}

					// Proceed if idle
					if (_queue.Count == 0 && _queue.CurrentlyProcessingCount == 0)
					{
						// Do we need to update PopMails
						if (_pollInterval > 0)
						{
							// With interval 0 the loop enqueues nothing; mailboxes then reach the
							// queue only through ForceRetrieve or ForceRetrieveAll.
							PopMails(false);
						}

						// Checks once a second until the queue is empty and idle. If the handle is
						// signalled meanwhile, that auto-reset signal is consumed here, and the
						// outer wait then starts afresh with the current interval.
						while (!_pluginLoopWaitHandle.WaitOne(1000, true))
						// Loop until we are all done - or we are waken to reconfigure
						{
							if (_queue.Count == 0 && _queue.CurrentlyProcessingCount == 0)
							{
								break;
							}
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
				;
				//Proper Abortion of Thread
			}
			catch (ThreadAbortException)
			{
				;
				//Proper Abortion of Thread
			}
			catch (Exception ex)
			{
				this.PluginHost.PublishToErrorLog(
					this, ex);

				if (_queue != null)
				{
					_queue.Dispose();
					_queue = null;
				}
			}
		}


		/// <summary>
		/// Called from PluginLoop with forceRetrieval false, so each user is enqueued only when
		/// enabled and due.
		/// </summary>
		private void PopMails(bool forceRetrieval)
		{
			// Extract fresh userlist; a failed read skips this pass and the loop goes on
			UserList userList;
			try
			{
				userList = DataManager.Current.GetUserList();
			}
			catch (Exception ex)
			{
				this.PluginHost.PublishToErrorLog(this, ex);
				return;
			}

			// Iterate users
			for (int i=0, count=userList.User.Rows.Count; i!=count; i++)
			{
				UserList.UserRow row = userList.User.Rows[i] as UserList.UserRow;

				this.PopMails(row, forceRetrieval);
			}
		}


		/// <summary>
		/// Enqueues one mailbox on the loop's queue when that queue exists. Otherwise it builds a
		/// temporary queue and wires the mail handler before initializing it. It then blocks the
		/// caller, checking once a second, until that queue has nothing pending or in progress, and
		/// disposes it. A mailbox is due when its last retrieval plus its interval in minutes lies
		/// before now: with a last retrieval at 10:00 and an interval of 30, it is due from just
		/// after 10:30. forceRetrieval skips both the enabled flag and the interval.
		/// </summary>
		private void PopMails(UserList.UserRow user, bool forceRetrieval)
		{
			// Get local reference to queue, or create new
			Pop3Queue localQueue = _queue;
			// Read once into a local so the null test and all later use see the same queue, even
			// if StopPluginServiceCallback sets _queue to null meanwhile.
			bool localQueueExist = (localQueue != null);

			if (!localQueueExist)
			{
				// Create queue
				localQueue = new Pop3Queue(_addHeader, _headerName, _headerValue, this);

				// Add MailEventHandler to eventhandler  on the queue
				localQueue.ProcessMailEventHandler += new PellaLor.Common.PluginService.Pop3Connector.Datatypes.ProcessPop3Mail(Pop3Queue_ProcessMailEventHandler);

				// Initialize the queue
				localQueue.InitializeQueue();
			}

			try
			{
				// If enabled and (mail interval elapsed or retrieval is forced) enqueue user for retrieval
				if (forceRetrieval || 
					(user.enabled && user.lastRetrieval.AddMinutes(user.interval) < System.DateTime.Now))
				{
					localQueue.Enqueue(user);
				}
			}
			catch (Exception) {}
			finally
			{
				// Was this a locally created queue
				if (!localQueueExist)
				{
					// Wait for queue to finish retrieving mails
					while ((localQueue.Count != 0) || (localQueue.CurrentlyProcessingCount != 0))
					{
						Thread.Sleep(1000);
					}

					// Dispose
					localQueue.Dispose();
					localQueue = null;
				}
			}
		}


		/// <summary>
		/// Called by the queue for each fetched mail. It returns the host's SendMail result, or
		/// false when the recipient user is missing or any step throws. The throw below only routes
		/// the missing-user case into that false.
		/// </summary>
		private bool Pop3Queue_ProcessMailEventHandler(IMail mail, UserList.UserRow user)
		{
			// The host's global user list is fetched once and cached until SetUserList clears it.
			if (_userList == null)
			{
				_userList = this.PluginHost.GetUserList(PluginUsergroupConstants.GLOBAL_USERGROUPID);
			}

			try
			{
				IPluginUser pluginUser = _userList.GetUser(user.recipientID);

				if (pluginUser != null)
				{
					// The new envelope uses the usergroup's system from address as sender and the
					// user's primary SMTP address as the only recipient. The original sender
					// survives only in the X-Original-From header added below.
					string systemFromAddress = this.PluginHost.UsergroupList.GetUsergroup(pluginUser.UsergroupID).SystemFromAddress;
					string toAddress = pluginUser.PrimarySMTPAddress;
				
					// Add original from as X-Original Header
					mail.AllHeaders.Add(new MailHeaderItem("X-Original-From", mail.From.EmailAddress));

					using (IPluginMail pluginMail = new PluginMail(mail))
					{
						return this.PluginHost.SendMail(
							PluginHostCallbackProcessingTypeEnum.PluginServiceHigh, 
							systemFromAddress, new string [] {toAddress}, 
							pluginMail, 
							this);
					}
				}
				else
				{
					throw new Exception("No PluginUser with ID=='" + user.recipientID + "'");
				}
			}
			catch (Exception)
			{
				return false;
			}
		}


		/// <summary>
		/// Starts the loop only when no thread exists, so repeated starts do nothing. The handle is
		/// reset first so that a signal left by settings changes made while stopped does not cut
		/// the first wait short.
		/// </summary>
		protected override void StartPluginServiceCallback()
		{
			if (_pluginThread == null)
			{
				_pluginLoopWaitHandle.Reset();

				// Create PluginLoopThread
				_pluginThread = new Thread(new ThreadStart(PluginLoop));
				// A background thread does not keep the process alive at shutdown.
				_pluginThread.IsBackground = true;
				_pluginThread.Name = "Pop3ConnectorPluginThread";
				_pluginThread.Start();
			}
		}


		/// <summary>
		/// PluginLoop does not dispose its queue on abort or interrupt, so the queue is disposed
		/// here. Clearing _pluginThread lets StartPluginServiceCallback create a new thread.
		/// </summary>
		protected override void StopPluginServiceCallback()
		{
			ThreadHelper.AbortThread(_pluginThread);

			_pluginThread = null;

			// Dispose queue
			if (_queue != null)
			{
				_queue.Dispose();
				_queue = null;
			}
		}


		public override bool PluginAdmin
		{
			get
			{
				return true;
			}
		}


		public override void ClearCache()
		{
			base.ClearCache();
		}


		public override string GetModuleDescription(int languageID)
		{
			return Pop3TextResource.GetText(languageID, Pop3TextResource.LabelDescription);
		}


		public override string GetModuleFullName(int languageID)
		{
			return Pop3TextResource.GetText(languageID, Pop3TextResource.LabelHeader);
		}


		public override Guid ModuleGUID
		{
			get
			{
				return new Guid("{55B64F00-6020-4180-8598-835922DF4F21}");
			}
		}


		#region Dispose

		/// <summary>
		/// On the Dispose() path, Stop runs under the writer lock so no service method touches the
		/// store meanwhile. The wait handle is closed only on that path, after the lock is
		/// released. base.Dispose runs even when this object was already disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					// Acquire writer lock
					this.SyncObject.AcquireWriterLock();
				}

				// Stop plugin
				this.Stop();

				// Take object of finalization queue
				GC.SuppressFinalize(this);

				// Only owner disposes loadhandles
				if (disposing)
				{
					// Release lock
					this.SyncObject.ReleaseWriterLock();

					// Close waithandle
					_pluginLoopWaitHandle.Close();
				}
			}

			// Call base.Dispose
			base.Dispose(disposing);
		}

		#endregion

		#region Service methods


		/// <summary>
		/// Reads under the reader lock, so the read cannot overlap SetUserList or
		/// UsersDeleteCallback, which hold the writer lock.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.SingleInstanceRead)]
		public UserList GetUserList()
		{
			using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Reader))
			{
				return DataManager.Current.GetUserList();
			}
		}


		/// <summary>
		/// Besides storing the list, drops the cached host user list so the next handled mail
		/// reloads it.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.SingleInstanceWrite)]
		public void SetUserList(UserList list)
		{
			using (ReaderWriterLockManager writerLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.Writer))
			{
				DataManager.Current.SetUserList(list);

				// Clear localUserlist cache
				_userList = null;
			}
		}


		/// <summary>
		/// Treats null as an empty string and doubles single quotes for the DataTable filter, so
		/// a'b becomes 'a''b'. Only the first matching row is retrieved, and without a running loop
		/// queue the call waits until that retrieval finishes.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.MultiInstanceUnSafe)]
		public void ForceRetrieve(string uniqueID)
		{
			UserList.UserRow [] userRows = GetUserList().User.Select("uniqueID='" + (uniqueID ?? string.Empty).Replace("'", "''") + "'") as UserList.UserRow [];

			if (userRows.Length > 0)
			{
				this.PopMails(userRows[0], true);
			}
		}


		/// <summary>
		/// Forces every row in turn, whether enabled or due. Without a running loop queue, each row
		/// gets its own temporary queue, and the call returns only after all of them have drained.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.MultiInstanceUnSafe)]
		public void ForceRetrieveAll()
		{
			// Extract fresh userlist
			UserList userList = GetUserList();

			// Iterate users
			foreach (UserList.UserRow row in userList.User.Rows)
			{
				this.PopMails(row, true);
			}
		}


		[PluginMethodInvokeType(PluginInvokeTypeEnum.SingleInstanceRead)]
		public StatisticsData GetStatistics()
		{
			return DataManager.Current.GetStatistics();
		}
		#endregion


		#region Private variables
		private Thread _pluginThread;
		private Pop3Queue _queue;
		/// <summary>
		/// Minutes between polls; 0 makes PluginLoop wait only for a signal.
		/// </summary>
		private UInt16 _pollInterval = 15;
		private Byte _threadCount = 2;

		/// <summary>
		/// Defaults until the first LoadSettingsCallback; each new queue receives these at
		/// construction, and the live queue receives them on change.
		/// </summary>
		private bool _addHeader = true;
		private string _headerName = "X-PellaLor-POP3Connector";
		private string _headerValue = "Pop3Connector (%pop3username%)";

		/// <summary>
		/// Host's global user list cached by the mail handler; null means reload on next use.
		/// </summary>
		private PluginUserList _userList;

		// Plugin loop WaitHandle
		private readonly EventWaitHandleEx _pluginLoopWaitHandle = new EventWaitHandleEx(false, EventResetMode.AutoReset);
		#endregion
	}


	/// <summary>
	/// Describes the service to the host and can be rebuilt through a SerializationReader or
	/// through the SerializationInfo constructor.
	/// </summary>
	[Serializable]
	public sealed class Pop3ConnectorServiceInformationProvider : PluginServiceInformationProviderBase
	{
		#region Constructor


		public Pop3ConnectorServiceInformationProvider()
		{
		}


		/// <summary>
		/// Internal, so only this assembly creates providers bound to a module GUID, as
		/// Pop3ConnectorService does.
		/// </summary>
		internal Pop3ConnectorServiceInformationProvider(string pluginServiceGuid) : base(pluginServiceGuid)
		{
		}


		public Pop3ConnectorServiceInformationProvider(SerializationReader reader) : base(reader)
		{
		}


		private Pop3ConnectorServiceInformationProvider(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion


		/// <summary>
		/// Returns the same default settings type as the service's CreateDefaultSettings.
		/// </summary>
		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new PellaLor.Common.PluginService.Pop3Connector.Data.Pop3ConnectorSettings();
		}


		public override string GetPluginServiceTitle(int languageID)
		{
			return Pop3TextResource.GetText(languageID, Pop3TextResource.LabelHeader);
		}


		public override string GetPluginServiceDescription(int languageID)
		{
			return Pop3TextResource.GetText(languageID, Pop3TextResource.LabelDescription);
		}

		/// <summary>
		/// The service's administration control.
		/// </summary>
		public override System.Type WebAdministration
		{
			get { return typeof(PellaLor.Common.PluginService.Pop3Connector.Web.Controls.Pop3ConnectorAdministration); }
		}
	}
}
