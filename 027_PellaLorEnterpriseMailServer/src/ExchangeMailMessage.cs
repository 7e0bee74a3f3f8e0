/*
 * Wraps a message stored in an Exchange store, reached through ADO with the ExOLEDB provider, as
 * an IMailMessage. Initialize opens the item at a URI on StoreConnection, checks its message ID
 * against the one expected, and reads sender, recipient, subject, processing and rescan fields
 * into protected fields, deciding _isInternalEmail from a stored header property. When the item is
 * not marked as processed or no cached IMessageInfo exists, GetOriginalMessage saves the raw
 * stream to a temporary file shared through the engine's MessageInfoCache. SearchForMessage looks
 * up a message ID among recent items of the folders that GetFolders lists and caches per URI. The
 * remaining members copy, delete or rewrite the stored item, and collect headers in _headers for
 * the subclass's WriteHeaders.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Web.Mail;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.Tools.COM.ADO;
using PellaLor.Enterprise.UserDirectory;
using ADODB;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Subclasses supply WriteHeaders. Each instance owns one pooled StoreConnection, which Dispose
	/// closes.
	/// </summary>
	abstract public class ExchangeMailMessage : IMailMessage, IDisposable
	{
		/// <summary>
		/// Property read in Initialize to seed RescanCount; a missing property or a missing value
		/// leaves the count at 0.
		/// </summary>
		protected const string FIELD_RESCAN_COUNT = "http://www.pellalor.com/enterprise/rescan/count";
		/// <summary>
		/// Property read in Initialize to decide _isInternalEmail: an empty value counts as
		/// internal, and a non-empty value is parsed as mail headers and checked further.
		/// </summary>
		protected const string FIELD_EXCHANGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/x007d001f";
		/// <summary>
		/// Prefix for named string properties; Initialize reads X-SEM-SMTP under this same prefix,
		/// written out in full.
		/// </summary>
		protected const string FIELD_EML_HEADER = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

		protected IUser _owner = null;
		protected IMessageInfo _msgInfo = null;
		protected string _messageID = null;
		protected ADODB.Connection StoreConnection = null;

		protected string _to;
		protected string _bcc;
		protected string _cc;
		protected bool _hasAttachments;
		protected string _smtpProcessed;
		/// <summary>
		/// Every sender address found, lower-cased, in the order fromemail, from, sender, reply-to.
		/// Duplicates are kept, so one address can appear up to four times.
		/// </summary>
		protected StringCollection _fromCollection = new StringCollection();
		protected string _from;
		protected string _subject;
		protected string _permanentUri;
		/// <summary>
		/// Set only by a successful DeleteMessage, which also clears _messageHasBeenBlocked.
		/// </summary>
		protected bool _messageHasBeenDeleted = false;
		protected bool _messageHasBeenBlocked = false;

		protected int _rescanCount = 0;
		/// <summary>
		/// Set whenever the RescanCount setter runs, even with an unchanged value.
		/// </summary>
		protected bool _rescanCountUpdated = false;

		/// <summary>
		/// IHeader entries from SetHeader and SetHeaders, kept in call order with no merging of
		/// equal names, for WriteHeaders to use.
		/// </summary>
		protected ArrayList _headers = new ArrayList();
	
		protected bool _isNDR = false;

		/// <summary>
		/// Starts as true; Initialize changes it only when the header property exists and has a
		/// value.
		/// </summary>
		protected bool _isInternalEmail = true;

        protected IUserGroupConfiguration _userGroupConfiguration = null;

		private ExchangeMailMessage() {}

		public ExchangeMailMessage(string loadFromUri, string messageID)
		{
			bool reload = MailboxSearchFolderCache.Current.SearchForMovedMessages;
		}
		
		/// <summary>
		/// Loads the item at loadFromUri read-only and fills the fields above. Any exception,
		/// including a message ID mismatch, is logged together with the connection state and ADO
		/// errors, then rethrown, so callers see the failure.
		/// </summary>
		private void Initialize(string loadFromUri, string messageID)
		{
			// The pooled connection is fetched once and reused by later opens on this instance,
			// including DeleteMessage, CopyMessage and SearchForMessage.
			if ( StoreConnection == null )
			{
				StoreConnection = ADOObjectPool.Current.GetConnectionObject();
				StoreConnection.Provider = "ExOleDB.DataSource";
			}

			ADODB.Record recordLoaded = null;
			try
			{
				StoreConnection.Open(loadFromUri, "", "", 0);

				recordLoaded = ADOObjectPool.Current.GetRecordObject();
				recordLoaded.Open(loadFromUri, StoreConnection, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");

				ADODB.Fields fields = recordLoaded.Fields;
				ADODB.Field field = null;
				object value = null;
				string temp;
				int fromPlaceLast=0;
				int fromPlaceFirst=0;

				// An item without a message-id gets a generated ID, so when messageID is given it
				// can never match and the check below throws.
				if ((field = fields["urn:schemas:mailheader:message-id"]) != null && (value = field.Value) != null)
				{
					_messageID = value.ToString();
				}
				else
				{
					_messageID = CreateMessageID();
				}

				// A null messageID skips the check. A given one must match exactly, case included.
				if (messageID != null && messageID != _messageID)
				{
					throw new Exception("MessageID not correct - search for message instead");
				}
						
				// loadFromUri is the fallback when the item has no permanent URL value.
				_permanentUri = loadFromUri;
				if ((field = fields["http://schemas.microsoft.com/exchange/permanenturl"]) != null && (value = field?.Value) != null)
				{
					_permanentUri = value.ToString().Replace("'","'");
				}

				// _from takes the first address found; later ones are only appended to
				// _fromCollection.
				_from = null;
				_fromCollection.Clear();
				if ((field = fields["urn:shemas:httpmail:fromemail"]) != null && (value = field?.Value) != null)
				{
					_from = value.ToString().ToLower();
					_fromCollection.Add(_from);
				}
				if ((field = fields["urn:schemas:mailheader:from"]) != null && (value = field?.Value) != null)
				{
					temp = value.ToString();
					// Takes the text between the last '<' and the last '>'. For "Ann <abc>" the
					// last '<' is at 4, so the start is 5; the '>' at 8 gives a length of 3 and
					// "abc". Without '<' the start is 0, and without '>' the text runs to the end.
					fromPlaceLast=temp.LastIndexOf(">");
					fromPlaceFirst=temp.LastIndexOf("<")+1;
					temp = temp.Substring(fromPlaceFirst,fromPlaceLast==-1?temp.Length-fromPlaceFirst:fromPlaceLast-fromPlaceFirst).ToLower();
					if (_from == null)
					{
						_from = temp;
					}
					_fromCollection.Add(temp);
				}

				if ((field = fields["urn:schemas:httpmail:sender"]) != null && (value = field?.Value) != null)
				{
					temp = value.ToString();
					fromPlaceLast=temp.LastIndexOf(">");
					fromPlaceFirst=temp.LastIndexOf("<")+1;
					temp = temp.Substring(fromPlaceFirst,fromPlaceLast==-1?temp.Length-fromPlaceFirst:fromPlaceLast-fromPlaceFirst).ToLower();
					if (_from == null)
					{
						_from = temp;
					}
					_fromCollection.Add(temp);
				}
				if ((field = fields["urn:schemas:httpmail:reply-to"]) != null && (value = field?.Value) != null)
				{
					temp = value.ToString();
					fromPlaceLast=temp.LastIndexOf(">");
					fromPlaceFirst=temp.LastIndexOf("<")+1;
					temp = temp.Substring(fromPlaceFirst,fromPlaceLast==-1?temp.Length-fromPlaceFirst:fromPlaceLast-fromPlaceFirst).ToLower();
					if (_from == null)
					{
						_from = temp;
					}
					_fromCollection.Add(temp);
				}

				// No sender at all queues a header marking the failure instead of throwing.
				if (_fromCollection.Count == 0)
				{
					SetHeader("X-SEM-FailureFrom", "Empty From");
				}

				// A missing value leaves _to, _bcc and _cc as they were, which is null on a fresh
				// instance.
				if ((value = fields["urn:schemas:httpmail:to"].Value) != null)
				{
					_to = value.ToString();
				}

				if ((value = fields["urn:schemas:httpmail:bcc"].Value) != null)
				{
					_bcc = value.ToString();
				}

				if ((value = fields["urn:schemas:httpmail:cc"].Value) != null)
				{
					_cc = value.ToString();
				}

				if ((value = fields["urn:schemas:httpmail:hasattachment"].Value) != null)
				{
					// A value that cannot convert to bool is ignored and _hasAttachments keeps its
					// earlier value, false by default.
					try
					{					
						_hasAttachments = Convert.ToBoolean(value);
					}
					catch { }
				}

				if ((value = fields["urn:schemas:httpmail:subject"].Value) != null)
				{
					_subject = value.ToString();
				}
				else
				{
					// With no subject, the last URI segment without ".EML" is used:
					// ".../Inbox/abc.EML" gives "abc". Replace is case-sensitive, so a lower-case
					// ".eml" stays in.
					_subject = loadFromUri.Substring(loadFromUri.LastIndexOf("/")+1).Replace(".EML","");
				}

				if ((value = fields["http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/X-SEM-SMTP"].Value) != null)
				{
					_smtpProcessed = value.ToString();
				}		
				else
				{
					// "0" marks an item not yet processed; together with a missing cache entry it
					// triggers GetOriginalMessage below.
					_smtpProcessed = "0";
				}

				if ((field = fields[FIELD_RESCAN_COUNT]) != null) 
				{
					if ( (value = field.Value) != null ) 
					{
						// A non-numeric value throws here and goes through the logging catch
						// block, which rethrows.
						_rescanCount = Convert.ToInt32(value);
					}
				}
				if ((field = fields[FIELD_EXCHANGE_HEADERS]) != null) 
				{
					if ( (value = field.Value) != null ) 
					{
						string exchangeHeaders = Convert.ToString(value);
						_isInternalEmail = exchangeHeaders.Length==0;
						if (!_isInternalEmail)
						{
							// Try to check the message additionally
							MailHeaderCollection headers = MailHeaderCollection.CreateHeaderCollection(exchangeHeaders);
							// When parsing yields null, a non-empty header property leaves the
							// message external.
							if (headers != null)
							{
								// On Exchange 2007 the message is internal only if some
								// X-MS-Exchange-Organization-SCL header has the exact value "-1".
								if (Configuration.ExchangeVersion == ExchangeServerVersion.Exchange2007)
								{
									foreach (MailHeader header in headers.GetMailHeaderByType("X-MS-Exchange-Organization-SCL"))
									{
										if (header.Value == "-1")
										{
											_isInternalEmail = true;
											break;
										}
									}
								}
								else
								{
									// On other versions the message is internal only if every
									// header name starts with "X-SEM"; one other header makes it
									// external.
									_isInternalEmail = true;
									foreach (MailHeader header in headers)
									{
										if (!header.Name.StartsWith("X-SEM"))
										{
											_isInternalEmail = false;
											break;
										}
									}
								}
							}
						}
					}
				}

				// _messageID is passed by ref, so the cache may replace it with the ID it holds.
				_msgInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref _messageID);
				if ( _smtpProcessed == "0" || _msgInfo == null )
				{
					GetOriginalMessage(ref recordLoaded);
				}

				ADOHelper.CloseRecord(ref recordLoaded,true);
			}
			catch (Exception e) 
			{
				// Log extras: connection state, the expected ID, and each ADO error as
				// "ADOE_<index>" with its parts joined by "::". An error that cannot be read is
				// skipped.
				NameValueCollection extras = new NameValueCollection();
				if (StoreConnection != null) 
				{
					extras.Add("Status", ((ADODB.ObjectStateEnum)StoreConnection.State).ToString());
					extras.Add("MessageID", messageID);
					if (StoreConnection.Errors != null) 
					{
						for(int i = 0, c = StoreConnection.Errors.Count; i != c; i++) 
						{
							try 
							{
								string o = StoreConnection.Errors[i].NativeError + "::" + StoreConnection.Errors[i].Number + "::" + StoreConnection.Errors[i].Source + "::" + StoreConnection.Errors[i].SQLState + "::" + StoreConnection.Errors[i].Description;
								extras.Add("ADOE_"+i, o); 
							} 
							catch {}
						}
					}
				}
				ExceptionManager.Publish(new OpenMailMessageException(loadFromUri, e), EXCEPTION_LOG_LEVEL.WARNING, extras);
				throw e;
			}
			finally 
			{
				ADOHelper.CloseRecord(ref recordLoaded,true);
			}
		}

		/// <summary>
		/// Returns the permanent URL of the first match for messageID in the folder list of uri, or
		/// null. On a hit, MoveToFirst is called with that folder's index. The search settings come
		/// from MailboxSearchFolderCache, and StoreConnection must already exist.
		/// </summary>
		private string SearchForMessage(string uri, string messageID) 
		{
			try 
			{
				int searchDepth = MailboxSearchFolderCache.Current.SearchDepth;
				int searchTimeSlot = MailboxSearchFolderCache.Current.SearchTimeSlot;
				StoreConnection.Open(uri, "", "", -1);
				MailboxSearchFolders searchFolders = GetFolders(uri);
				if ( searchFolders != null )
				{
					string[] folders = searchFolders.Folders;
					for(int i = 0, c = folders.Length; i != c; i++) 
					{						
						string ret = SearchForMessageInternal(folders[i], messageID, searchDepth, searchTimeSlot);
						if ( ret != null )
						{
							searchFolders.MoveToFirst(i);
							return ret;
						}
					}
				}
			}
			catch (Exception e) 
			{
				throw e;
			}
			return null;
		}

		/// <summary>
		/// Queries one folder for items created at or after UtcNow plus searchTimeSlot minutes,
		/// newest first, so a negative slot looks back: -30 at 12:40:25 UTC gives a cutoff of
		/// 12:10:00. Errors are logged and give null.
		/// </summary>
		private string SearchForMessageInternal(string uri, string messageID, int count, int searchTimeSlot) 
		{
			string ret = null;
			ADODB.Recordset searchRecordset = null;
			try 
			{
				string searchFolder = _stringFormatterStatic.Format("SELECT \"urn:schemas:mailheader:message-id\", \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:creationdate\">=CAST(\"{1}\" AS 'dateTime') ORDER BY \"DAV:creationdate\" DESC", uri, DateTime.UtcNow.AddMinutes(searchTimeSlot).ToString("yyyy-MM-ddTHH:mm:00Z"));
				searchRecordset = ADOObjectPool.Current.GetRecordSetObject();
				searchRecordset.Open(searchFolder, StoreConnection, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
				// The pre-decrement checks at most count-1 rows: with 3, rows one and two are
				// compared, then the loop ends. A count of 1 checks none, while 0 or less never
				// reaches zero and checks every row.
				while (!searchRecordset.EOF && (--count != 0)) 
				{
					if (searchRecordset.Fields["urn:schemas:mailheader:message-id"].Value.ToString() == messageID)
					{
						ret = searchRecordset.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString();
						break;
					}
					searchRecordset.MoveNext();
				}
				ADOHelper.CloseRecordSet(ref searchRecordset, true);
			}
			catch (Exception e)
			{
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ATTENTION);
			}
			finally 
			{
				ADOHelper.CloseRecordSet(ref searchRecordset, true);
			}
			return ret;
		}

		/// <summary>
		/// Returns the cached folder list for uri, or builds it from a deep traversal and caches
		/// it. On a query error it logs at DEBUG and returns null without caching, so the next call
		/// queries again.
		/// </summary>
		private MailboxSearchFolders GetFolders(string uri) 
		{
			MailboxSearchFolders returnFolders = MailboxSearchFolderCache.Current.GetSearchFolders(uri);
			if ( returnFolders == null )
			{
				ArrayList finFolders = new ArrayList();
				ADODB.Recordset searchRecordset = null;
				try 
				{
					string searchFolderCriteria = _stringFormatterStatic.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"DAV:objectcount\" FROM SCOPE ('DEEP TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=False AND \"DAV:isfolder\"=True", uri);
					searchRecordset = ADOObjectPool.Current.GetRecordSetObject();
					searchRecordset.Open(searchFolderCriteria, StoreConnection, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                    ADODB.Field field = null;
                    object value = null;
                    while (!searchRecordset.EOF) 
					{
                        // Keeps only mail folders, compared case-insensitively through ToLower,
                        // that have a positive object count when the list is built. A folder that
                        // is empty at that point stays out of the cached list.
                        if ((field = searchRecordset.Fields["DAV:contentclass"]) != null && (value = field?.Value) != null && (value.ToString().ToLower() == "urn:content-classes:mailfolder")) 
						{
							if( ( field = searchRecordset.Fields["DAV:objectcount"] ) != null && (value = field?.Value) != null && Convert.ToInt32(value) > 0 )
							{
								string displayName = searchRecordset.Fields["DAV:displayname"].Value.ToString();
								string folder = searchRecordset.Fields["http://schemas.microsoft.com/exchange/permanenturl"].Value.ToString();
								finFolders.Add(folder);
							}
						}
						searchRecordset.MoveNext();
					}
					returnFolders = new MailboxSearchFolders(finFolders);
					MailboxSearchFolderCache.Current.SetSearchFolders(uri, returnFolders);
					ADOHelper.CloseRecordSet(ref searchRecordset, true);
				}
				catch (Exception e) 
				{
					ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.DEBUG);
					return null;
				}
				finally 
				{
					ADOHelper.CloseRecordSet(ref searchRecordset, true);
				}
			}
			return returnFolders;
		}
		
		protected string PermanentLocation
		{
			get 
			{
				return _permanentUri;
			}
		}
		
		
		public bool IsInternalEmail
		{
			get
			{
				return _isInternalEmail;
			}
		}

		/// <summary>
		/// Returns true if NDR message else false
		/// </summary>		
		public bool IsNDR
		{
			get
			{
				return _isNDR;
			}
		}

		/// <summary>
		/// Saves the raw message stream to a new temporary file under MessageWorkPath and caches it
		/// by message ID. Nothing happens when the cache already has an entry. Save errors are
		/// logged and not rethrown; the entry is then taken out of the cache and let go again.
		/// </summary>
		protected void GetOriginalMessage(ref Record adoRecord)
		{
			// Step marker for the log: 1 before the cache work, 2 while fetching and opening the
			// stream, 3 while saving, 4 while closing.
			int methodPosition = 1;
			// An instance that already holds an IMessageInfo skips the cache and the file
			// entirely.
			if ( _msgInfo == null )
			{
				// The MessageID getter generates an ID when none is set, so the cache key is never
				// null.
				_messageID = MessageID;
				_msgInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref _messageID);
				if ( _msgInfo == null )
				{
					string path = _stringFormatterStatic.Format("{0}\\{1}.tmp", Configuration.MessageWorkPath, Guid.NewGuid().ToString("D"));
					_msgInfo = new MessageInfo(path, _messageID);
					// The entry is published to the cache before the file is written, while this
					// thread holds its SyncRoot. Code that locks the same SyncRoot waits until
					// saving ends.
					lock( _msgInfo.SyncRoot )
					{
						EngineBase.Current.MessageInfoCache.SetMessageInfo(ref _messageID, ref _msgInfo);
						ADODB.Stream stream = null;
						try 
						{
							methodPosition = 2;
							stream = ADOObjectPool.Current.GetStreamObject();
							stream.Open(adoRecord, ADODB.ConnectModeEnum.adModeRead, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
							methodPosition = 3;
							_msgInfo.SaveMessage(ref stream);
							methodPosition = 4;
							ADOHelper.CloseStream(ref stream,true);
						}
						catch (Exception e) 
						{
							NameValueCollection extras = new NameValueCollection();
							extras.Add("MethodPosition", methodPosition.ToString());
							if ( _owner == null )
							{
								extras.Add("Owner", "owner == null");
							}
							else
							{
								extras.Add("Owner", _owner.MailboxUsername + "::" + _owner.Username);
							}
							extras.Add("LoadFromUri", _permanentUri);
							ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ATTENTION, extras);
							EngineBase.Current.MessageInfoCache.RemoveMessageInfo(ref _messageID);
							// After a failed save, _msgInfo is null, so OrginalMessage returns
							// null unless a later call succeeds.
							_msgInfo.Dispose();
							_msgInfo = null;
						}
						finally
						{
							ADOHelper.CloseStream(ref stream,true);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Builds an angle-bracketed ID around a new GUID in "D" form. It is used when the item has
		/// no message-id or _messageID is unset.
		/// </summary>
		protected static string CreateMessageID()
		{
			return "<SEM-"+Guid.NewGuid().ToString("D")+"@MAILFILTER.EXAMPLE>";
		}

		/// <summary>
		/// Generates and keeps an ID on first read when none was loaded, so later reads return the
		/// same value.
		/// </summary>
		public string MessageID
		{
			get
			{
				if ( _messageID == null )
				{
					_messageID = CreateMessageID();
				}
				return _messageID;
			}
		}

		public IUser Owner 
		{
			get 
			{
				return null;
			}
		}

		public string[] BccEmail 
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Opens the item read-write on StoreConnection, which must already be open, and deletes
		/// it. Success sets the deleted flag and clears the blocked flag. A failure is logged,
		/// returns false and leaves both flags unchanged. Once deleted, later calls return true
		/// without touching the store.
		/// </summary>
		public bool DeleteMessage() 
		{
			if (!_messageHasBeenDeleted) 
			{
				ADODB.Record record = null;
				try 
				{
					record = ADOObjectPool.Current.GetRecordObject();
					record.Open(_permanentUri, this.StoreConnection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
					record.DeleteRecord(this.PermanentLocation, false);
					ADOHelper.CloseRecord(ref record,true);		
					_messageHasBeenDeleted = true;
					_messageHasBeenBlocked = false;
					return true;
				}
				catch (Exception exception) 
				{
					ExceptionManager.Publish(exception);
				}
				finally 
				{
					ADOHelper.CloseRecord(ref record,true);
				}
				return false;
			}			
			return true;
		}
		public bool IsDeleted 
		{
			get 
			{
				return _messageHasBeenDeleted;
			}
		}

		public bool IsBlocked
		{
			get
			{
				return _messageHasBeenBlocked;
			}
		}

		public StringCollection SenderEmailCollection 
		{
			get 
			{
				return null;
			}
		}

		public string BodyPlainText 
		{
			get 
			{
				return null;
			}
			set 
			{
				// Ignore
			}
		}

		public IMessageInfo MessageInfo 
		{
			get 
			{
				return null;
			}
		}

		public string[] ClientMessages 
		{
			get 
			{
				return null;
			}
		}
		public IUserGroupConfiguration UserGroupConfiguration
		{
			get 
			{
				return null;
			}
		}
		public string[] CcEmail 
		{
			get
			{
				return null;
			}
		}

		public string BlockedByFilterName
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public string MessageBody
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The setter changes only the in-memory count and the updated flag.
		/// </summary>
		public int RescanCount 
		{
			get 
			{
				return _rescanCount;
			}
			set
			{
				_rescanCount = value;
				_rescanCountUpdated = true;
			}
		}

		/// <summary>
		/// Subclasses decide how _headers reach the stored item.
		/// </summary>
		abstract public void WriteHeaders();

		//######################################################
		public string OrginalMessage 
		{
			get
			{
				// Without cached message info, the getter opens its own connection on
				// _permanentUri and runs GetOriginalMessage. Errors are logged, not thrown, and
				// the result is then null. The logged position is always 0.
				if ( _msgInfo == null )
				{
					ADODB.Connection cnn = ADOObjectPool.Current.GetConnectionObject();
					ADODB.Record record = null;
					cnn.Provider = "ExOLEDB.DataSource";
					int methodPostition = 0;
					try
					{
						cnn.Open(_permanentUri, "", "", -1);
						record = ADOObjectPool.Current.GetRecordObject();
						record.Open(_permanentUri, cnn, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
						GetOriginalMessage(ref record);
						ADOHelper.CloseRecord(ref record,true);
					}
					catch(Exception ex)
					{
						NameValueCollection extras = new NameValueCollection();
						extras.Add("MethodPosition", methodPostition.ToString());
						if ( _owner == null )
						{
							extras.Add("Owner", "owner == null");
						}
						else
						{
							extras.Add("Owner", _owner.MailboxUsername + "::" + _owner.Username);
						}
						extras.Add("LoadFromUri", _permanentUri);
						ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.ATTENTION, extras);
					}
					finally 
					{
						ADOHelper.CloseConnection(ref cnn, true);
					}
				}
				return _msgInfo != null ? _msgInfo.Message : null;
			}
			set
			{
				// A null value does nothing. Otherwise the item's whole content is replaced with
				// the string, written as ASCII text. Errors are logged, not thrown. _msgInfo is
				// left as it is, so a later get returns the text cached before, when there was
				// one.
				if (value != null)
				{
					ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
					connection.Provider = "ExOLEDB.DataSource";
					ADODB.Record record = null;
					ADODB.Stream stream = null;
					int methodPosition = 0;
					try
					{						
						connection.Open(_permanentUri, "", "", -1);
						//save original message
						record = ADOObjectPool.Current.GetRecordObject();
						record.Open(_permanentUri, connection, ADODB.ConnectModeEnum.adModeWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
						stream = ADOObjectPool.Current.GetStreamObject();
						stream.Open(record, ADODB.ConnectModeEnum.adModeWrite, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
						// Moving to 0 and calling SetEOS empties the stream, so no old bytes are
						// left past the new text.
						stream.Position = 0;
						stream.SetEOS();
						stream.Charset = "ascii";
						stream.WriteText(value, ADODB.StreamWriteEnum.adWriteChar);
						stream.Flush();
						ADOHelper.CloseStream(ref stream,true);
						ADOHelper.CloseRecord(ref record,true);
					}
					catch(Exception ex)
					{
						NameValueCollection extras = new NameValueCollection();
						extras.Add("MethodPosition", methodPosition.ToString());
						if ( _owner == null )
						{
							extras.Add("Owner", "owner == null");
						}
						else
						{
							extras.Add("Owner", _owner.MailboxUsername + "::" + _owner.Username);
						}
						extras.Add("LoadFromUri", _permanentUri);
						ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.ATTENTION, extras);
					}
					finally 
					{
						ADOHelper.CloseStream(ref stream,true);
						ADOHelper.CloseRecord(ref record,true);
						ADOHelper.CloseConnection(ref connection, true);
					}
				}
			}
		}
		
		public string Subject 
		{
			get 
			{
				return null;
			}
			set 
			{
			}
		}

		public string[] Headers 
		{
			get 
			{
				return null;
			}
		}
		public string[] ToEmail 
		{
			get 
			{
				return null;
			}
		}
		public string SenderEmail 
		{
			get 
			{
				return null;
			}
		}
		public string SMTPProcessed 
		{
			get 
			{
				return null;
			}
		}
		public bool IsSpecifiedOriginalMessage 
		{
			get 
			{
				return false;
			}
		}

		public string MailType 
		{
			get
			{
				return null;
			}
		}
		
		public string[] Attachments 
		{
			get 
			{
				return null;
			}
		}
		public long Size 
		{
			get 
			{
				return 0;
			}
		}
		public string BlockedByFilterGUID
		{
			get
			{
				return null;
			}
			set 
			{
			}
		}

		public void SetHeader(string headerName, string headerValue) 
		{
			SetHeader(headerName, headerValue, false);
		}

		/// <summary>
		/// Only appends: setting the same name twice gives two entries. writeEmlHeader is stored
		/// per header for WriteHeaders.
		/// </summary>
		public void SetHeader(string headerName, string headerValue, bool writeEmlHeader)
		{
			_headers.Add(new Header(headerName,  headerValue, writeEmlHeader));
		}

		/// <summary>
		/// Appends the array in order; a null array throws ArgumentNullException from AddRange.
		/// </summary>
		public void SetHeaders(IHeader[] headers) 
		{
			_headers.AddRange(headers);
		}

		/// <summary>
		/// Reads the source on StoreConnection as binary and writes it to a new "&lt;GUID&gt;.EML"
		/// item under destinationPath in a transaction on a separate connection. It then sets the
		/// message class and read flag and commits. Any failure is logged at DEBUG, rolled back,
		/// and returns false.
		/// </summary>
		public bool CopyMessage(string destinationPath, bool markAsRead) 
		{
			bool success = true;
			ADODB.Connection connection = ADOObjectPool.Current.GetConnectionObject();
			connection.Provider = "ExOLEDB.DataSource";
			ADODB.Record sourceRecord = null;
			ADODB.Record record = null;
			ADODB.Stream recordStream = null;
			ADODB.Stream stream = null;
			try 
			{
				sourceRecord = ADOObjectPool.Current.GetRecordObject();
				sourceRecord.Open(this._permanentUri, this.StoreConnection, ADODB.ConnectModeEnum.adModeRead, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
				recordStream = ADOObjectPool.Current.GetStreamObject();
				recordStream.Open(sourceRecord, ADODB.ConnectModeEnum.adModeRead, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
				recordStream.Position = 0;
				recordStream.Type = ADODB.StreamTypeEnum.adTypeBinary;
				connection.Open(destinationPath, "", "", -1);
				connection.BeginTrans();
				record = ADOObjectPool.Current.GetRecordObject();
				record.Open(destinationPath + "/" + Guid.NewGuid().ToString("D") + ".EML", connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adCreateNonCollection, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
				stream = ADOObjectPool.Current.GetStreamObject();
				stream.Open(record, ADODB.ConnectModeEnum.adModeWrite, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
				stream.Position = 0;
				stream.Type = ADODB.StreamTypeEnum.adTypeBinary;
				// Read(-1) reads the rest of the source stream, which was positioned at 0, so the
				// whole item is copied byte for byte.
				stream.Write(recordStream.Read(-1));
				ADOHelper.CloseStream(ref stream,true);

				//external mail discovering field
				object fieldoOldMessageVar = sourceRecord.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value;
				if (fieldoOldMessageVar != null)
				{
					record.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value = fieldoOldMessageVar;
				}

				record.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = "IPM.NOTE";
				record.Fields["urn:schemas:httpmail:read"].Value = markAsRead;
				// Field changes are saved before the record closes and the transaction commits.
				record.Fields.Update();
				ADOHelper.CloseRecord(ref record,true);
				ADOHelper.CloseStream(ref recordStream,true);
				ADOHelper.CloseRecord(ref sourceRecord,true);
				connection.CommitTrans();
				ADOHelper.CloseConnection(ref connection, true);
			}
			catch (Exception exception) 
			{
				ExceptionManager.Publish(exception, EXCEPTION_LOG_LEVEL.DEBUG);
				if (connection != null) 
				{
					try 
					{
						// Rollback errors are ignored, for instance when the failure came before
						// BeginTrans and no transaction is open.
						connection.RollbackTrans();
					}
					catch {}
				}
				success = false;
			}
			finally 
			{
				ADOHelper.CloseStream(ref recordStream,true);
				ADOHelper.CloseStream(ref stream,true);
				ADOHelper.CloseRecord(ref sourceRecord,true);
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}
			return success;
		}

		/// <summary>
		/// Creates the spam folder for destinationOwner, using the public folder path form for
		/// public folder users and the mailbox form otherwise. If creation returns an empty string,
		/// destinationPath stays null and is passed on as null.
		/// </summary>
		public bool CopyMessage(IUser destinationOwner, bool markAsRead) 
		{
			string destinationPath = null;
			if ( ExchangePathHelper.CreateSPAMfolder(destinationOwner, destinationOwner.UserType == USER_TYPE.PUBLIC_FOLDER) != "" )
			{
				if ( destinationOwner.UserType == USER_TYPE.PUBLIC_FOLDER  )
				{
					destinationPath = ExchangePathHelper.FormatPublicFolderItemPath(destinationOwner,ExchangePathHelper.SPAMFOLDER_NAME);
				}
				else
				{
					destinationPath = ExchangePathHelper.FormatItemPath(destinationOwner.MailboxUsername, destinationOwner.MailboxDomainName,ExchangePathHelper.SPAMFOLDER_NAME);
				}
			}
			return CopyMessage(destinationPath, markAsRead);
		}
		
		public bool BlockMessage() 
		{
			return false;
		}
		
		public bool UnblockMessage() 
		{
			return false;
		}
		
		//###################################################################################
		// IDisposable Interface
		
		public void Dispose() 
		{ 
			// Only StoreConnection is closed here; every other ADO object is closed in the finally
			// block of the method that opened it.
			ADOHelper.CloseConnection(ref StoreConnection, true);
		}

	//########################################################################################
	// Private variables and methods

		protected static StringFormatter _stringFormatterStatic = new StringFormatter();
	}
}
