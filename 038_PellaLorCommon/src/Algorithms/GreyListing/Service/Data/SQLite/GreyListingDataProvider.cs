using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Reflection;

using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;

namespace PellaLor.Common.Algorithms.GreyListing.Service.Data.SQLite
{
    /// <summary>
    /// The greylisting table in a SQLite database (greylisting.dat in the default database
    /// folder). A triplet (sender IP address, sender, recipient) seen for the first time is
    /// delayed; once its delay has passed it is accepted from then on.
    /// </summary>
    internal sealed class GreyListingDataProvider : BasicDataProvider, IGreyListingDataProvider
    {
        private const string DATABASE_FILENAME = "greylisting.dat";

        public GreyListingDataProvider()
        {
            AddDatabaseResource(
                "PellaLor.Common.Algorithms.GreyListing.Service.Data.SQLite.Resources.DBStructure.xml",
                "PellaLor.Common.Algorithms.GreyListing.Service.Data.SQLite.Resources.DBData.xml",
                Assembly.GetExecutingAssembly());

            string databaseSource = Path.Combine(Configuration.DefaultDatabasePath, DATABASE_FILENAME);
            DefaultConnectionString = string.Format("Data Source={0};" + DEFAULT_CONNECTION_PARAMETERS, databaseSource);
            FileHelper.EnsureFileDirectoryExists(databaseSource, DATABASE_FILENAME);
        }

        public override bool IsSupportedBySolution
        {
            get { return true; }
        }

        public override string DatabaseLogicalName
        {
            get { return "GreyListing"; }
        }

        #region IGreyListingDataProvider

        public GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo, int acceptSenderMinutes)
        {
            return PerformLingerCheck(senderIPAddress, mailFrom, mailTo, acceptSenderMinutes, GreyListingLingerCheckStateEnum.Pending);
        }

