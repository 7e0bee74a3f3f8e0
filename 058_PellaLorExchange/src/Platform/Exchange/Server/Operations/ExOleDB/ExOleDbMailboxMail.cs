using System;
using ADODB;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail.Mime.Mapi;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;
using System.Collections.Generic;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
	/// <summary>
	/// This class provides the simple setters and getters on mail item
	/// </summary>
	internal sealed class ExOleDbMailboxMail : IMailboxMail
	{
		private ADODB.Connection _connection;
		private ADODB.Record _record;
		private ADODB.Fields _fields;

		private string _fullpath;
		private bool _recordTakenFromPool;

		private string _subject;
		private string _sender;
		private string _mailFrom;
		private string _fromEmail;
		private string _entryID;
		private string _parentFolderPath;

		private readonly bool _createIfNotExists;
		private bool _propertiesInitialized;
		private TriState _readFlag = TriState.Undefined;
		private TriState _isInternalEmail = TriState.Undefined;

		/// <summary>
		/// Constructor
		/// It does not create an ADODB Record exclusively
		/// </summary>
		/// <param name="fullpath">URL to the record</param>
		/// <param name="createIfNotExists">If true then it creates new record with the specified URL if the given path was not found</param>
		internal ExOleDbMailboxMail(string fullpath, bool createIfNotExists)
		{
			_fullpath = fullpath;
			_createIfNotExists = createIfNotExists;
		}
		/// <summary>
		/// Constructor
		/// It creates an ADODB Record exclusively
		/// You pass the ADODB.Connection and ADODB.Record object by ref which is disposed when the method returns
		/// (ADO objects are borrowed from an object pool.
		/// So we have to make sure that it's not returned to the pool even though the referring variable goes out of scope)
		/// </summary>
		/// <param name="connection">connection object</param>
		/// <param name="record">record object</param>
		/// <param name="fullpath">URL to the ADODB.Record</param>
		/// <param name="adoTakenFromPool">Whether the record was taken from the object pool</param>
		internal ExOleDbMailboxMail(ref ADODB.Connection connection, ref ADODB.Record record,
			string fullpath, bool adoTakenFromPool)
		{
            _connection = connection;
            _record = record;
            _fields = record.Fields;
            //We need this FullPath to accomplish further exOLEDB operations
            _createIfNotExists = false;
            // The permanent URL stays valid after the item is moved or renamed, so it is preferred
            // over the path the caller passed; the passed path is only a fallback when the
            // property is empty.
            _fullpath = ADOHelper.GetString(_fields, ExOleDbMapiPropertyDefinitions.PropPermanentUrl);
            if (string.IsNullOrEmpty(_fullpath))
            {
                _fullpath = fullpath;
            }
            // Single quotes are escaped so the path can be embedded in a quoted SQL or URL literal
            // in later ExOLEDB queries; the escape is applied once here, so callers must not
            // escape again.
            _fullpath = _fullpath.Replace("'", @"\'");
            _recordTakenFromPool = adoTakenFromPool;
            // Nulling the caller's references hands ownership to this instance, so only this
            // object closes the connection and record and the caller cannot return them to the
            // pool while they are still in use.
            connection = null;
            record = null;
        }
        /// <summary>
        /// OLEDB full path to the record
        /// </summary>
        public string FullPath
        {
            get { return _fullpath; }
        }
        private void EnsureADODBRecord()
        {
            if (_record == null)
            {
                // Two attempts in total: the first failure waits 500 ms and retries, the second
                // failure is rethrown to the caller.
                int retry = 2;
                do
                {
                    try
                    {
                        _connection = ADOObjectPool.Current.GetConnectionObject();
                        _connection.Provider = "ExOLEDB.DataSource";
                        _connection.Open(_fullpath, string.Empty, string.Empty, -1);
                        _record = ADOObjectPool.Current.GetRecordObject();
                        if (!_createIfNotExists)
                        {
                            _record.Open(_fullpath, _connection, ConnectModeEnum.adModeReadWrite,
                                RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified, string.Empty, string.Empty);
                        }
                        else
                        {
                            _record.Open(_fullpath, _connection, ConnectModeEnum.adModeReadWrite,
                               RecordCreateOptionsEnum.adCreateNonCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified, string.Empty, string.Empty);
                        }
                        _fields = _record.Fields;
                        // From here on the record came from the pool, so ADODispose hands it back
                        // to the pool instead of just closing it.
                        _recordTakenFromPool = true;
                    }
                    catch (Exception)
                    {
                        // Both objects are closed before the next attempt so that a half-opened
                        // connection or record is not reused or left outside the pool.
                        ADOHelper.CloseRecord(ref _record, true);
                        ADOHelper.CloseConnection(ref _connection, true);
                        if (--retry == 0)
                        {
                            throw;
                        }
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    break;
                } while (retry != 0);
            }
        }
        /// <summary>
        /// ADODB.Fields object
        /// </summary>
        public ADODB.Fields Fields
        {
            get
            {
                EnsureADODBRecord();
                return _fields;
            }
        }
        /// <summary>
        /// Initialize those properties which are costly to retrieve
        /// </summary>
        private void InitializeProperties()
        {
            EnsureADODBRecord();
            if (!_propertiesInitialized)
            {
                _subject = ADOHelper.GetString(_fields, "urn:schemas:httpmail:subject");
                _entryID = ADOHelper.GetEntryID(_fields, ExOleDbMapiPropertyDefinitions.PropEntryID);
                _sender = ADOHelper.GetString(_fields, "urn:schemas:httpmail:sender");
                if (!string.IsNullOrEmpty(_sender))
                {
                    List<MailStrategy.MailboxData> sender = MailStrategy.ExtractMailboxListFromHeader(_sender);
                    // Only the first address of the parsed header is kept; an empty result list
                    // would throw here.
                    _sender = sender[0].EmailAddress;
                }
                // The read flag is cached as True or False; it stays Undefined only until the
                // first initialization.
                _readFlag = ADOHelper.GetBoolean(_fields, ExOleDbMapiPropertyDefinitions.PropMailReadFlag) ? PellaLor.Common.Datatypes.TriState.True : PellaLor.Common.Datatypes.TriState.False;
                _parentFolderPath = ADOHelper.GetString(_fields, ExOleDbMapiPropertyDefinitions.PropDAVParentName);
				_fromEmail = ADOHelper.GetString(_fields, ExOleDbMapiPropertyDefinitions.PropMailFromEmail);
				if (!string.IsNullOrEmpty(_fromEmail))
				{
					List<MailStrategy.MailboxData> fromEmail = MailStrategy.ExtractMailboxListFromHeader(_fromEmail);
					_fromEmail = fromEmail[0].EmailAddress;
				}
				_mailFrom = ADOHelper.GetString(_fields, ExOleDbMapiPropertyDefinitions.PropMailFrom);
				if (!string.IsNullOrEmpty(_mailFrom))
				{
					List<MailStrategy.MailboxData> from = MailStrategy.ExtractMailboxListFromHeader(_mailFrom);
					_mailFrom = from[0].EmailAddress;
				}
                // A message with no sender value counts as internal; an empty but non-null sender
                // counts as external.
                _isInternalEmail = _sender == null ? TriState.True : TriState.False;
                _propertiesInitialized = true;
            }
        }
        /// <summary>
        /// Whether email originated within the local exchange system
        /// </summary>
        public bool IsInternalEmail
        {
            get
            {
                // have to initialize properties to get the value
                if (_isInternalEmail == TriState.Undefined)
                {
                    InitializeProperties();
                }
                return _isInternalEmail == TriState.True;
            }
        }
        /// <summary>
        /// The ID parent folder
        /// </summary>
        public string ParentFolderID
        {
            get
            {
                if (_parentFolderPath == null)
                {
                    //have to initialize properties to get the value
                    InitializeProperties();
                }
                return _parentFolderPath;
            }
        }
        /// <summary>
        /// Bypass SCL Check
        /// </summary>
        /// <param name="junkEmailMoveStamp"></param>
        /// <param name="junkEmailMoveStampDefined"></param>
        public void SetBypassSCL(int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            try
            {
                EnsureADODBRecord();
                // Stamps the item with fixed no-spam and no-phishing confidence values so content
                // filtering treats it as clean; failures are only logged, so the caller cannot
                // tell whether the update happened.
                ADOHelper.SetInt32(_fields, ExOleDbMapiPropertyDefinitions.PropSpamConfidenceLevel, ExOleDbMapiPropertyDefinitions.NO_SPAM_SCL_VALUE);
                ADOHelper.SetInt32(_fields, ExOleDbMapiPropertyDefinitions.PropPhishingConfidenceLevel, ExOleDbMapiPropertyDefinitions.NO_PHISHING_PCL_VALUE);
                if (junkEmailMoveStampDefined)
                {
                    ADOHelper.SetInt32(_fields, ExOleDbMapiPropertyDefinitions.PropJunkEmailMoveStamp, junkEmailMoveStamp);
                }
                _fields.Update();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Normal);
				}
            }
        }
        /// <summary>
        /// Moves this mail item to certain folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="updateItemIdAfterMove"></param>
        public void MoveToFolder(IMailboxFolder folder, bool updateItemIdAfterMove)
        {
            ExOleDbMailboxFolder to = folder as ExOleDbMailboxFolder;
            // The current record is released first so the move runs on a freshly opened record;
            // the final ADODispose forces the next access to reopen the item at its new path.
            ADODispose();
            EnsureADODBRecord();

            string destfile = ExOleDbPathHelper.CreateEmlPath(to.FullPath);
            // adMoveOverWrite replaces any item that already exists at the generated destination
            // path.
            _record.MoveRecord(string.Empty, destfile, string.Empty, string.Empty,
                MoveRecordOptionsEnum.adMoveOverWrite, false);
            // The cached path and parent folder are updated by hand because the cached properties
            // are not reread until the record is reopened.
            _fullpath = destfile;
            _parentFolderPath = to.FullPath;
            ADODispose();
        }
        /// <summary>
        /// Copies this mail item to a folder in another mailbox
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public IMailboxMail MoveToOtherMailbox(IMailboxFolder folder)
        {
            ExOleDbMailboxFolder to = folder as ExOleDbMailboxFolder;
            EnsureADODBRecord();

            string destfile = ExOleDbPathHelper.CreateEmlPath(to.FullPath);
            ADODB.Connection connection = null;
            ADODB.Record destRecord = null;
            ADODB.Stream destStream = null;
            ADODB.Stream sourceStream = null;
            ADODB.Fields fields = null;
            try
            {
                sourceStream = ADOObjectPool.Current.GetStreamObject();
                sourceStream.Open(_record, ConnectModeEnum.adModeRead, StreamOpenOptionsEnum.adOpenStreamFromRecord, string.Empty, string.Empty);
                sourceStream.Position = 0;
                sourceStream.Type = StreamTypeEnum.adTypeBinary;

                connection = ADOObjectPool.Current.GetConnectionObject();
                connection.Provider = "ExOLEDB.DataSource";
                connection.Open(to.FullPath, string.Empty, string.Empty, -1);
                // The copy, the RTF body and the message class are written in one transaction, so
                // a failure part way rolls back the new item instead of leaving a partial one.
                connection.BeginTrans();
                destRecord = ADOObjectPool.Current.GetRecordObject();
                destRecord.Open(destfile, connection, ConnectModeEnum.adModeReadWrite,
                    RecordCreateOptionsEnum.adCreateNonCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified, string.Empty, string.Empty);
                destStream = ADOObjectPool.Current.GetStreamObject();
                destStream.Open(destRecord, ConnectModeEnum.adModeWrite, StreamOpenOptionsEnum.adOpenStreamFromRecord, string.Empty, string.Empty);
                destStream.Position = 0;
                destStream.Type = StreamTypeEnum.adTypeBinary;
                // Read(-1) reads the whole source stream, so the complete message is held in
                // memory during the copy.
                destStream.Write(sourceStream.Read(-1));
                ADOHelper.CloseStream(ref destStream, true);

                fields = destRecord.Fields;
                // The compressed RTF body is copied explicitly because only the MIME stream goes
                // through the stream copy.
                object val = ADOHelper.GetObject(_fields, ExOleDbMapiPropertyDefinitions.PropRtfCompressed);
                if (val != null)
                {
                    ADOHelper.SetObject(fields, ExOleDbMapiPropertyDefinitions.PropRtfCompressed, val);
                    val = null;
                }
                // The message class is set so the copied item is shown as an ordinary mail item.
                ADOHelper.SetString(fields, ExOleDbMapiPropertyDefinitions.PropOutlookMessageClass, "IPM.Note");
                fields.Update();

                connection.CommitTrans();
                // The new instance takes ownership of the connection and record; the locals are
                // cleared so the finally block does not close objects the returned mail now uses.
                IMailboxMail returnValue = new ExOleDbMailboxMail(ref connection, ref destRecord, destfile, true);
                destRecord = null;
                connection = null;
                return returnValue;
            }
            catch (Exception)
            {
                if (connection != null)
                {
                    connection.RollbackTrans();
                }
                throw;
            }
            finally
            {
				fields = null;
                ADOHelper.CloseStream(ref sourceStream, true);
                ADOHelper.CloseStream(ref destStream, true);
                ADOHelper.CloseRecord(ref destRecord, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
        }
        /// <summary>
        /// Set MimeContent
        /// </summary>
        /// <param name="mail"></param>
        public void SetMimeContent(IMail mail)
        {
            EnsureADODBRecord();
            ADOHelper.SaveByteArrayToADODBRecord(_record, mail);
        }
        /// <summary>
        /// Deletes the record
        /// </summary>
        public void Delete()
        {
            EnsureADODBRecord();
            // The record is deleted without being disposed; later property access still uses the
            // same record handle.
            _record.DeleteRecord(null, false);
        }
        /// <summary>
        /// Sender
        /// </summary>
        public string Sender
        {
            get
            {
                // have to initialize properties to get the value
                if (_sender == null)
                {
                    InitializeProperties();
                }
                return _sender;
            }
        }
        /// <summary>
        /// from email property
        /// </summary>
        public string FromEmail
        {
            get
            {
                if (_fromEmail == null)
                {
                    // have to initialize properties to get the value
                    InitializeProperties();
                }
                return _fromEmail;
            }
        }
        /// <summary>
        /// From
        /// </summary>
        public string From
        {
            get
            {
                if (_mailFrom == null)
                {
                    // have to initialize properties to get the value
                    InitializeProperties();
                }
                return _mailFrom;
            }
        }
        /// <summary>
        /// All sender types
        /// </summary>
        public string[] SenderAddresses
        {
            get
            {
                // have to initialize properties to get the value
                InitializeProperties();
                List<string> senderAddresses = new List<string>(3);
                if (_sender != null)
                {
                    senderAddresses.Add(_sender);
                }
                if (_fromEmail != null)
                {
                    senderAddresses.Add(_fromEmail);
                }
                if (_mailFrom != null)
                {
                    senderAddresses.Add(_mailFrom);
                }
                return senderAddresses.ToArray();
            }
        }
        /// <summary>
        /// Whether email item is read or not
        /// </summary>
        public bool IsRead
        {
            get
            {
                if (_readFlag == TriState.Undefined)
                {
                    // have to initialize properties to get the value
                    InitializeProperties();
                }
                return _readFlag == TriState.True;
            }
            set
            {
                try
                {
                    EnsureADODBRecord();
                    ADOHelper.SetBoolean(_fields, ExOleDbMapiPropertyDefinitions.PropMailReadFlag, value);
                    _fields.Update();
                }
                catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						ExceptionLog.Publish(ex, ExceptionLevelEnum.Normal);
					}
				}

                // The cached flag follows the requested value even when the store update failed
                // and was only logged.
                _readFlag = value ? TriState.True : TriState.False;
            }
        }
        /// <summary>
        /// Subject of the mail item
        /// </summary>
        public string Subject
        {
            get
            {
                if (_subject == null)
                {
                    // have to initialize properties to get the value
                    InitializeProperties();
                }
                return _subject;
            }
        }
        public ExchMail GetMimeContent()
        {
            EnsureADODBRecord();
            return ADOHelper.LoadMailFromADODBRecord(_record);
        }
        /// <summary>
        /// ID of the mail item
        /// </summary>
        public string ID
        {
            get
            {
                if (_entryID == null)
                {
                    // have to initialize properties to get the value
                    InitializeProperties();
                }
                return _entryID;
            }
        }
        /// <summary>
        /// Set MAPI headers on the item
        /// </summary>
        /// <typeparam name="THEADER"></typeparam>
        /// <param name="headers"></param>
        public void SetHeaders<THEADER>(IEnumerator<THEADER> headers)
            where THEADER : ISimpleMailHeader
        {
            try
            {
                EnsureADODBRecord();
                // All headers are written first and committed with a single Update; errors are
                // logged and not rethrown.
                ADOHelper.SetHeadersOnADODBRecord(_fields, headers);
                _fields.Update();
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Normal);
				}
            }
        }
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            ADODispose();
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Clean up ADO objects
        /// Returns them back to the object pools
        /// </summary>
        private void ADODispose()
        {
            //reset state
            _propertiesInitialized = false;
            _fields = null;
            if (_record != null)
            {
                // A record passed in from outside is only pooled when the caller said it came from
                // the pool.
                ADOHelper.CloseRecord(ref _record, _recordTakenFromPool);
            }
            if (_connection != null)
            {
                ADOHelper.CloseConnection(ref _connection, true);
            }
        }
    }
}
