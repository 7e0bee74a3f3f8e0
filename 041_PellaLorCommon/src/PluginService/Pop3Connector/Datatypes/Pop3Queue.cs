/*
 * Runs POP3 retrieval for queued user rows on a named QueueProcessor with two worker threads. For
 * each user it connects, lists the server UIDLs, and downloads every message not yet in the user's
 * stored UIDL list. It stamps each message with a received header and an optional custom header,
 * then hands it to ProcessMailEventHandler; only mail the handler accepts is recorded. It then
 * prunes stored UIDLs the server no longer lists, deletes server messages according to the user's
 * age setting, and writes the UIDL list, last retrieval time and statistics back through
 * DataManager.Current. A lock-guarded list of user ids stops the same user from being processed by
 * two workers at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.PluginService.Pop3Connector.Data;
using PellaLor.Common.PluginService.Pop3Connector.Data.Schemas;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Net;

namespace PellaLor.Common.PluginService.Pop3Connector.Datatypes
{
	internal class Pop3Queue : QueueProcessor<UserList.UserRow>
	{
		/// <summary>
		/// Fixed worker thread count, passed to the base queue processor.
		/// </summary>
		private const byte THREADCOUNT = 2;

		private string _machineIP;
		private string _machineName;
		private bool _addHeader;
		private string _headerName;
		private string _headerValue;

		/// <summary>
		/// Ids of the users currently being processed, guarded by locking the list itself. Once an
		/// id is added, every exit path of ProcessQueueObject removes it again.
		/// </summary>
		private readonly List<Guid> _currentlyProcessing = new List<Guid>();

		internal event ProcessPop3Mail ProcessMailEventHandler;

		private readonly IPluginService _pluginService;

		#region Constructor
		public Pop3Queue(bool addHeader, string headerName, string headerValue, IPluginService pluginService)
			: base("Pop3PluginQueue", false, ThreadPriority.Normal, THREADCOUNT)
		{
			_addHeader = addHeader;
			_headerName = headerName;
			_headerValue = headerValue;
			_pluginService = pluginService;
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// These write-only setters let settings change on a running queue, and messages processed
		/// later use the new values.
		/// </summary>
		public bool AddHeader
		{
			set { _addHeader = value; }
		}

		public string HeaderName
		{
			set { _headerName = value; }
		}

		public string HeaderValue
		{
			set { _headerValue = value; }
		}

		/// <summary>
		/// The IP is resolved once and cached. A null result is looked up again on the next access.
		/// </summary>
		private string MachineIP
		{
			get
			{
				if (_machineIP == null)
				{
					_machineIP = IPConfig.GetIPFromDomainNameAsString(MachineName);
				}
				return _machineIP;
			}
		}

		private string MachineName
		{
			get
			{
				if (_machineName == null)
				{
					// The machine name is looked up from the loopback address, cached, and used in
					// the received header.
					_machineName = IPConfig.GetMachineNameFromIP("127.0.0.1");
				}
				return _machineName;
			}
		}
		#endregion Properties

		#region ProcessQueueObject() implementation
		/// <summary>
		/// processes a queue object
		/// </summary>
		/// <param name="user">object to process using the current plugin settings</param>
		protected override void ProcessQueueObject(ref UserList.UserRow user)
		{
			// If another worker already holds this user, the row is dropped rather than waited on,
			// so a duplicate queue entry causes only one download pass.
			lock(_currentlyProcessing)
			{
				if (_currentlyProcessing.Contains(user.uniqueID))
				{
					return;
				}
                _currentlyProcessing.Add(user.uniqueID);
			}
			// With no subscriber nothing is fetched, and the else branch only releases the user
			// id.
			if (ProcessMailEventHandler != null)
			{
				Pop3Client pop3Client = null;
				try
				{
					pop3Client = new Pop3Client();
					// A false return skips the whole pass silently, with no UIDL, deletion or
					// statistics work. The finally block still disposes the client.
					if (pop3Client.Connect(user.server, user.username, user.password, user.port, user.useTLS))
					{
                        int downloaded = 0;

                        _pluginService.PluginHost.PublishToActivityLog(_pluginService, "Connected to " + user.server + ":" + user.port + " user=" + user.username);

						// Server UIDLs come back in message order. A UIDL's index in this list,
						// plus one, is later used as the POP3 message number for deletion.
						List<string> uidlList = pop3Client.GetUidlList();

                        UIDLList localUidlList = DataManager.Current.GetUIDLList(user.uniqueID);
						int messages = uidlList.Count;
						int currentMessage;
						// The loop runs to the count captured before it starts. A lost connection
						// breaks out of it, and the remaining messages wait for the next pass.
						for(currentMessage = 0; currentMessage != messages; currentMessage++)
						{
							if (!pop3Client.IsConnected)
							{
                                _pluginService.PluginHost.PublishToActivityLog(_pluginService, "Lost connection to " + user.server + ":" + user.port + " user=" + user.username);
								break;
							}
							string uidlEntry = uidlList[currentMessage];

                            // Single quotes are doubled so that a UIDL containing one cannot break
                            // the DataTable filter. For example, ab'c becomes uidl='ab''c'.
                            UIDLList.UIDLRow[] uidlMatches = localUidlList.UIDL.Select("uidl='" + uidlEntry.Replace("'", "''") + "'") as UIDLList.UIDLRow[];

                            if (uidlMatches.Length == 0)
							{
								IASCIIStringBuffer rawMessage = null;
                                try
                                {
                                    // Any exception while retrieving, parsing or handing off one
                                    // message is logged, and the loop continues with the next
                                    // message. The raw buffer is disposed in finally in every
                                    // case.
                                    if (pop3Client.RetrieveMessage(uidlEntry, out rawMessage))
                                    {
                                        using (IMail mail = new Mail(rawMessage))
                                        {
                                            // The received header records the remote server's IP
                                            // and name, this machine's name and IP, and the
                                            // current local time in mail date format.
                                            mail.AllHeaders.Add(new MailHeaderItem("X-PellaLor-POP3Connector-Received", StringFormatter.SharedInstance.Format("from {0}([{1}]) by {2} [{3}] (" + WhitelabelConfiguration.ProductName + " Pop3Connector Plugin); {4}",
                                                RemoteServerIP(user.server) + " ", user.server, MachineName, MachineIP, MailStrategy.ConvertDateTimeToMailDateTime(DateTime.Now))));
                                            if (_addHeader)
                                            {
                                                mail.AllHeaders.Add(new MailHeaderItem(_headerName, _headerValue.Replace(Pop3ConnectorSettings.EMAILADDRESS_PARAMETER, user.username)));
                                            }
                                            if (ProcessMailEventHandler != null)
                                            {
                                                // The UIDL is stored and counted only when the
                                                // handler returns true, so rejected messages are
                                                // fetched again on the next pass.
                                                if (ProcessMailEventHandler(mail, user))
                                                {
                                                    localUidlList.UIDL.BeginLoadData();
                                                    localUidlList.UIDL.AddUIDLRow(user.uniqueID, uidlEntry, DateTime.Now);
                                                    localUidlList.UIDL.EndLoadData();
                                                    localUidlList.AcceptChanges();
                                                    downloaded++;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    _pluginService.PluginHost.PublishToErrorLog(_pluginService, e);
                                }
								finally
								{
									if (rawMessage != null)
									{
										rawMessage.Dispose();
										rawMessage = null;
									}
								}
							}
						}
					    // Stored UIDLs that are absent from the server listing are pruned before
					    // the delete phase.
					    List<string> uidlDeleteList = new List<string>();
                        foreach (UIDLList.UIDLRow uidl in localUidlList.UIDL.Rows)
                        {
                            if (!uidlList.Contains(uidl.uidl))
                            {
                                uidlDeleteList.Add(uidl.uidl);
                            }
                        }
					    if (uidlDeleteList.Count != 0)
                        {
                            localUidlList.UIDL.BeginLoadData();
                            foreach (string uidl in uidlDeleteList)
                            {
                                UIDLList.UIDLRow[] rowsToDelete = localUidlList.UIDL.Select("uidl='" + uidl.Replace("'", "''") + "'") as UIDLList.UIDLRow[];
                                for (int currentRow = 0; currentRow != rowsToDelete.Length; currentRow++)
                                {
                                    rowsToDelete[currentRow].Delete();
                                }
                            }
                            localUidlList.UIDL.EndLoadData();
                            localUidlList.UIDL.AcceptChanges();
					    }
                        
						DateTime currentDateTime = DateTime.Now;
                        // int.MinValue means deletion is off. int.MaxValue, from a setting of 0
                        // days, means delete right after download. Any other value is the age in
                        // days; for example, 7 keeps a message on the server until its stored
                        // createTime is more than 7 days in the past.
                        int daysDelete = int.MinValue;
					    if (user.deleteMessagesEnabled)
                        {
                            daysDelete = user.deleteMessagesDays == 0 ? int.MaxValue : user.deleteMessagesDays;
                        }
						List<DataRow> deletedRows = new List<DataRow>();
						messages = localUidlList.UIDL.Rows.Count;
						for(currentMessage = 0; currentMessage != messages; currentMessage++)
						{
							UIDLList.UIDLRow uidlRow = localUidlList.UIDL.Rows[currentMessage] as UIDLList.UIDLRow;

							int currentIndex = uidlList.IndexOf(uidlRow.uidl);

							if (currentIndex == -1)
							{
								deletedRows.Add(uidlRow);
							}
                            else if (daysDelete != int.MinValue)
							{
                                // A row is kept while createTime plus daysDelete is still now or
                                // later. With 7 days, a message downloaded 8 days ago gives a past
                                // date, so it is deleted.
                                if (daysDelete != int.MaxValue && (uidlRow.createTime.AddDays(daysDelete) >= currentDateTime))
                                {
                                    continue;
                                }
								// POP3 message numbers start at 1, hence currentIndex + 1. The row
								// is dropped locally only when the server reports that the
								// deletion succeeded.
								if (pop3Client.DeleteMessage(Convert.ToUInt64(currentIndex + 1)))
								{
									deletedRows.Add(uidlRow);
								}
							}
						}
						pop3Client.Disconnect();
                        _pluginService.PluginHost.PublishToActivityLog(_pluginService, "Disconnected from " + user.server + ":" + user.port + " user=" + user.username);
						// messages is reused here as the number of rows to remove. The log line
						// appears only when deletion is enabled.
						messages = deletedRows.Count;
                        if (messages != 0)
                        {
                            if (daysDelete != int.MinValue)
                            {
                                _pluginService.PluginHost.PublishToActivityLog(_pluginService, "Deleting " + messages + " messages from " + user.server + ":" + user.port + " user=" + user.username);
                            }
                            localUidlList.UIDL.BeginLoadData();
                            for (currentMessage = 0; currentMessage != messages; currentMessage++)
                            {
                                localUidlList.UIDL.Rows.Remove(deletedRows[currentMessage]);
                            }
                            localUidlList.UIDL.EndLoadData();
                            localUidlList.UIDL.AcceptChanges();
                        }
						// The list is saved after every successful connection, even when nothing
						// changed.
						DataManager.Current.SetUIDLList(user.uniqueID, localUidlList);
						DataManager.Current.SetLastRetrieval(user.uniqueID, DateTime.Now);

                        // Statistics are written only when something was downloaded or deleted.
                        if (downloaded != 0 || deletedRows.Count != 0)
                        {
                            DataManager.Current.UpdateStatistics(user.uniqueID, downloaded, deletedRows.Count);
                        }
					}
				}
				catch(Pop3Exception pe)
				{
					//little dirty way to get around the fact that some pop3 servers don't allow
					//concurrent pop3 connections
					_pluginService.PluginHost.PublishToErrorLog(_pluginService, pe, false);
				}
				catch(Exception generalException)
				{
					// Other exceptions are logged with true as the third argument, unlike the
					// Pop3Exception case, which passes false.
					_pluginService.PluginHost.PublishToErrorLog(_pluginService, generalException, true);
				}
				finally
				{
					if (pop3Client != null)
					{
						pop3Client.Dispose();
						pop3Client = null;
					}
                    // Releasing the id in finally keeps the user eligible for later passes even
                    // after a failure.
                    lock (_currentlyProcessing)
                    {
                        _currentlyProcessing.Remove(user.uniqueID);
                    }
				}
				// Clears the caller's variable, since the row is passed by reference.
				user = null;
			}
			else
			{
				lock (_currentlyProcessing)
				{
					_currentlyProcessing.Remove(user.uniqueID);
				}
			}
		}
		#endregion ProcessQueueObject() implementation

		private static string RemoteServerIP(string server)
		{
			return IPConfig.GetIPFromDomainNameAsString(server);
		}
	}
}
