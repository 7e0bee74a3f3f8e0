/*
 * Wraps one mail folder in a store reached through the ExOLEDB provider, addressed by its full
 * path. The object keeps only the owning user, that path and a cached entry ID; it holds no open
 * connection between calls. Each operation takes a connection and a recordset or record from
 * ADOObjectPool, opens the connection on a path, runs a shallow-traversal query over non-hidden
 * items, walks the rows, and closes both objects in a finally block. Reads count or list message
 * items, AddMail writes a new item inside a transaction, GetMailsForRescan stamps a per-item
 * rescan counter, and the toolbar lookup finds items by search key and message ID, optionally
 * walking sub folders depth-first.
 */
namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using PellaLor.Common;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Datatypes.Collections;

    /// <summary>
    /// The folder path serves both as the connection URL and as the SCOPE of every query, so all
    /// methods work on the same folder unless they descend into sub folders.
    /// </summary>
    internal sealed class ExOleDbMailboxFolder : IMailboxFolder
    {
        /// <summary>
        /// Passed on when sub folders are resolved and used to choose the deep search; Dispose
        /// clears it.
        /// </summary>
        private PellaLor.Exchange.UserDirectory.IExchangeUser _user;
        /// <summary>
        /// Filled at construction when entryIdRequired is true, otherwise on first read of ID;
        /// empty means not fetched yet.
        /// </summary>
        private string _entryID;
        private string _fullPath;

        /// <summary>
        /// The record is only read when entryIdRequired is true; otherwise its Fields are never
        /// touched.
        /// </summary>
        internal ExOleDbMailboxFolder(PellaLor.Exchange.UserDirectory.IExchangeUser user, ADODB.Record record, string fullpath, bool entryIdRequired)
        {
            this._user = user;
            // Null is passed instead of record.Fields when no entry ID is wanted, so no Fields
            // object is fetched from the record.
            this.Initialize(entryIdRequired ? record.Fields : null, fullpath, entryIdRequired);
        }

        internal ExOleDbMailboxFolder(PellaLor.Exchange.UserDirectory.IExchangeUser user, ADODB.Fields fields, string fullpath, bool entryIdRequired)
        {
            this._user = user;
            this.Initialize(fields, fullpath, entryIdRequired);
        }

        /// <summary>
        /// fields may be null only when entryIdRequired is false, because only then is it left
        /// unread.
        /// </summary>
        private void Initialize(ADODB.Fields fields, string fullpath, bool entryIdRequired)
        {
            this._fullPath = fullpath;
            if (entryIdRequired)
            {
                this._entryID = ADOHelper.GetEntryID(fields, ExOleDbMapiPropertyDefinitions.PropEntryID);
            }
        }

        internal PellaLor.Exchange.UserDirectory.IExchangeUser User
        {
            get
            {
                return this._user;
            }
        }

        public string FullPath
        {
            get
            {
                return this._fullPath;
            }
        }

        /// <summary>
        /// Each read runs a new query against the store; nothing is cached. Non-hidden, non-folder
        /// rows are counted only when their content class equals the message class, compared
        /// without regard to case.
        /// </summary>
        public uint MailItemCount
        {
            get
            {
                string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=FALSE ", new object[] { this._fullPath });
                ADODB.Connection connection = null;
                ADODB.Recordset recordset = null;
                try
                {
                    connection = ADOObjectPool.Current.GetConnectionObject();
                    connection.Provider = "ExOLEDB.DataSource";
                    connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                    recordset = ADOObjectPool.Current.GetRecordSetObject();
                    recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                    uint count = 0;
                    while (!recordset.EOF)
                    {
                        ADODB.Fields fields = null;
                        // A failure while reading one row is swallowed, so that row is not counted
                        // and counting goes on with the next one.
                        try
                        {
                            fields = recordset.Fields;
                            if (Functions.StringCompareIgnoreCase(ADOHelper.GetString(fields, "DAV:contentclass"), "urn:content-classes:message"))
                            {
                                count++;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            fields = null;
                        }
                        // MoveNext sits outside the try so the loop advances even after a row
                        // failed.
                        recordset.MoveNext();
                    }
                    return count;
                }
                finally
                {
                    // The recordset is closed before the connection it was opened on.
                    ADOHelper.CloseRecordSet(ref recordset, true);
                    ADOHelper.CloseConnection(ref connection, true);
                }
            }
        }

        /// <summary>
        /// Builds one primitive per non-hidden message item in this folder only. Rows with another
        /// content class or without a permanent URL are skipped, and a row that throws while being
        /// read is dropped without stopping the loop.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
        {
            string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\", \"urn:schemas:mailheader:subject\", \"urn:schemas:httpmail:fromemail\", \"urn:schemas:httpmail:datereceived\", \"urn:schemas:httpmail:hasattachment\" FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=FALSE", new object[] { this._fullPath });
            ADODB.Connection connection = null;
            ADODB.Recordset recordset = null;
            try
            {
                connection = ADOObjectPool.Current.GetConnectionObject();
                connection.Provider = "ExOLEDB.DataSource";
                connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                recordset = ADOObjectPool.Current.GetRecordSetObject();
                recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                // 20 is only the starting capacity; the list grows as rows are added.
                MailItemPrimitiveList list = new MailItemPrimitiveList(20);
                while (!recordset.EOF)
                {
                    ADODB.Fields fields = null;
                    try
                    {
                        fields = recordset.Fields;
                        if (Functions.StringCompareIgnoreCase(ADOHelper.GetString(fields, "DAV:contentclass"), "urn:content-classes:message"))
                        {
                            string path = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl");
                            // The permanent URL identifies the item, so a row without one is not
                            // listed.
                            if (!string.IsNullOrEmpty(path))
                            {
                                string subject = ADOHelper.GetString(fields, "urn:schemas:mailheader:subject");
                                // Empty or missing subjects get a placeholder so callers always
                                // receive text.
                                if (string.IsNullOrEmpty(subject))
                                {
                                    subject = "[NO SUBJECT]";
                                }
                                string emailAddress = ADOHelper.GetString(fields, "urn:schemas:httpmail:fromemail");
                                if (string.IsNullOrEmpty(emailAddress))
                                {
                                    // A missing sender becomes "<>" rather than null or empty.
                                    emailAddress = "<>";
                                }
                                string dateReceived = ADOHelper.GetString(fields, "urn:schemas:httpmail:datereceived");
                                DateTime receivedTime;
                                // TryParse uses the current culture; a missing or unparseable date
                                // becomes DateTime.MinValue instead of failing the row.
                                if ((dateReceived == null) || !DateTime.TryParse(dateReceived, out receivedTime))
                                {
                                    receivedTime = DateTime.MinValue;
                                }
                                bool hasAttachments = ADOHelper.GetBoolean(fields, "urn:schemas:httpmail:hasattachment");
                                list.Add(new MailItemPrimitive(path, subject, emailAddress, receivedTime, hasAttachments));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        fields = null;
                    }
                    recordset.MoveNext();
                }
                return list;
            }
            finally
            {
                ADOHelper.CloseRecordSet(ref recordset, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
        }

        /// <summary>
        /// The mail's raw bytes become the body of a new non-collection record at a path built from
        /// the folder path by ExOleDbPathHelper.CreateEmlPath, and its properties are set in the
        /// same transaction. If any step throws before CommitTrans, the transaction is never
        /// committed and the exception reaches the caller after the finally block closes the record
        /// and connection.
        /// </summary>
        public void AddMail(PellaLor.Common.Net.Mail.IMail mail, bool markAsRead, bool setBypassSCL, int junkEmailMoveStamp, bool junkEmailMoveStampDefined)
        {
            ADODB.Connection connection = null;
            ADODB.Record record = null;
            ADODB.Fields fields = null;
            try
            {
                string path = ExOleDbPathHelper.CreateEmlPath(this._fullPath);
                connection = ADOObjectPool.Current.GetConnectionObject();
                connection.Provider = "ExOLEDB.DataSource";
                connection.Open(path, string.Empty, string.Empty, -1);
                // The transaction is begun before the record is created so that the content and
                // the property writes below are committed together.
                connection.BeginTrans();
                record = ADOObjectPool.Current.GetRecordObject();
                // adCreateNonCollection creates the item as a plain resource, not a folder, at the
                // new path.
                record.Open(path, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adCreateNonCollection, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, string.Empty, string.Empty);
                ADOHelper.SaveByteArrayToADODBRecord(record, mail.GetMailBytes());
                fields = record.Fields;
                ADOHelper.SetString(fields, "http://schemas.microsoft.com/exchange/outlookmessageclass", "IPM.Note");
                ADOHelper.SetBoolean(fields, "urn:schemas:httpmail:read", markAsRead);
                // junkEmailMoveStamp is only written inside this branch, so it is ignored when
                // setBypassSCL is false, even if junkEmailMoveStampDefined is true.
                if (setBypassSCL)
                {
                    ADOHelper.SetInt32(fields, ExOleDbMapiPropertyDefinitions.PropSpamConfidenceLevel, -1);
                    ADOHelper.SetInt32(fields, ExOleDbMapiPropertyDefinitions.PropPhishingConfidenceLevel, 1);
                    if (junkEmailMoveStampDefined)
                    {
                        ADOHelper.SetInt32(fields, "http://schemas.microsoft.com/exchange/junkemailmovestamp", junkEmailMoveStamp);
                    }
                }
                // Update pushes all property changes in one call; CommitTrans follows only if it
                // succeeds.
                fields.Update();
                connection.CommitTrans();
            }
            finally
            {
                fields = null;
                ADOHelper.CloseRecord(ref record, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
        }

        /// <summary>
        /// The folder's name: the last part of its path.
        /// </summary>
        public string DisplayName
        {
            // Trailing slashes are trimmed before searching for the last separator, then again on
            // the result. For "x/y/z/" the trimmed string gives index 3, Substring(4) of the
            // original gives "z/", and the final TrimEnd yields "z". A path with no '/' gives
            // index -1, so the whole path is returned.
            get { return this._fullPath.Substring(this._fullPath.TrimEnd('/').LastIndexOf('/') + 1).TrimEnd('/'); }
        }

        /// <summary>
        /// The path of the folder that holds this one (the store names its folders by path).
        /// </summary>
        public string ParentFolderID
        {
            // For "x/y/z/" the last '/' of the trimmed "x/y/z" is at 3, giving "x/y". With no '/'
            // at all, Math.Max turns -1 into 0 and the result is an empty string.
            get { return this._fullPath.Substring(0, Math.Max(0, this._fullPath.TrimEnd('/').LastIndexOf('/'))); }
        }

        /// <summary>
        /// The sub folder of the given name; null when there is none.
        /// </summary>
        public IMailboxFolder GetSubFolder(string folderName)
        {
            // The path is built by appending "/" and the name to this folder's path.
            return ExOleDbInteraction.GetFolderInternal(this._user, this._fullPath + @"/" + folderName, false, false);
        }

        /// <summary>
        /// Differs from GetSubFolder only in passing true as the third argument to
        /// ExOleDbInteraction.GetFolderInternal.
        /// </summary>
        public IMailboxFolder AddFolder(string folderName)
        {
            return ExOleDbInteraction.GetFolderInternal(this._user, this._fullPath + @"/" + folderName, true, false);
        }

        /// <summary>
        /// Returns one mail per entry whose search key and message ID both match an item, taking
        /// the first matching row for each entry. Unmatched entries add nothing, so the result can
        /// be shorter than the input, and the result's order follows discovery, not the input
        /// order.
        /// </summary>
        internal AutoDisposableList<IMailboxMail> GetActionMailsFromOutlookToolbar(List<PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation> mailInformationList, bool searchDeep)
        {
            int count = mailInformationList.Count;
            AutoDisposableList<IMailboxMail> list = new AutoDisposableList<IMailboxMail>(count);
            // An empty input returns the empty list without opening any connection.
            if (count != 0)
            {
                ADODB.Connection connection;
                ADODB.Recordset recordset;
                // The single-folder search runs unless a deep search is requested for a
                // public-folder user; only that combination walks the sub folder tree below.
                if (!searchDeep || (this._user.UserType != PellaLor.Common.UserDirectory.UserTypeEnum.PublicFolder))
                {
                    connection = null;
                    recordset = null;
                    ADODB.Fields fields = null;
                    try
                    {
                        connection = ADOObjectPool.Current.GetConnectionObject();
                        connection.Provider = "ExOLEDB.DataSource";
                        connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                        recordset = ADOObjectPool.Current.GetRecordSetObject();
                        // One connection and one recordset object serve every entry; the recordset
                        // is closed and reopened for each query.
                        for (int i = 0; i != count; i++)
                        {
                            PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation information = mailInformationList[i];
                            // The binary search key is sent as base64 and cast back to binary in
                            // the query, so the store filters on the key and the loop below only
                            // checks the message ID.
                            string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"urn:schemas:mailheader:message-id\", \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=FALSE AND \"DAV:ishidden\"=FALSE AND \"" + ExOleDbMapiPropertyDefinitions.PropSearchKey + "\"=CAST(\"{1}\" AS 'bin.base64')", new object[] { this._fullPath, Convert.ToBase64String(information.SearchKey) });
                            recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                            while (!recordset.EOF)
                            {
                                fields = recordset.Fields;
                                // The message ID comparison is an exact, case-sensitive string
                                // match.
                                if (ADOHelper.GetString(fields, "urn:schemas:mailheader:message-id") == information.MessageID)
                                {
                                    list.Add(new ExOleDbMailboxMail(ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl"), false));
                                    // The break stops at the first match, so at most one mail is
                                    // added per entry.
                                    break;
                                }
                                recordset.MoveNext();
                            }
                            // The recordset must be closed before it can be opened with the next
                            // query; after the last entry the finally block closes it instead.
                            if (i + 1 != count)
                            {
                                fields = null;
                                try
                                {
                                    recordset.Close();
                                }
                                catch
                                {
                                    // If Close fails, the COM object is released and replaced by a
                                    // new pooled recordset so the next Open starts from a usable
                                    // object.
                                    Marshal.ReleaseComObject(recordset);
                                    recordset = ADOObjectPool.Current.GetRecordSetObject();
                                }
                            }
                        }
                    }
                    finally
                    {
                        fields = null;
                        ADOHelper.CloseRecordSet(ref recordset, true);
                        ADOHelper.CloseConnection(ref connection, true);
                    }
                    return list;
                }
                // Keyed by the base64 search key. A later entry with the same key replaces
                // the earlier one.
                Dictionary<string, PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation> dictionary = new Dictionary<string, PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation>(count);
                // Folder paths still to search; popping from a stack makes the walk depth-first,
                // starting at this folder.
                Stack<string> stack = new Stack<string>(count);
                foreach (PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation information in mailInformationList)
                {
                    dictionary[Convert.ToBase64String(information.SearchKey)] = information;
                }
                // The walk starts at this folder; sub folders are pushed only after the folder's
                // own items were searched.
                stack.Push(this._fullPath);
                while (stack.Count != 0)
                {
                    string fullpath = stack.Pop();
                    connection = null;
                    recordset = null;
                    ADODB.Fields fields = null;
                    try
                    {
                        connection = ADOObjectPool.Current.GetConnectionObject();
                        connection.Provider = "ExOLEDB.DataSource";
                        connection.Open(fullpath, string.Empty, string.Empty, -1);
                        recordset = ADOObjectPool.Current.GetRecordSetObject();
                        // Found entries are removed from dictionary inside this loop, which
                        // enumerates an IterationIsolate over the dictionary rather than the
                        // dictionary itself.
                        foreach (KeyValuePair<string, PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation> pair in new IterationIsolate<KeyValuePair<string, PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation>>(dictionary))
                        {
                            string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"urn:schemas:mailheader:message-id\", \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=FALSE AND \"DAV:ishidden\"=FALSE AND \"" + ExOleDbMapiPropertyDefinitions.PropSearchKey + "\"=CAST(\"{1}\" AS 'bin.base64')", new object[] { fullpath, Convert.ToBase64String(pair.Value.SearchKey) });
                            recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                            while (!recordset.EOF)
                            {
                                fields = recordset.Fields;
                                if (ADOHelper.GetString(fields, "urn:schemas:mailheader:message-id") == pair.Value.MessageID)
                                {
                                    list.Add(new ExOleDbMailboxMail(ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl"), false));
                                    // Removing the found entry keeps deeper folders from searching
                                    // for it again.
                                    dictionary.Remove(pair.Key);
                                    break;
                                }
                                recordset.MoveNext();
                            }
                            // Once every entry is found the search stops without visiting the
                            // remaining folders; the finally block still closes the recordset and
                            // connection.
                            if (list.Count == count)
                            {
                                return list;
                            }
                            fields = null;
                            try
                            {
                                recordset.Close();
                            }
                            catch
                            {
                                Marshal.ReleaseComObject(recordset);
                                recordset = ADOObjectPool.Current.GetRecordSetObject();
                            }
                        }
                    }
                    finally
                    {
                        fields = null;
                        ADOHelper.CloseRecordSet(ref recordset, true);
                        ADOHelper.CloseConnection(ref connection, true);
                    }
                    // A second connection on the same folder lists its non-hidden sub folders by
                    // permanent URL and pushes them for later visits.
                    try
                    {
                        string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\" FROM SCOPE ('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:isfolder\"=TRUE AND \"DAV:ishidden\"=FALSE", new object[] { fullpath });
                        connection = ADOObjectPool.Current.GetConnectionObject();
                        connection.Provider = "ExOLEDB.DataSource";
                        connection.Open(fullpath, string.Empty, string.Empty, -1);
                        recordset = ADOObjectPool.Current.GetRecordSetObject();
                        recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                        while (!recordset.EOF)
                        {
                            fields = recordset.Fields;
                            string subfolderPath = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl");
                            // Sub folders without a permanent URL cannot be opened, so they are
                            // not pushed.
                            if (!string.IsNullOrEmpty(subfolderPath))
                            {
                                stack.Push(subfolderPath);
                            }
                            recordset.MoveNext();
                        }
                    }
                    finally
                    {
                        fields = null;
                        ADOHelper.CloseRecordSet(ref recordset, true);
                        ADOHelper.CloseConnection(ref connection, true);
                    }
                }
            }
            // Reached when the input was empty or the folder tree was exhausted before every entry
            // was found.
            return list;
        }
        /// <summary>
        /// Two query shapes are used. With a limit, only items whose rescan count is missing or
        /// below maxRescanCount are read, optionally only unread ones. Without a limit, items
        /// created in the last ten days are read and neither onlyUnread nor maxRescanCount filters
        /// them. Both order newest first, and onlyExternalEmails adds a column and keeps only items
        /// where that property is missing. Each returned item has its rescan count raised by one
        /// before it is added.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForRescan(bool onlyUnread, int maxMailCount, int maxRescanCount, bool isPublicFolder, bool onlyExternalEmails)
        {
            string query;
            // int.MaxValue means no limit on the number of rows read.
            if (maxMailCount != int.MaxValue)
            {
                // The rescan count is compared after CAST to int; an item without the property
                // passes through the IS NULL test. For example, with maxRescanCount 3 items
                // stamped 0, 1 or 2 qualify and an item stamped 3 does not.
                query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"http://www.pellalor.com/SEM/rescan/count\", \"DAV:contentclass\"{3} FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE {1}\"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=FALSE AND (\"http://www.pellalor.com/SEM/rescan/count\" IS NULL OR CAST(\"http://www.pellalor.com/SEM/rescan/count\" AS 'int')<{2}) {4}ORDER BY \"DAV:creationdate\" DESC", new object[] { this._fullPath, onlyUnread ? "\"urn:schemas:httpmail:read\"=FALSE AND " : string.Empty, maxRescanCount, onlyExternalEmails ? ", \"http://www.pellalor.com/SEM/received/isinternal\"" : string.Empty, onlyExternalEmails ? "AND \"http://www.pellalor.com/SEM/received/isinternal\" IS NULL " : string.Empty });
            }
            else
            {
                // The cutoff is ten days before the current UTC time, written with seconds set to
                // zero and a Z suffix, so it is compared as a UTC instant.
                query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"DAV:displayname\", \"http://schemas.microsoft.com/exchange/permanenturl\", \"DAV:contentclass\"{2} FROM SCOPE('SHALLOW TRAVERSAL OF \"{0}\"') WHERE \"DAV:ishidden\"=FALSE AND \"DAV:isfolder\"=FALSE AND \"DAV:creationdate\">=CAST(\"{1}\" AS 'datetime') {3}ORDER BY \"DAV:creationdate\" DESC", new object[] { this._fullPath, DateTime.UtcNow.AddDays(-10.0).ToString("yyyy-MM-ddTHH:mm:00Z"), onlyExternalEmails ? ", \"http://www.pellalor.com/SEM/received/isinternal\"" : string.Empty, onlyExternalEmails ? "AND \"http://www.pellalor.com/SEM/received/isinternal\" IS NULL " : string.Empty });
            }
            ADODB.Connection connection = null;
            ADODB.Recordset recordset = null;
            try
            {
                connection = ADOObjectPool.Current.GetConnectionObject();
                connection.Provider = "ExOLEDB.DataSource";
                connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                recordset = ADOObjectPool.Current.GetRecordSetObject();
                recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                int mailCount = 0;
                // A limited maxRescanCount is used as the starting capacity, otherwise 20; the
                // list still grows past either.
                AutoDisposableList<IMailboxMail> list = new AutoDisposableList<IMailboxMail>((maxRescanCount != int.MaxValue) ? maxRescanCount : 20);
                // mailCount is compared before it is raised. For example, with maxMailCount 3 the loop
                // reads rows while mailCount is 0, 1 and 2, and stops when mailCount reaches 3.
                while (!recordset.EOF && ((maxMailCount == int.MaxValue) || (mailCount++ < maxMailCount)))
                {
                    ADODB.Fields fields = null;
                    try
                    {
                        fields = recordset.Fields;
                        // Rows of another content class, or without a URL, are skipped but have
                        // already used one of the maxMailCount slots.
                        if (Functions.StringCompareIgnoreCase(ADOHelper.GetString(fields, "DAV:contentclass"), "urn:content-classes:message"))
                        {
                            string path = ADOHelper.GetString(fields, "http://schemas.microsoft.com/exchange/permanenturl");
                            if (!string.IsNullOrEmpty(path))
                            {
                                // The item is built from the escaped URL, not the one read from
                                // the row.
                                path = path.Replace("'", @"\'");
                                ExOleDbMailboxMail item = new ExOleDbMailboxMail(path, false);
                                // From here fields refers to the item's own properties, so the
                                // writes below go to the item and not to the query row.
                                fields = item.Fields;
                                object rescanCount = ADOHelper.GetObject(fields, "http://www.pellalor.com/SEM/rescan/count");
                                // An existing count is raised by one, for example 2 becomes 3; a
                                // missing count is appended with the value 1.
                                if (rescanCount != null)
                                {
                                    ADOHelper.SetInt32(fields, "http://www.pellalor.com/SEM/rescan/count", Convert.ToInt32(rescanCount) + 1);
                                }
                                else
                                {
                                    fields.Append("http://www.pellalor.com/SEM/rescan/count", ADODB.DataTypeEnum.adInteger, 4, ADODB.FieldAttributeEnum.adFldUpdatable | ADODB.FieldAttributeEnum.adFldMayBeNull, 1);
                                }
                                // Only after the count is saved is the item added; if anything
                                // throws first, the item is left out and the loop continues with
                                // the next row.
                                fields.Update();
                                list.Add(item);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        fields = null;
                    }
                    recordset.MoveNext();
                }
                return list;
            }
            finally
            {
                ADOHelper.CloseRecordSet(ref recordset, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
        }

        /// <summary>
        /// Deletes non-hidden, non-folder items created before midnight of today's local date minus
        /// days. The date is formatted with "T00:00:00Z", so the store reads it as UTC midnight;
        /// with days 7, items created before 00:00Z seven days ago are deleted.
        /// </summary>
        public void DeleteMailsOlderThanDays(int days)
        {
            string query = PellaLor.Common.Datatypes.StringFormatter.SharedInstance.Format("SELECT \"http://schemas.microsoft.com/exchange/permanenturl\", \"urn:schemas:httpmail:read\" FROM SCOPE ('shallow traversal of \"{0}\"') WHERE \"DAV:isfolder\"=FALSE AND \"DAV:ishidden\"=FALSE AND \"DAV:creationdate\"<CAST(\"{1}T00:00:00Z\" AS 'dateTime')", new object[] { this._fullPath, DateTime.Today.AddDays(days * -1).ToString("yyyy-MM-dd") });
            ADODB.Connection connection = null;
            ADODB.Recordset recordset = null;
            try
            {
                connection = ADOObjectPool.Current.GetConnectionObject();
                connection.Provider = "ExOLEDB.DataSource";
                connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                recordset = ADOObjectPool.Current.GetRecordSetObject();
                recordset.Open(query, connection, ADODB.CursorTypeEnum.adOpenUnspecified, ADODB.LockTypeEnum.adLockUnspecified, -1);
                while (!recordset.EOF)
                {
                    // A row that fails to delete is skipped; MoveNext runs in finally so the loop
                    // advances either way.
                    try
                    {
                        recordset.Delete(ADODB.AffectEnum.adAffectCurrent);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        recordset.MoveNext();
                    }
                }
            }
            finally
            {
                ADOHelper.CloseRecordSet(ref recordset, true);
                ADOHelper.CloseConnection(ref connection, true);
            }
        }

        public void EmptyFolder()
        {
            // A negative count moves the cutoff forward: -100 sets it 100 days after today, so
            // every non-hidden, non-folder item created before then is deleted.
            this.DeleteMailsOlderThanDays(-100);
        }

        /// <summary>
        /// When no entry ID is cached, the folder record is opened to read it; a successful
        /// non-empty value is kept for later reads.
        /// </summary>
        public string ID
        {
            get
            {
                if (string.IsNullOrEmpty(this._entryID))
                {
                    ADODB.Connection connection = null;
                    ADODB.Record record = null;
                    ADODB.Fields fields = null;
                    try
                    {
                        connection = ADOObjectPool.Current.GetConnectionObject();
                        connection.Provider = "ExOLEDB.DataSource";
                        connection.Open(this._fullPath, string.Empty, string.Empty, -1);
                        record = ADOObjectPool.Current.GetRecordObject();
                        // adFailIfNotExists makes Open throw for a folder that is not there
                        // instead of creating it; the catch then leaves _entryID as it was, so the
                        // getter returns null or empty and tries again on the next read.
                        record.Open(this._fullPath, connection, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adFailIfNotExists, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, string.Empty, string.Empty);
                        fields = record.Fields;
                        this._entryID = ADOHelper.GetEntryID(fields, ExOleDbMapiPropertyDefinitions.PropEntryID);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        fields = null;
                        ADOHelper.CloseRecord(ref record, true);
                        ADOHelper.CloseConnection(ref connection, true);
                    }
                }
                return this._entryID;
            }
        }

        /// <summary>
        /// Only the user reference is dropped; no connection or recordset lives between calls,
        /// since each method closes its own.
        /// </summary>
        public void Dispose()
        {
            this._user = null;
            GC.SuppressFinalize(this);
        }
    }
}
