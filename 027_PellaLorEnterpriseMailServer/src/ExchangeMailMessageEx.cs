/*
 * Wraps one message stored in an Exchange mailbox, reached through ADO records over the ExOLEDB
 * provider, and reads its addresses, subject, header blob and counters when constructed. When the
 * message ID no longer matches at the given URI and moved-message search is on, the constructor
 * walks the mailbox's mail folders with time-limited queries to find it again. Afterwards the
 * message can be moved to a spam folder or the inbox, copied, deleted or rewritten, each by its
 * current permanent URI, which successful moves update in place. The raw content is kept in a
 * shared cache keyed by message ID, and queued headers and the rescan count reach the store only
 * when WriteHeaders is called. Dispose closes the shared store connection and balances the
 * performance counters raised by the constructors.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Runtime.InteropServices;
using ADODB;
using CDO;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Web.Mail;
using POST_PROCESSING_ACTION = PellaLor.Enterprise.MailServer.POSTPROCESSING_ACTION;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Each instance holds StoreConnection for most record operations and must be disposed, so that
	/// connection is closed and the processing counters go down.
	/// </summary>
	public class ExchangeMailMessageEx : IMailMessage, IDisposable
	{
		#region Fields
		/// <summary>
		/// Name of the custom record property holding how many times the message was rescanned;
		/// Initialize reads it and WriteHeaders writes it when RescanCount was set.
		/// </summary>
		private const string FIELD_RESCAN_COUNT = "http://www.pellalor.com/enterprise/rescan/count";

		private IUser _owner;

		private string _blockedByFilter;
		private string _blockedByFilterName;
		/// <summary>
		/// Starts as the load URI, is replaced by the store's permanent URL when present, and is
		/// reassigned after each successful move; every later read, write and move targets it.
		/// </summary>
		private string _permanentUri;

		private string _from;
		private string _to;
		private string _bcc;
		private string _cc;
		/// <summary>
		/// Value of the X-SEM-SMTP property, or "0" when absent; "0" makes Initialize save the raw
		/// content at once.
		/// </summary>
		private string _smtpProcessed;

		/// <summary>
		/// Tick time taken at construction; Dispose passes it to the counter that records total
		/// processing time.
		/// </summary>
		private long _tickTotalStart = -1;
		private bool _disposed = false;
		/// <summary>
		/// Cached raw content shared through the message info cache; null until loaded, and null
		/// again after a failed save.
		/// </summary>
		private IMessageInfo _msgInfo = null;
		private string _messageID = null;
		private StringCollection _fromCollection = new StringCollection();
		private bool _hasAttachments = false;
		private string[] _clientMessages = null;
		private string _subject = "";
		private bool _messageHasBeenBlocked = false;
		private bool _messageHasBeenDeleted = false;
		private int _rescanCount = 0;
		private bool _rescanCountUpdated = false;

		/// <summary>
		/// ";;" marks the plain-text body as not yet loaded; BodyPlainText replaces it on the first
		/// successful read.
		/// </summary>
		private string mvarBodyPlainText = ";;";

		private bool _isNDR = false;
		/// <summary>
		/// Starts true, so a message without a header blob property counts as internal.
		/// </summary>
		private bool _isInternalEmail = true;

		private IUserGroupConfiguration _userGroupConfiguration = null;
		/// <summary>
		/// Headers queued by SetHeader and SetHeaders until WriteHeaders writes and clears them.
		/// </summary>
		private ArrayList _headers = new ArrayList();

		/// <summary>
		/// Used by Initialize, searching, blocking, deleting and the body and subject writes; the
		/// copy destination, raw content reads and client message reads open connections of their
		/// own.
		/// </summary>
		private ADODB.Connection StoreConnection = null;
		#endregion

		#region Constructor
		/// <summary>
		/// Loads the message at loadFromUri and checks that its stored ID equals messageID. If
		/// loading fails while SearchForMovedMessages is on, the mailbox is searched for the ID and
		/// the message is loaded from the found URI; otherwise, or when the search finds nothing,
		/// the instance is disposed and the error rethrown.
		/// </summary>
		public ExchangeMailMessageEx(IUser owner, string loadFromUri, string messageID)
		{
			this._tickTotalStart = PerformanceCounter.GetTickTime();
			PerformanceCounter.IncrementTotalCurrentlyProcessing();

			// Read before loading and cleared after a successful load, so the search below runs
			// only after a failure.
			bool searchOtherLocation = MailboxSearchFolderCache.Current.SearchForMovedMessages;
			string[] uriComponents = null;

			try
			{
				this._owner = owner;
				// Split before Initialize can fail, so the search can rebuild the mailbox root
				// from the components.
				uriComponents = loadFromUri.ToLower().Split(new char[] {'/'});

				this.Initialize(loadFromUri, messageID);

				searchOtherLocation = false;
			}
			catch(Exception err)
			{
				if(searchOtherLocation == false)
				{
					Dispose();					
					throw err;
				}
				else
				{
					try
					{
						if(this.StoreConnection != null)
						{
							// Initialize may have left the connection open on the old URI;
							// SearchForMessage opens it again at the mailbox root.
							this.StoreConnection.Close();
						}
					}
					catch
					{
					}
				}
			}
			if(searchOtherLocation == true)
			{
				try
				{
					if(this.StoreConnection == null)
					{
						this.StoreConnection = ADOObjectPool.Current.GetConnectionObject();
						this.StoreConnection.Provider = "ExOleDB.DataSource";
					}
	
					StringBuilder uri = new StringBuilder(loadFromUri.Length*2);
					uri.Append("file:/");

					for(int index=1; index<(uriComponents.Length-2); index++)
					{
						uri.Append(uriComponents[index]);
						uri.Append('/');
					}
					
					loadFromUri = this.SearchForMessage(uri.ToString(), messageID);

					if(loadFromUri != null)
					{
						// The connection is still open at the mailbox root from the search;
						// closing it lets Initialize reopen the same object on the found URI.
						this.StoreConnection.Close();						
						this.Initialize(loadFromUri, messageID);
					}
					else
					{
						throw new Exception("Could not find message");
					}
				}
				catch(Exception err)
				{
					Dispose();
					throw err;
				}
			}
		}

		/// <summary>
		/// Loads the message with no ID check and no search; any failure disposes the instance and
		/// rethrows.
		/// </summary>
		public ExchangeMailMessageEx(IUser owner, string loadFromUri)
		{
			this._tickTotalStart = PerformanceCounter.GetTickTime();
			PerformanceCounter.IncrementTotalCurrentlyProcessing();			

			this._owner = owner;

			try
			{
				this.Initialize(loadFromUri);
			}
			catch(Exception err)
			{
				Dispose();
				throw err;
			}
		}

		private void Initialize(string loadFromUri)
		{
			this.Initialize(loadFromUri, null);
		}

		/// <summary>
		/// Opens the message on StoreConnection, copies its properties into fields and makes sure
		/// the raw content is in the message cache. Throws when messageID is given and differs from
		/// the stored ID, which the first constructor treats as the cue to search. Failures are
		/// published with the connection state and each ADO error, then rethrown.
		/// </summary>
		private void Initialize(string loadFromUri, string messageID)
		{
			// Reused when already set, so a reload after a search reopens the same connection
			// object.
			if(this.StoreConnection == null)
			{
				this.StoreConnection = ADOObjectPool.Current.GetConnectionObject();
				this.StoreConnection.Provider = "ExOleDB.DataSource";
			}

			this._userGroupConfiguration = PellaLor.Enterprise.UserGroupConfiguration.GetUserGroupConfiguration(this._owner.UserGroupID);

			ADODB.Record adoRecord = null;			
			try
			{
				this.StoreConnection.Open(loadFromUri, "", "", (int)ConnectModeEnum.adModeRead);

				adoRecord = ADOObjectPool.Current.GetRecordObject();
				adoRecord.Open(loadFromUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adOpenIfExists, RecordOpenOptionsEnum.adOpenSource, "", "");
				ADODB.Fields fields = adoRecord.Fields;

				ADODB.Field field = null;
				object value = null;

				if((field = fields["urn:schemas:mailheader:message-id"]) != null && (value = field.Value) != null)
				{
					this._messageID = value.ToString();
				}
				else
				{
					// A message without an ID gets a generated one, which then never equals a
					// caller's messageID.
					this._messageID =  ExchangeMailMessageEx.CreateMessageID();
				}
				
				if(messageID != null && messageID != this._messageID)
				{
					throw new Exception("MessageID not correct - search for message instead");
				}

				this._permanentUri = loadFromUri;
				if((field = fields["http://schemas.microsoft.com/exchange/permanenturl"]) != null && (value = field.Value) != null)
				{
					this._permanentUri = value.ToString().Replace("'", "'");
				}

				this._from = null;
				this._fromCollection.Clear();
				// The first address found becomes _from; every address found in the four
				// properties is added to _fromCollection, so the collection can hold duplicates.
				if((field = fields["urn:shemas:httpmail:fromemail"]) != null && (value = field.Value) != null)
				{
					this._from = value.ToString().ToLower();
					this._fromCollection.Add(this._from);
				}
				if((field = fields["urn:schemas:mailheader:from"]) != null && (value = field.Value) != null)
				{
					// Takes the text between the last '<' and the last '>', lowercased. Example:
					// "Name <X>" gives "x"; a value without brackets is kept whole.
					string tempFrom = value.ToString();
					int to = tempFrom.LastIndexOf(">");
					int from = tempFrom.LastIndexOf("<")+1;
					tempFrom = tempFrom.Substring(from, (to==-1 ? tempFrom.Length-from : to-from)).ToLower();

					if(this._from == null)
					{
						this._from = tempFrom;
					}
					this._fromCollection.Add(tempFrom);
				}
				if((field = fields["urn:schemas:httpmail:sender"]) != null && (value = field.Value) != null)
				{
					string tempFrom = value.ToString();
					int to = tempFrom.LastIndexOf(">");
					int from = tempFrom.LastIndexOf("<")+1;
					tempFrom = tempFrom.Substring(from, (to==-1 ? tempFrom.Length-from : to-from)).ToLower();

					if(this._from == null)
					{
						this._from = tempFrom;
					}
					this._fromCollection.Add(tempFrom);
				}
				if((field = fields["urn:schemas:httpmail:reply-to"]) != null && (value = field.Value) != null)
				{
					string tempFrom = value.ToString();
					int to = tempFrom.LastIndexOf(">");
					int from = tempFrom.LastIndexOf("<")+1;
					tempFrom = tempFrom.Substring(from, (to==-1 ? tempFrom.Length-from : to-from)).ToLower();

					if(this._from == null)
					{
						this._from = tempFrom;
					}
					this._fromCollection.Add(tempFrom);
				}

				// The marker header is only queued here and reaches the store when WriteHeaders
				// runs.
				if(this._fromCollection.Count == 0)
				{
					this.SetHeader("X-SEM-FailureFrom","Empty From");
				}

				// These fields are indexed directly, with no null check on the field. When a field
				// is missing, or its value is null, _to, _bcc or _cc stays null, and ToEmail
				// will throw on Split.
				if((value = fields["urn:schemas:httpmail:to"].Value) != null)
				{
					this._to = value.ToString();
				}
				if((value = fields["urn:schemas:httpmail:bcc"].Value) != null)
				{
					this._bcc = value.ToString();
				}
				if((value = fields["urn:schemas:httpmail:cc"].Value) != null)
				{
					this._cc = value.ToString();
				}
				if((value = fields["urn:schemas:httpmail:hasattachment"].Value) != null)
				{
					try
					{
						// A value that does not convert to bool leaves _hasAttachments false.
						this._hasAttachments = Convert.ToBoolean(value);
					}
					catch
					{
					}
				}
				if((value = fields["urn:schemas:httpmail:subject"].Value) != null)
				{
					this._subject = value.ToString();
				}
				else
				{
					// Without a subject the item's file name is used, e.g. ".../Hello.EML" gives
					// "Hello"; the replace is case-sensitive, so a lowercase ".eml" stays.
					this._subject = loadFromUri.Substring(loadFromUri.LastIndexOf("/")+1).Replace(".EML","");
				}
				if((value = fields["http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-SEM-SMTP"].Value) != null)
				{
					this._smtpProcessed = value.ToString();
				}
				else
				{
					this._smtpProcessed = "0";
				}
				
				// A present rescan-count value that does not convert to int makes the whole load
				// fail.
				if((field = fields[ExchangeMailMessageEx.FIELD_RESCAN_COUNT]) != null && (value = field.Value) != null)
				{
					this._rescanCount = Convert.ToInt32(value);
				}

				if((field = fields["http://schemas.microsoft.com/mapi/proptag/x007d001f"]) != null && (value = field.Value) != null)
				{
					string headerBlob = Convert.ToString(value);
					// An empty header blob marks the message internal; a non-empty one starts as
					// external and only the checks below set it back. When parsing returns null it
					// stays external.
					if((this._isInternalEmail = (headerBlob.Length == 0)) == false)
					{
						MailHeaderCollection headers = MailHeaderCollection.CreateHeaderCollection(headerBlob);
						if(headers != null)
						{
							// On Exchange 2000 the message is internal only when an SCL header has
							// the value "-1"; on other versions only when every header name starts
							// with "X-SEM".
							if(PellaLor.Enterprise.Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2000)
							{
								foreach(MailHeader spamLevel in headers.GetMailHeaderByType("X-MS-Exchange-Organization-SCL"))
								{
									if(spamLevel.Value == "-1")
									{
										this._isInternalEmail = true;
										break;
									}
								}
							}
							else
							{
								this._isInternalEmail = true;
								foreach(MailHeader spamLevel in headers)
								{
									if(spamLevel.Name.StartsWith("X-SEM") == false)
									{
										this._isInternalEmail = false;
										break;
									}
								}
							}
						}
					}
				}	

				// The cache may already hold this ID's content from another instance; the lookup
				// takes the ID by reference.
				this._msgInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref this._messageID);
				// GetOriginalMessage saves only while _msgInfo is still null, so a cached message
				// is not saved again even when _smtpProcessed is "0".
				if(this._smtpProcessed == "0" || this._msgInfo == null)
				{
					this.GetOriginalMessage(ref adoRecord);
				}

				ADOHelper.CloseRecord(ref adoRecord, true);				
			}
			catch(Exception err)
			{
				NameValueCollection metadata = new NameValueCollection();
				if(this.StoreConnection != null)
				{
					metadata.Add("Status", ((ADODB.ObjectStateEnum)this.StoreConnection.State).ToString());
					metadata.Add("MessageID", messageID);
					if(this.StoreConnection.Errors != null)
					{
						for(int i=0,count=this.StoreConnection.Errors.Count;i!=count;i++)
						{
							try
							{
							string content = this.StoreConnection.Errors[i].NativeError.ToString() + "::" + this.StoreConnection.Errors[i].Number.ToString() + "::" + this.StoreConnection.Errors[i].Source + "::" + this.StoreConnection.Errors[i].SQLState + "::" + this.StoreConnection.Errors[i].Description;
							metadata.Add("ADOE_"+i.ToString(), content);
							}
							catch
							{
							}
						}
					}
				}
				ExceptionManager.Publish(new OpenMailMessageException(loadFromUri, err), EXCEPTION_LOG_LEVEL.SYSTEM_IS_UNSTABLE, metadata);
				throw err;
			}
			finally
			{
				ADOHelper.CloseRecord(ref adoRecord, true);
			}
		}

		/// <summary>
		/// Opens StoreConnection at the mailbox root and tries each mail folder in list order,
		/// returning the first match's permanent URL, or null. The matching folder's index is
		/// passed to MoveToFirst.
		/// </summary>
		private string SearchForMessage(string uri, string messageID)
		{
			try
			{
				// SearchDepth bounds how many rows per folder are checked; SearchTimeSlot sets the
				// creation-date window.
				int count = MailboxSearchFolderCache.Current.SearchDepth;
				int searchTimeSlot = MailboxSearchFolderCache.Current.SearchTimeSlot;

				this.StoreConnection.Open(uri, "", "", -1);

				MailboxSearchFolders folders = this.GetFolders(uri);

				if(folders != null)
				{
					string[] folderURIs = folders.Folders;
					for(int i = 0, size = folderURIs.Length ; i != size ; i++)
					{
						string result = this.SearchForMessageInternal(folderURIs[i], messageID, count, searchTimeSlot);
						if(result != null)
						{
							folders.MoveToFirst(i);
							return result;
						}
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			return null;
		}

		/// <summary>
		/// Queries one folder's direct items created since UtcNow plus searchTimeSlot minutes,
		/// newest first. Errors are published and yield null, so the caller goes on to the next
		/// folder.
		/// </summary>
		private string SearchForMessageInternal(string uri, string messageID, int count, int searchTimeSlot)
		{
			string result = null;
			Recordset searchForMessageRecordset = null;
			
			try
			{
				// Example: a slot of -30 at 12:45:17 UTC gives a cutoff ending "T12:15:00Z", as
				// the format fixes the seconds at 00.
				string selectionCriteria = _stringFormatterStatic.Format("SELECT \"urn:schemas:mailheader:message-id\", \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:creationdate\">=CAST(\"{1}\" AS 'dateTime') ORDER BY \"DAV:creationdate\" DESC", uri, DateTime.UtcNow.AddMinutes(searchTimeSlot).ToString("yyyy-MM-ddTHH:mm:00Z"));
				searchForMessageRecordset = ADOObjectPool.Current.GetRecordSetObject();
				searchForMessageRecordset.Open(selectionCriteria, this.StoreConnection, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
				
				// When no rows are returned, EOF will be true.
				while(!searchForMessageRecordset.EOF && --count != 0)
				{
					// count is decremented before each row, so a depth of 5 checks at most 4 rows;
					// a depth of 0 or less never reaches zero and reads up to EOF.
					if(searchForMessageRecordset.Fields["urn:schemas:mailheader:message-id"].Value.ToString() == messageID)
					{
						result = searchForMessageRecordset.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString();
						break;
					}
					
					searchForMessageRecordset.MoveNext();
				}
				ADOHelper.CloseRecordSet(ref searchForMessageRecordset, true);
			}
			catch(Exception e)
			{
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE);
			}
			finally
			{
				ADOHelper.CloseRecordSet(ref searchForMessageRecordset, true);
			}
			return result;			
		}

		/// <summary>
		/// Returns the cached folder list for the root URI, or queries all non-hidden folders below
		/// it and keeps the mail folders whose object count is above zero. A built list is cached
		/// even when empty; on a query error null is returned and nothing is cached, so the next
		/// call queries again.
		/// </summary>
		private MailboxSearchFolders GetFolders(string uri)
		{
			MailboxSearchFolders result = MailboxSearchFolderCache.Current.GetSearchFolders(uri);
			if(result == null)
			{
				ArrayList folders = new ArrayList();

				Recordset folderRecordset = null;
				try
				{
					string retrieveFolderSelect = _stringFormatterStatic.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"DAV:objectcount\" FROM SCOPE ('DEEP TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=False AND \"DAV:isfolder\"=True", uri);

					folderRecordset = ADOObjectPool.Current.GetRecordSetObject();
					folderRecordset.Open(retrieveFolderSelect, this.StoreConnection, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);

					ADODB.Field field=null;
					object value=null;

					while(!folderRecordset.EOF)
					{
						if((field = folderRecordset.Fields["DAV:contentclass"]) != null && (value = field.Value) != null && value.ToString().ToLower() == "urn:content-classes:mailfolder") //MailFolders
						{
							if((field = folderRecordset.Fields["DAV:objectcount"]) != null && (value = field.Value) != null && Convert.ToInt32(value)>0)
							{
								string name = folderRecordset.Fields["DAV:displayname"].Value.ToString();
								string permanentUri = folderRecordset.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString();
								folders.Add(permanentUri);
							}
						}
						folderRecordset.MoveNext();
					}
					result = new MailboxSearchFolders(folders);
					MailboxSearchFolderCache.Current.SetSearchFolders(uri, result);
					ADOHelper.CloseRecordSet(ref folderRecordset, true);
				}
				catch(Exception err)
				{
					ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.DEBUG);
					return null;
				}
				finally
				{
					ADOHelper.CloseRecordSet(ref folderRecordset, true);
				}
				return result;
			}
			else
			{
				return result;
			}
		}

		#endregion Constructor

		#region Properties
		public bool IsInternalEmail
		{
			get
			{
				return this._isInternalEmail;
			}
		}

		public bool IsNDR
		{
			get
			{
				return this._isNDR;
			}
		}
		
		public string SMTPProcessed
		{
			get
			{
				return this._smtpProcessed;
			}
		}

		/// <summary>
		/// Property, read only
		/// 
		/// Length of the messagetext
		/// </summary>
		public long Size
		{
			// Reading OrginalMessage loads the content into the cache when missing; -1 means that
			// load failed.
			get
			{
				if(this._msgInfo == null)
				{
					string message = this.OrginalMessage;
				}

				if(this._msgInfo != null)
				{
					return this._msgInfo.MessageSize;
				}
				return -1;
			}
		}

		private string PermanentLocation
		{
			get
			{
				return this._permanentUri;
			}
		}

		public bool IsDeleted
		{
			get
			{
				return this._messageHasBeenDeleted;
			}
		}

		public bool IsBlocked
		{
			get
			{
				return this._messageHasBeenBlocked;
			}
		}
		#endregion Properties		

		#region Methods
		private void MarkAsRead(ref ADODB.Record rec)
		{
			this.SetReadFlag(ref rec, true);
		}

		/// <summary>
		/// Writes the read flag on an already open record while holding a lock on StoreConnection;
		/// failures are published, not thrown, so blocking goes on with the message unmarked.
		/// </summary>
		private void SetReadFlag(ref ADODB.Record rec, bool flag)
		{
			try
			{
				lock(this.StoreConnection)
				{
					rec.Fields["urn:schemas:httpmail:read"].Value = flag;
					rec.Fields.Update();
				}
			}
			catch(Exception err)
			{
				ExceptionManager.Publish(err);
			}
		}

		/// <summary>
		/// Copies into destinationOwner's spam folder, creating it first; public folders and
		/// mailboxes use different path formats. When CreateSPAMfolder returns "", destinationPath
		/// stays null and is passed on as is.
		/// </summary>
		public bool CopyMessage(IUser destinationOwner, bool markAsRead)
		{
			string destinationPath = null;
			if(ExchangePathHelper.CreateSPAMfolder(destinationOwner, (destinationOwner.UserType == USER_TYPE.PUBLIC_FOLDER)) != "")
			{
				if(destinationOwner.UserType == USER_TYPE.PUBLIC_FOLDER)
				{
					destinationPath = ExchangePathHelper.FormatPublicFolderItemPath(destinationOwner, ExchangePathHelper.SPAMFOLDER_NAME);
				}
				else
				{
					destinationPath = ExchangePathHelper.FormatItemPath(destinationOwner.MailboxUsername, destinationOwner.MailboxDomainName, ExchangePathHelper.SPAMFOLDER_NAME);
				}
			}

			return this.CopyMessage(destinationPath, markAsRead);
		}
		
		/// <summary>
		/// Writes a byte-for-byte copy of the item as a new GUID-named .EML under destinationPath,
		/// inside a transaction on a connection of its own, while the source is read through
		/// StoreConnection. The source stays in place; BlockMessage deletes it after a successful
		/// copy. Any error rolls back and returns false.
		/// </summary>
		public bool CopyMessage(string destinationPath, bool markAsRead)
		{
			bool result = true;
			ADODB.Connection adoConnection = ADOObjectPool.Current.GetConnectionObject();
			adoConnection.Provider = "ExOLEDB.DataSource";

			ADODB.Record adoRecordSource = null;
			ADODB.Record adoRecordDestination = null;

			ADODB.Stream adoStreamSource = null;
			ADODB.Stream adoStreamDestination = null;
			try
			{
				adoRecordSource = ADOObjectPool.Current.GetRecordObject();
				adoRecordSource.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

				adoStreamSource = ADOObjectPool.Current.GetStreamObject();
				adoStreamSource.Open(adoRecordSource, ConnectModeEnum.adModeRead, StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
				adoStreamSource.Position = 0;
				adoStreamSource.Type = StreamTypeEnum.adTypeBinary;

				// Open connection
				adoConnection.Open(destinationPath, "", "", -1);
				adoConnection.BeginTrans();

				// Open Record Object
				adoRecordDestination = ADOObjectPool.Current.GetRecordObject();

				adoRecordDestination.Open(destinationPath+"/"+System.Guid.NewGuid().ToString("D")+".EML", adoConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adCreateNonCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

				adoStreamDestination = ADOObjectPool.Current.GetStreamObject();
				adoStreamDestination.Open(adoRecordDestination, ConnectModeEnum.adModeWrite, StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
				adoStreamDestination.Position = 0;
				adoStreamDestination.Type = StreamTypeEnum.adTypeBinary;

				// Read(-1) reads the whole source stream, which the destination receives in one
				// write.
				adoStreamDestination.Write(adoStreamSource.Read(-1));
				ADOHelper.CloseStream(ref adoStreamDestination, true); // try to free it as soon as possible - we hope...

				// not clear what we need to take care of - but read since shared mailboes appear to depend on it !
				object eRaisinVal = adoRecordSource.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value;
				if(eRaisinVal != null)
				{
					adoRecordDestination.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value = eRaisinVal;
				}

				// The message class and read flag are set after the content is written;
				// Fields.Update stores them before the commit.
				adoRecordDestination.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = "IPM.NOTE";
				adoRecordDestination.Fields["urn:schemas:httpmail:read"].Value = markAsRead;
				adoRecordDestination.Fields.Update();
				ADOHelper.CloseRecord(ref adoRecordDestination, true); // try to free it as soon as possible - we hope...

				// Close stream objects
				ADOHelper.CloseStream(ref adoStreamSource, true);
				ADOHelper.CloseRecord(ref adoRecordSource, true);

				// Commit Transaction
				adoConnection.CommitTrans();
				ADOHelper.CloseConnection(ref adoConnection, true);
			}
			catch(Exception err)
			{
				ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.DEBUG);
				if(adoConnection != null)
				{
					try
					{
						adoConnection.RollbackTrans();
					}
					catch
					{
					}
				}
				result = false;
			}
			finally
			{
				ADOHelper.CloseStream(ref adoStreamSource, true);
				ADOHelper.CloseStream(ref adoStreamDestination, true);
				ADOHelper.CloseRecord(ref adoRecordSource, true);
				ADOHelper.CloseRecord(ref adoRecordDestination, true);
				ADOHelper.CloseConnection(ref adoConnection, true);
			}
			return result;
		}		
		
		/// <summary>
		/// Deletes the item at its current permanent URI. Repeated calls return true without
		/// touching the store; a failure is published and returns false with both flags unchanged.
		/// </summary>
		public bool DeleteMessage()
		{
			if(this._messageHasBeenDeleted == false)
			{
				ADODB.Record needle = null;
				try
				{
					needle = ADOObjectPool.Current.GetRecordObject();
					needle.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					needle.DeleteRecord(this.PermanentLocation, false);
					ADOHelper.CloseRecord(ref needle, true);

					this._messageHasBeenDeleted = true;
					this._messageHasBeenBlocked = false;
					return true;
				}
				catch(Exception err)
				{
					ExceptionManager.Publish(err);
				}
				finally
				{
					ADOHelper.CloseRecord(ref needle, true);
				}
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Applies the owner group's post-processing action. DELETE_MESSAGE wins over
		/// REDIRECT_MESSAGE; a redirect copies to the target mailbox and then deletes, and falls
		/// back to the owner's spam folder when the target is missing, is the owner itself, or the
		/// copy fails. MARK_MESSAGE only sets the read flag of a copied or moved message, so
		/// DELETE_MESSAGE with MARK_MESSAGE just deletes.
		/// </summary>
		public bool BlockMessage()
		{
			if(this._messageHasBeenDeleted == false)
			{
				bool markMessageAsRead = ((this._userGroupConfiguration.PostProcessingAction & POST_PROCESSING_ACTION.MARK_MESSAGE) == POST_PROCESSING_ACTION.MARK_MESSAGE);

				if((this._userGroupConfiguration.PostProcessingAction & POST_PROCESSING_ACTION.DELETE_MESSAGE) == POST_PROCESSING_ACTION.DELETE_MESSAGE)
				{
					return this.DeleteMessage();
				}
				else if((this._userGroupConfiguration.PostProcessingAction & POST_PROCESSING_ACTION.REDIRECT_MESSAGE) == POST_PROCESSING_ACTION.REDIRECT_MESSAGE)
				{
					IUser redirectDestination = EngineBase.Current.UserDirectory.GetUserFromUniqueID(this._userGroupConfiguration.PostProcessingRedirectMailboxUserID);
					if(redirectDestination != null && redirectDestination.UniqueID != this.Owner.UniqueID)
					{
						if(this.CopyMessage(redirectDestination, markMessageAsRead))
						{
							return this.DeleteMessage();
						}
						else
						{
							return this.BlockMessage(markMessageAsRead);
						}
					}
					else
					{
						return this.BlockMessage(markMessageAsRead);
					}
				}
				else
				{
					return this.BlockMessage(markMessageAsRead);
				}				
			}
			return true;
		}

		/// <summary>
		/// Moves the item into the owner's spam folder under a new GUID name and points
		/// _permanentUri at it. When the move fails with the missing-folder COM code, the folder is
		/// created and the move tried once more. methodPosition records the last step reached for
		/// the published error; any failure returns false.
		/// </summary>
		public bool BlockMessage(bool markAsRead)
		{
			if(this._messageHasBeenDeleted == false)
			{
				int methodPosition = 0;

				ADODB.Record needle = null;
				try
				{
					bool retry = false;
					needle = ADOObjectPool.Current.GetRecordObject();
					needle.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					
					methodPosition = 10;
					if(markAsRead)
					{
						this.MarkAsRead(ref needle);
					}

					methodPosition = 20;
					string destinationPath = null;
					IUser owner = this.Owner;
					try
					{
						if(owner.UserType == USER_TYPE.PUBLIC_FOLDER)
						{
							destinationPath = ExchangePathHelper.FormatPublicFolderItemPath(owner, ExchangePathHelper.SPAMFOLDER_NAME+"/"+System.Guid.NewGuid().ToString("D")+".EML");
						}
						else
						{
							destinationPath = ExchangePathHelper.FormatItemPath(owner.MailboxUsername, owner.MailboxDomainName, ExchangePathHelper.SPAMFOLDER_NAME+"/"+System.Guid.NewGuid().ToString("D")+".EML");
						}
					
						needle.MoveRecord("", destinationPath, "", "", MoveRecordOptionsEnum.adMoveOverWrite, false);
						this._permanentUri = destinationPath;
						
						methodPosition = 30;
					}
					catch(COMException err)
					{
						methodPosition = 40;
						//Folder not Found
						if(-2146824561 == err.ErrorCode)
						{
							ADODB.Connection conn = this.StoreConnection;
							ExchangePathHelper.CreateSPAMfolder(ref conn, owner, (owner.UserType == USER_TYPE.PUBLIC_FOLDER));
							retry = true;
						}
						else
						{
							throw err;
						}
					}
					catch(Exception err)
					{
						throw err;
					}

					methodPosition = 50;
					if(retry)
					{
						methodPosition = 60;
						// The failed move may have left the record closed; it is reopened at the
						// unchanged permanent URI before the retry.
						if(needle.State == ObjectStateEnum.adStateClosed)
						{
							needle.Open(this.PermanentLocation, this.StoreConnection, ConnectModeEnum.adModeUnknown, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
						}
						needle.MoveRecord("", destinationPath, "", "", MoveRecordOptionsEnum.adMoveOverWrite, false);
						this._permanentUri = destinationPath;	
						methodPosition = 70;
					}

					ADOHelper.CloseRecord(ref needle, true);

					this._messageHasBeenBlocked = true;
					return true;
				}
				catch(COMException err)
				{
					ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, ExceptionManager.GenerateCollection(new string[] {"MethodPosition", "ComErrorCode"}, new string[] {methodPosition.ToString(), Convert.ToString(err.ErrorCode)}));
				}
				catch(Exception err)
				{
					ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, ExceptionManager.GenerateCollection(new string[] {"MethodPosition"}, new string[] {methodPosition.ToString()}));
				}
				finally
				{
					ADOHelper.CloseRecord(ref needle, true);
				}
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Moves the item back to the owner's inbox under a new GUID name. Returns true without
		/// acting when the message was deleted; on failure the error is published, false is
		/// returned and the URI and blocked flag keep their values.
		/// </summary>
		public bool UnblockMessage()
		{
			bool result = true;
			if(this._messageHasBeenDeleted == false)
			{
				int methodPosition = 0;

				ADODB.Record needle = null;
				try
				{
					needle = ADOObjectPool.Current.GetRecordObject();
					string destinationPath = EngineBase.Current.MailServer.GetInboxPath(this._owner)+"/"+System.Guid.NewGuid().ToString("D")+".EML";
					needle.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

					methodPosition = 10;
					needle.MoveRecord("", destinationPath, "", "", MoveRecordOptionsEnum.adMoveOverWrite, false);
					this._permanentUri = destinationPath;
					
					methodPosition = 30;

					ADOHelper.CloseRecord(ref needle, true);

					this._messageHasBeenBlocked = false;
				}
				catch(Exception err)
				{
					ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, ExceptionManager.GenerateCollection(new string[] {"MethodPosition"}, new string[] {methodPosition.ToString()}));
					result = false;
				}
				finally
				{
					ADOHelper.CloseRecord(ref needle, true);
				}
			}
			return result;
		}

		public IUser Owner
		{
			get
			{
				return this._owner;
			}
		}

		public IUserGroupConfiguration UserGroupConfiguration
		{
			get
			{
				return this._userGroupConfiguration;
			}
		}

		/// <summary>
		/// Splits on ';' and keeps empty entries, so "a;b;" gives three items, the last empty; null
		/// gives an empty array.
		/// </summary>
		public string[] BccEmail
		{
			get
			{
				return (this._bcc == null ? new string[] {} : this._bcc.Split(new char[] {';'}));
			}
		}		

		public string[] CcEmail
		{
			get
			{
				return (this._cc == null ? new string[] {} : this._cc.Split(new char[] {';'}));
			}
		}

		public string MessageBody
		{
			get
			{
				throw new NotImplementedException("Messagebody not implemented");
			}
		}

		public bool IsSpecifiedOriginalMessage
		{
			get
			{
				return true;
			}
		}

		public string[] Attachments
		{
			get
			{
				// Only the no-attachment case is answered; a message with attachments throws.
				if(this._hasAttachments == false)
				{
					return new string[]{};
				}
				throw new NotSupportedException("Attachements getter not supported");
			}
		}

		/// <summary>
		/// Writes the raw content to a new temp file under MessageWorkPath and registers it in the
		/// shared cache while holding the entry's lock, so other threads wait for the save. A
		/// failed save is logged, and the entry is taken out of the cache and let go again, so
		/// the content is loaded anew on the next read.
		/// </summary>
		private void GetOriginalMessage(ref ADODB.Record adoRecord)
		{
			int methodPosition = 1;
			if(this._msgInfo == null) // If we did not retrieve the message info from the cache
			{
				// MessageID generates an ID when none is set, so the cache is never keyed by null.
				this._messageID = this.MessageID;
				// Looked up again, as another instance may have cached this ID since Initialize
				// checked.
				this._msgInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref this._messageID);
				if(this._msgInfo == null)
				{			
					// Each save gets a fresh GUID-named .tmp file under MessageWorkPath.
					string tempFilename = _stringFormatterStatic.Format("{0}\\{1}.tmp", PellaLor.Enterprise.Configuration.MessageWorkPath, Guid.NewGuid().ToString("D"));

					this._msgInfo = new MessageInfo(tempFilename, this._messageID);
					lock(this._msgInfo.SyncRoot)
					{
						EngineBase.Current.MessageInfoCache.SetMessageInfo(ref this._messageID, ref this._msgInfo);

						ADODB.Stream adoStream = null;
						try
						{
							methodPosition = 2;
							adoStream = ADOObjectPool.Current.GetStreamObject();
							adoStream.Open(adoRecord, ConnectModeEnum.adModeRead, StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
							
							methodPosition = 3;
							this._msgInfo.SaveMessage(ref adoStream);							

							methodPosition = 4;
							ADOHelper.CloseStream(ref adoStream, true);
						}	
						catch(Exception err)
						{
							NameValueCollection metadata = new NameValueCollection();
							metadata.Add("MethodPosition", methodPosition.ToString());

							if(this._owner == null)
							{
								metadata.Add("Owner", "owner == null");
							}
							else
							{
								metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
							}
							metadata.Add("LoadFromUri", this._permanentUri);

							ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, metadata);

							EngineBase.Current.MessageInfoCache.RemoveMessageInfo(ref this._messageID);
							this._msgInfo.Dispose();
							this._msgInfo = null;
						}
						finally
						{
							ADOHelper.CloseStream(ref adoStream, true);							
						}
					}
				}
			}
		}

		public string OrginalMessage
		{
			get
			{
				if(this._msgInfo == null) // If we did not retrieve the message info from the cache
				{
					// Uses a connection of its own opened at the current permanent URI, not
					// StoreConnection; errors are published, not thrown.
					ADODB.Connection adoConnection = ADOObjectPool.Current.GetConnectionObject();
					ADODB.Record adoRecord = null;
					adoConnection.Provider = "ExOLEDB.DataSource";					

					int methodPosition = 0;
					try
					{
						adoConnection.Open(this._permanentUri, "", "", -1);

						adoRecord = ADOObjectPool.Current.GetRecordObject();
						adoRecord.Open(this._permanentUri, adoConnection, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

						this.GetOriginalMessage(ref adoRecord);
						ADOHelper.CloseRecord(ref adoRecord, true);						
					}
					catch(Exception exception)
					{
						NameValueCollection metadata = new NameValueCollection();
						metadata.Add("MethodPosition", methodPosition.ToString());
						if(this._owner == null)
						{
							metadata.Add("Owner", "owner == null");
						}
						else
						{
							metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
						}
						metadata.Add("LoadFromUri", this._permanentUri);

						ExceptionManager.Publish(exception, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, metadata);
					}
					finally
					{
						ADOHelper.CloseRecord(ref adoRecord, true);
						ADOHelper.CloseConnection(ref adoConnection, true);
					}
				}
				// If loading failed, _msgInfo can still be null here, and null is returned.
				return (this._msgInfo != null ? this._msgInfo.Message : null);
			}
			// Replaces the stored content with value as ASCII text; SetEOS at position 0 truncates
			// the old content first. Null is ignored and errors are published, not thrown. Only
			// the store is rewritten: _msgInfo, and so the getter's result, keeps its old value.
			set
			{
				if(value != null)
				{
					ADODB.Connection adoConnection = ADOObjectPool.Current.GetConnectionObject();
					adoConnection.Provider = "ExOLEDB.DataSource";	
					ADODB.Record adoRecord = null;
					ADODB.Stream adoStream = null;

					int methodPosition = 0;
					try
					{
						adoConnection.Open(this._permanentUri, "", "", -1);

						adoRecord = ADOObjectPool.Current.GetRecordObject();
						adoRecord.Open(this._permanentUri, adoConnection, ADODB.ConnectModeEnum.adModeWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

						adoStream = ADOObjectPool.Current.GetStreamObject();
						adoStream.Open(adoRecord, ADODB.ConnectModeEnum.adModeWrite, StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");

						adoStream.Position = 0;
						adoStream.SetEOS();
						adoStream.Charset = "ascii";
						adoStream.WriteText(value, StreamWriteEnum.adWriteChar);

						adoStream.Flush();
						ADOHelper.CloseStream(ref adoStream, true);

						ADOHelper.CloseRecord(ref adoRecord, true);
					}
					catch(Exception exception)
					{
						NameValueCollection metadata = new NameValueCollection();
						metadata.Add("MethodPosition", methodPosition.ToString());
						if(this._owner == null)
						{
							metadata.Add("Owner", "owner == null");
						}
						else
						{
							metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
						}
						metadata.Add("LoadFromUri", this._permanentUri);

						ExceptionManager.Publish(exception, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, metadata);
					}
					finally
					{
						ADOHelper.CloseStream(ref adoStream, true);
						ADOHelper.CloseRecord(ref adoRecord, true);
						ADOHelper.CloseConnection(ref adoConnection, true);
					}
				}
			}
		}

		public string BodyPlainText
		{
			get
			{				
				// Loads the text body through CDO on the first read; after a failure the sentinel
				// is kept and returned, and loading is tried again on the next read.
				if(this.mvarBodyPlainText == ";;")
				{
					CDO.Message iMsg = null;
					ADODB.Record adoRecord = null;
				
					try
					{
						iMsg = new CDO.MessageClass();

						adoRecord = ADOObjectPool.Current.GetRecordObject();
						adoRecord.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
						iMsg.DataSource.OpenObject(adoRecord, "_Record");

						this.mvarBodyPlainText = iMsg.TextBody;

						Marshal.ReleaseComObject(iMsg);
						iMsg = null;
					
						ADOHelper.CloseRecord(ref adoRecord, true);
					}
					catch(Exception err)
					{
						ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE);
					}
					finally
					{
						if(iMsg != null)
						{
							Marshal.ReleaseComObject(iMsg);
							iMsg = null;
						}
						ADOHelper.CloseRecord(ref adoRecord, true);						
					}
				}
				return this.mvarBodyPlainText;
			}
			set
			{
				if(value != null)
				{
					// Opens the item through CDO, drops every body part, sets the text body and
					// saves, then caches the value. Null is ignored; on failure the cached body is
					// unchanged.
					CDO.IMessage iMsg = new CDO.MessageClass();

					try
					{
						iMsg.DataSource.Open(this._permanentUri, this.StoreConnection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
						iMsg.BodyPart.BodyParts.DeleteAll();
						
						iMsg.TextBody = value;
						iMsg.DataSource.Save();

						this.mvarBodyPlainText = value;
					}
					catch(Exception err)
					{
						NameValueCollection metadata = new NameValueCollection();
						if(this._owner == null)
						{
							metadata.Add("Owner", "owner == null");
						}
						else
						{
							metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
						}
						metadata.Add("LoadFromUri", this._permanentUri);

						ExceptionManager.Publish(err, EXCEPTION_LOG_LEVEL.SYSTEM_FAILURE, metadata);
					}
					finally
					{
						Marshal.ReleaseComObject(iMsg);
						iMsg = null;
					}
				}
			}
		}

		public string[] Headers
		{
			get
			{
				throw new NotImplementedException("Headers property not implmented.");
			}
		}

		public string[] ToEmail
		{
			get
			{
				return this._to.Split(new char[] {';'});
			}
		}

		public string SenderEmail
		{
			get
			{
				return this._from;
			}
		}

		public System.Collections.Specialized.StringCollection SenderEmailCollection
		{
			get
			{
				return this._fromCollection;
			}
		}

		public string MessageID
		{
			get
			{
				// Generates and keeps an ID when _messageID is null.
				if(this._messageID == null)
				{
					this._messageID = ExchangeMailMessageEx.CreateMessageID();
				}
				return this._messageID;
			}
		}

		public int RescanCount
		{
			get
			{
				return this._rescanCount;
			}
			set
			{
				// Marks the count as changed; WriteHeaders stores it only then.
				this._rescanCount = value;
				this._rescanCountUpdated = true;
			}
		}

		/// <summary>
		/// Method
		/// 
		/// Queues a header for the message, without writing it as a separate message property
		/// </summary>
		/// <param name="headerName">The name of the header</param>
		/// <param name="headerValue">The value of the header</param>		
		public void SetHeader(string headerName, string headerValue)
		{
			this.SetHeader(headerName, headerValue, false);
		}

		/// <summary>
		/// writeEmlHeader also makes WriteHeaders store the value as a named string property of the
		/// item.
		/// </summary>
		public void SetHeader(string headerName, string headerValue, bool writeEmlHeader)
		{
			this._headers.Add(new Header(headerName, headerValue, writeEmlHeader));
		}

		public void SetHeaders(IHeader[] headers)
		{
			// Appends the headers in array order after any already queued.
			this._headers.AddRange(headers);
		}

		/// <summary>
		/// Writes queued headers into the header blob and, when changed, the rescan count. Returns
		/// at once when nothing is queued, the message is deleted, the group's action includes
		/// DELETE_MESSAGE or the mail server disables header writing, so a changed rescan count is
		/// written only together with a header. The queue is cleared in finally, so a failed write
		/// drops the headers; errors are published, not thrown.
		/// </summary>
		public void WriteHeaders()
		{
			if(this._headers.Count == 0 || this._messageHasBeenDeleted || (this._userGroupConfiguration.PostProcessingAction & POST_PROCESSING_ACTION.DELETE_MESSAGE) == POST_PROCESSING_ACTION.DELETE_MESSAGE || !EngineBase.Current.MailServer.MailMessageWriteHeaders)
			{
				return;
			}

			short step = 0;
			ADODB.Record adoRecordDestination = ADOObjectPool.Current.GetRecordObject();
			try
			{
				step = 1;
				ADODB.Field field = null;
				string currentHeaders = null;

				adoRecordDestination.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
				step = 2;
				StringBuilder headers = new StringBuilder(256);
				try
				{
					field = adoRecordDestination.Fields["http://schemas.microsoft.com/mapi/proptag/x007d001f"];
					currentHeaders = (field != null ? Convert.ToString(field.Value) : null);
				}
				catch
				{
				}
				foreach(IHeader header in this._headers)
				{
					// A header is skipped when its key occurs anywhere in the current blob as a
					// substring, so a key already present is not added again.
					if(currentHeaders == null || currentHeaders.IndexOf(header.Key) == -1)
					{
						headers.Append(_stringFormatterStatic.Format("{0}{1}: {2}", (headers.Length==0)?"":"\r\n", header.Key, header.Value));
						if(header.WriteEml)
						{
							adoRecordDestination.Fields["http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/"+header.Key].Value = header.Value;
						}
					}
				}
				// The blob is changed only when the record has that field; otherwise only the
				// named properties above are set.
				if(field != null && headers.Length != 0)
				{
					if(currentHeaders == null)
					{
						field.Value = headers.ToString();
					}
					else
					{
						// Copies lines into firstPart up to the blank line that ends the existing
						// header block and puts the new headers there; "\r\n" or "\n\r" counts as
						// one break. Example: "A: 1\r\nB: 2\r\n\r\nbody" becomes "A: 1\r\nB:
						// 2\r\n" + new headers + "\r\n\r\n" + "body".
						StringBuilder firstPart = new StringBuilder(1024);
						StringBuilder tempLine = new StringBuilder(128);

						int position = 0;
						int size = currentHeaders.Length;

						bool doBreak = true;
						bool lastEmpty = false;
						while(doBreak && position != size)
						{
							if(currentHeaders[position] == '\r' || currentHeaders[position] == '\n')
							{
								position++;
								if(position != size)
								{
									if((currentHeaders[position] == '\r' && currentHeaders[position-1] != '\r') || (currentHeaders[position] == '\n' && currentHeaders[position-1] != '\n'))
									{
										position++;
									}									
								}

								if(lastEmpty)
								{
									doBreak = false;
								}
								else
								{
									firstPart.Append(tempLine.ToString());
									firstPart.Append("\r\n");
									tempLine.Length = 0;
									lastEmpty = true;
								}
							}
							else
							{
								tempLine.Append(currentHeaders[position]);
								lastEmpty = false;
								position++;
							}
						}
						field.Value = firstPart.ToString()+headers.ToString()+"\r\n\r\n"+currentHeaders.Substring(position);
					}
				}

				step = 3;
				if(this._rescanCountUpdated)
				{
					// When the record lacks the field, it is appended as a 4-byte nullable integer
					// holding the count.
					if((field = adoRecordDestination.Fields[FIELD_RESCAN_COUNT]) == null)
					{
						adoRecordDestination.Fields.Append(ExchangeMailMessageEx.FIELD_RESCAN_COUNT, ADODB.DataTypeEnum.adInteger, 4, ADODB.FieldAttributeEnum.adFldUpdatable | ADODB.FieldAttributeEnum.adFldMayBeNull, this._rescanCount);
					}
					else
					{
						field.Value = this._rescanCount;
					}
				}

				step = 4;
				adoRecordDestination.Fields.Update();

				step = 5;				
			}
			catch(Exception err)
			{
				NameValueCollection metadata = new NameValueCollection();
				metadata.Add("MethodPosition", step.ToString());
				if(this._owner == null)
				{
					metadata.Add("Owner", "owner == null");
				}
				else
				{
					metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
				}
				metadata.Add("LoadFromUri", this._permanentUri);
				// INFORMATION ONLY
				metadata.Add("MessageID", this._messageID);
				
				ExceptionManager.Publish(err, metadata);
			}
			finally
			{
				ADOHelper.CloseRecord(ref adoRecordDestination, true);
				this._headers.Clear();
			}
		}

		/// <summary>
		/// Reads the numbered query item properties up to the stored count, deleting each item and
		/// resetting the count to "0", so each list is handed out once; e.g. a count of 2 reads
		/// item0 and item1. The result is kept for later reads; when the count is 0 nothing is
		/// kept, an empty array is returned and the store is read again next time.
		/// </summary>
		public string[] ClientMessages
		{
			get
			{									
				int methodPosition = 0;
				if(this._clientMessages == null)
				{
					ADODB.Connection adoConnection = ADOObjectPool.Current.GetConnectionObject();
					adoConnection.Provider = "ExOLEDB.DataSource";
					ADODB.Record adoRecord = null;

					try
					{
						adoConnection.Open(this._permanentUri, "", "", -1);
						methodPosition = 1;

						methodPosition = 2;
						adoRecord = ADOObjectPool.Current.GetRecordObject();
						adoRecord.Open(this._permanentUri, adoConnection, ADODB.ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					
						methodPosition = 3;
						int count = 0;
						if(adoRecord.Fields["http://www.pellalor.com/enterprise/query/count"] != null && adoRecord.Fields["http://www.pellalor.com/enterprise/query/count"].Value != null)
						{
							count = Convert.ToInt32(adoRecord.Fields["http://www.pellalor.com/enterprise/query/count"].Value);
						}

						if(count == 0)
						{
							// Thrown only to leave the try; the catch recognizes it by its message
							// and does not publish it.
							throw new Exception("no new messages");
						}

						methodPosition = 4;
						ArrayList messages = new ArrayList();
						for(int index=0; index<count; index++)
						{
							if(adoRecord.Fields["http://www.pellalor.com/enterprise/query/item"+index.ToString()] != null && adoRecord.Fields["http://www.pellalor.com/enterprise/query/item"+index.ToString()].Value != null)
							{
								messages.Add(adoRecord.Fields["http://www.pellalor.com/enterprise/query/item"+index.ToString()].Value.ToString());
							}
							adoRecord.Fields.Delete("http://www.pellalor.com/enterprise/query/item"+index.ToString());
						}

						methodPosition = 5;
						adoRecord.Fields["http://www.pellalor.com/enterprise/query/count"].Value = "0";
						adoRecord.Fields.Update();

						methodPosition = 6;
						methodPosition = 7;
						ADOHelper.CloseRecord(ref adoRecord, true);						
						this._clientMessages = messages.ToArray(typeof(string)) as string[];
					}
					catch(Exception exception)
					{
						if(exception.Message != "no new messages")
						{
							NameValueCollection metadata = new NameValueCollection();
							metadata.Add("MethodPosition", methodPosition.ToString());
							if(this.Owner == null)
							{
								metadata.Add("Owner", "owner == null");
							}
							else
							{
								metadata.Add("Owner", this.Owner.MailboxUsername+"::"+this.Owner.Username);
							}
							metadata.Add("LoadFromUri", this._permanentUri);

							ExceptionManager.Publish(exception, EXCEPTION_LOG_LEVEL.SYSTEM_IS_UNSTABLE, metadata);
						}
					}
					finally
					{
						ADOHelper.CloseRecord(ref adoRecord, true);
						ADOHelper.CloseConnection(ref adoConnection, true);
					}
				}
				if(this._clientMessages == null)
				{
					return new string[] {};
				}
				else
				{
					return this._clientMessages;
				}
			}
		}
		#endregion Methods

		#region IDisposable
		/// <summary>
		/// Releases the connection and cached content on every call, but changes the counters only
		/// on the first, so the constructors' increment is balanced once.
		/// </summary>
		public void Dispose()
		{
			ADOHelper.CloseConnection(ref this.StoreConnection, true);

			if(this._msgInfo != null)
			{
				this._msgInfo.Dispose();
				this._msgInfo = null;
			}
			this._owner = null;
			this._headers = null;

			GC.SuppressFinalize(this);
			if(this._disposed == false)
			{
				PerformanceCounter.IncrementTotalProcessed(this._tickTotalStart);
				PerformanceCounter.DecrementTotalCurrentlyProcessing();

				this._disposed = true;
			}
		}
		#endregion IDisposable

		public string Subject
		{
			get
			{
				return this._subject;
			}
			// Sets the field first, then writes the subject to the stored item at once; a failed
			// write is published, and the getter still returns the new value.
			set
			{				
				short step = 0;
				this._subject = value;
				ADODB.Record adoRecordDestination = ADOObjectPool.Current.GetRecordObject();
				try
				{
					step = 1;
					adoRecordDestination.Open(this._permanentUri, this.StoreConnection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					step = 2;
					adoRecordDestination.Fields["urn:schemas:httpmail:subject"].Value = this._subject;
					step = 3;
					adoRecordDestination.Fields.Update();
					step = 4;
				}
				catch(Exception err)
				{
					NameValueCollection metadata = new NameValueCollection();
					metadata.Add("MethodPosition", step.ToString());
					if(this._owner == null)
					{
						metadata.Add("Owner", "owner == null");
					}
					else
					{
						metadata.Add("Owner", this._owner.MailboxUsername+"::"+this._owner.Username);
					}
					metadata.Add("LoadFromUri", this._permanentUri);
				
					ExceptionManager.Publish(err, metadata);
				}
				finally
				{
					ADOHelper.CloseRecord(ref adoRecordDestination, true);
				}
			}
		}

		public string BlockedByFilterGUID
		{
			get
			{
				return this._blockedByFilter;
			}
			set
			{
				this._blockedByFilter = value;
			}
		}

		public string BlockedByFilterName
		{
			get
			{
				return this._blockedByFilterName;
			}
			set
			{
				this._blockedByFilterName = value;
			}
		}

		public IMessageInfo MessageInfo
		{
			get
			{
				// Reading OrginalMessage fills _msgInfo when missing; null means loading failed.
				if(this._msgInfo == null)
				{
					string message = this.OrginalMessage;
				}
				return this._msgInfo;
			}
		}

		/// <summary>
		/// Builds an angle-bracketed ID around a new GUID; used when the store holds no ID.
		/// </summary>
		private static string CreateMessageID()
		{
			return "<SEM-"+System.Guid.NewGuid().ToString("D")+"@PELLALOR.COM>";
		}

		#region IMailMessage Members

		public string MailType
		{
			get
			{
				return "ExchangeMailMessageEx";
			}
		}
		#endregion		

		/// <summary>
		/// One formatter shared by every instance for query, path and header strings.
		/// </summary>
		private static StringFormatter _stringFormatterStatic = new StringFormatter();
	}
}