        public GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, MailStrategy.EmailAddressData mailFrom, string mailTo, int acceptSenderMinutes)
        {
            return PerformLingerCheck(senderIPAddress, mailFrom != null ? mailFrom.EmailAddress : null, new string[] { mailTo }, acceptSenderMinutes, GreyListingLingerCheckStateEnum.Pending);
        }

        public GreyListingResultEnum PerformLingerCheck(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo, int acceptSenderMinutes, GreyListingLingerCheckStateEnum state)
        {
            if (mailTo == null || mailTo.Count == 0)
            {
                return GreyListingResultEnum.NotApplicable;
            }
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            string ipAddress = FormatIPAddress(senderIPAddress);
            string sender = NormalizeAddress(mailFrom);
            string senderDomain = GetDomain(sender);
            long now = Conversion.ToFileTimeUtc(DateTime.UtcNow);
            long delay = TimeSpan.FromMinutes(acceptSenderMinutes).Ticks;
            bool delivered = state == GreyListingLingerCheckStateEnum.Send;
            GreyListingResultEnum result = GreyListingResultEnum.MailBoxInGreylistingTable;

            AcquireWriterLock();
            try
            {
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    foreach (string recipient in mailTo)
                    {
                        GreyListingResultEnum recipientResult = CheckTriplet(command, ipAddress, sender, senderDomain, NormalizeAddress(recipient), now, delay, delivered);
                        // One delayed recipient delays the mail; a domain acceptance outranks a sender acceptance.
                        if (recipientResult == GreyListingResultEnum.MailDelayed ||
                            (recipientResult == GreyListingResultEnum.DomainInGreylistingTable && result != GreyListingResultEnum.MailDelayed))
                        {
                            result = recipientResult;
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Without the table no mail is held back.
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
                result = GreyListingResultEnum.NotApplicable;
            }
            finally
            {
                ReleaseWriterLock();
            }
            return result;
        }

        public void LingerCheckUpdateBlockedEmail(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo)
        {
            UpdateTriplets("DELETE FROM GreyList WHERE ipAddress=@ipAddress AND mailFrom=@mailFrom AND mailTo=@mailTo;", senderIPAddress, mailFrom, mailTo);
        }

        public void LingerCheckUpdateIgnoredEmail(IPAddress senderIPAddress, string mailFrom, IList<string> mailTo)
        {
            UpdateTriplets("UPDATE GreyList SET delivered=0 WHERE ipAddress=@ipAddress AND mailFrom=@mailFrom AND mailTo=@mailTo;", senderIPAddress, mailFrom, mailTo);
        }

        #endregion

        #region Private methods

        private static GreyListingResultEnum CheckTriplet(SQLiteCommand command, string ipAddress, string sender, string senderDomain, string recipient,
            long now, long delay, bool delivered)
        {
            command.Parameters.Clear();
            AddParameter(command, "@ipAddress", DbType.String, ipAddress);
            AddParameter(command, "@mailFrom", DbType.String, sender);
            AddParameter(command, "@mailTo", DbType.String, recipient);
            AddParameter(command, "@senderDomain", DbType.String, senderDomain);
            AddParameter(command, "@now", DbType.Int64, now);
            AddParameter(command, "@delivered", DbType.Int32, delivered ? 1 : 0);

            command.CommandText = "SELECT created, passed FROM GreyList WHERE ipAddress=@ipAddress AND mailFrom=@mailFrom AND mailTo=@mailTo;";
            long created = 0;
            bool found = false;
            bool passed = false;
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    found = true;
                    created = reader.GetInt64(0);
                    passed = reader.GetInt64(1) != 0;
                }
            }

            if (found)
            {
                // The sender retried after its delay (or passed before): it is accepted.
                if (passed || created + delay <= now)
                {
                    command.CommandText = "UPDATE GreyList SET passed=1, lastSeen=@now, delivered=MAX(delivered, @delivered) " +
                        "WHERE ipAddress=@ipAddress AND mailFrom=@mailFrom AND mailTo=@mailTo;";
                    command.ExecuteNonQuery();
                    return GreyListingResultEnum.MailBoxInGreylistingTable;
                }
                command.CommandText = "UPDATE GreyList SET lastSeen=@now WHERE ipAddress=@ipAddress AND mailFrom=@mailFrom AND mailTo=@mailTo;";
                command.ExecuteNonQuery();
                return GreyListingResultEnum.MailDelayed;
            }

            // A new triplet passes at once when a sender of its domain delivered mail from the same address.
            command.CommandText = "SELECT COUNT(*) FROM GreyList WHERE ipAddress=@ipAddress AND senderDomain=@senderDomain AND senderDomain<>'' AND delivered<>0;";
            bool domainKnown = Convert.ToInt64(command.ExecuteScalar()) != 0;
            command.CommandText = "INSERT INTO GreyList (ipAddress, mailFrom, mailTo, senderDomain, created, lastSeen, passed, delivered) " +
                "VALUES (@ipAddress, @mailFrom, @mailTo, @senderDomain, @now, @now, @passed, @passedDelivered);";
            AddParameter(command, "@passed", DbType.Int32, domainKnown ? 1 : 0);
            AddParameter(command, "@passedDelivered", DbType.Int32, domainKnown && delivered ? 1 : 0);
            command.ExecuteNonQuery();
            return domainKnown ? GreyListingResultEnum.DomainInGreylistingTable : GreyListingResultEnum.MailDelayed;
        }

        private void UpdateTriplets(string sql, IPAddress senderIPAddress, string mailFrom, IList<string> mailTo)
        {
            if (mailTo == null || mailTo.Count == 0)
            {
                return;
            }
            if (!IsValidated)
            {
                ValidateDatabase();
            }

            AcquireWriterLock();
            try
            {
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (string recipient in mailTo)
                    {
                        command.Parameters.Clear();
                        AddParameter(command, "@ipAddress", DbType.String, FormatIPAddress(senderIPAddress));
                        AddParameter(command, "@mailFrom", DbType.String, NormalizeAddress(mailFrom));
                        AddParameter(command, "@mailTo", DbType.String, NormalizeAddress(recipient));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                {
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
                }
            }
            finally
            {
                ReleaseWriterLock();
            }
        }

        private static void AddParameter(SQLiteCommand command, string name, DbType type, object value)
        {
            SQLiteParameter parameter = new SQLiteParameter(name, type);
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        private static string FormatIPAddress(IPAddress address)
        {
            return address != null ? address.ToString() : string.Empty;
        }

        /// <summary>
        /// Addresses compare without case and without angle brackets; the null sender (bounces) is empty.
        /// </summary>
        private static string NormalizeAddress(string address)
        {
            return (address ?? string.Empty).Trim().Trim('<', '>').ToLowerInvariant();
        }

        private static string GetDomain(string address)
        {
            int at = address.LastIndexOf('@');
            return at != -1 ? address.Substring(at + 1) : string.Empty;
        }

        #endregion
    }
}
