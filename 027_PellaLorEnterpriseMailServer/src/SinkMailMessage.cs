namespace PellaLor.Enterprise.MailServer
{
	using System;
	using System.Data;
	using System.Collections;

	using System.Collections.Specialized;
	
	using PellaLor.Enterprise;
	using PellaLor.Enterprise.UserDirectory;

	using PellaLor.Enterprise.Diagnostics;
    using PellaLor.Enterprise.Tools.COM.ADO;
    using PellaLor.Enterprise.Tools.IO;

	using ADODB;
	using POST_PROCESS_ACTION = PellaLor.Enterprise.MailServer.POSTPROCESSING_ACTION;

    /// <summary>
    /// Implementation of the <see cref="ISinkMailMessage"/> interface.
    /// If changes are made to  this code, consider locating entire or parts
    /// of this code in the MailMessage class instead.
    /// </summary>
    /// <seealso cref="MailMessage"/>
	public class SinkMailMessage : ISinkMailMessage
	{
		private PellaLor.Enterprise.Web.IMail _mail = null;
        private bool _disposed = false;
        private IUser _owner = null;
        private StringCollection _fromCollection = new StringCollection();
		private IMessageInfo _msgInfo = null;


		private string _messageID = null;
		private string _from = null;
		private string _to = null;
		private string _bcc = null;
		private string _cc = null;
		
		private bool _hasAttachments = false;
		private string _subject = null;
		private string _smtpProcessed = null;

        private System.Collections.ArrayList _headers = new System.Collections.ArrayList();
		private string _blockedByFilter = null;
		private string _blockedByFilterName = null;
		
		protected bool _hasBeenBlocked = false;
		protected bool _hasBeenDeleted = false;
		protected bool _bodyChanged = false;

        private bool _moveToPellaLorFolder = false;
        private bool _markAsRead = false;

        private IUserGroupConfiguration _userGroupConfiguration = null;
        
		private bool _isNDR = false;
		/// <summary>
		/// Defaults to internal until the constructor sets the real value.
		/// </summary>
		private bool _isInternalEmail = true;

        #region constructors
        protected SinkMailMessage()
        {
        }
		/// <summary>
		/// Initializes a new instance of this class with the specified
		/// owner (<seealso cref="IUser"/>.
		/// </summary>
		/// <param name="owner">The owner of the sink email message.</param>
		/// <param name="messageID">The messageID of the message.</param>
		/// <param name="isInternalEmail">Specifies if the message is an internal message.
		/// A message is internal if the mailserver is accepting the message for another owner
		/// (A.E. if mailserver is accepting messages for the domain X and the server receives the message a@X or b@X).
		/// Internal message of this kind wil not be considered as a normal message, and will not require any
		/// licensing.</param>
		/// <exception cref="Exception">
		/// Thrown if the specified messageID is not found in the message info db.
		/// </exception>
        public SinkMailMessage(IUser owner, string messageID, bool isInternalEmail)
		{
			try
			{
				_isInternalEmail = isInternalEmail;
				
                _owner = owner;
                _userGroupConfiguration = PellaLor.Enterprise.UserGroupConfiguration.GetUserGroupConfiguration(_owner.UserGroupID);
				
				Initialize(messageID);
			}
			catch(Exception)
			{
				Dispose();
				throw new Exception("Could not find message ; messageID=" + messageID);
			}
		}
        #endregion constructors

		private void Initialize(string messageID)
		{
            _messageID = messageID;
			try
			{
				GetOriginalMessage();

				_mail = new Web.Mail.Mail();
				_msgInfo.CopyMessage(ref _mail);

                string keyValue = null;
                if (_mail.GetHeader("urn:schemas:mailheader:message-id", out keyValue)
                    && keyValue != null )
                {
                    _messageID = keyValue;
                }
                else
                {
                    _messageID = messageID != null ? messageID : CreateMessageID();
                }

				// A caller-supplied ID must match the message's own Message-ID header; when the
				// header is missing the supplied ID is kept. A mismatch fails construction; a null
				// ID skips the check.
				if (messageID != null
				    && messageID != _messageID )
				{
					throw new Exception("MessageID not correct - search for message instead");
				}

				_from = null;
                _fromCollection.Clear();
                // Sender addresses are gathered in this order: fromemail, from, sender, reply-to.
                // The first one found becomes SenderEmail, and all of them, duplicates included,
                // go into SenderEmailCollection.
                if (_mail.GetHeader("urn:shemas:httpmail:fromemail", out keyValue)
					&& keyValue != null)
				{
					_from = keyValue.ToLower();
                    _fromCollection.Add(_from);
				}
				
                if (_mail.GetHeader("urn:schemas:mailheader:from", out keyValue)
					&& keyValue != null)
				{
					string from = keyValue;
					int idx1 = from.LastIndexOf(">");
					int idx2 = from.LastIndexOf("<") + 1;
					from = from.Substring(idx2, idx1 == -1 ? from.Length - idx2 : idx1-idx2).ToLower();
					if (_from == null)
					{
						_from = from;
					}
                    _fromCollection.Add(from);
				}
				
                if (_mail.GetHeader("urn:schemas:httpmail:sender", out keyValue)
					&& keyValue != null)
				{
					string from = keyValue.ToString();
					int idx1 = from.LastIndexOf(">");
					int idx2 = from.LastIndexOf("<") + 1;
					from = from.Substring(idx2, idx1 == -1 ? from.Length - idx2 : idx1-idx2).ToLower();
					if (_from == null)
					{
						_from = from;
					}
                    _fromCollection.Add(from);
				}

                if (_mail.GetHeader("urn:schemas:httpmail:reply-to", out keyValue)
					&& keyValue != null)
				{
					string from = keyValue.ToString();
					int idx1 = from.LastIndexOf(">");
					int idx2 = from.LastIndexOf("<") + 1;
					from = from.Substring(idx2, idx1 == -1 ? from.Length - idx2 : idx1-idx2).ToLower();
					if (_from == null)
					{
						_from = from;
					}
                    _fromCollection.Add(from);
				}

                // A message with no sender address still loads, but carries a failure header in
                // its results.
                if (_fromCollection.Count == 0)
                {
                    SetHeader("urn:schemas:mailheader:SEMFailureFrom", "Empty From");
                }

                if (_mail.GetHeader("urn:schemas:httpmail:to", out keyValue)
					&& keyValue != null)
				{
					_to = keyValue;
				}
				
                if (_mail.GetHeader("urn:schemas:httpmail:bcc", out keyValue)
					&& keyValue != null)
				{
					_bcc = keyValue;
				}
				
                if (_mail.GetHeader("urn:schemas:httpmail:cc", out keyValue)
					&& keyValue != null)
				{
					_cc = keyValue;
				}
				
                if (_mail.GetHeader("urn:schemas:httpmail:hasattachment", out keyValue)
					&& keyValue != null)
				{
					try
					{
						// Convert.ToBoolean accepts only "true" or "false" in any case. Values
						// such as "1" throw and leave the flag false.
						_hasAttachments = Convert.ToBoolean(keyValue);
					}
					catch
					{}
				}
				
                if (_mail.GetHeader("urn:schemas:httpmail:subject", out keyValue)
					&& keyValue != null)
				{
					_subject = keyValue;
				}
				
				if (_mail.GetHeader("urn:schemas:mailheader:X-SEM-SMTP", out keyValue)
					&& keyValue != null)
				{
					_smtpProcessed = keyValue;
				}
				else
				{
					// A missing X-SEM-SMTP header is reported as "0".
					_smtpProcessed = "0";
				}
			}
			catch(Exception e)
			{
                ExceptionManager.Publish(new OpenMailMessageException(messageID, e), EXCEPTION_LOG_LEVEL.CRITICAL);
				throw e;
			}
		}
		
		private void GetOriginalMessage()
		{
			if (_msgInfo == null )
			{
				_msgInfo = EngineBase.Current.MessageInfoCache.GetMessageInfo(ref _messageID);
				if (_msgInfo == null)
				{
					throw new Exception("Could not find message");
				}
			}
		}

		private static string CreateMessageID()
		{
			// Produces a bracketed ID of the form "<SEM-{guid}@PELLALOR.COM>", used when the
			// message carries no Message-ID header.
			return "<SEM-" + Guid.NewGuid().ToString("D") +"@PELLALOR.COM>";
		}

		/// <summary>
		/// Maps a row and column onto the flat triple array: row 2, column 1 with three columns
		/// gives 2 * 3 + 1 = 7.
		/// </summary>
		private static int CalculateMDArrayIndex(int row, int column, int columncount)
		{
			return (row * columncount) + column;
		}
	
		#region Properties
		/// <summary>
		/// Gets whether or not the mail is an internal mail.
		/// A mail is internal if the mailserver is accepting
		/// the mail for another user.
		/// (A.E. if mailserver is accepting messages for the domain X and
		/// the server receives the message a@X or b@X).
		/// A message of this kind will not be considered as a
		/// normal message, and will not require any licensing,
		/// and the message will not be passed on to the engine
		/// for filtering
		/// </summary>
		public bool IsInternalEmail
		{
			get { return _isInternalEmail; }
		}

		/// <summary>
		/// Gets whether or not the mail is an NDR
		/// </summary>
		public bool IsNDR
		{
			get { return _isNDR; }
		}
		
		/// <summary>
		/// Gets the messageID for this email
		/// </summary>
		public string MessageID
		{
			get
			{
				// Generated on first read and kept afterwards, so repeated reads return the same
				// ID.
				if (_messageID == null)
				{
					_messageID = CreateMessageID();
				}
				return _messageID;
			}
		}

		/// <summary>
		/// Gets the MessageInfo object associated with this email
		/// </summary>
		public IMessageInfo MessageInfo
		{
			get
			{
				if (_msgInfo == null)
				{
					GetOriginalMessage();
				}
				return _msgInfo;
			}
		}
		
		/// <summary>Array of filenames of message attachments.</summary>
		public string[] Attachments
		{
			get 
			{ 
				if (!_hasAttachments) 
				{ 
					return new string[0]; 
				}
				else 
				{  
					throw new NotSupportedException("Attachements getter not supported"); }
			}
		}
	
		/// <summary>array of email addresses of message recipients</summary>
		public string[] ToEmail
		{
			get
			{ 
				if (this._to == null)
				{
					return new string[0];
				}
				// Entries keep their spacing: "a@x; b@y" gives "a@x" and " b@y".
				return this._to.Split(';');
			}
		}
	
		/// <summary>array of email addresses of message bcc recipients</summary>
		public string[] BccEmail
		{
			get
			{ 
				if (this._bcc == null)
				{
					return new string[0];
				}
				return this._bcc.Split(';');
			}
		}
	
		/// <summary>Array of email addresses of message cc recipients.</summary>
		public string[] CcEmail
		{
			get
			{ 
				if (this._cc == null)
				{
					return new string[0];
				}
				return this._cc.Split(';');
			}
		}

		public string BlockedByFilterGUID
		{
			get { return _blockedByFilter; }
			set { _blockedByFilter = value; }
		}

		public string BlockedByFilterName
		{
			get { return _blockedByFilterName; }
			set { _blockedByFilterName = value; }
		}

		/// <summary>message body or empty if the email has no body</summary>
		public string BodyPlainText
		{
			get { return ""; }
			set { }
		}

		/// <summary>array of client messages or empty if the email has no body</summary>
		public string[] ClientMessages
		{
			get { return new string[0]; }
			set { }
		}

        public string[] Headers 
        {
			get { throw new System.NotImplementedException("Headers property not implmented.");}
        }
		
		/// <summary>gets the owner account object</summary>
		public IUser Owner
		{
			get { return _owner; }
		}

        public IUserGroupConfiguration UserGroupConfiguration
        {
            get { return _userGroupConfiguration; }
        }

		public bool IsSpecifiedOriginalMessage
		{
			get { return true; }
		}

		public string MessageBody
		{
			get { throw new System.NotImplementedException("Messagebody not implemented"); }
		}

		/// <summary>
		/// Gets the original email as a string.
		/// NOTE. This method should be limit of use, use the other methods if possible.
		/// </summary>
		public string OrginalMessage
		{
			get 
			{
                if (_mail == null)
                {
                    return "";
                }
                else
                {
                    return _mail.RFC822;
                }
			}
			set
			{
				// A null value, or no loaded mail, is ignored. Otherwise the body is flagged as
				// changed, so GetProcessResults emits a "replace" row.
				if (_mail != null && value != null)
				{
                    _mail.RFC822 = value;
					_bodyChanged = true;
				}
			}
		}

		/// <summary>gets the email address of the sender</summary>
		public string SenderEmail
		{
			get { return _from; }
		}
		
		public StringCollection SenderEmailCollection
		{
            get { return _fromCollection; }
		}

		public long Size
		{
			get 
			{
                if (_msgInfo == null)
                {
                    _ = OrginalMessage;
                }

				if (_msgInfo != null)
				{
					return _msgInfo.MessageSize;
				}
                else
                {
                    // -1 means no message info is loaded.
                    return -1;
                }
			}
		}

		public string SMTPProcessed
		{
			get { return _smtpProcessed; }
		}

		/// <summary>gets or sets the email subject</summary>
		public string Subject
		{
			get { return _subject; }
			set 
			{
				// Null is ignored, leaving both the stored subject and the mail unchanged.
				if (value != null)
				{
					_subject = value;
					_mail.Subject = _subject;
				}
			}
		}
		
		public bool IsDeleted
		{
			get { return _hasBeenDeleted; }
		}
		
		public bool IsBlocked
		{
			get { return _hasBeenBlocked; }
		}

		public int RescanCount
		{
			get { throw new System.NotImplementedException("RescanCount not implemented"); }
			set { throw new System.NotImplementedException("RescanCount not implemented"); }
		}
		#endregion Properties


        /// <summary>
        /// Gets the filterprocessing results for this instance.
        /// </summary>
        /// <returns>Array holding the results.</returns>
		public string[] GetProcessResults()
		{
			// Returns null when the message is neither deleted nor blocked and has no collected
			// headers, so callers must handle a null result.
			string[] results = null;
			int idx, j;
			if (_hasBeenDeleted)
			{
				results = new string[3];
				results[CalculateMDArrayIndex(0,0,3)] = "processresult" ;
				results[CalculateMDArrayIndex(0,1,3)] = "delete" ;
                // The third column is null for public folder owners; otherwise it is a freshly
                // named .EML item path in the owner's mailbox.
                results[CalculateMDArrayIndex(0, 2, 3)] = _owner.UserType == USER_TYPE.PublicFolder ? null: ExchangePathHelper.FormatItemPath(_owner.MailboxUsername, _owner.MailboxDomainName, Guid.NewGuid().ToString("D") + ".EML");
			}
			else if (_hasBeenBlocked)
			{
                if (_bodyChanged)
                {
                    // The result is a flat array of triples (action, argument, argument) read
                    // three strings per row. Rows are counted here: with a changed body, two
                    // headers, move and mark-as-read the size is (3 + 2 + 1 + 1) * 3 = 21 strings.
                    results = new string[(3 + _headers.Count + (_moveToPellaLorFolder ? 1 : 0) + (_markAsRead ? 1 : 0)) * 3];
                }
                else if (EngineBase.Current.MailServer.MailMessageWriteHeaders)
                {
                    results = new string[(2 + _headers.Count + (_moveToPellaLorFolder ? 1 : 0) + (_markAsRead ? 1 : 0)) * 3];
                }
                else
                {
                    results = new string[(2 + (_moveToPellaLorFolder ? 1 : 0) + (_markAsRead ? 1 : 0)) * 3];
                }

                idx = 0;

                results[CalculateMDArrayIndex(idx, 0, 3)] = "processresult";
                results[CalculateMDArrayIndex(idx, 1, 3)] = "block";
                results[CalculateMDArrayIndex(idx, 2, 3)] = "";
                idx++;

                if (_bodyChanged)
                {
                    // The modified message is saved to a uniquely named temporary file under the
                    // work path, and that path is the argument of the "replace" row.
                    string entireFile = Configuration.MessageWorkPath + @"\" + Guid.NewGuid().ToString("D") + ".tmp";
                    Stream stream = null;
                    this._mail.GetStream(ref stream);
                    
                    long size = 0;
                    MessageFileStore.SaveMessage(ref stream, entireFile, out size, StreamTypeEnum.adTypeBinary, true);

                    results[CalculateMDArrayIndex(idx, 0, 3)] = "replace";
                    results[CalculateMDArrayIndex(idx, 1, 3)] = entireFile;
                    results[CalculateMDArrayIndex(idx, 2, 3)] = "";
                    idx++;
                }
                // Disabled mailboxes get no "subject" row.
                if (Owner.MailboxType != MAILBOX_TYPE.DISABLED_MAILBOX)
                {
                    results[CalculateMDArrayIndex(idx, 0, 3)] = "subject";
                    results[CalculateMDArrayIndex(idx, 1, 3)] = Subject;
                    results[CalculateMDArrayIndex(idx, 2, 3)] = ""; //we do not use this argument 
                    idx++;
                }

                if (EngineBase.Current.MailServer.MailMessageWriteHeaders)
                {
                    for (j = 0; j != _headers.Count; j++)
                    {
                        IHeader i = (IHeader)_headers[j];
                        results[CalculateMDArrayIndex(idx, 0, 3)] = "header";
                        results[CalculateMDArrayIndex(idx, 1, 3)] = i.Key;
                        results[CalculateMDArrayIndex(idx, 2, 3)] = i.Value;
                        idx++;
                    }
                }

                if (_markAsRead)
                {
                    results[CalculateMDArrayIndex(idx, 0, 3)] = "markasread";
                    results[CalculateMDArrayIndex(idx, 1, 3)] = "1";
                    results[CalculateMDArrayIndex(idx, 2, 3)] = ""; //we do not use this argument 
                    idx++;
                }

                if (_moveToPellaLorFolder)
                {
                    results[CalculateMDArrayIndex(idx, 0, 3)] = "move";
                    results[CalculateMDArrayIndex(idx, 1, 3)] = GetDestinationFolderPath() + @"/" + Guid.NewGuid().ToString("D") + ".EML";
                    // The third column of a "move" row is always "false" here.
                    results[CalculateMDArrayIndex(idx, 2, 3)] = "false";
                    idx++;
                }
			}
			else if(_headers.Count != 0)
			{
                if (EngineBase.Current.MailServer.MailMessageWriteHeaders)
                {
                    results = new string[(1 + _headers.Count) * 3];
                }
                else
                {
                    results = new string[3];
                }

                results[CalculateMDArrayIndex(0, 0, 3)] = "processresult";
				results[CalculateMDArrayIndex(0, 1, 3)] = "undefined" ;
				results[CalculateMDArrayIndex(0, 2, 3)] = null;

                if (EngineBase.Current.MailServer.MailMessageWriteHeaders)
                {
                    j = 1;
                    for (int i = 0; i != _headers.Count; i++)
                    {
                        IHeader h = (IHeader)_headers[i];
                        results[CalculateMDArrayIndex(j, 0, 3)] = "header";
                        results[CalculateMDArrayIndex(j, 1, 3)] = h.Key;
                        results[CalculateMDArrayIndex(j, 2, 3)] = h.Value;
                        j++;
                    }
                }
			}
			return results;
		}

		public bool DeleteMessage()
		{
			// Clearing the block flag makes GetProcessResults report "delete" rather than "block".
			_hasBeenDeleted = true;
			_hasBeenBlocked = false;
			return true;
		}

		public bool UnblockMessage()
		{
			return false;
		}


        private string GetDestinationFolderPath()
        {
            return GetDestinationFolderPath(_owner);
        }

        private string GetDestinationFolderPath(IUser destinationOwner)
        {
            // Reference equality tells the message's own owner apart from a redirect target.
            return GetDestinationFolderPath(destinationOwner, (object)destinationOwner == (object)_owner);
        }

        private string GetDestinationFolderPath(IUser destinationOwner, bool checkBackgroundPellaLorFolderThreadState)
        {
            string destinationPath = null;

            if( destinationOwner.UserType == USER_TYPE.PublicFolder )
            {
                destinationPath = ExchangePathHelper.FormatPublicFolderItemPath(destinationOwner, ExchangePathHelper.SPAMFOLDER_NAME);
            }
            else
            {
                destinationPath = ExchangePathHelper.FormatItemPath(destinationOwner.MailboxUsername, destinationOwner.MailboxDomainName, ExchangePathHelper.SPAMFOLDER_NAME);
            }

            // For the owner the path is returned without creating the spam folder.
            if( destinationOwner == _owner )
            {
                return destinationPath;
            }

            //only check, if the owner is located locally on the exchange server               
            if (destinationOwner.MailboxServerIsLocalServer != TriState.False && ExchangePathHelper.CreateSPAMfolder(destinationOwner, destinationOwner.UserType == USER_TYPE.PublicFolder) == "")
            {
                destinationPath = null;
            }

            return destinationPath;
        }

		public bool CopyMessage(IUser destinationOwner, bool markAsRead)
		{
			string destinationPath = GetDestinationFolderPath( destinationOwner );
			return CopyMessage( destinationPath, markAsRead );
		}
	
		public bool CopyMessage(string destinationPath, bool markAsRead)
		{
			// A null path means no usable destination; nothing is opened and the copy counts as
			// failed.
			if (destinationPath == null )
			{
				return false;
			}
			bool copied = true;

            Connection cnn = ADOObjectPool.Current.GetConnectionObject();
            cnn.Provider = "ExOLEDB.DataSource"; //we have to do it here, because once the destinationPath has been created
			//the provider will have been changed to file system db.
            Record recEml = null;
            Stream stmContent = null;
			try
			{
				cnn.Open(destinationPath, "", "", -1);

                // The new item and its field updates commit together. On any failure the
                // transaction is rolled back, a warning is logged and false is returned instead of
                // throwing.
                cnn.BeginTrans();

				recEml = ADOObjectPool.Current.GetRecordObject();
				recEml.Open( (destinationPath + "/" + Guid.NewGuid().ToString("D") + ".EML"), cnn, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adCreateNonCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "" );

				// Write RFC822 to the new item
				stmContent = ADOObjectPool.Current.GetStreamObject();
				stmContent.Open(recEml, ConnectModeEnum.adModeWrite, StreamOpenOptionsEnum.adOpenStreamFromRecord,"","");
                stmContent.Position = 0;
			    // The RFC 822 text is written as ASCII characters. When no mail is loaded, an
			    // empty item is written.
			    stmContent.Charset = "ascii";
				stmContent.WriteText(OrginalMessage, StreamWriteEnum.adWriteChar);
				stmContent.Flush();

                ADOHelper.CloseStream(ref stmContent, true);
			    
			    recEml.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = "IPM.NOTE";
			    // The read flag of the copy follows the group's mark-as-read setting.
			    recEml.Fields["urn:schemas:httpmail:read"].Value = markAsRead;
			    recEml.Fields.Update(); 

				cnn.CommitTrans();

                ADOHelper.CloseRecord(ref recEml, true);
                ADOHelper.CloseConnection(ref cnn, true);
			}
			catch(Exception e)
			{
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.WARNING);

				if (cnn != null)
				{
					try{cnn.RollbackTrans();}catch{}
				}

				copied = false;
			}
			finally
			{
                ADOHelper.CloseStream(ref stmContent, true);
                ADOHelper.CloseRecord(ref recEml, true);
                ADOHelper.CloseConnection(ref cnn, true);
			}

			return copied;
		}

		public bool BlockMessage()
		{
			// Once a message is deleted, blocking returns true and changes nothing, so delete
			// always wins over block.
			if( !_hasBeenDeleted )
			{
                bool delete = false;
                bool doReSend = false;
                bool doMove = false;
                bool doCopy = false;
                bool markAsRead = false;

				// The post-processing flags come from one of three settings chosen by mailbox
				// type; Outlook and mobile mailboxes have their own sets.
				if( _owner.MailboxType == MAILBOX_TYPE.OUTLOOK_MAILBOX)
				{
					delete = (_userGroupConfiguration.Pop3PostProcessingAction & POST_PROCESS_ACTION.DELETE) == POST_PROCESS_ACTION.DELETE;
					// The CLOSE_CONNECTION_DATA bit is what decides whether the blocked subject
					// gets a prefix.
					doReSend = (_userGroupConfiguration.Pop3PostProcessingAction & POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA) == POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA;
					doMove = (_userGroupConfiguration.Pop3PostProcessingAction & POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER) == POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER;
                    doCopy = (_userGroupConfiguration.Pop3PostProcessingAction & POST_PROCESS_ACTION.DISPATCH_TO_USER) == POST_PROCESS_ACTION.DISPATCH_TO_USER;
                    markAsRead = (_userGroupConfiguration.Pop3PostProcessingAction & POST_PROCESS_ACTION.MARK_AS_READ) == POST_PROCESS_ACTION.MARK_AS_READ;
				}
				else if( _owner.MailboxType == MAILBOX_TYPE.MOBILE_MAILBOX )
				{
					delete = (_userGroupConfiguration.MobilePostProcessingAction & POST_PROCESS_ACTION.DELETE) == POST_PROCESS_ACTION.DELETE;
					doReSend = (_userGroupConfiguration.MobilePostProcessingAction & POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA) == POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA;
					doMove = (_userGroupConfiguration.MobilePostProcessingAction & POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER) == POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER;
                    doCopy = (_userGroupConfiguration.MobilePostProcessingAction & POST_PROCESS_ACTION.DISPATCH_TO_USER) == POST_PROCESS_ACTION.DISPATCH_TO_USER;
                    markAsRead = (_userGroupConfiguration.MobilePostProcessingAction & POST_PROCESS_ACTION.MARK_AS_READ) == POST_PROCESS_ACTION.MARK_AS_READ;
				}
				else
				{
					delete = (_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.DELETE) == POST_PROCESS_ACTION.DELETE;
					doReSend = (_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA) == POST_PROCESS_ACTION.CLOSE_CONNECTION_DATA;
					doMove = (_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER) == POST_PROCESS_ACTION.MOVE_TO_PELLALOR_MAIL_FOLDER;
                    doCopy = (_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.DISPATCH_TO_USER) == POST_PROCESS_ACTION.DISPATCH_TO_USER;
                    markAsRead = (_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.MARK_AS_READ) == POST_PROCESS_ACTION.MARK_AS_READ;
                }

                // Precedence is delete, then copy, then move, then plain block, so a group with
                // several bits set gets only the first of these.
                if (delete)
                {
                    return DeleteMessage();
                }
                else if (doCopy)
                {
                    // A successful copy to the redirect mailbox deletes the original. If the user
                    // is unknown or the copy fails, the message is instead moved to the owner's
                    // spam folder.
                    IUser destinationOwner = EngineBase.Current.UserDirectory.GetUserFromUniqueID(_userGroupConfiguration.PostProcessingRedirectMailboxUserID);
                    if (destinationOwner != null
                        && CopyMessage(destinationOwner, markAsRead))
                    {
                        return DeleteMessage();
                    }
                    else
                    {
                        _moveToPellaLorFolder = true;
                        return BlockMessage(markAsRead, doReSend);
                    }
                }
                else if (doMove)
                {
                    _moveToPellaLorFolder = true;
                    return BlockMessage(markAsRead, doReSend);
                }
                else
                {
                    return BlockMessage(markAsRead, doReSend);
                }
            }
            return true;
		}

        private bool BlockMessage(bool markAsRead, bool doPrefix)
        {
            if (!_hasBeenDeleted)
            {
				_markAsRead = markAsRead;
				
				// Only Outlook and mobile mailboxes get the subject prefix; every other mailbox
				// type is just flagged as blocked.
				if( _owner.MailboxType == MAILBOX_TYPE.OUTLOOK_MAILBOX )
				{
					if( doPrefix )
					{
						// A null subject concatenates as empty, so the subject becomes the prefix
						// alone. The Subject setter also writes the value into the underlying
						// mail.
						Subject = _userGroupConfiguration.Pop3PostProcessingSinkBlockSubject + Subject;
					}
					_hasBeenBlocked = true;	
					return true;
				}
				else if( _owner.MailboxType == MAILBOX_TYPE.MOBILE_MAILBOX )
				{
					if( doPrefix )
					{
						Subject = _userGroupConfiguration.MobilePostProcessingSinkBlockSubject + Subject;
					}
					_hasBeenBlocked = true;	
					return true;
				}
				else
				{
					//same action for public folders and exchange 2003 mailboxes.
					_hasBeenBlocked = true;	
					return true;
				}
			}
            return true;
        }

        public void SetHeader(string headerName, string headerValue )
		{
			// Headers added this way appear only in the process results and are never written into
			// the message.
			SetHeader(headerName, headerValue, false);
		}

        public void SetHeader(string headerName, string headerValue, bool writeEmlHeader)
		{
            this._headers.Add(new Header(headerName, headerValue, writeEmlHeader));
		}
	 
		public void SetHeaders(IHeader[] headers)
		{
            _headers.AddRange(headers);
		}
	 
		public void WriteHeaders()
		{			
			// Headers are not written when there are none, when the message is deleted, when the
			// group's general post-processing action includes DELETE, or when the server has
			// header writing turned off.
			if (this._headers.Count == 0
				|| _hasBeenDeleted
				|| ((_userGroupConfiguration.PostProcessingAction & POST_PROCESS_ACTION.DELETE) == POST_PROCESS_ACTION.DELETE)
                || !EngineBase.Current.MailServer.MailMessageWriteHeaders
				)
			{
				return;
			}

			try
			{
                _mail.BeginUpdate();

				foreach (IHeader header in _headers)
				{
					// Only headers added with writeEml set reach the message itself, each under
					// the "urn:schemas:mailheader:" namespace. The rest appear only in the process
					// results.
					if (header.WriteEml)
					{
                        _mail.SetHeader("urn:schemas:mailheader:" + header.Key, header.Value);
					}
				}

                _mail.CommitUpdate();
			}
			catch(Exception Ex)
			{
				ExceptionManager.Publish(Ex, EXCEPTION_LOG_LEVEL.ERROR);
			}
		}
		#region Dispose Pattern

		/// <summary>Releases all resource used by the <see cref="SinkMailMessage"/> object.</summary>
		/// <remarks>call <see cref="Dispose"/> when you are finished using the
		/// <see cref="SinkMailMessage"/>. The <see cref="Dispose"/> method leaves the 
		/// <see cref="SinkMailMessage"/> in an unusable state. after calling 
		/// <see cref="Dispose"/>, you must realease all references to the 
		/// <see cref="SinkMailMessage"/> so the garbage collector can reclaim the memory that 
		/// the <see cref="SinkMailMessage"/> was occupying.</remarks>
		public void Dispose()
		{
            // References are nulled after release, so a repeated call, including the one the
            // constructor makes on failure, disposes nothing twice.
            if (_msgInfo != null)
            {
                _msgInfo.Dispose();
                _msgInfo = null;
            }
			if (_mail != null)
			{
				_mail.Dispose();
				_mail = null;
			}
			_owner = null;

			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);

			if(!this._disposed) 
			{
				this._disposed = true;         
			}
		}
		#endregion Dispose Pattern

		/// <summary>
		/// Returns name of this class.
		/// </summary>
		public string MailType
		{
			get { return "SinkMailMessage"; }
		}
	}
}
