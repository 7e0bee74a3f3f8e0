/*
 * Stores quarantined e-mails in a SQLite file under the configured default database path. Each
 * mail is split into a metadata row in QuarantinedEmailsEx and a content row in
 * QuarantinedEmailData, joined by mailID. Most operations validate the database lazily, open a
 * fresh connection, run under the base class writer lock, and log and swallow exceptions;
 * QuarantineEmail is the exception and rethrows. When validation finds a legacy QuarantinedEmails
 * table, a background thread moves its rows into the two new tables in batches, and while that
 * thread reference is set the queries also read, update and delete the legacy table. Paged listing
 * uses one caller-held connection from GetQuarantineDatabaseConnection through Prepare, then
 * repeated Get calls, optionally SetNotificationState, and finally Finish. These calls share a
 * per-user table named GetQuarantinedEmailList followed by the user's GUID without hyphens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Compression;

namespace PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite
{
    /// <summary>
    /// SQLite QuarantineServerDataProvider class which handle
    /// the quarantine data structures with a SQLite datafile.
    /// </summary>
    internal sealed class QuarantineServerDataProvider : BasicDataProvider, IQuarantineServerDataProvider
    {
        /// <summary>
        /// File name only; GetDatabaseSource joins it with Configuration.DefaultDatabasePath to
        /// form the full path used in the connection string.
        /// </summary>
        private const string DATABASE_FILENAME = "quarantine.dat";
        /// <summary>
        /// Non-null while the legacy-table conversion thread runs. Every query that checks it
        /// switches to statements that also cover QuarantinedEmails. It is set in ValidateDatabase
        /// and cleared by the thread itself when it stops.
        /// </summary>
        private Thread _thrConvert = null;

        /// <summary>
        /// Creates the one instance of QuarantineServerDataProvider
        /// </summary>
        public QuarantineServerDataProvider()
        {
            // Registers two embedded XML resources by their full manifest names, together with
            // this assembly, so the names must match the resources compiled into it.
            AddDatabaseResource(
                "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.Resources.DBStructure.xml",
                "PellaLor.Common.Policy.PolicyAction.Quarantine.Data.SQLite.Resources.DBData.xml",
                Assembly.GetExecutingAssembly());

            // The full file path feeds both the connection string and the directory check below.
            string dataSource = this.GetDatabaseSource;
            // DEFAULT_CONNECTION_PARAMETERS is appended directly after the semicolon, so it must
            // hold the remaining key=value pairs.
            DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, dataSource);
            // The containing directory must exist before the first connection, because SQLite
            // creates the file but not missing folders.
            FileHelper.EnsureFileDirectoryExists(dataSource, this.DatabaseFilename);
        }


	    #region Interface implementation

	    /// <summary>
        /// Gets the path of the database source.
        /// </summary>
        public string GetDatabaseSource
        {
            // The result is the default database path with quarantine.dat appended, for example
            // <path>\quarantine.dat.
            get { return Path.Combine(Configuration.DefaultDatabasePath, this.DatabaseFilename); }
        }

        /// <summary>
        /// Gets the name of the database file.
        /// </summary>
        public string DatabaseFilename
        {
            get { return DATABASE_FILENAME; }
        }

        public override bool IsSupportedBySolution
        {
            get { return true; }
        }

        public override string DatabaseLogicalName
        {
            get { return "Quarantine"; }
        }

        public override bool ConvertTo(IDatabaseObject destinationDb)
        {
            return base.ConvertTo(destinationDb);
        }

        /// <summary>
        /// Called by the base class conversion for each table it copies into this database. Before
        /// delegating, it sets the inherited _destinationColumnDefinition to the DbType of every
        /// column of the two known tables. For any other table name the field keeps whatever
        /// definition it already held. At most one of the two blocks runs, since the names differ.
        /// The column order here matches the positional INSERT used by the conversion thread.
        /// </summary>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (Functions.StringCompareIgnoreCase(tableName, "QuarantinedEmailData"))
            {
                // Capacity equals the three columns added below; the second table uses twelve.
                _destinationColumnDefinition = new Dictionary<string, DbType>(3);
                _destinationColumnDefinition.Add("mailID", DbType.String);
                _destinationColumnDefinition.Add("mailDataLength", DbType.Int32);
                _destinationColumnDefinition.Add("mailData", DbType.Binary);
            }
            if (Functions.StringCompareIgnoreCase(tableName, "QuarantinedEmailsEx"))
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(12);
                _destinationColumnDefinition.Add("uniqueUserID", DbType.String);
                _destinationColumnDefinition.Add("mailID", DbType.String);
                _destinationColumnDefinition.Add("mailDataLength", DbType.Int32);
                _destinationColumnDefinition.Add("mailSubject", DbType.String);
                _destinationColumnDefinition.Add("mailExtract", DbType.String);
                _destinationColumnDefinition.Add("mailFrom", DbType.String);
                _destinationColumnDefinition.Add("mailTo", DbType.String);
                _destinationColumnDefinition.Add("createtimeUTC", DbType.Int64);
                _destinationColumnDefinition.Add("notificationState", DbType.Boolean);
                _destinationColumnDefinition.Add("notificationTimeStamp", DbType.Int64);
                _destinationColumnDefinition.Add("compressionType", DbType.Int32);
                _destinationColumnDefinition.Add("originalLength", DbType.Int32);
            }

            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }

        /// <summary>
        /// The same text is returned whatever languageId is passed.
        /// </summary>
        public string GetModuleFullName(int languageId)
        {
            return "SQLite DataProvider";
        }

        public string GetModuleDescription(int languageId)
        {
            return "SQLite Data Provider";
        }

        /// <summary>
        /// Returns a wrapper around a new connection. The caller passes it back into Prepare, Get,
        /// SetNotificationState and Finish, which cast it to
        /// QuarantineDatabaseConnection&lt;SQLiteConnectionEx&gt;, so it must come from this
        /// provider.
        /// </summary>
        public IQuarantineDatabaseConnection GetQuarantineDatabaseConnection()
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            return new QuarantineDatabaseConnection<SQLiteConnectionEx>(CreateConnection());
        }

        /// <summary>
        /// The wrapper handed in here is neither closed nor disposed by this method.
        /// </summary>
        public void ReleaseQuarantineDatabaseConnection(IQuarantineDatabaseConnection dbConnection)
        {
            // no need to do anything here since every conneciton is fresh and dropped right after use
        }

        public void DeleteQuarantineEmailList(Guid[] mailIDs)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }
            if (mailIDs == null || mailIDs.Length == 0)
            {
                return;
            }

            try
            {
                // The writer lock serialises this method against the conversion thread and every
                // other locked method of this class.
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        // The conversion state is read once, so the chosen statement text stays
                        // fixed for the whole batch.
                        if (_thrConvert == null)
                        {
                            command.CommandText =
                                "DELETE FROM QuarantinedEmailsEx WHERE mailID=@mailID;"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID=@mailID;";
                        }
                        else
                        {
                            command.CommandText =
                                "DELETE FROM QuarantinedEmails WHERE mailID=@mailID;"
                                + "DELETE FROM QuarantinedEmailsEx WHERE mailID=@mailID;"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID=@mailID;";
                        }
                        SQLiteParameter parameter = null;

                        // One execution per ID runs all statements of the text with the same
                        // @mailID binding. Unknown IDs simply delete nothing.
                        for (int i = 0, n = mailIDs.Length; i != n; ++i)
                        {
                            command.Parameters.Clear();

                            parameter = new SQLiteParameter("@mailID", DbType.String);
                            parameter.Value = mailIDs[i].ToString();
                            command.Parameters.Add(parameter);

                            command.ExecuteNonQuery();
                        }
                    }

                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Deletes a user's mails whose createtimeUTC is strictly older than now minus
        /// retentionDays. With retentionDays 30, a mail quarantined 31 days ago is removed and one
        /// from 29 days ago is kept. With 0, every mail created before this moment is removed.
        /// </summary>
        public void DeleteQuarantineEmailList(Guid uniqueUserID, int retentionDays)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        // The cutoff is a UTC FILETIME count, the same unit that is stored in
                        // createtimeUTC.
                        long retetionTime = DateTime.UtcNow.AddDays(retentionDays * -1).ToFileTimeUtc();

                        if (_thrConvert == null)
                        {
                            // The IDs are collected into a temp table first, because the metadata
                            // rows holding uniqueUserID and createtimeUTC are deleted before the
                            // content rows, which carry only mailID.
                            command.CommandText =
                                "CREATE TEMP TABLE DeleteQuarantinedEmailsTmp (mailID TEXT);"
                                + "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID AND createtimeUTC<@retetionTime;"
                                + "DELETE FROM QuarantinedEmailsEx WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DROP TABLE DeleteQuarantinedEmailsTmp;";
                        }
                        else
                        {
                            // During conversion, IDs are gathered from both the new and the legacy
                            // table, and all three tables are cleaned with that combined list.
                            command.CommandText =
                                "CREATE TEMP TABLE DeleteQuarantinedEmailsTmp (mailID TEXT);"
                                + "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID AND createtimeUTC<@retetionTime;"
                                + "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmails"
                                + " WHERE uniqueUserID=@userID AND createtimeUTC<@retetionTime;"
                                + "DELETE FROM QuarantinedEmailsEx WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DELETE FROM QuarantinedEmails WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DROP TABLE DeleteQuarantinedEmailsTmp;";
                        }

                        // Both parameters are bound once, since the whole multi-statement text
                        // runs in a single execution.
                        SQLiteParameter parameter = new SQLiteParameter("@userID", DbType.String);
                        parameter.Value = uniqueUserID.ToString();
                        command.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@retetionTime", DbType.Int64);
                        parameter.Value = retetionTime;
                        command.Parameters.Add(parameter);

                        command.ExecuteNonQuery();
                    }

                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Wraps the single ID in a one-element list so both overloads share one code path.
        /// </summary>
        public void EmptyQuarantineEmailList(Guid uniqueUserID)
        {
            List<Guid> idList = new List<Guid>(1);
            idList.Add(uniqueUserID);
            EmptyQuarantineEmailList(idList);
        }

        /// <summary>
        /// Deletes every mail of each listed user in one transaction. The temp table is created
        /// once and emptied at the end of each user's statements, so one user's IDs never carry
        /// into the next. A null list throws inside the try, after the temp table was created, and
        /// goes through the logging and drop path below.
        /// </summary>
        public void EmptyQuarantineEmailList(List<Guid> uniqueUserIDList)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        // Created in its own execution before the loop, because it must survive
                        // across all per-user executions.
                        command.CommandText =
                            "CREATE TEMP TABLE DeleteQuarantinedEmailsTmp (mailID TEXT);";
                        command.ExecuteNonQuery();
                        if (_thrConvert == null)
                        {
                            // Metadata rows are deleted by user ID directly. Content rows, which
                            // have no user column, are deleted through the mailIDs captured just
                            // before.
                            command.CommandText =
                                "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;"
                                + "DELETE FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DELETE FROM DeleteQuarantinedEmailsTmp;";
                        }
                        else
                        {
                            // The legacy branch gathers IDs from both tables before deleting by
                            // user from each, then removes content by the combined ID list.
                            command.CommandText =
                                "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;"
                                + "INSERT INTO DeleteQuarantinedEmailsTmp SELECT mailID FROM QuarantinedEmails"
                                + " WHERE uniqueUserID=@userID;"
                                + "DELETE FROM QuarantinedEmails"
                                + " WHERE uniqueUserID=@userID;"
                                + "DELETE FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;"
                                + "DELETE FROM QuarantinedEmailData WHERE mailID IN (SELECT mailID FROM DeleteQuarantinedEmailsTmp);"
                                + "DELETE FROM DeleteQuarantinedEmailsTmp;";
                        }

                        SQLiteParameter parameter = null;
                        // An empty list skips the loop, leaving only the create and drop of the
                        // temp table.
                        for (int i = 0, n = uniqueUserIDList.Count; i != n; ++i)
                        {
                            command.Parameters.Clear();
                            parameter = new SQLiteParameter("@userID", DbType.String);
                            parameter.Value = uniqueUserIDList[i].ToString();
                            command.Parameters.Add(parameter);
                            command.ExecuteNonQuery();
                        }

                        // The temp table is dropped inside the transaction, before the commit.
                        command.CommandText = "DROP TABLE DeleteQuarantinedEmailsTmp;";
                        command.ExecuteNonQuery();
                    }

                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
                // After logging, a drop of the temp table is attempted on a new connection. Any
                // error from that attempt is ignored and the lock is still released in finally.
                try
                {
                    SQLiteConnectionEx dbConnection = CreateConnection();
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        command.CommandText =
                            "DROP TABLE DeleteQuarantinedEmailsTmp;";
                        command.ExecuteNonQuery();
                    }
                }
                catch
                {
                    // best effort from this place
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The cast runs outside the private method's try, so a connection of another type surfaces
        /// as an InvalidCastException to the caller.
        /// </summary>
        public bool FinishGetQuarantinedEmailList(Guid uniqueUserID, IQuarantineDatabaseConnection dbConnection)
        {
            return this.FinishGetQuarantinedEmailList(uniqueUserID, ((QuarantineDatabaseConnection<SQLiteConnectionEx>)dbConnection).InnerConnection);
        }

        /// <summary>
        /// Drops the user's paging table created by Prepare. Because of IF EXISTS, repeated calls
        /// still return true. Any failure is logged at Debug level and yields false. Prepare also
        /// calls this to clear a leftover table before retrying.
        /// </summary>
        private bool FinishGetQuarantinedEmailList(Guid uniqueUserID, SQLiteConnectionEx dbConnection)
        {
            try
            {
                AcquireWriterLock();
                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        // GUID text without its four hyphens leaves 32 hex characters, which is
                        // what keeps the formatted table name a valid identifier.
                        string key = uniqueUserID.ToString().Replace("-", String.Empty);
                        command.CommandText = StringFormatter.SharedInstance.Format(
                            "DROP TABLE IF EXISTS GetQuarantinedEmailList{0};",
                            key);
                        command.ExecuteNonQuery();
                    }

                    dbTransaction.Commit();
                    return true;
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Debug);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            return false;
        }

        public QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserID, long lastSeenEntryID, int numberOfEntries, IQuarantineDatabaseConnection dbConnection)
        {
            // The cast to the concrete wrapper happens here, outside any try, as in the other
            // connection-taking wrappers.
            return this.GetQuarantinedEmailList(uniqueUserID, lastSeenEntryID, numberOfEntries, ((QuarantineDatabaseConnection<SQLiteConnectionEx>)dbConnection).InnerConnection);
        }

        /// <summary>
        /// Reads one page from the user's paging table, whose entryID runs 1, 2, 3 in newest-first
        /// order. Rows with entryID greater than lastSeenEntryID are taken, capped unless
        /// numberOfEntries is Int32.MaxValue. Example: lastSeenEntryID 0 with 20 gives entries
        /// 1–20, and a next call with 20 gives 21–40. Mails deleted since Prepare drop out of the
        /// join, so a page can hold fewer rows.
        /// </summary>
        private QuarantinedEmailList GetQuarantinedEmailList(Guid uniqueUserID, long lastSeenEntryID, int numberOfEntries, SQLiteConnectionEx dbConnection)
        {
            QuarantinedEmailList list = new QuarantinedEmailList();
            try
            {
                AcquireWriterLock();

                using (IDbCommand command = dbConnection.CreateCommand())
                {
                    // Nothing here checks that Prepare ran. A missing paging table makes the query
                    // fail, and the error is logged.
                    if (_thrConvert == null)
                    {
                        // When lastSeenEntryID is Int64.MinValue the upper bound is
                        // numberOfEntries itself, giving entries 1–20 for 20. Adding 20 to
                        // MinValue would yield a large negative bound and an empty page.
                        command.CommandText = StringFormatter.SharedInstance.Format(
                            "SELECT t.entryID,q.mailID,q.createtimeUTC,q.mailSubject,q.mailExtract,q.mailFrom,q.mailTo,q.notificationState"
                            + " FROM GetQuarantinedEmailList{0} t, QuarantinedEmailsEx q"
                            + " WHERE t.mailID=q.mailID AND t.entryID>{1}{2}"
                            + " ORDER BY t.entryID;",
                            uniqueUserID.ToString().Replace("-", String.Empty),
                            lastSeenEntryID,
                            numberOfEntries != Int32.MaxValue ? " AND t.entryID<=" + (lastSeenEntryID == Int64.MinValue ? numberOfEntries : (lastSeenEntryID + numberOfEntries)) : "");
                    }
                    else
                    {
                        // The same window is applied to the legacy and the new table. UNION merges
                        // the two and removes identical rows, and the outer ORDER BY keeps the
                        // page in entryID order.
                        command.CommandText = StringFormatter.SharedInstance.Format(
                            "SELECT t.entryID,q.mailID,q.createtimeUTC,q.mailSubject,q.mailExtract,q.mailFrom,q.mailTo,q.notificationState"
                            + " FROM GetQuarantinedEmailList{0} t, QuarantinedEmails q"
                            + " WHERE t.mailID=q.mailID AND t.entryID>{1}{2}"
                            + " UNION"
                            + " SELECT t.entryID,q.mailID,q.createtimeUTC,q.mailSubject,q.mailExtract,q.mailFrom,q.mailTo,q.notificationState"
                            + " FROM GetQuarantinedEmailList{0} t, QuarantinedEmailsEx q"
                            + " WHERE t.mailID=q.mailID AND t.entryID>{1}{2}"
                            + " ORDER BY t.entryID;",
                            uniqueUserID.ToString().Replace("-", String.Empty),
                            lastSeenEntryID,
                            numberOfEntries != Int32.MaxValue ? " AND t.entryID<=" + (lastSeenEntryID == Int64.MinValue ? numberOfEntries : (lastSeenEntryID + numberOfEntries)) : "");
                    }

                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(command.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            // createtimeUTC is read back as a UTC FILETIME. The notification flag
                            // is true only when the stored byte is exactly 1.
                            list.Add(new QuarantinedEmailListEntry(
                                    reader.GetInt64(0),
                                    uniqueUserID,
                                    new Guid(reader.GetString(1)),
                                    DateTime.FromFileTimeUtc(reader.GetInt64(2)),
                                    reader.GetString(3),
                                    reader.GetString(4),
                                    reader.GetString(5),
                                    reader.GetString(6),
                                    reader.GetByte(7) == 0x1));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // An error while reading leaves any entries already added in the returned list.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            // return the list with entries or empty if failure.
            return list;
        }

        /// <summary>
        /// Loads one mail's owner, stored content, compression type and original length by its ID,
        /// joining metadata and content rows. Only the first row read is used. The byte array is
        /// sized from the content table's mailDataLength, so that value must equal the stored blob
        /// length.
        /// </summary>
        public void GetQuarantinedEmail(Guid uniqueMailID, out Guid uniqueUserID, out byte[] mailData, out CompressionTypeEnum compressionType, out int originalLength)
        {
            // An unknown mail leaves mailData null, which the callers test for.
            uniqueUserID = Guid.Empty;
            // The out values are assigned before validation so that every return path, including
            // exceptions, leaves them defined.
            mailData = null;
            compressionType = CompressionTypeEnum.None;
            originalLength = 0;

            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();
                using (SQLiteConnectionEx dbConnection = CreateConnection())
                using (IDbCommand command = dbConnection.CreateCommand())
                {
                    command.CommandText =
                        "SELECT q.uniqueUserID,d.mailDataLength,d.mailData,q.compressionType,q.originalLength"
                        + " FROM QuarantinedEmailsEx q, QuarantinedEmailData d"
                        + " WHERE q.mailID=@mailID AND d.mailID=q.mailID;";
                    // The legacy SELECT is prefixed with UNION ALL, so both tables are searched
                    // with the same @mailID binding, and the column order matches the join query.
                    if (_thrConvert != null)
                    {
                        // During conversion the mail may still sit in the old table, which holds
                        // its content itself.
                        command.CommandText =
                            "SELECT uniqueUserID,mailDataLength,mailData,compressionType,originalLength"
                            + " FROM QuarantinedEmails WHERE mailID=@mailID UNION ALL "
                            + command.CommandText;
                    }
                    SQLiteParameter parameter = new SQLiteParameter("@mailID", DbType.String);
                    parameter.Value = uniqueMailID.ToString();
                    command.Parameters.Add(parameter);

                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(command.ExecuteReader()))
                    {
                        if (reader.Read())
                        {
                            uniqueUserID = new Guid(reader.GetString(0));
                            mailData = new byte[reader.GetInt32(1)];
                            // Copies exactly mailDataLength bytes starting at offset 0 of the blob
                            // into the array.
                            reader.GetBytes(2, 0, mailData, 0, mailData.Length);
                            compressionType = (CompressionTypeEnum)reader.GetInt32(3);
                            originalLength = reader.GetInt32(4);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // On failure mailData is forced back to null, so callers see the unknown-mail
                // result, although other out values may already hold data from the row.
                mailData = null;
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns the IDs of all mails of one user. During conversion, UNION covers both tables
        /// and collapses duplicates. Failure logs and returns an empty or partly filled list.
        /// </summary>
        public List<Guid> GetQuarantinedEmailIdList(Guid uniqueUserID)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            List<Guid> list = new List<Guid>();

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbCommand command = dbConnection.CreateCommand())
                {
                    if (_thrConvert == null)
                    {
                        command.CommandText = "SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;";
                    }
                    else
                    {
                        command.CommandText = "SELECT mailID FROM QuarantinedEmails"
                                + " WHERE uniqueUserID=@userID"
                                + " UNION "
                                + "SELECT mailID FROM QuarantinedEmailsEx"
                                + " WHERE uniqueUserID=@userID;";
                    }
                    SQLiteParameter parameter = new SQLiteParameter("@userID", DbType.String);
                    parameter.Value = uniqueUserID.ToString();
                    command.Parameters.Add(parameter);

                    using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(command.ExecuteReader()))
                    {
                        while (reader.Read())
                        {
                            list.Add(new Guid(reader.GetString(0)));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            return list;
        }

        /// <summary>
        /// Reassigns all mails of the users at positions 1 and after to the user at position 0, in
        /// one transaction. Example: [A, B, C] moves B's and C's mails to A. A one-element list
        /// changes nothing, and a null or empty list returns after validation.
        /// </summary>
        public void MergeQuarantineEmailList(List<Guid> uniqueIDList)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            if (uniqueIDList == null || uniqueIDList.Count == 0)
            {
                return;
            }

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        SQLiteParameter parameter = null;
                        if (_thrConvert == null)
                        {
                            command.CommandText =
                                "UPDATE QuarantinedEmailsEx SET uniqueUserID=@newUserID WHERE uniqueUserID=@oldUserID;";
                        }
                        else
                        {
                            command.CommandText =
                                "UPDATE QuarantinedEmailsEx SET uniqueUserID=@newUserID WHERE uniqueUserID=@oldUserID;"
                                + "UPDATE QuarantinedEmails SET uniqueUserID=@newUserID WHERE uniqueUserID=@oldUserID;";
                        }

                        // Starting at 1 skips the target itself. The != test is sound because
                        // Count is at least 1 here.
                        for (int i = 1, n = uniqueIDList.Count; i != n; ++i)
                        {
                            command.Parameters.Clear();

                            parameter = new SQLiteParameter("@newUserID", DbType.String);
                            parameter.Value = uniqueIDList[0].ToString();
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@oldUserID", DbType.String);
                            parameter.Value = uniqueIDList[i].ToString();
                            command.Parameters.Add(parameter);

                            command.ExecuteNonQuery();
                        }
                    }

                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Builds the user's paging table on the caller's connection, ordered newest first, so
        /// later Get calls can page through it by entryID.
        /// </summary>
        public bool PrepareGetQuarantinedEmailList(Guid uniqueUserID, bool forNotificationMail, IQuarantineDatabaseConnection dbConnection)
        {
            return PrepareGetQuarantinedEmailList(uniqueUserID, forNotificationMail, ((QuarantineDatabaseConnection<SQLiteConnectionEx>)dbConnection).InnerConnection);
        }

        /// <summary>
        /// The table is a regular table, not TEMP, so it stays in the file until Finish drops it.
        /// If the build fails, Finish is run once on the same connection to clear any leftover
        /// state and the build is retried. A second failure is logged at Debug level and returns
        /// false, so this method reports failure by result rather than by throwing.
        /// </summary>
        private bool PrepareGetQuarantinedEmailList(Guid uniqueUserID, bool forNotificationMail, SQLiteConnectionEx dbConnection)
        {
            try
            {
                AcquireWriterLock();
                bool finishDone = false;
                do
                {
                    try
                    {
                        using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                        {
                            using (IDbCommand command = dbConnection.CreateCommand())
                            {
                                if (_thrConvert == null)
                                {
                                    // The GUID goes into the SQL as quoted text in its hyphenated
                                    // form, matching how uniqueUserID is stored. With
                                    // forNotificationMail, only mails whose notificationState is 0
                                    // are listed. Inserting NULL into the INTEGER PRIMARY KEY
                                    // numbers rows 1, 2, 3 in insert order, which becomes the
                                    // entryID paging order.
                                    command.CommandText = StringFormatter.SharedInstance.Format(
                                        "DROP TABLE IF EXISTS GetQuarantinedEmailList{2};"
                                        + "CREATE TABLE GetQuarantinedEmailList{2} (entryID INTEGER PRIMARY KEY,mailID TEXT);"
                                        + "INSERT INTO GetQuarantinedEmailList{2} SELECT NULL,mailID FROM QuarantinedEmailsEx"
                                        + " WHERE uniqueUserID='{0}'{1} ORDER BY createtimeUTC DESC;",
                                        uniqueUserID.ToString(),
                                        forNotificationMail ? " AND notificationState=" + (byte)0 : "",
                                        uniqueUserID.ToString().Replace("-", String.Empty));
                                }
                                else
                                {
                                    // During conversion, rows from both tables are staged in a
                                    // TEMP table with their creation time first. The paging table
                                    // is then filled from that staging table in one ordered
                                    // insert, so the numbering follows date across both sources.
                                    command.CommandText = StringFormatter.SharedInstance.Format(
                                        "DROP TABLE IF EXISTS GetQuarantinedEmailList{2};"
                                        +"CREATE TEMP TABLE GetQuarantinedEmailList{2}_TMP (mailID TEXT,createtimeUTC INTEGER);"
                                        + "CREATE TABLE GetQuarantinedEmailList{2} (entryID INTEGER PRIMARY KEY,mailID TEXT);"
                                        + "INSERT INTO GetQuarantinedEmailList{2}_TMP SELECT mailID,createtimeUTC FROM QuarantinedEmails"
                                        + " WHERE uniqueUserID='{0}'{1};"
                                        + "INSERT INTO GetQuarantinedEmailList{2}_TMP SELECT mailID,createtimeUTC FROM QuarantinedEmailsEx"
                                        + " WHERE uniqueUserID='{0}'{1};"
                                        + "INSERT INTO GetQuarantinedEmailList{2} SELECT NULL,mailID FROM GetQuarantinedEmailList{2}_TMP"
                                        + " ORDER BY createtimeUTC DESC;"
                                        + "DROP TABLE GetQuarantinedEmailList{2}_TMP;",
                                        uniqueUserID.ToString(),
                                        forNotificationMail ? " AND notificationState=" + (byte)0 : "",
                                        uniqueUserID.ToString().Replace("-", String.Empty));
                                }
                                command.ExecuteNonQuery();
                            }

                            dbTransaction.Commit();
                            return true;
                        }
                    }
                    catch (Exception exc)
                    {
                        // The flag limits recovery to a single retry, so a persistent error cannot
                        // loop.
                        if (finishDone)
                        {
                            // this cannot be done again
                            if (ExceptionLog.Enabled)
                            {
                                ExceptionLog.Publish(exc, ExceptionLevelEnum.Debug);
                            }
                            return false;
                        }

                        FinishGetQuarantinedEmailList(uniqueUserID, dbConnection);
                        finishDone = true;
                        // try again after FinishGetQuarantinedEmailList
                    }
                }
                while (true);
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Counts the user's mails in QuarantinedEmailsEx only, so legacy rows not yet converted
        /// are not included. Errors are logged and give 0, the same as an empty quarantine.
        /// </summary>
        public uint GetQuarantineEmailCount(Guid uniqueUserID)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbCommand command = dbConnection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(mailID) FROM QuarantinedEmailsEx"
                            + " WHERE uniqueUserID=@uniqueUserID;";
                    SQLiteParameter parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                    parameter.Value = uniqueUserID.ToString();
                    command.Parameters.Add(parameter);

                    object result = command.ExecuteScalar();
                    // COUNT returns one row, and the DBNull check only guards the conversion to
                    // uint.
                    return IsDbNull(result) ? 0 : Convert.ToUInt32(result);
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }

            return 0;
        }

        public void QuarantineEmail(QuarantinedEmail emailData)
        {
            QuarantineEmail(new QuarantinedEmail[] { emailData });
        }

        public void QuarantineEmail(QuarantinedEmail[] emailData)
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                AcquireWriterLock();
                SQLiteConnectionEx dbConnection = CreateConnection();

                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        byte[] buffer = null;
                        SQLiteParameter parameter = null;

                        command.CommandText =
                            "INSERT INTO QuarantinedEmailsEx (uniqueUserID,mailID,mailDataLength,createtimeUTC,notificationState,notificationTimeStamp,mailSubject,mailExtract,mailFrom,mailTo,compressionType,originalLength) VALUES (@uniqueUserID,@mailID,@mailDataLength,@date,0,0,@subject,@extract,@mailFrom,@mailTo,@compressionType,@originalLength);"
                            + "INSERT INTO QuarantinedEmailData (mailID, mailDataLength, mailData) VALUES (@mailID, @mailDataLength, @mailData);";

                        foreach (QuarantinedEmail currentEmail in emailData)
                        {
                            command.Parameters.Clear();

                            parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                            parameter.Value = currentEmail.UniqueUserID.ToString();
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@mailID", DbType.String);
                            parameter.Value = currentEmail.UniqueMailID.ToString();
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@mailDataLength", DbType.Int32);
                            parameter.Value = currentEmail.Buffer.Length;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@date", DbType.Int64);
                            // ToFileTime yields a UTC-based FILETIME, which readers turn back with
                            // FromFileTimeUtc and which the retention cutoff compares against.
                            parameter.Value = currentEmail.CreatetimeUTC.ToFileTime();
                            command.Parameters.Add(parameter);

                            // The internal buffer may be larger than the valid length. In that
                            // case a trimmed copy is stored instead: for Length 1000 in a
                            // 4096-byte buffer, only the 1000 valid bytes are written.
                            buffer = currentEmail.Buffer.InternalBuffer;
                            if (currentEmail.Buffer.Length != buffer.Length)
                            {
                                buffer = currentEmail.Buffer.GetBufferCopy();
                            }
                            parameter = new SQLiteParameter("@mailData", DbType.Binary);
                            parameter.Value = buffer;
                            command.Parameters.Add(parameter);
                            // dispose earlier allocated buffer if any
                            buffer = null;

                            parameter = new SQLiteParameter("@subject", DbType.String);
                            parameter.Value = currentEmail.Subject;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@extract", DbType.String);
                            parameter.Value = currentEmail.Extract;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@mailFrom", DbType.String);
                            parameter.Value = currentEmail.From;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@mailTo", DbType.String);
                            parameter.Value = currentEmail.To;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@compressionType", DbType.Int32);
                            parameter.Value = (int)currentEmail.CompressionType;
                            command.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@originalLength", DbType.Int32);
                            parameter.Value = currentEmail.OriginalLength;
                            command.Parameters.Add(parameter);

                            command.ExecuteNonQuery();
                        }
                    }

                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
                throw;
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Sets the notification state of every mail listed in the user's paging table, so it
        /// belongs between Prepare and Finish. Mails added after Prepare are not touched. Without a
        /// paging table the update fails and the error is only logged.
        /// </summary>
        public void SetQuarantinedEmailNotificationState(Guid uniqueUserID, QuarantinedEmailNotificationStateEnum notificationState, IQuarantineDatabaseConnection dbConnection)
        {
            this.SetQuarantinedEmailNotificationState(uniqueUserID, notificationState, ((QuarantineDatabaseConnection<SQLiteConnectionEx>)dbConnection).InnerConnection);
        }

        private void SetQuarantinedEmailNotificationState(Guid uniqueUserID, QuarantinedEmailNotificationStateEnum notificationState, SQLiteConnectionEx dbConnection)
        {
            try
            {
                AcquireWriterLock();
                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        if (_thrConvert == null)
                        {
                            // The enum is written as its byte value, matching the byte that
                            // GetQuarantinedEmailList compares with 1.
                            command.CommandText = StringFormatter.SharedInstance.Format(
                            "UPDATE QuarantinedEmailsEx SET notificationState={0} WHERE mailID IN (SELECT mailID FROM GetQuarantinedEmailList{1});",
                            (byte)notificationState,
                            uniqueUserID.ToString().Replace("-", String.Empty));
                        }
                        else
                        {
                            command.CommandText = StringFormatter.SharedInstance.Format(
                            "UPDATE QuarantinedEmailsEx SET notificationState={0} WHERE mailID IN (SELECT mailID FROM GetQuarantinedEmailList{1});"
                            + "UPDATE QuarantinedEmails SET notificationState={0} WHERE mailID IN (SELECT mailID FROM GetQuarantinedEmailList{1});",
                            (byte)notificationState,
                            uniqueUserID.ToString().Replace("-", String.Empty));
                        }
                        command.ExecuteNonQuery();
                    }
                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(exc);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Explicit interface implementation that passes straight through to the base class
        /// Compact.
        /// </summary>
        void IQuarantineServerDataProvider.Compact()
        {
            base.Compact();
        }

        #endregion

        #region Protected/private methods

        /// <summary>
        /// After a successful base validation, looks in sqlite_master for the legacy
        /// QuarantinedEmails table and, if it exists, starts the conversion thread and sets
        /// _thrConvert. Failures of this check are logged but do not change the returned validation
        /// result.
        /// </summary>
        public override bool ValidateDatabase()
        {
            bool validated = base.ValidateDatabase();
            if (validated)
            {
                // wake up conversion from old quarantine db
                try
                {
                    SQLiteConnectionEx dbConnection = CreateConnection();
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        command.CommandText = "SELECT tbl_name FROM sqlite_master WHERE type='table' AND tbl_name='QuarantinedEmails';";
                        object value = command.ExecuteScalar();
                        if (!IsDbNull(value))
                        {
                            // The thread keeps the default foreground status, so it finishes by
                            // observing Configuration.ShutdownFlag in its loop.
                            _thrConvert = new Thread(new ThreadStart(this.ConvertQuarantinedEmailsEx));
                            _thrConvert.Name = "QuarantineConvertQuarantinedEmailsEx";
                            _thrConvert.Start();
                        }
                    }
                }
                catch (Exception exc)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(exc, ExceptionLevelEnum.Security);
                    }
                }
            }
            return validated;
        }

        /// <summary>
        /// Moves legacy rows into the two new tables, up to 100 per transaction, once a second.
        /// After each batch it checks whether any legacy row remains; if none does, the legacy
        /// table is dropped in the same transaction and the thread ends. Example: 250 legacy rows
        /// take batches of 100, 100 and 50, and the third batch also drops the table. A failed
        /// batch is rolled back by disposing the transaction and retried on the next pass.
        /// </summary>
        private void ConvertQuarantinedEmailsEx()
        {
            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(
                    ActivityTypeEnum.Startup,
                    ActivityStatusEnum.Completed,
                    "Lazy QuarantinedEmails conversion procedure started");
            }

            while (!Configuration.ShutdownFlag)
            {
                try
                {
                    // The pause between batches lets other locked operations take the writer lock
                    // in between.
                    Thread.Sleep(1000);
                    AcquireWriterLock();

                    // The shutdown flag is checked again after the lock wait, which may have been
                    // long.
                    if (Configuration.ShutdownFlag)
                    {
                        break;
                    }

                    SQLiteConnectionEx dbConnection = CreateConnection();
                    using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                    {
                        using (IDbCommand command = dbConnection.CreateCommand())
                        {
                            // The legacy rows are inserted into QuarantinedEmailsEx positionally,
                            // so the new table's column order must match this SELECT list. Only
                            // the final SELECT produces rows, so ExecuteScalar returns its value,
                            // which is DBNull once the legacy table is empty.
                            command.CommandText =
                                "CREATE TEMP TABLE ConvertTmp (mailID TEXT)"
                                + ";INSERT INTO ConvertTmp SELECT mailID FROM QuarantinedEmails LIMIT "
                                + 100
                                + ";INSERT INTO QuarantinedEmailData SELECT q.mailID,q.mailDataLength,q.mailData"
                                + " FROM QuarantinedEmails q WHERE q.mailID IN (SELECT mailID FROM ConvertTmp)"
                                + ";INSERT INTO QuarantinedEmailsEx SELECT q.uniqueUserID,q.mailID,q.mailDataLength,q.mailSubject,q.mailExtract,q.mailFrom,q.mailTo,q.createtimeUTC,q.notificationState,q.notificationTimeStamp,q.compressionType,q.originalLength"
                                + " FROM QuarantinedEmails q WHERE q.mailID IN (SELECT mailID FROM ConvertTmp)"
                                + ";DELETE FROM QuarantinedEmails WHERE mailID IN (SELECT mailID FROM ConvertTmp)"
                                + ";DROP TABLE ConvertTmp"
                                + ";SELECT uniqueUserID FROM QuarantinedEmails LIMIT 1;";
                            object value = command.ExecuteScalar();
                            if (IsDbNull(value))
                            {
                                command.CommandText = "DROP TABLE QuarantinedEmails;";
                                command.ExecuteNonQuery();
                                // This commit covers the last batch and the table drop. The break
                                // then skips the outer commit, and the lock is released in
                                // finally.
                                dbTransaction.Commit();
                                _thrConvert = null;
                                break;
                            }
                        }

                        dbTransaction.Commit();
                    }
                }
                catch (Exception)
                {
                    // do nothing, we'll try again within a sec
                }
                finally
                {
                    ReleaseWriterLock();
                }
            }

            if (ActivityLog.Enabled)
            {
                ActivityLog.LogActivityEvent(
                    ActivityTypeEnum.Shutdown,
                    ActivityStatusEnum.Completed,
                    "Lazy QuarantinedEmails conversion procedure ended");
            }

            // Cleared on every exit path, including shutdown, so that later queries return to the
            // statements that use only the new tables.
            _thrConvert = null;
        }

        /// <summary>
        /// Copies each mail's mailDataLength from QuarantinedEmailsEx into the matching
        /// QuarantinedEmailData row, because GetQuarantinedEmail sizes its read buffer from the
        /// content table's value. All pairs are read into memory first, since the same command is
        /// reused for the updates once the reader is closed. Any error, such as a duplicate mailID
        /// failing Dictionary.Add, rolls back every update and is logged at Debug level.
        /// </summary>
        public void RunOnce_QuarantinedEmailData_UpdateMailDataLengthColumn()
        {
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            try
            {
                SQLiteConnectionEx dbConnection = CreateConnection();
                using (IDbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (IDbCommand command = dbConnection.CreateCommand())
                    {
                        // The command is tied explicitly to the transaction, so the reads and all
                        // later updates run inside it.
                        command.Transaction = dbTransaction;

                        command.CommandText =
                            "SELECT mailID, mailDataLength FROM QuarantinedEmailsEx;";
                        Dictionary<Guid, int> listMailDataLength = new Dictionary<Guid, int>();
                        using (SQLiteDataReaderEx reader = new SQLiteDataReaderEx(command.ExecuteReader()))
                        {
                            while (reader.Read())
                            {
                                listMailDataLength.Add(new Guid(reader.GetString(0)), reader.GetInt32(1));
                            }
                        }

                        // With no metadata rows there is nothing to update, and the empty
                        // transaction is simply committed.
                        if (listMailDataLength.Count > 0)
                        {
                            command.CommandText =
                                "UPDATE QuarantinedEmailData SET mailDataLength = @mailDataLength WHERE mailID = @mailID;";

                            foreach (KeyValuePair<Guid, int> kv in listMailDataLength)
                            {
                                command.Parameters.Clear();

                                SQLiteParameter parameter = new SQLiteParameter("@mailID", DbType.String);
                                parameter.Value = kv.Key.ToString();
                                command.Parameters.Add(parameter);

                                parameter = new SQLiteParameter("@mailDataLength", DbType.Int32);
                                parameter.Value = kv.Value;
                                command.Parameters.Add(parameter);

                                // A mailID with no content row updates nothing and causes no
                                // error.
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    dbTransaction.Commit();
                }
            }
            catch (Exception exc)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection moreInformation = new NameValueCollection(1);
                    moreInformation.Add("Method", "Error occurred in \"RunOnce_QuarantinedEmailData_UpdateMailDataLengthColumn\"");
                    ExceptionLog.Publish(exc, ExceptionLevelEnum.Debug, moreInformation);
                }
            }
        }

        #endregion
    }
}
