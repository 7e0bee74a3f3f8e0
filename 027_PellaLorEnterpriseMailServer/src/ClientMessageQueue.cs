namespace PellaLor.Enterprise.MailServer
{
	using System;
	using System.Collections;

	using System.Collections.Specialized;
	using System.Threading;

	using PellaLor.Enterprise.Data;
	using PellaLor.Enterprise.Diagnostics;
	using PellaLor.Enterprise.Tools;
	using PellaLor.Enterprise.Tools.COM.ADO;
	using PellaLor.Enterprise.UserDirectory;

	internal class ClientMessageQueue : IDisposable
	{

		#region Singleton

		private static ClientMessageQueue instance;
		/// <summary>
		/// The first call creates the single queue and so starts its workers; every call, including
		/// the first, passes the path on to Enqueue.
		/// </summary>
		public static void StartClientMessagesProcessing(string onPath) 
		{
			if (instance == null)
			{
				instance=new ClientMessageQueue();
			}
			instance.Enqueue(onPath);
		}

	
		#endregion

		#region Private variables
		private Thread[] threads;
		private PellaLor.Enterprise.Tools.StringFormatter _stringFormatter = new PellaLor.Enterprise.Tools.StringFormatter();
		/// <summary>
		/// Holds message URIs waiting for a worker; it is changed only while syncObject is held,
		/// and the initial capacity of 10 grows as needed.
		/// </summary>
		private Queue itemQueue = Queue.Synchronized(new Queue(10));
		private Hashtable activeUsers = Hashtable.Synchronized(new Hashtable(new CaseInsensitiveHashCodeProvider (), new CaseInsensitiveComparer()));
		/// <summary>
		/// Keeps only the latest URI noted per active user, because a second note for the same key
		/// overwrites the first.
		/// </summary>
		private Hashtable pendingUsers = Hashtable.Synchronized(new Hashtable(new CaseInsensitiveHashCodeProvider (), new CaseInsensitiveComparer()));
		#endregion

		#region Constructors
		/// <summary>
		/// Starts ten workers at once, each running the ProcessMessage loop until Dispose aborts
		/// it.
		/// </summary>
		public ClientMessageQueue()
		{
			threads = new Thread[10];
			lock (threads.SyncRoot) 
			{
				for(int i = 0; i < 10; i++)
				{
					threads[i] = new Thread(new ThreadStart(this.ProcessMessage));
					threads[i].Name = "ClientMessageQueue #" + i;
					threads[i].Start();
				}
			}
		}
		#endregion

		#region Queue Management

		/// <summary>
		/// Guards itemQueue together with activeUsers and pendingUsers, and is also the monitor
		/// that idle workers wait on in Dequeue.
		/// </summary>
		private object syncObject = new Object();

		public void Enqueue(String messageURI)
		{
			if (messageURI != "") 
			{
				lock(syncObject)
				{
					//add process user/public folder
					String username;
					String domainame;
					String[] test;
					bool isPublicFolder;
					int index;
					IUser user = null;
					
					username = "";
					domainame = "";
					test = messageURI.Split('/');
					// The sixth '/'-separated segment decides whether the URI is under public
					// folders; it is lowercased first, so any casing matches.
					isPublicFolder	= (test[5].ToLower()== "public folders");

					if (!isPublicFolder) 
					{
						ExchangePathHelper.ExtractUserDetailsFromString(messageURI, out username, out domainame);

						user = EngineBase.Current.UserDirectory[username, domainame, USER_TYPE.ALL];
					} 
					else 
					{
						// For a public folder the last segment, the item name, is cut off and the
						// remaining folder path identifies the user.
						index = messageURI.LastIndexOf('/');
						if (index != -1) 
						{
							user = (IUser)EngineBase.Current.UserDirectory.GetUserFromPublicFolderPath(messageURI.Substring(0, index));
							
						}
					}
					if (user == null) 
					{
						// For public-folder URIs username and domainame are never filled, so the
						// logged name is just the separator.
						ExceptionManager.Publish(new NullReferenceException("Unable to process client message - User " + domainame + "\\" + username + " not found"), EXCEPTION_LOG_LEVEL.ERROR);
						return;
					}
					// A user who already has a queued or running entry is only noted; that worker
					// queues the noted URI again instead of releasing the user.
					if (this.activeUsers.ContainsKey(user.MailboxDomainName.Trim()+"\\"+user.MailboxUsername.Trim()))
					{
						this.pendingUsers[user.MailboxDomainName.Trim()+"\\"+user.MailboxUsername.Trim()] = messageURI;
						return;
					}
					// The key is built the same way in every method, so a later Enqueue or a
					// worker's release finds this entry.
					this.activeUsers.Add(user.MailboxDomainName.Trim()+"\\"+user.MailboxUsername.Trim(), user);
					this.itemQueue.Enqueue(messageURI);
					// A pulse is sent for every item added, and each wakes a single worker.
					Monitor.Pulse(syncObject);
				}
			}
		}
		/// <summary>
		/// The while loop rechecks the count after every wake-up, so a worker that finds the queue
		/// already drained waits again. A failing dequeue yields null, which ProcessMessage skips.
		/// </summary>
		private string Dequeue()
		{
			string result;
			lock(syncObject)
			{
				while(this.itemQueue.Count == 0)
				{
					Monitor.Wait(syncObject);
				}
				try
				{
					result = this.itemQueue.Dequeue().ToString();
				}
				catch
				{
					result = null;
				}

			}
			return result;
		}
		/// <summary>
		/// Each worker loops forever; only the ThreadAbortException raised by Dispose ends it
		/// quietly. Null and blank items are skipped, and the SF{…} marker in the URI chooses v2
		/// over v1.
		/// </summary>
		private void ProcessMessage()
		{
			try 
			{
				while (true) 
				{
					string nextItemKey = this.Dequeue();
					if (nextItemKey != null) 
					{
						if (nextItemKey.Trim().Length > 0)
						{
							bool isVer2 = (nextItemKey.IndexOf(@"SF{542B1694-52FE-457d-AE04-28119274CAB6}") != -1);
							if (isVer2)
							{
								this.ProcessMessage_v2(nextItemKey);
							}
							else 
							{
								this.ProcessMessage_v1(nextItemKey);
							}

						}
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
		}
		
		#endregion



		#region ProcessMessage v2
		/// <summary>
		/// Resolves the user again exactly as Enqueue does, then opens a connection on the user's
		/// mailbox root, or on the public folder path when the user is not of type MAILBOX.
		/// </summary>
		private void ProcessMessage_v2(String messageURI)
		{
			String username;
			String domainame;
			String[] test;
			IUser user = null;
			bool isPublicFolder;
			int index;

			username = "";
			domainame = "";
			test = messageURI.Split('/');
			isPublicFolder	= (test[5].ToLower()== "public folders");

			if (!isPublicFolder) 
			{
				ExchangePathHelper.ExtractUserDetailsFromString(messageURI, out username, out domainame);

				user = EngineBase.Current.UserDirectory[username, domainame, USER_TYPE.ALL];
			} 
			else 
			{
				index = messageURI.LastIndexOf('/');
				if (index != -1) 
				{
					user = (IUser)EngineBase.Current.UserDirectory.GetUserFromPublicFolderPath(messageURI.Substring(0, index));
							
				}
			}
			ADODB.Connection connection		= null;
			try 
			{
				string toPath;
				if (user.UserType == USER_TYPE.MAILBOX)
				{
					toPath = ExchangePathHelper.FormatItemPath(user.MailboxUsername, user.MailboxDomainName, "");
				}
				else 
				{
					toPath = ExchangePathHelper.FormatPublicFolderItemPath(user, "");
				}
				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";
				connection.Open(toPath, "", "", -1);
				bool nonEMpty=true;
				// The folder is rescanned until a pass opens no marked item, so messages dropped
				// in during processing are handled before the user is released.
				while (nonEMpty)
				{
					MailboxItem[] messagesInInbox = this.GetFolderItems(toPath, ref connection);
					if (messagesInInbox.Length == 0) 
					{
						nonEMpty = false;
					} 
					else 
					{
						nonEMpty = false;
						foreach(MailboxItem mItemName in messagesInInbox) 
						{
							// Items without the marker in their name are left alone and do not
							// cause another pass.
							if (mItemName.Name.IndexOf(@"SF{542B1694-52FE-457d-AE04-28119274CAB6}")!=-1)
							{
								//if this is a client message
								IMailMessage message = null;
								try 
								{
									message = new ExchangeMailMessageEx(user, mItemName.Path);
									// A pass is repeated only when at least one message object was
									// actually opened; if the constructor throws, the item is
									// neither deleted nor counted.
									nonEMpty = true;
									// With filtering disabled the message is still opened and then
									// deleted, but never handed to the engine.
									if (user.FilterEnabled)
									{
										string messageText = message.BodyPlainText;
										// The body is read as "receipt::serialized user\r\n…"; for
										// "abc::xyz\r\nrest", readReceipt is "abc" and
										// serializedUser is "xyz". Without a CRLF after "::",
										// Substring gets a negative length and throws; that is
										// logged and the message is still deleted.
										int index2 = messageText.IndexOf("::");
										if (index2 != -1) 
										{
											string readReceipt = messageText.Substring(0,index2);
											int sectionEnd = messageText.IndexOf("\r\n", index2);
											string serializedUser = messageText.Substring(index2+2, sectionEnd - index2-2);

											ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserConfiguration, STATUS_TYPE.adInformation,
												"Processing User config message (" + user.Username +")");
											EngineBase.Current.ProcessClientMessages(readReceipt,serializedUser , ref message);
										}
									}
								} 
								catch (Exception exc)
								{
									ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.ERROR);
								}
								finally 
								{
									// Deletion happens whether processing succeeded or failed, so
									// a failing message is not retried on the next pass.
									if (message != null) 
									{
										message.DeleteMessage();
										message.Dispose();
									}
								}
							}
						}
					}
				}
				ADOHelper.CloseConnection(ref connection, true);
			}
			catch (Exception exc)
			{
				ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.ERROR);
			}
			finally 
			{
				if (user != null) 
				{
					// Runs for any resolved user, even when opening or scanning the folder failed.
					EngineBase.Current.MailServer.PrepareToolbar(user);
				}
				ADOHelper.CloseConnection(ref connection, true);				
			}
			if (user != null) 
			{
				// The user is released only after everything else is done, so a new Enqueue for
				// the same user is only noted until this point, and a noted one queues the folder again.
				lock(syncObject)
				{
					string userKey = user.MailboxDomainName.Trim()+"\\"+user.MailboxUsername.Trim();
					if (this.pendingUsers.ContainsKey(userKey))
					{
						this.itemQueue.Enqueue(this.pendingUsers[userKey]);
						this.pendingUsers.Remove(userKey);
						Monitor.Pulse(syncObject);
					}
					else
					{
						this.activeUsers.Remove(userKey);
					}
				}
			}
		}

		#endregion

		#region ProcessMessage v1

		/// <summary>
		/// Takes the user from activeUsers, where Enqueue stored it. The folder layout starts at
		/// CDO; a failure before the subfolder list is read moves to NONCDO, and a failure there
		/// ends the attempt.
		/// </summary>
		private void ProcessMessage_v1(string msg)
		{

			string username;
			string domainame;
			PATHTYPES currntMailboxType		= PATHTYPES.CDO;
			bool ownerLogin							= true;
			bool messageProcessed			= false;
			ExchangePathHelper.ExtractUserDetailsFromString(msg, out username, out domainame);
			IUser user = this.activeUsers[domainame.Trim()+"\\"+username.Trim()] as IUser;
			while(ownerLogin) 
			{
				#region set current mailbox variable
				string toPath = null;
				switch (currntMailboxType) 
				{
					case PATHTYPES.CDO:
						toPath = ExchangePathHelper.FormatItemPath(username, domainame, @"NON_IPM_SUBTREE/SEM-{542B1694-52FE-457d-AE04-28119274CAB6}");
						break;
					case PATHTYPES.NONCDO:
						toPath = ExchangePathHelper.FormatItemPath(username, domainame, @"SEM-{542B1694-52FE-457d-AE04-28119274CAB6}");
						break;
					case PATHTYPES.INBOX:
						toPath = ExchangePathHelper.FormatItemPath(username, domainame,"");
						break;
				}
				#endregion

				ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
				try 
				{
					connection.Provider = "ExOLEDB.DataSource";
					connection.Open(toPath, "", "", -1);
					MailboxItem[] messageQueues = this.GetSubFolders(toPath, ref connection);
					// Once the top-level subfolders are listed the loop will not repeat, so a
					// later failure ends the scan instead of trying another layout and is logged
					// at DEBUG rather than INFO.
					ownerLogin = false;
					// Client messages sit two folder levels down: queue folder, then a subfolder,
					// then items. The names of both folders are passed to ProcessClientMessages as
					// its first two arguments.
					foreach (MailboxItem miTemp in messageQueues)
					{
						// the client messages are placed in a subfolder of each message queue folder
						MailboxItem[] exchangeMAilFolders = this.GetSubFolders(miTemp.Path, ref connection);
						foreach (MailboxItem miTemp2 in exchangeMAilFolders)
						{
							MailboxItem[] messagesInInbox	= this.GetFolderItems(miTemp2.Path, ref connection);
							// Any found item marks the pass as productive, even if its processing
							// later fails, and so leads to a requeue.
							if (messagesInInbox.Length > 0)
								messageProcessed = true;
							foreach(MailboxItem mItemName in messagesInInbox) 
							{
								try 
								{
									IMailMessage message = new ExchangeMailMessageEx(user, mItemName.Path);
									try 
									{
										ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adMessageUserConfiguration, STATUS_TYPE.adInformation,
											"Processing User config message (" + user.Username +")");
										EngineBase.Current.ProcessClientMessages(miTemp.Name,miTemp2.Name , ref message);
									} 
									catch (Exception exc)
									{
										ExceptionManager.Publish(exc);
									}
									finally 
									{
										((ExchangeMailMessageEx)message).DeleteMessage();
										message.Dispose();
									}
								} 
								catch (Exception exc) 
								{
									// Rethrowing sends the failure to the outer handler, which
									// abandons the rest of this scan.
									throw exc;
								}
							}
						}
					}
				}
				catch (ThreadAbortException tae)
				{
					throw tae;
				}
				catch (Exception exc)
				{
					if (connection.Errors.Count>0)
					{
						NameValueCollection nvc = new NameValueCollection();
						for (int i=0;i<connection.Errors.Count;i++)
						{
							// Each ADO error becomes an entry "E0", "E1" and so on, with its
							// fields joined by ";;".
							nvc.Add("E"+i, connection.Errors[i].Description+";;"+connection.Errors[i].NativeError+";;"+connection.Errors[i].Number+";;"+connection.Errors[i].Source+";;"+connection.Errors[i].SQLState);
						}
						ExceptionManager.Publish(exc, ownerLogin?EXCEPTION_LOG_LEVEL.INFO:EXCEPTION_LOG_LEVEL.DEBUG, nvc);
					}
					else 
					{
						ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.DEBUG);						
					}
					// A failure clears messageProcessed, so items seen before it do not lead to a
					// requeue.
					messageProcessed = false;
					if (currntMailboxType == PATHTYPES.NONCDO)
					{
						ownerLogin		= false;
					} 
					else 
					{
						currntMailboxType = currntMailboxType + 1;
					}
				}
				finally 
				{
					ADOHelper.CloseConnection(ref connection, true);
				}
			}
			// When any message was found, the URI goes back on the queue and the user stays
			// reserved, so the folders are scanned again for late arrivals. The user is released
			// only after a pass finds nothing and no URI of the user was noted meanwhile.
			lock(syncObject)
			{
				string userKey = domainame.Trim()+"\\"+username.Trim();
				if (messageProcessed) 
				{
					//need to requeue this message
					this.itemQueue.Enqueue(msg);
				} 
				else if (this.pendingUsers.ContainsKey(userKey))
				{
					// The noted URI takes this one's place and the user stays in activeUsers.
					this.itemQueue.Enqueue(this.pendingUsers[userKey]);
					this.pendingUsers.Remove(userKey);
				}
				else 
				{
					this.activeUsers.Remove(userKey);
				}
			}
		}
		#endregion

		#region exchange integraion stuff
		#region DAV
		/// <summary>
		/// Runs a shallow-traversal query for folders directly under fromPath and returns their
		/// permanent URLs and display names. Unreadable rows are skipped, and a failed query is
		/// logged and yields whatever was read, possibly nothing. The recordset is always closed
		/// and its COM object released.
		/// </summary>
		private MailboxItem[] GetSubFolders(string fromPath, ref ADODB.Connection connection)
		{
			string sqlStatement = this._stringFormatter.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:displayname\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=True", fromPath);
			System.Collections.ArrayList mailbox = new ArrayList();
			ADODB.Recordset folder = null;
			try 
			{
				folder = connection.Execute(sqlStatement, out _, 0);
				while (folder.EOF==false) 
				{
					try 
					{
						mailbox.Add(new MailboxItem(folder.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString(), folder.Fields["DAV:displayname"].Value.ToString()));
					}
					catch (Exception){}
					folder.MoveNext();
				}
			}
			catch (Exception exc)
			{
				NameValueCollection nvc = new NameValueCollection();
				nvc.Add("SQL", sqlStatement);
				ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.ERROR, nvc);
			}
			finally 
			{
				if (folder != null) 
				{
					folder.Close();
					System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
					folder = null;
				}
			}
			return ((MailboxItem[]) mailbox.ToArray(typeof(MailboxItem) ));
		}
		/// <summary>
		/// Does the same as GetSubFolders for non-folder items, and callers read an empty result as
		/// nothing left to process.
		/// </summary>
		private MailboxItem[] GetFolderItems(string fromPath, ref ADODB.Connection connection)
		{
			string sqlStatement = this._stringFormatter.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:displayname\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=False", fromPath);
			System.Collections.ArrayList mailbox = new ArrayList();
			ADODB.Recordset folder = null;
			try 
			{
				folder = connection.Execute(sqlStatement, out _, 0);
				while (folder.EOF==false) 
				{
					try 
					{
						mailbox.Add(new MailboxItem(folder.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString(), folder.Fields["DAV:displayname"].Value.ToString()));
					}
					catch (Exception){}
					folder.MoveNext();
				}
			}
			catch (Exception exc)
			{
				NameValueCollection nvc = new NameValueCollection();
				nvc.Add("SQL", sqlStatement);
				ExceptionManager.Publish(exc, EXCEPTION_LOG_LEVEL.ERROR, nvc);
			}
			finally 
			{
				if (folder != null) 
				{
					folder.Close();
					System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
					folder = null;
				}
			}
			return ((MailboxItem[])mailbox.ToArray(typeof(MailboxItem)));
		}
		#endregion

		/// <summary>
		/// Path holds the item's permanent URL, which is what the message objects are opened with,
		/// and Name holds its display name.
		/// </summary>
		private struct MailboxItem
		{
			#region Private variables
			public string Path;
			public string Name;

			#endregion
			public MailboxItem(string path, string name)	
			{
				this.Path = path;
				this.Name = name;
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Aborts every worker, which ProcessMessage catches to end its loop; threads is then set
		/// to null, so later calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (threads != null) 
			{
				lock (threads.SyncRoot) 
				{
					for(int i = 0; i < threads.Length; i++)
					{
						threads[i].Abort();
					}
					threads=null;
				}
			}
		}
		#endregion
		#region PATHTYPE enum
		/// <summary>
		/// ProcessMessage_v1 moves to the next layout by adding 1, so the order of these values
		/// sets the fallback order.
		/// </summary>
		private enum PATHTYPES 
		{
			CDO			=0,
			NONCDO		=1,
			INBOX		=2
		}
		#endregion
	}
}
