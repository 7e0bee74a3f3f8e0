/*
 * Stores the extended SMTP filtering state in one SQLite file: honeypot candidate e-mails waiting
 * to be reported, known mailboxes with deprecation flags, hourly routing counters and greylisting
 * entries. Each public method follows the same sequence. It validates the database on first use,
 * takes the writer lock, opens a connection and runs its statements on one command inside a
 * transaction. It then commits and releases the lock in finally. Signatures, compression and
 * decompression come from static helpers on the closed ExtendedSMTPFilteringDataManager type.
 * Failures are published to ExceptionLog when it is enabled and are not rethrown, so callers get a
 * default result such as null or false instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SQLite;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;

using PellaLor.Common;

using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Plugin.v1.Client.Filter;

using PellaLor.Common.IO;
using PellaLor.Common.Security;
using PellaLor.Common.IO.Compression;

using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Platform.IIS.SMTP;
using PellaLor.Enterprise.Platform.IIS.SMTP.IPC;
using PellaLor.Enterprise.Platform.IIS.SMTP.Datatypes;
using PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite;

namespace PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite
{
    /// <summary>
    /// The report data type must be a class with a parameterless constructor because
    /// GetReportCandidates creates a fresh instance for each candidate it returns. The manager type
    /// parameter fixes which closed ExtendedSMTPFilteringDataManager supplies the static signature,
    /// compression and support helpers used below.
    /// </summary>
    internal abstract class ExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>
        : BasicDataProvider, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData> 
        where TUserType : IEnterpriseUser
        where TEventSinkExtendedSMTPFilteringReportEmailData : class, IEventSinkExtendedSMTPFilteringReportEmailData<TMailDataType>, new()
        where TDataManager : ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>, new()
        where TDataProvider : class, IExtendedSMTPFilteringDataProvider<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData>
    {
        /// <summary>
        /// File name that GetDatabaseSource combines with the configured default database path.
        /// </summary>
        const string DATABASE_FILENAME = "esmtp.dat";

        /// <summary>
        /// Day of the last routing statistics cleanup. It starts at today's date at construction,
        /// so LogRoutedEmail first purges old statistics on its first call made on a later day.
        /// </summary>
        DateTime _cleanupStatisticsTimeStamp = DateTime.Today;
        
        
        /// <summary>
        /// Class constructor
        /// </summary>
        protected ExtendedSMTPFilteringDataProvider()
        {
            // Registers the embedded XML resources for table structure and initial data with the
            // base provider, before the connection string is built.
            AddDatabaseResource("PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite.Resources.DBStructure.xml", "PellaLor.Enterprise.Algorithms.ExtendedSMTPFiltering.Data.SQLite.Resources.DBData.xml", ResourcePathDefinitions.ResourceAssembly);
            string databaseSource = GetDatabaseSource;
            // The Data Source is the full file path from GetDatabaseSource, followed by the base
            // class's default connection parameters.
            DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, databaseSource);
            // The target directory is prepared here, at construction, before any method opens a
            // connection.
            PellaLor.Common.IO.FileHelper.EnsureFileDirectoryExists(databaseSource, DatabaseFilename);
        }

        /// <summary>
        /// Data source for the SQLite database
        /// </summary>
        public string GetDatabaseSource
        {
            // Full path of the database file; the constructor also uses it as the Data Source in
            // the connection string.
            get { return Path.Combine(Common.Configuration.DefaultDatabasePath, DatabaseFilename); }
        }

        /// <summary>
        /// Filename of the SQLite database file.
        /// </summary>
        public string DatabaseFilename
        {
            get { return DATABASE_FILENAME; }
        }

        /// <summary>
        /// Can be the currently loaded implementation supported by the currently used solution architecture
        /// </summary>
        public override bool IsSupportedBySolution
        {
            // Delegates to the static check on the closed manager type.
            get { return ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.IsSupportedBySolution; }
        }

        /// <summary>
        /// Name of the database
        /// </summary>
        public override string DatabaseLogicalName
        {
            // Logical name reported to the base provider; it is separate from the file name
            // esmtp.dat.
            get { return "Honeypot"; }
        }


        /// <summary>
        /// Logs that an e-mail to be logged into the honeypot.
        /// </summary>
        /// <param name="reportEmailData"></param>
        /// <param name="dtTimeoutUTC"></param>
        public void LogHoneypotCandidateEmail(TEventSinkExtendedSMTPFilteringReportEmailData reportEmailData, DateTime dtTimeoutUTC)
        {
            // The uncompressed bytes are read once here. They feed the signature and
            // originalLength, and are later replaced by the compressed form before being stored.
            byte[] mailDataAsBytes = reportEmailData.MailDataAsBytes;
            // Preferred compression. CompressEmail takes it by ref and may change it, so the value
            // stored in compressionType is only bound after that call.
            CompressionTypeEnum compressionType = CompressionTypeEnum.QuickLZ;

            // Lazy validation on first use; every public method of this class repeats it.
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            // Holds the statement currently being run so the catch block can attach it to the
            // exception log. It stays null if the failure happens before any SQL is chosen, and
            // the catch then publishes without it.
            string sql = null;
            try
            {
                // All database work of this class runs under the writer lock, and the finally
                // block releases it on every path.
                AcquireWriterLock();

                dbConnection = CreateConnection();
                // The lookup and the following insert or update share one transaction, so a
                // candidate is either fully written or not written at all.
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        SQLiteParameter parameter;

                        // Looks for an existing candidate with the same signature. It returns that
                        // candidate's recipient list, or null when no row exists.
                        sql = "SELECT originalrecipientaddresses FROM HoneypotCandidates WHERE signature=@signature;";
                        cmd.CommandText = sql;

                        parameter = new SQLiteParameter("@signature", System.Data.DbType.String);
                        // The signature is taken from the uncompressed bytes by the manager's
                        // CreateSignature. RevokeEmail uses the same call to find this row again.
                        parameter.Value = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CreateSignature(mailDataAsBytes);
                        cmd.Parameters.Add(parameter);

                        // The as-cast turns a missing row, or any value that is not a string, into
                        // null, and null selects the insert branch.
                        string existingOriginalRecipientAddresses = cmd.ExecuteScalar() as string;
                        if (existingOriginalRecipientAddresses == null)
                        {
                            sql = "INSERT INTO HoneypotCandidates (signature, originalrecipientaddresses, timeoutUTC, compressionType, originalLength, mailDataLength, mailData) VALUES (@signature, @originalrecipientaddresses, @timeoutUTC, @compressionType, @originalLength, @mailDataLength, @mailData);";
                            cmd.CommandText = sql;

                            // Addresses are stored as one string, each followed by a semicolon;
                            // for example, recipients a@x and b@y become "a@x;b@y;". The capacity
                            // is only a size hint of 40 characters per address.
                            StringBuilder originalRecipientAddresses = new StringBuilder(reportEmailData.HoneypotOriginalRecipientAddresses.Count * 40);
                            foreach (string originalRecipientAddress in reportEmailData.HoneypotOriginalRecipientAddresses)
                            {
                                originalRecipientAddresses.Append(originalRecipientAddress);
                                originalRecipientAddresses.Append(';');    
                            }

                            parameter = new SQLiteParameter("@originalrecipientaddresses", System.Data.DbType.String);
                            parameter.Value = originalRecipientAddresses.ToString();
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@timeoutUTC", DbType.Int64);
                            // Stored as a Windows file time (100-nanosecond intervals since 1601
                            // UTC), the same scale GetReportCandidates compares against.
                            parameter.Value = dtTimeoutUTC.ToFileTimeUtc();
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@originalLength", System.Data.DbType.Int32);
                            // originalLength records the uncompressed size, so it must be taken
                            // before the bytes are replaced by the compressed array below.
                            parameter.Value = mailDataAsBytes.Length;
                            cmd.Parameters.Add(parameter);
                            
                            // From here on, mailDataAsBytes refers to the compressed bytes, and
                            // compressionType holds the method the helper returned through ref.
                            mailDataAsBytes = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CompressEmail(mailDataAsBytes, ref compressionType);

                            parameter = new SQLiteParameter("@mailData", DbType.Binary);
                            parameter.Value = mailDataAsBytes;
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@mailDataLength", System.Data.DbType.Int32);
                            // mailDataLength is the compressed size; GetReportCandidates sizes its
                            // read buffer from this column.
                            parameter.Value = mailDataAsBytes.Length;
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@compressionType", System.Data.DbType.Int32);
                            // Bound last because CompressEmail may have altered compressionType
                            // through the ref argument.
                            parameter.Value = compressionType;
                            cmd.Parameters.Add(parameter);

                            cmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Merge path: the existing string is kept as it is, and only addresses
                            // not already present are appended.
                            StringBuilder newOriginalRecipientAddress = new StringBuilder(existingOriginalRecipientAddresses.Length + reportEmailData.HoneypotOriginalRecipientAddresses.Count * 40 + 1);
                            newOriginalRecipientAddress.Append(existingOriginalRecipientAddresses);

                            HashSet<string> existingRecipients = new HashSet<string>();
                            // RemoveEmptyEntries drops the empty piece after the trailing
                            // semicolon. Example: existing "a@x;b@y;" with new recipients b@y and
                            // c@z yields "a@x;b@y;c@z;".
                            foreach (string recipientAddress in existingOriginalRecipientAddresses.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries))
                            {
                                existingRecipients.Add(recipientAddress);
                            }

                            foreach (string originalRecipientAddress in reportEmailData.HoneypotOriginalRecipientAddresses)
                            {
                                // The comparison is exact and case-sensitive (default
                                // HashSet<string> comparer), so A@x and a@x are both kept. Adding
                                // to the set also filters out duplicates within the new list
                                // itself.
                                if (!existingRecipients.Contains(originalRecipientAddress))
                                {
                                    existingRecipients.Add(originalRecipientAddress);
                                    newOriginalRecipientAddress.Append(originalRecipientAddress);
                                    newOriginalRecipientAddress.Append(';');
                                }
                            }

                            // Only the recipient list changes; the stored mail data, timeout and
                            // compression from the first sighting are kept.
                            sql = "UPDATE HoneypotCandidates SET originalrecipientaddresses=@originalrecipientaddresses WHERE signature=@signature;";
                            cmd.CommandText = sql;

                            // The @signature parameter from the SELECT is still on the command,
                            // and this UPDATE reuses it.
                            parameter = new SQLiteParameter("@originalrecipientaddresses", DbType.String);
                            parameter.Value = newOriginalRecipientAddress.ToString();
                            cmd.Parameters.Add(parameter);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Commits only after the insert or update succeeded. An exception leaves the
                    // using block without Commit, and the transaction is rolled back when it is
                    // disposed.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller is not told that the candidate
                // was not stored.
                if (ExceptionLog.Enabled)
                {
                    if (sql != null)
                    {
                        NameValueCollection logData = new NameValueCollection();
                        logData.Add("SQL", sql);
                        ExceptionLog.Publish(ex, logData);
                    }
                    else
                    {
                        ExceptionLog.Publish(ex);
                    }
                }
            }
            finally
            {
                // Runs on success and failure alike.
                ReleaseWriterLock();
            }
        }


        /// <summary>
        /// Returns a previously suspected honeypot email for consumption by the reporting code.
        /// </summary>
        /// <param name="dtTimeoutUTC"></param>
        /// <returns></returns>
        public TEventSinkExtendedSMTPFilteringReportEmailData GetReportCandidates(DateTime dtTimeoutUTC)
        {
            // Stays null, the default of this class type, when no candidate is due or when an
            // error occurs.
            TEventSinkExtendedSMTPFilteringReportEmailData output = default(TEventSinkExtendedSMTPFilteringReportEmailData);
            
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            string sql = string.Empty;

            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        // Picks at most one row whose timeout lies before the given time. There is
                        // no ORDER BY, so which due row comes back is not fixed.
                        sql = "SELECT signature, originalrecipientaddresses, compressionType, mailDataLength, mailData FROM HoneypotCandidates WHERE timeoutUTC<@timeoutUTC LIMIT 1;";
                        cmd.CommandText = sql;

                        SQLiteParameter parameter = new SQLiteParameter("@timeoutUTC", System.Data.DbType.Int64);
                        // Uses the same file-time scale as the timeoutUTC written by
                        // LogHoneypotCandidateEmail.
                        parameter.Value = dtTimeoutUTC.ToFileTimeUtc();
                        cmd.Parameters.Add(parameter);

                        string signature = null;
                        string originalRecipientAddresses = null;
                        byte[] mailData = null;
                        
                        // SingleRow asks the provider for only one row, matching the LIMIT 1.
                        using (SQLiteDataReaderEx dr = new SQLiteDataReaderEx(cmd.ExecuteReader(CommandBehavior.SingleRow)))
                        {
                            if(dr.Read())
                            {
                                signature = dr.GetString(0);
                                originalRecipientAddresses = dr.GetString(1);
                                CompressionTypeEnum compressionType = (CompressionTypeEnum)dr.GetInt32(2);

                                // The buffer size comes from mailDataLength, the compressed length
                                // saved at insert time, so exactly the stored bytes are read.
                                int length = dr.GetInt32(3);   // mailDataLength;
                                mailData = new byte[length];
                                dr.GetBytes(4, 0, mailData, 0, length);
                                if (mailData.Length != length)
                                {
                                    byte[] correctMailData = new byte[length];
                                    Buffer.BlockCopy(mailData, 0, correctMailData, 0, length);
                                    mailData = null;
                                    mailData = correctMailData;
                                    correctMailData = null;
                                }

                                // Uses the compression type stored with the row, which may differ
                                // from the preferred type chosen at insert.
                                mailData = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.DecompressEmail(mailData, compressionType);
                            }
                        }


                        // A non-null mailData means a row was read; only then is the row removed
                        // and returned.
                        if (mailData != null)
                        {
                            // Removes @timeoutUTC from the SELECT before the signature is bound
                            // for the delete.
                            cmd.Parameters.Clear();
                            // Removing the row inside the same transaction that read it means each
                            // candidate is returned by at most one call.
                            sql = "DELETE FROM HoneypotCandidates WHERE signature=@signature;";
                            cmd.CommandText = sql;

                            parameter = new SQLiteParameter("@signature", System.Data.DbType.String);
                            parameter.Value = signature;
                            cmd.Parameters.Add(parameter);
                            cmd.ExecuteNonQuery();

                            output = new TEventSinkExtendedSMTPFilteringReportEmailData();
                            // Recipient counts are not stored in the table, so they are set to
                            // zero on the rebuilt object.
                            output.TotalRecipientCount = 0;
                            output.UnknownRecipientCount = 0;
                            output.MailDataAsBytes = mailData;
                            // Splits the semicolon-terminated string back into addresses;
                            // "a@x;b@y;" gives two entries and no empty one.
                            output.HoneypotOriginalRecipientAddresses.AddRange(originalRecipientAddresses.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries));
                        }
                        else
                        {
                            // Cleanup old greylisting entries
                            cmd.Parameters.Clear();
                            // When nothing is due, the call purges greylisting rows whose accept
                            // time lies more than 120 minutes in the past.
                            sql = "DELETE FROM Greylisting WHERE acceptTimeUTC<@deleteTimeUTC;";
                            cmd.CommandText = sql;

                            parameter = new SQLiteParameter("@deleteTimeUTC", System.Data.DbType.Int64);
                            // Example: at 12:00 UTC the cutoff is 10:00 UTC, so a row with
                            // acceptTimeUTC 09:59 is removed and one at 10:01 stays.
                            parameter.Value = DateTime.UtcNow.AddMinutes(-120.0d).ToFileTimeUtc();
                            cmd.Parameters.Add(parameter);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Commits either the delete of the returned candidate or the greylisting
                    // cleanup.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection logData = new NameValueCollection();
                    logData.Add("SQL", sql);
                    ExceptionLog.Publish(ex, logData);
                }
            }
            finally
            {
                ReleaseWriterLock();

                // Explicitly setting to null to avoid having to have 'dbConnection' within try-block.
                dbConnection = null;
            }

            return output;
        }


        /// <summary>
        /// Deletes a specified email from the repository.
        /// </summary>
        /// <param name="eml"></param>
        public void RevokeEmail(byte[] eml)
        {
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            string sql = string.Empty;

            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        // Deletes the candidate whose signature matches the given bytes. Nothing
                        // happens when no row matches, and the caller cannot tell the two cases
                        // apart.
                        sql = "DELETE FROM HoneypotCandidates WHERE signature=@signature;";
                        cmd.CommandText = sql;

                        SQLiteParameter parameter = new SQLiteParameter("@signature", System.Data.DbType.String);
                        // The signature must be computed from the same uncompressed mail bytes
                        // that LogHoneypotCandidateEmail received, or the row will not match.
                        parameter.Value = ExtendedSMTPFilteringDataManager<TUserType, TMailDataType, TEventSinkExtendedSMTPFilteringReportEmailData, TDataManager, TDataProvider>.CreateSignature(eml);
                        cmd.Parameters.Add(parameter);
                        cmd.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection logData = new NameValueCollection();
                    logData.Add("SQL", sql);
                    ExceptionLog.Publish(ex, logData);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Removes the mailbox (email address) from the intelligent routing knowledge-base. 
        /// DNPSPAM users that are deleted can have their email addresses defunct, but some breaking 
        /// technologies relay email to old mailboxes, which IP must know about and handle appropriately 
        /// (eg. discard email).
        /// </summary>
        public void DeprecateUserEmailAddresses(Guid[] uniqueUserIDs)
        {
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        // A null uniqueUserIDs array throws here inside the try and is only
                        // logged. Each ID goes to UpdateKnownEmailAddress with no address, which
                        // marks every row of that user as deprecated. Guid.Empty matches neither
                        // branch there and is ignored.
                        for (int i = 0, iMax = uniqueUserIDs.Length; i != iMax; i++)
                        {
                            // Errors inside UpdateKnownEmailAddress are logged there and do not
                            // stop the loop, so the transaction commits whatever succeeded.
                            UpdateKnownEmailAddress(uniqueUserIDs[i], null, true, cmd);
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Updates the known mailboxes, and deletes any leftovers
        /// </summary>
        /// <param name="knownEmailAddresses"></param>
        public void UpdateKnownEmailAddresses(List<Pair<Guid, string>> knownEmailAddresses)
        {
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        // Every known address is first flagged deprecated, and the loop then
                        // clears the flag for each address in the list. Any row not listed stays
                        // deprecated; no row is deleted.
                        cmd.CommandText = "UPDATE KnownEmailAddresses SET isDeprecated=1;";
                        cmd.ExecuteNonQuery();

                        // Example: the table holds (U1,a@x) and (U1,b@x), and the list contains
                        // only (U1,a@x). Afterwards a@x has isDeprecated 0 and b@x keeps 1. A pair
                        // not yet in the table is inserted with isDeprecated 0.
                        for (int i = 0, iMax = knownEmailAddresses.Count; i != iMax; i++)
                        {
                            Pair<Guid, string> uniqueID_EmailAddress = knownEmailAddresses[i];
                            // Passes false, so each listed address is marked active or inserted as
                            // active.
                            UpdateKnownEmailAddress(uniqueID_EmailAddress.First, uniqueID_EmailAddress.Second, false, cmd);
                        }
                    }

                    // The reset and all per-address writes become visible together. If an
                    // exception escapes before this line, none of them take effect.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();

                // Explicitly setting to null to avoid having to have 'dbConnection' within try-block.
                dbConnection = null;
            }
        }

        /// <summary>
        /// Works on a command owned by the caller and already inside its transaction, so it opens
        /// no connection and takes no lock of its own. Parameters are cleared first because the
        /// same command is reused for every call in a loop. With Guid.Empty and no address, nothing
        /// is executed. Failures are logged with the failing SQL and swallowed, so one bad row does
        /// not abort the caller's batch.
        /// </summary>
        private static void UpdateKnownEmailAddress(Guid uniqueUserID, string emailAddress, bool isDeprecated, SQLiteCommand cmd)
        {
            string sql = string.Empty;
            try
            {
                SQLiteParameter parameter = null;
                cmd.Parameters.Clear();

                // A real user ID without an address updates every address row of that user at
                // once. Given with an address, the match is on ID and address together.
                if (uniqueUserID.Equals(Guid.Empty) == false && string.IsNullOrEmpty(emailAddress))
                {
                    // Deprecation path used by DeprecateUserEmailAddresses; it may affect zero or
                    // more rows and never inserts.
                    sql = "UPDATE KnownEmailAddresses SET isDeprecated=@isDeprecated WHERE uniqueUserID=@uniqueUserID;";
                    cmd.CommandText = sql;

                    parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                    // User IDs are stored as the string form from Functions.GuidToString, so
                    // matches depend on the same conversion being used on every write and lookup.
                    parameter.Value = Functions.GuidToString(uniqueUserID);
                    cmd.Parameters.Add(parameter);

                    parameter = new SQLiteParameter("@isDeprecated", DbType.Int32);
                    parameter.Value = (isDeprecated == true) ? (1) : (0);
                    cmd.Parameters.Add(parameter);

                    cmd.ExecuteNonQuery();

                    return;
                }
                else if (string.IsNullOrEmpty(emailAddress) == false)
                {
                    // Update-then-insert: first tries to set the flag on an existing row for this
                    // user and address.
                    sql = "UPDATE KnownEmailAddresses SET isDeprecated=@isDeprecated WHERE uniqueUserID=@uniqueUserID AND emailAddress=@emailAddress;";
                    cmd.CommandText = sql;

                    parameter = new SQLiteParameter("@uniqueUserID", DbType.String);
                    parameter.Value = Functions.GuidToString(uniqueUserID);
                    cmd.Parameters.Add(parameter);

                    parameter = new SQLiteParameter("@isDeprecated", DbType.Int32);
                    parameter.Value = (isDeprecated == true) ? (1) : (0);
                    cmd.Parameters.Add(parameter);

                    parameter = new SQLiteParameter("@emailAddress", DbType.String);
                    parameter.Value = emailAddress;
                    cmd.Parameters.Add(parameter);

                    // Zero affected rows means the pair is new, and the insert reuses the three
                    // parameters already bound. Example: for (U1, a@x, false) with no such row,
                    // (U1, a@x, 0) is inserted; a second call finds the row and only updates it.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        sql = "INSERT INTO KnownEmailAddresses (uniqueUserID, emailAddress, isDeprecated) VALUES (@uniqueUserID, @emailAddress, @isDeprecated);";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    NameValueCollection logData = new NameValueCollection();
                    logData.Add("SQL", sql);
                    ExceptionLog.Publish(ex, logData);
                }
            }
        }

        /// <summary>
        /// Returns true only when a row for the address exists and its flag is 1; a missing row, a
        /// NULL value or any error returns false. The match is on the address alone, whatever user
        /// owns it. When several rows share the address, the first row returned decides.
        /// </summary>
        public bool IsDeprecatedEmailAddress(string emailAddress)
        {
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            try
            {
                // Uses the same writer lock as the write methods, without a transaction, for a
                // single SELECT.
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (SQLiteCommand cmd = dbConnection.CreateCommand())
                {
                    SQLiteParameter parameter = new SQLiteParameter("@emailAddress", DbType.String);
                    parameter.Value = emailAddress;
                    cmd.Parameters.Add(parameter);

                    cmd.CommandText = "SELECT isDeprecated FROM KnownEmailAddresses WHERE emailAddress=@emailAddress;";

                    object isDeprecatedObject = cmd.ExecuteScalar();
                    // Convert.ToInt32 accepts the integer value SQLite returns for the column.
                    return (IsDbNull(isDeprecatedObject) == false) && (Convert.ToInt32(isDeprecatedObject) == 1);
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
            return false;
        }


        #region Statistics and Reporting
        /// <summary>
        /// Deletes any statistics record older than 32 days from the database table.
        /// </summary>
        /// <param name="cmd"></param>
        private void CleanupStatistics(SQLiteCommand cmd)
        {
            try
            {
                // Runs on the caller's command inside LogRoutedEmail's transaction. The cutoff is
                // local today minus 32 days, converted by Conversion.ToFileTimeUtc and written
                // into the SQL as an invariant-culture number, so a culture-specific format cannot
                // break the statement. Called on day D, it removes rows created before the start
                // of day D-32.
                cmd.CommandText = string.Format("DELETE FROM RoutingStatistics WHERE createtime<{0};", (Conversion.ToFileTimeUtc(DateTime.Today.AddDays(-32.0d)).ToString(CultureInfo.InvariantCulture)));
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors are logged at Information level and swallowed, so the routing count in
                // LogRoutedEmail is still recorded.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Information);
                }
            }
        }


        /// <summary>
        /// Adds one to the counter for the route type in the row for this original address,
        /// redirect address, local day and local hour, creating that row with the counter at 1 when
        /// none exists. On the first call of a new day, it also purges statistics older than 32
        /// days and compacts the database after the commit.
        /// </summary>
        public void LogRoutedEmail(string originalRecipientAddress, string routedRecipientAddress, ExtendedSMTPFilteringStateEnum routeType)
        {
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            DateTime dtNow = DateTime.Now;
            // createtime is today's local midnight as a file time, and the hour is kept
            // separately; for example, a mail routed at 14:35 goes to the row for today's midnight
            // with hour 14. GetRoutedEmailStatistics builds its day values the same way, so the
            // two match.
            long createtime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0).ToFileTimeUtc();
            int hour = dtNow.Hour;
            // Decided before the lock is taken, by comparing the stamp of the last cleanup with
            // today's date.
            bool bCleanupCache = _cleanupStatisticsTimeStamp != DateTime.Today;

            SQLiteConnectionEx dbConnection = null;
            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (System.Data.IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        if (bCleanupCache == true)
                        {
                            CleanupStatistics(cmd);
                            // The stamp moves forward once the cleanup ran, so later calls on the
                            // same day skip it. Because CleanupStatistics swallows its own errors,
                            // the stamp is updated even when the delete failed.
                            _cleanupStatisticsTimeStamp = DateTime.Today;
                        }

                        // Each route type increments its own column, and the other two counters
                        // are left untouched.
                        switch (routeType)
                        {
                            case ExtendedSMTPFilteringStateEnum.IntelligentRouting:
                                cmd.CommandText = "UPDATE RoutingStatistics SET intelligentRoutingCount=intelligentRoutingCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
                                break;
                            case ExtendedSMTPFilteringStateEnum.CatchAll:
                                cmd.CommandText = "UPDATE RoutingStatistics SET catchAllCount=catchAllCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
                                break;
                            case ExtendedSMTPFilteringStateEnum.WildcardAddress:
                                cmd.CommandText = "UPDATE RoutingStatistics SET wildcardAddressCount=wildcardAddressCount+1 WHERE originalrecipientaddress=@originalrecipientaddress AND redirectaddress=@redirectaddress AND createtime=@createtime AND hour=@hour;";
                                break;
                        }

                        SQLiteParameter parameter;

                        // The four parameters are bound once and serve both the UPDATE and, if
                        // needed, the INSERT.
                        parameter = new SQLiteParameter("@originalrecipientaddress", System.Data.DbType.String);
                        parameter.Value = originalRecipientAddress;
                        cmd.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@redirectaddress", System.Data.DbType.String);
                        parameter.Value = routedRecipientAddress;
                        cmd.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@createtime", System.Data.DbType.Int64);
                        parameter.Value = createtime;
                        cmd.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@hour", System.Data.DbType.Int32);
                        parameter.Value = hour;
                        cmd.Parameters.Add(parameter);

                        // No row exists yet for this day, hour and address pair, so one is
                        // inserted with 1 in the column for the route type and 0 in the others.
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            if (routeType == ExtendedSMTPFilteringStateEnum.IntelligentRouting)
                            {
                                cmd.CommandText = "INSERT INTO RoutingStatistics (createtime, hour, originalrecipientaddress, redirectaddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount) VALUES (@createtime, @hour, @originalrecipientaddress, @redirectaddress, 1, 0, 0);";
                            }
                            else if (routeType == ExtendedSMTPFilteringStateEnum.CatchAll)
                            {
                                cmd.CommandText = "INSERT INTO RoutingStatistics (createtime, hour, originalrecipientaddress, redirectaddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount) VALUES (@createtime, @hour, @originalrecipientaddress, @redirectaddress, 0, 1, 0);";
                            }
                            else if (routeType == ExtendedSMTPFilteringStateEnum.WildcardAddress)
                            {
                                cmd.CommandText = "INSERT INTO RoutingStatistics (createtime, hour, originalrecipientaddress, redirectaddress, intelligentRoutingCount, catchAllCount, wildcardAddressCount) VALUES (@createtime, @hour, @originalrecipientaddress, @redirectaddress, 0, 0, 1);";
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }

                if (bCleanupCache)
                {
                    // Compact is called after the commit, still inside the locked try, and only on
                    // the call that did the daily cleanup.
                    Compact();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Forwards null for the redirect address, so no redirect condition is added.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime)
        {
            return GetRoutedEmailStatistics(startTime, endTime, null);
        }

        /// <summary>
        /// Sums the routing counters between startTime and endTime, optionally for one redirect
        /// address. DateTime.MinValue and DateTime.MaxValue drop the lower or upper bound. Rows are
        /// grouped per day, or per hour when the span is exactly 23 hours, and an error returns
        /// null.
        /// </summary>
        public ExtendedSMTPFilteringStatisticList<TUserType> GetRoutedEmailStatistics(DateTime startTime, DateTime endTime, string routedRecipientAddress)
        {
            // Hourly mode is chosen only when endTime is exactly 23 hours after startTime, for
            // example day D 00:00 to day D 23:00. Any other span, even 24 hours, groups per day.
            bool hourFilterAdded = ((startTime.AddHours(23)) == endTime);

            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            SQLiteConnectionEx dbConnection = null;
            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                using (SQLiteCommand cmd = dbConnection.CreateCommand())
                {
                    StringBuilder sql = new StringBuilder(256);
                    StringBuilder whereClause = new StringBuilder(256);

                    // Counters are summed because the table holds one row per hour, and grouping
                    // may merge several of them.
                    sql.Append("SELECT createTime, originalrecipientaddress, redirectaddress, SUM(intelligentRoutingCount), SUM(catchAllCount), SUM(wildcardAddressCount)");

                    if (hourFilterAdded == true)
                    {
                        // The hour column is selected only in hourly mode, and then sits at index
                        // 6 of the reader.
                        sql.Append(", hour");
                    }

                    sql.Append(" FROM RoutingStatistics ");

                    // A null or empty address means no redirect filter.
                    if (string.IsNullOrEmpty(routedRecipientAddress) == false)
                    {
                        whereClause.Append("WHERE redirectaddress=@redirectaddress ");

                        SQLiteParameter parameter = new SQLiteParameter("@redirectaddress", System.Data.DbType.String);
                        parameter.Value = routedRecipientAddress;
                        cmd.Parameters.Add(parameter);
                    }

                    if (startTime != DateTime.MinValue)
                    {
                        // Lower bound on day and hour: rows of the start day from startHour on,
                        // plus all later days. Example: start day D 06:00 keeps hours 6 and above
                        // of day D, and every day after D.
                        whereClause.AppendFormat("{0} ((createTime=@startTime AND hour>=@startHour) OR createTime>@startTime) ", (whereClause.Length == 0) ? ("WHERE") : ("AND"));

                        SQLiteParameter parameter = new SQLiteParameter("@startTime", DbType.Int64);
                        // The midnight is built the same way as in LogRoutedEmail, so the equality
                        // with createTime holds.
                        parameter.Value = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0).ToFileTimeUtc();
                        cmd.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@startHour", DbType.Int32);
                        parameter.Value = startTime.Hour;
                        cmd.Parameters.Add(parameter);
                    }

                    if (endTime != DateTime.MaxValue)
                    {
                        // The upper bound mirrors the lower one: rows of the end day up to and
                        // including endHour, plus all earlier days.
                        whereClause.AppendFormat("{0} ((createTime=@endTime AND hour<=@endHour) OR createTime<@endTime)", (whereClause.Length == 0) ? ("WHERE") : ("AND"));

                        SQLiteParameter parameter = new SQLiteParameter("@endTime", DbType.Int64);
                        parameter.Value = new DateTime(endTime.Year, endTime.Month, endTime.Day, 0, 0, 0).ToFileTimeUtc();
                        cmd.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("@endHour", DbType.Int32);
                        parameter.Value = endTime.Hour;
                        cmd.Parameters.Add(parameter);
                    }

                    // whereClause also carries the GROUP BY and ORDER BY tail; when no condition
                    // was added, it follows FROM directly.
                    whereClause.Append(" GROUP BY createTime,");

                    if (hourFilterAdded == true)
                    {
                        whereClause.Append("hour,");
                    }

                    // In per-day mode, all hours of a day are summed into one row per address
                    // pair.
                    whereClause.Append("originalrecipientaddress,redirectaddress ORDER BY createtime, hour");

                    sql.Append(whereClause.ToString());
                    cmd.CommandText = sql.ToString();
                    
                    using (SQLiteDataReaderEx dataReader = new SQLiteDataReaderEx(cmd.ExecuteReader()))
                    {
                        ExtendedSMTPFilteringStatisticList <TUserType> result = new ExtendedSMTPFilteringStatisticList<TUserType>();
                        while (dataReader.Read() == true)
                        {
                            ExtendedSMTPFilteringStatisticsEntry entry = new ExtendedSMTPFilteringStatisticsEntry();
                            // Converts the stored day value back to a DateTime of UTC kind.
                            entry.CreateTimeUTC = DateTime.FromFileTimeUtc(dataReader.GetInt64(0));

                            if (hourFilterAdded == true)
                            {
                                // In hourly mode the hour is added, so each entry points at its
                                // own hour slot, for example day D plus 14 hours.
                                entry.CreateTimeUTC = entry.CreateTimeUTC.AddHours(dataReader.GetInt32(6));
                            }

                            entry.OriginalRecipientAddress = dataReader.GetString(1);
                            entry.RedirectAddress = dataReader.GetString(2);
                            // SUM returns a 64-bit integer, which is cast to the unsigned counters
                            // of the entry.
                            entry.IntelligentRoutingCount = (ulong)dataReader.GetInt64(3);
                            entry.CatchAllCount = (ulong)dataReader.GetInt64(4);
                            entry.WildcardAddressCount = (ulong)dataReader.GetInt64(5);

                            result.Add(entry);
                        }

                        // Returning from inside the using and try blocks still runs the finally
                        // that releases the lock.
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
            return null;
        }

        #endregion

        #region Greylisting


        /// <summary>
        /// Returns true when the mail should be deferred. The key combines the lower-cased sender
        /// address, the sender IP as text and the recipient as given. A first sighting stores an
        /// accept time of now plus greylistingAcceptSenderMinutes and returns true. A later
        /// sighting before that time returns true again, and one after it deletes the entry and
        /// returns false. Example with 5 minutes: a first try at 10:00 stores 10:05, a retry at
        /// 10:03 gets true, and a retry at 10:06 gets false and removes the row.
        /// </summary>
        public bool ShouldGreylist(string originalRecipientEmailAddress, MailFilterSenderData senderData, int greylistingAcceptSenderMinutes)
        {
            bool mustGreylist = true;
            
            if (IsValidated == false)
            {
                ValidateDatabase();
            }

            DateTime nowUTC = DateTime.UtcNow;
            // Only the sender address is lower-cased; the recipient is hashed as passed, so its
            // case changes the key.
            string greylistingSenderAddress = senderData.MailFrom.EmailAddress.ToLowerInvariant();
            string greylistingSenderIPAddress = senderData.SenderIPAddress.ToString();

            // There could be a 'md5 collision', but that has such a low probability that it is not considered.
            string greylistingID = Hashing.MD5Hash(Functions.StringJoin<string>("|", greylistingSenderAddress, greylistingSenderIPAddress, originalRecipientEmailAddress));

            SQLiteConnectionEx dbConnection = null;
            try
            {
                AcquireWriterLock();

                dbConnection = CreateConnection();
                // The lookup and the insert or delete share one transaction under the writer lock.
                using (IDbTransaction transaction = dbConnection.BeginTransaction())
                {
                    using (SQLiteCommand cmd = dbConnection.CreateCommand())
                    {
                        SQLiteParameter parameter;

                        // First is there an entry in the DB
                        cmd.CommandText = "SELECT acceptTimeUTC FROM Greylisting WHERE greylistingID=@greylistingID LIMIT 1";
                        parameter = new SQLiteParameter("@greylistingID", DbType.String);
                        parameter.Value = greylistingID;
                        cmd.Parameters.Add(parameter);

                        // A missing row (null) or DBNull means a first sighting.
                        object queryResult = cmd.ExecuteScalar();
                        if (IsDbNull(queryResult) == false)
                        {
                            DateTime greylistingAcceptTimeUTC = DateTime.FromFileTimeUtc(Convert.ToInt64(queryResult));
                            // An entry whose accept time has not yet passed is left alone, and
                            // mustGreylist stays true.
                            if (greylistingAcceptTimeUTC < nowUTC)
                            {
                                cmd.CommandText = "DELETE FROM Greylisting WHERE greylistingID=@greylistingID;";
                                // Deleting the entry means the next mail for the same sender, IP
                                // and recipient starts a new waiting period.
                                cmd.ExecuteNonQuery();

                                // Greylisted
                                mustGreylist = false;
                            }
                        }
                        else
                        {
                            // The insert reuses the @greylistingID parameter bound for the SELECT.
                            cmd.CommandText = "INSERT INTO Greylisting (greylistingID, senderAddress, senderIPAddress, originalRecipientAddress, acceptTimeUTC) VALUES (@greylistingID, @senderAddress, @senderIPAddress, @originalRecipientAddress, @acceptTimeUTC);";

                            parameter = new SQLiteParameter("@senderAddress", DbType.String);
                            parameter.Value = greylistingSenderAddress;
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@senderIPAddress", DbType.String);
                            parameter.Value = greylistingSenderIPAddress;
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@originalRecipientAddress", DbType.String);
                            parameter.Value = originalRecipientEmailAddress;
                            cmd.Parameters.Add(parameter);

                            parameter = new SQLiteParameter("@acceptTimeUTC", DbType.Int64);
                            // The accept time is stored as a UTC file time; GetReportCandidates
                            // later removes rows whose accept time lies more than 120 minutes in
                            // the past.
                            parameter.Value = nowUTC.AddMinutes((double)greylistingAcceptSenderMinutes).ToFileTimeUtc();
                            cmd.Parameters.Add(parameter);

                            cmd.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex);
                }
                // On any error the mail is not greylisted, so a database failure lets mail through
                // instead of deferring it.
                mustGreylist = false;
            }
            finally
            {
                ReleaseWriterLock();

                // Explicitly setting to null to avoid having to have 'dbConnection' within try-block.
                dbConnection = null;
            }
            return mustGreylist;
        }
        #endregion


        /// <summary>
        /// Chooses the destination column types for the table being copied, matching the table name
        /// case-insensitively, then lets the base class write the rows. Any other table name leaves
        /// _destinationColumnDefinition as it was before the call.
        /// </summary>
        public override bool SetRecords(DatabaseTypeEnum sourceDbType, string tableName, List<string> columnNames, List<object[]> rows, DatabaseConversionIterationEnum iterationStatus)
        {
            if (Functions.StringCompareIgnoreCase(tableName, "HoneypotCandidates") == true)
            {
                _destinationColumnDefinition = new Dictionary<string, System.Data.DbType>(7);

                _destinationColumnDefinition.Add("signature", System.Data.DbType.String);                   // c:16 !!!
                _destinationColumnDefinition.Add("originalrecipientaddress", System.Data.DbType.String);    // c:16 !!!
                _destinationColumnDefinition.Add("timeoutUTC", DbType.Int64);                               // n:12
                _destinationColumnDefinition.Add("compressionType", System.Data.DbType.Int32);              // n:11
                _destinationColumnDefinition.Add("originalLength", System.Data.DbType.Int32);               // n:11
                _destinationColumnDefinition.Add("mailDataLength", System.Data.DbType.Int32);               // n:11
                _destinationColumnDefinition.Add("mailData", System.Data.DbType.Binary);                     // m:1 !!!
            }
            else if (Functions.StringCompareIgnoreCase(tableName, "KnownEmailAddresses") == true)
            {
                _destinationColumnDefinition = new Dictionary<string, System.Data.DbType>(3);

                _destinationColumnDefinition.Add("uniqueUserID", System.Data.DbType.String);                // c:16 !!!
                _destinationColumnDefinition.Add("emailAddress", System.Data.DbType.String);                // c:16 !!!
                _destinationColumnDefinition.Add("isDeprecated", System.Data.DbType.Int32);                 // n:11 !!!
            }
            else if (Functions.StringCompareIgnoreCase(tableName, "RoutingStatistics") == true)
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(7);

                _destinationColumnDefinition.Add("createTime", DbType.Int64);			                    // n:12 !!! - the routing date and time in ticks
                _destinationColumnDefinition.Add("hour", System.Data.DbType.Int32);                         // n:11 !!!
                _destinationColumnDefinition.Add("originalrecipientaddress", System.Data.DbType.String);	// c:16 !!!
                _destinationColumnDefinition.Add("redirectaddress", System.Data.DbType.String);             // c:16 !!!
                _destinationColumnDefinition.Add("intelligentRoutingCount", System.Data.DbType.UInt64);     // n:20 - counter for smart routing
                _destinationColumnDefinition.Add("catchAllCount", System.Data.DbType.UInt64);               // n:20 - counter for catch all
                _destinationColumnDefinition.Add("wildcardAddressCount", DbType.UInt64);                    // n:20 - counter for wildcard routing
            }
            else if (Functions.StringCompareIgnoreCase(tableName, "Greylisting") == true)
            {
                _destinationColumnDefinition = new Dictionary<string, DbType>(5);

                _destinationColumnDefinition.Add("greyListingID", System.Data.DbType.Int32);                // n:11
                _destinationColumnDefinition.Add("senderAddress", System.Data.DbType.String);               // c:16
                _destinationColumnDefinition.Add("senderIPAddress", System.Data.DbType.String);             // c:16
                _destinationColumnDefinition.Add("originalRecipientAddress", System.Data.DbType.String);    // c:16
                _destinationColumnDefinition.Add("acceptTimeUTC", System.Data.DbType.Int64);                // n:12 - the time when the message can be accepted
            }
            return base.SetRecords(sourceDbType, tableName, columnNames, rows, iterationStatus);
        }
    }
}
