using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ADODB;
using System.Security.Cryptography;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Diagnostics;
using PellaLor.Common;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb;
using PellaLor.Exchange.UserDirectory.ExtendedProperties;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
	/// <summary>
	/// <para>Declaring type: <see cref="ExOleDbInteraction"/></para>
	/// <para>Namespace/File: PellaLor.Exchange.Platform.Exchange.Server.Operations(.ExOleDB)/ExOleDBInteraction.cs</para>
	/// <para>Purpose:  Manages ExOleDB interactions</para>
	/// <para>Reason:	no variable searching or Regex operations are performed in this class.
	///					Only Fixed query performance is used.</para>
	/// <para>Data produced : datastructure containing matching data</para>
	/// <para>Data expected : various Email addresses, path indicies, pathvalues</para>
	/// </summary>
	internal sealed class ExOleDbInteraction : ExDisposable, IExOleDbInteraction
	{
		/// <summary>
		/// Number of seconds between each search folder re-cache prune
		/// </summary>
		private const int SEARCH_FOLDER_CACHE_TIMEOUT_SECONDS = 600;

		/// <summary>
		/// Cache containing search folder strings
		/// </summary>
		private static readonly TimeoutDictionaryCache<string, ExOleDbMailboxSearchFolders> _searchFolderCache = new TimeoutDictionaryCache<string, ExOleDbMailboxSearchFolders>(SEARCH_FOLDER_CACHE_TIMEOUT_SECONDS);

		/// <summary>
		/// Exchange server version
		/// </summary>
		private readonly ExchangeServerVersionEnum _exchangeServerVersion;

		/// <summary>
		/// Current user associated with the instance
		/// </summary>
		private IExchangeUser _user;

		/// <summary>
		/// Constructs the instance
		/// </summary>
		private ExOleDbInteraction() { }

		/// <summary>
		/// Construct the instance
		/// </summary>
		/// <param name="user"><para>User representing an entry in the active directory</para>
		/// <para>Purpose : Provides the necessary information on Mailbox Path </para>
		/// <para>Data expected : All Data</para></param>
		/// <param name="exchangeServerVersion">Exchange server version</param>
		internal ExOleDbInteraction(IExchangeUser user, ExchangeServerVersionEnum exchangeServerVersion)
		{
			this._user = user;
			this._exchangeServerVersion = exchangeServerVersion;
		}

		/// <summary>
		/// The actual destructor
		/// </summary>
		/// <param name="disposing">Boolean value indicating whether or not managed code should be freed.</param>
		protected override void Dispose(bool disposing)
		{
			this._user = null;
		}

		/// <summary>
		/// Gets and implicitly casts the user's extended properties into the ExOleDb format
		/// </summary>
		private ExchangeUserExtendedPropertiesExOleDb UserExtendedProperties
		{
			// This is null when the user's properties are not the ExOleDb type. Callers then fail
			// on first use.
			get { return this._user.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb; }
		}

		/// <summary>
		/// Gets the "Junk Mail Move" stamp for the current user's mailbox.
		/// </summary>
		/// <returns>Boolean value indicating whether or not the max-value Junk-Mail-Move Stamp can be returned.</returns>
		public bool GetJunkEmailMoveStamp(out int junkEmailMoveStamp)
		{
			Connection connection = null;
			Record record = null;
			Recordset recordset = null;
			try
			{
				ExchangeUserExtendedPropertiesExOleDb extendedProperties = this.UserExtendedProperties;
				// Lines 107 to 111 always set this to true, so the lookup runs whatever the stored
				// state is.
				bool rungetStamp = (extendedProperties.JunkEmailMoveStampDefined == JunkEmailMoveStampStateEnum.FirstRetrievalFailed);
				Fields fields = null;

				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";

				if (rungetStamp == false)
				{
					rungetStamp = true;
				}
				if (rungetStamp == true)
				{
					#region Find base folder path

					// The junk folder path is looked up only once per user and then kept on the
					// user's extended properties. Later calls only open the connection.
					if (string.IsNullOrEmpty(extendedProperties.JunkEmailFolderPath))
					{
						string OpenString = string.Empty;

						#region OpenString

						try
						{
							OpenString = this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
								ExOleDbPathHelper.FormatPublicFolderItemPath(this._user, string.Empty) :
								ExOleDbPathHelper.FormatItemPath(this._exchangeServerVersion, this._user, string.Empty);
							connection.Open(OpenString, string.Empty, string.Empty, -1);
						}
						catch (Exception ex)
						{
							throw new Exception(
								string.Format("ExOleDbInteraction.GetFolder(MailboxFolderTypeEnum) failed to open mailbox for user \"{0}\"", this._user.Username), ex
							);
						}

						#endregion OpenString

						record = ADOObjectPool.Current.GetRecordObject();
						record.Open(OpenString, connection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adDelayFetchStream);

						fields = record.Fields;
						// For a public folder, its own DAV:href is used as the folder to scan.
						extendedProperties.JunkEmailFolderPath = this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
							ADOHelper.GetString(fields, "DAV:href") : ADOHelper.GetString(fields, "urn:schemas:httpmail:junkemail");
						ADOHelper.CloseRecord(ref record, true);
					}
					else
					{
						#region OpenString

						try
						{
							string OpenString = this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
								ExOleDbPathHelper.FormatPublicFolderItemPath(this._user, string.Empty) :
								ExOleDbPathHelper.FormatItemPath(this._exchangeServerVersion, this._user, string.Empty);
							connection.Open(OpenString, string.Empty, string.Empty, -1);
						}
						catch (Exception ex)
						{
							throw new Exception(
								string.Format("ExOleDbInteraction.GetFolder(MailboxFolderTypeEnum) failed to open mailbox for user \"{0}\"", this._user.Username), ex
							);
						}

						#endregion OpenString
					}
					#endregion Find base folder path

					// Single quotes in the junk folder path are escaped because the path sits
					// inside the quoted SCOPE clause. A null path becomes an empty scope rather
					// than throwing here.
					string queryString = string.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"http://schemas.microsoft.com/exchange/junkemailmovestamp\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=FALSE", (extendedProperties.JunkEmailFolderPath ?? string.Empty).Replace("'", @"\'"));

					if (recordset == null)
					{
						recordset = ADOObjectPool.Current.GetRecordSetObject();
					}

					recordset.Open(queryString, connection, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified, -1);

					// The first row that has a move stamp is returned. Rows where the value is
					// missing or cannot be converted to int are skipped.
					while (!recordset.EOF)
					{
						try
						{
							fields = recordset.Fields;
							object JunkEmailMoveStampObj = ADOHelper.GetObject(fields, "http://schemas.microsoft.com/exchange/junkemailmovestamp");

							if (JunkEmailMoveStampObj != null)
							{
								junkEmailMoveStamp = Convert.ToInt32(JunkEmailMoveStampObj);
								return true;
							}
						}
						catch (Exception)
						{
						}
						finally
						{
							// The shared record is already closed at line 143 when it was opened,
							// so closing it again here on every row has nothing left to release.
							ADOHelper.CloseRecord(ref record, true);
						}
						recordset.MoveNext();
					}
				}
			}
			catch (Exception)
			{
				// Do not flag error out
			}
			finally
			{
				ADOHelper.CloseRecordSet(ref recordset, true);
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}

			// int.MinValue marks "no stamp", and it is returned together with false.
			junkEmailMoveStamp = int.MinValue;
			return false;
		}

		/// <summary>
		/// Search for and get the required Folder from user mailbox
		/// </summary>
		/// <param name="type">Type of Folder required</param>
		/// <param name="entryIdRequired">Indicates whether EntryID is required in the ExOleDbMailboxFolder instance result. If required, additional processing and Active Directory access is needed, thereby greatly decreasing overall performance</param>
		/// <returns>The mailbox folder found of the requested type. Returns null if folder not found.</returns>
		public ExOleDbMailboxFolder GetFolder(MailboxFolderTypeEnum type, bool entryIdRequired)
		{
			Connection connection = null;
			Record record = null;

			try
			{
				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";
				ExchangeUserExtendedPropertiesExOleDb properties = this.UserExtendedProperties;
				// This replaces the connection fetched just above. The earlier one is never opened
				// or closed here.
				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";

				string openString = String.Empty;

				#region OpenString

				try
				{
					openString = this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
						ExOleDbPathHelper.FormatPublicFolderItemPath(this._user, string.Empty) :
						ExOleDbPathHelper.FormatItemPath(this._exchangeServerVersion, this._user, string.Empty);
					connection.Open(openString, string.Empty, string.Empty, -1);
				}
				catch (Exception ex)
				{
					throw new Exception(
						string.Format("ExOleDbInteraction.GetFolder(MailboxFolderTypeEnum) failed to open mailbox for user \"{0}\"", this._user.Username), ex
					);
				}

				#endregion OpenString

				record = ADOObjectPool.Current.GetRecordObject();
				record.Open(openString, connection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified);

				Fields fields = record.Fields;
				string folderPath = null;

				if (type == MailboxFolderTypeEnum.Inbox)
				{
					// Only the inbox path is written back to the user's extended properties. The
					// other folder types are resolved on every call.
					folderPath = properties.InboxPath =
						this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
						ADOHelper.GetString(fields, "DAV:href") :
						ADOHelper.GetString(fields, "urn:schemas:httpmail:inbox");
				}
				else if (type == MailboxFolderTypeEnum.JunkMailFolder)
				{
					folderPath =
						this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
						ADOHelper.GetString(fields, "DAV:href") :
						ADOHelper.GetString(fields, "urn:schemas:httpmail:junkemail");
				}
				else if (type == MailboxFolderTypeEnum.DeletedItems)
				{
					folderPath =
						this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
						ADOHelper.GetString(fields, "DAV:href") :
						ADOHelper.GetString(fields, "urn:schemas:httpmail:deleteditems");
				}
				else if (type == MailboxFolderTypeEnum.MailboxRoot)
				{
					folderPath =
						this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder ?
						ADOHelper.GetString(fields, "DAV:href") :
						ADOHelper.GetString(fields, "urn:schemas:httpmail:msgfolderroot");
				}

				// An empty or null folder path, or a folder type not listed above, falls through
				// to the null return.
				if (!string.IsNullOrEmpty(folderPath))
				{
					return new ExOleDbMailboxFolder(this._user, fields, folderPath, entryIdRequired);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including an open failure that is already wrapped, is wrapped
				// again. Callers see a nested exception.
				throw new Exception("ExOleDbInteraction.GetFolder(MailboxFolderTypeEnum) failed to acquire folder for user \"" + this._user.Username + "\"", ex);
			}
			finally
			{
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);
			}
			return null;
		}

		/// <summary>
		/// Search for and get the required Folder from user mailbox
		/// </summary>
		/// <param name="fullpath">Folder path required</param>
		/// <param name="createIfNotExist">Indicates whether the non-existent folder should be created if folder not found</param>
		/// <param name="entryIdRequired">Indicates whether EntryID is required in the ExOleDbMailboxFolder instance result. If required, additional processing and Active Directory access is needed, thereby greatly decreasing overall performance</param>
		/// <returns>The mailbox folder found of the requested type. Returns null if folder not found.</returns>
		public ExOleDbMailboxFolder GetFolder(string fullpath, bool createIfNotExist, bool entryIdRequired)
		{
			return GetFolderInternal(this._user, fullpath, createIfNotExist, entryIdRequired);
		}

		/// <summary>
		/// Internal method to get a mailbox folder by path
		/// </summary>
		/// <param name="user">Exchange user</param>
		/// <param name="fullpath">Full path</param>
		/// <param name="createIfNotExist">Whether or not to create the folder if it does not exist</param>
		/// <param name="entryIdRequired">Whether or not the entryID is required</param>
		/// <returns>Returns a mailbox folder object if the folder can be returned; otherwise null</returns>
		internal static ExOleDbMailboxFolder GetFolderInternal(IExchangeUser user, string fullpath, bool createIfNotExist, bool entryIdRequired)
		{
			Connection connection = null;
			try
			{
				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";
				connection.Open(fullpath, string.Empty, string.Empty, -1);

				#region try to get record

				Record record = null;
				try
				{
					try
					{
						record = ADOObjectPool.Current.GetRecordObject();
						record.Open(fullpath, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified);

						return new ExOleDbMailboxFolder(user, record, fullpath, entryIdRequired);
					}
					catch (Exception)
					{
						#region handle exception

						// If creation is not requested, the exception is swallowed and the method
						// returns null. It is rethrown only when no record object could be
						// obtained.
						if (record != null)
						{
							// folder should be created?
							if (createIfNotExist)
							{
								// close record
								ADOHelper.CloseRecord(ref record, true);
								Fields fields = null;

								// create folder
								record = ADOObjectPool.Current.GetRecordObject();
								try
								{
									// Without adCreateOverwrite, an existing folder at the path
									// is never replaced; the open fails instead.
									record.Open(fullpath, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adCreateCollection, RecordOpenOptionsEnum.adOpenRecordUnspecified);

									// setup folder fields for exchange compliance
									fields = record.Fields;
									// Both properties are set so that the new collection is
									// treated as a mail folder that holds note items.
									fields["DAV:contentclass"].Value = "urn:content-classes:folder";
									fields["http://schemas.microsoft.com/exchange/outlookfolderclass"].Value = "IPF.Note";
									fields.Update();
									record.Close();
								}
								finally
								{
									ADOHelper.CloseRecord(ref record, true);
								}

								// attempt to reopen the folder
								// this may throw exceptions and we want them to propagate out
								// beyond this method
								try
								{
									record = ADOObjectPool.Current.GetRecordObject();
									// The new folder is reopened read-only. Errors here are not
									// caught inside this method.
									record.Open(fullpath, connection, ConnectModeEnum.adModeRead, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified);

									return new ExOleDbMailboxFolder(user, record, fullpath, entryIdRequired);
								}
								finally
								{
									ADOHelper.CloseRecord(ref record, true);
								}
							}
						}
						else
						{
							// no record object could be acquired, let the exception propagate
							throw;
						}

						#endregion handle exception
					}
				}
				finally
				{
					if (record != null)
					{
						ADOHelper.CloseRecord(ref record, true);
					}
				}

				#endregion try to get record
			}
			finally
			{
				ADOHelper.CloseConnection(ref connection, true);
			}
			return null;
		}

		/// <summary>
		/// Get all mails from folder
		/// </summary>
		/// <param name="mailInformationList">ID'sList</param>
		/// <param name="folderType">Type of folder to retrieve action mails from</param>
		/// <returns>AutoDissposeList of Mailboxmail objects</returns>
		public AutoDisposableList<IMailboxMail> GetMailsFromIDs(List<UserOutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType)
		{
			return this.GetMailsFromIDs(mailInformationList, folderType, false);
		}



		/// <summary>
		/// Get all mails from folder
		/// </summary>
		/// <param name="mailInformationList">ID'sList</param>
		/// <param name="folderType">Type of folder to retrieve action mails from</param>
		/// <param name="searchDeep">Whether or not to search all the way down to the base leaf folder</param>
		/// <returns>AutoDissposeList of Mailboxmail objects.</returns>
		/// <exception cref="Exception">Throws a generic exception if unable to access the folder or there is a general problem retrieving toolbar-action mails.</exception>
		public AutoDisposableList<IMailboxMail> GetMailsFromIDs(List<UserOutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType, bool searchDeep)
		{
			ExOleDbMailboxFolder folder = null;
			try
			{
				folder = this.GetFolder(folderType, false);

				if (folder == null)
				{
					throw new Exception("Failed to retrieve folder of type " + folderType);
				}

				// On failure the error is logged and an empty list is returned, so callers cannot
				// tell "no mails" apart from "failed".
				return folder.GetActionMailsFromOutlookToolbar(mailInformationList, searchDeep);
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(new Exception("ExOleDbInteraction.GetMailsFromIDs() ; failed to retrieve action mails on \"" + folderType + "\"", ex), ExceptionLevelEnum.Error, false);
				}
			}
			finally
			{
				if (folder != null)
				{
					// The folder is disposed even when mails are returned, so the returned mails
					// must not rely on it.
					folder.Dispose();
					folder = null;
				}
			}
			return new AutoDisposableList<IMailboxMail>(0);
		}

		/// <summary>
		/// Mark mail as read
		/// </summary>
		/// <param name="fullpath">The full path of the mail in the mailbox</param>
		public static void MarkAsRead(string fullpath)
		{
			ExOleDbMailboxMail mailbox = null;
			try
			{
				// The flag is written through the IsRead setter. Failures are only logged, never
				// thrown.
				mailbox = new ExOleDbMailboxMail(fullpath, false);
				mailbox.IsRead = true;
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(new Exception("ExOleDbInteraction.MarkAsRead() ; Failed to set read flag on \"" + fullpath + "\"", ex), ExceptionLevelEnum.Error, false);
				}
			}
			finally
			{
				if (mailbox != null)
				{
					mailbox.Dispose();
					mailbox = null;
				}
			}
		}

		/// <summary>
		/// Delete mail
		/// </summary>
		/// <param name="fullpaths">The full path of the mails in the mailbox</param>
		public bool DeleteMails(string[] fullpaths)
		{
			bool error = false;
			// Each path gets its own connection, so one failure does not stop the remaining
			// deletions. A null array throws. An empty array returns true.
			foreach (string path in fullpaths)
			{
				Connection connection = null;
				Record record = null;
				try
				{
					connection = ADOObjectPool.Current.GetConnectionObject();
					connection.Provider = "ExOLEDB.DataSource";
					connection.Open(path, string.Empty, string.Empty, -1);

					record = ADOObjectPool.Current.GetRecordObject();
					record.Open(path, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified);
					record.DeleteRecord(null, false);
				}
				catch (Exception)
				{
					error = true;
				}
				finally
				{
					ADOHelper.CloseRecord(ref record, true);
					ADOHelper.CloseConnection(ref connection, true);
				}
			}
			// True only when every path was deleted without an exception.
			return !error;
		}

		/// <summary>
		/// Gets all mailbox mails from list of fullpaths
		/// </summary>
		/// <param name="fullpaths">list of fullpaths to create mailboxmails from</param>
		/// <returns>AutoDissposeList of Mailboxmail objects.</returns>
		public AutoDisposableList<IMailboxMail> GetMails(string[] fullpaths)
		{
			int length = fullpaths.Length;
			AutoDisposableList<IMailboxMail> autoList = new AutoDisposableList<IMailboxMail>(length);

			for (int index = 0; index != length; index++)
			{
				// Mails that cannot be opened are left out, so the result can be shorter than the
				// input. The Message-ID check and the search are both off.
				IMailboxMail mail = GetMail(fullpaths[index], string.Empty, false, false);
				if (mail != null)
				{
					autoList.Add(mail);
				}
			}

			return autoList;
		}

		/// <summary>
		/// Gets the mailbox mail from requested path
		/// </summary>
		/// <param name="fullpath">Full path of mail</param>
		/// <returns>Return Mailboxmail object</returns>
		public ExOleDbMailboxMail GetMail(string fullpath)
		{
			// No Message-ID check and no search, so a missing path returns null.
			return this.GetMail(fullpath, string.Empty, false, false);
		}

		/// <summary>
		/// Gets the requested Mail
		/// </summary>
		/// <param name="fullpath">Fullpath to mail</param>
		/// <param name="messageID">Message ID of mail</param>
		/// <param name="searchForMail">Set to true to activate the mail search mechanism used when the requested path does not contain the required mail, using the messageID to pin-point it</param>
		/// <returns>Returns the MailboxMail object of the Mail in question, or null if mail not found</returns>
		public ExOleDbMailboxMail GetMail(string fullpath, string messageID, bool searchForMail)
		{
			// The Message-ID is always compared here. When the IDs do not match, this counts as
			// not found, and the search runs only when searchForMail is true.
			return this.GetMail(fullpath, messageID, searchForMail, true);
		}

		/// <summary>
		/// Gets the requested mail
		/// </summary>
		/// <param name="fullpath">The fullpath.</param>
		/// <param name="messageID">The message ID.</param>
		/// <param name="searchForMail">if set to <c>true</c> [search for mail].</param>
		/// <param name="messageIDProvided">if set to <c>true</c> search for mail with the given message ID.</param>
		/// <returns>The ExOleDbMailboxMail instance for the mail located on the mailbox, or null if not found.</returns>
		private ExOleDbMailboxMail GetMail(string fullpath, string messageID, bool searchForMail, bool messageIDProvided)
		{
			ExOleDbMailboxMail mail = null;
			Connection connection = null;
			Record record = null;
			Fields recordFields = null;
			try
			{
				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";
				connection.Open(fullpath, string.Empty, string.Empty, -1);

				record = ADOObjectPool.Current.GetRecordObject();
				record.Open(fullpath, connection, ConnectModeEnum.adModeReadWrite, RecordCreateOptionsEnum.adFailIfNotExists, RecordOpenOptionsEnum.adOpenRecordUnspecified);

				recordFields = record.Fields;
				// A path that opens but holds a different Message-ID is treated like a missing
				// path. The throw sends control into the search below.
				if (messageIDProvided && (ADOHelper.GetString(recordFields, "urn:schemas:mailheader:message-id") != messageID))
				{
					// message was moved to another folder: search
					throw new Exception("MessageID not correct - search for message instead");
				}

				// The open connection and record are passed by ref, and the ExOleDbMailboxMail
				// built from them is returned. The cleanup here only runs on failure.
				mail = new ExOleDbMailboxMail(ref connection, ref record, fullpath, true);

				return mail;
			}
			catch (Exception)
			{
				// The record and connection are closed before searching, so no pooled objects are
				// held during the slower folder search.
				recordFields = null;

				//The given path is not on the disk or is not accessible so we will search the actual inbox (including sub folders)
				//for a mail with the same message ID. EG. the user has moved the mail to a folder
				ADOHelper.CloseRecord(ref record, true);
				ADOHelper.CloseConnection(ref connection, true);

				if (searchForMail)
				{
					string searchFolder = null;

					// public folders are not searched
					if (this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder)
					{
						return null;
					}

					// If the inbox cannot be resolved, GetFolder returns null and reading FullPath
					// throws. That exception escapes from inside the catch block, so this path
					// does not end in a null return.
					ExOleDbMailboxFolder inbox = this.GetFolder(MailboxFolderTypeEnum.Inbox, false);
					searchFolder = inbox.FullPath;

					if (searchFolder != null)
					{
						ExOleDbMailboxSearchFolders folders = GetSearchFolders(this._user, searchFolder);
						if (folders != null)
						{
							// A writer lock is taken, not a reader lock, because MoveToFirst
							// reorders a list that is shared through the static cache by every
							// instance that uses this root path.
							folders.SyncObject.AcquireWriterLock();
							try
							{
								int index = 0;
								// The count is taken once, under the lock. MoveToFirst only
								// reorders the list, so the count stays valid for the whole loop.
								int count = folders.Count;
								while (index != count)
								{
									// Folders are tried in the cached order, and the first match
									// wins. Because a hit is moved to the front, folders that
									// recently held a match are searched first on later calls.
									mail = SearchForMessage(folders[index], messageID);
									if (mail != null)
									{
										// move the folder holding the mail to the front of the list
										folders.MoveToFirst(index);
										return mail;
									}
									index++;
								}
							}
							finally
							{
								folders.SyncObject.ReleaseWriterLock();
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Search for the message
		/// </summary>
		/// <param name="fullFolderPath">The user's inbox fullpath</param>
		/// <param name="messageID">The messageID of the mail to find</param>
		/// <returns>ExOleDbMailboxMessage found in the sub folders</returns>
		private static ExOleDbMailboxMail SearchForMessage(string fullFolderPath, string messageID)
		{
			const string eventLogMessage = "ExOleDbInteraction.SearchForMessage(string,string) failed";
			Connection connection = null;
			Recordset recordset = null;
			Fields fields = null;
			try
			{
				// The folder path goes into the query without quote escaping. The entries that
				// GetSearchFolders stores are escaped before they are cached, so the callers here
				// pass already-escaped paths.
				string queryPath = StringFormatter.SharedInstance.Format
					(
						"SELECT \"urn:schemas:mailheader:message-id\", \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:creationdate\">=CAST(\"{1}\" AS 'dateTime') AND \"DAV:isfolder\"=FALSE AND \"DAV:ishidden\"=FALSE ORDER BY \"DAV:creationdate\" DESC",
						fullFolderPath,
						DateTime.UtcNow.AddMinutes(ExchangeConfiguration.ScanForEmailsTimeSlot).ToString("yyyy-MM-ddTHH:mm:00Z", CultureInfo.InvariantCulture)
					);

				connection = ADOObjectPool.Current.GetConnectionObject();
				connection.Provider = "ExOLEDB.DataSource";
				connection.Open(fullFolderPath, string.Empty, string.Empty, -1);

				recordset = ADOObjectPool.Current.GetRecordSetObject();
				recordset.Open(queryPath, connection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

				int iteration = ExchangeConfiguration.ScanForEmailsSearchDepth;
				// The counter is decremented before the test, so at most ScanForEmailsSearchDepth
				// - 1 rows are read. For example, a depth of 5 reads rows 1 to 4, a depth of 1
				// reads none, and a depth of 0 or less keeps reading until EOF.
				while (!recordset.EOF && (--iteration) != 0)
				{
					fields = recordset.Fields;
					// XPath expreffderssions on PR_INTERNET_MESSAGEID (urn:schemas:mailheader:message-id) value are not safe or correct.
					if (ADOHelper.GetString(fields, "urn:schemas:mailheader:message-id") == messageID)
					{
						string mailPath = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl");
						if (!string.IsNullOrEmpty(mailPath))
						{
							mailPath = mailPath.Replace("'", @"\'"); // ESCAPE Quotatations, otherwise query string arg will fail
							return new ExOleDbMailboxMail(mailPath, false);
						}
					}
					recordset.MoveNext();
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled == true)
				{
					ExceptionLog.Publish(new Exception(eventLogMessage, ex), ExceptionLevelEnum.Error, false);
				}
			}
			finally
			{
				fields = null;
				ADOHelper.CloseRecordSet(ref recordset, true);
				ADOHelper.CloseConnection(ref connection, true);
			}
			return null;
		}

		/// <summary>
		/// Using the content class field search for all folders and subfolders that has email items in them
		/// </summary>
		/// <param name="user">User whos mailbox path to use</param>
		/// <param name="rootPath">Root path that should be searched down recursively</param>
		private static ExOleDbMailboxSearchFolders GetSearchFolders(IExchangeUser user, string rootPath)
		{
			// Results are cached per root path for SEARCH_FOLDER_CACHE_TIMEOUT_SECONDS, which is
			// 600 seconds (10 minutes). Folders added within that window are not searched until
			// the entry expires.
			ExOleDbMailboxSearchFolders folders = _searchFolderCache[rootPath];

			if (folders == null)
			{
				folders = new ExOleDbMailboxSearchFolders();

				string queryPath = StringFormatter.SharedInstance.Format
					(
						"SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"DAV:objectcount\" FROM SCOPE ('DEEP TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=TRUE",
						(rootPath ?? string.Empty).Replace("'", @"\'")
					);

				Connection connection = null;
				Recordset recordset = null;
				Fields fields = null;

				try
				{
					connection = ADOObjectPool.Current.GetConnectionObject();
					connection.Provider = "ExOLEDB.DataSource";
					connection.Open(rootPath, string.Empty, string.Empty, -1);

					recordset = ADOObjectPool.Current.GetRecordSetObject();
					recordset.Open(queryPath, connection, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

					while (!recordset.EOF)
					{
						fields = recordset.Fields;
						if (Functions.StringCompareIgnoreCase(ADOHelper.GetString(fields, "DAV:contentclass"), "urn:content-classes:mailfolder"))
						{
							object obj = ADOHelper.GetObject(fields, "DAV:objectcount");
							// Folders that DAV:objectcount reports as empty are skipped, so they
							// are never queried for messages.
							if (Convert.ToInt32(obj) != 0)
							{
								string path = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl");
								if (!string.IsNullOrEmpty(path))
								{
									path = path.Replace("'", @"\'"); // ESCAPE Quotatations, otherwise query string arg will fail
									folders.Add(path);
								}
							}
						}

						recordset.MoveNext();
					}

					// An empty result is not cached, so the next call runs the deep traversal
					// again instead of reusing a list with nothing in it.
					if (folders.Count > 0)
					{
						_searchFolderCache.Add(rootPath, folders);
					}
					else
					{
						folders = null;
					}
				}
				catch (Exception ex)
				{
					string logEntry = "ExOleDbInteraction.GetMails(string, bool) failed ; failed to search for subfolders for user \"" + user.Username + "\"";
					if (ExceptionLog.Enabled == true)
					{
						ExceptionLog.Publish(new Exception(logEntry, ex), ExceptionLevelEnum.Error, false);
					}
					folders = null;
				}
				finally
				{
					fields = null;
					ADOHelper.CloseRecordSet(ref recordset, true);
					ADOHelper.CloseConnection(ref connection, true);
				}
			}

			return folders;
		}
	}
}
