using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using PellaLor.Common;
using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Data.SQLite;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.SMTP.Data.Schemas;
using PellaLor.SMTP.Diagnostics;
using PellaLor.SMTP.UserDirectory;
using EnterpriseStatisticsContainer = PellaLor.Enterprise.Data.StatisticsContainer;

namespace PellaLor.SMTP.Data.SQLite
{
    /// <summary>
    /// The SMTP edition's SQLite store (SMTP.dat), the default provider of SMTPDataManager, found in Data\ by the interface
    /// it implements: the configuration, core logins, users with their addresses and the statistics in the tables of the
    /// products' SQLite base; the domains, the notification list and the logs in tables of its own.
    /// </summary>
    internal sealed class DataProvider : PellaLor.Enterprise.Data.SQLite.DataProvider, IDataProvider
    {
        private const string LOGIN_LICENSE_ERRORS_SETTING = "LoginLicenseErrors";
        private string _databaseFileName = "SMTP.dat";

        public DataProvider()
        {
            AddDatabaseResource("PellaLor.SMTP.Data.SQLite.Resources.DBStructure.xml", "PellaLor.SMTP.Data.SQLite.Resources.DBData.xml",
                                Assembly.GetExecutingAssembly());
        }

        public override string DatabaseFileName
        {
            get { return _databaseFileName; }
            set { _databaseFileName = value; }
        }

        public override bool IsSupportedBySolution
        {
            get { return true; }
        }

        public override string DatabaseLogicalName
        {
            get { return "SMTP"; }
        }

        #region Commands

        /// <summary>
        /// Runs the body with a command of a connection of its own, under the reader or writer lock, in a transaction
        /// when it writes; an error is logged and gives the fallback.
        /// </summary>
        private T Run<T>(bool write, Func<SQLiteCommand, T> body, T fallback)
        {
            if (IsValidated == false)
                ValidateDatabase();

            try
            {
                if (write) AcquireWriterLock(); else AcquireReaderLock();
                using (SQLiteConnectionEx connection = CreateConnection())
                using (SQLiteTransaction transaction = write ? connection.BeginTransaction() : null)
                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    T result = body(cmd);
                    if (transaction != null)
                        transaction.Commit();
                    return result;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex);
                return fallback;
            }
            finally
            {
                if (write) ReleaseWriterLock(); else ReleaseReaderLock();
            }
        }

        private static void Set(SQLiteCommand cmd, string name, DbType type, object value)
        {
            if (cmd.Parameters.Contains(name))
                cmd.Parameters[name].Value = value;
            else
                cmd.Parameters.Add(new SQLiteParameter(name, type)).Value = value;
        }

        #endregion

        #region Users

        public Guid GetUserUniqueIdByEmail(string emailAddr)
        {
            return Run(false, cmd =>
            {
                cmd.CommandText = "SELECT uniqueID FROM EmailAddresses WHERE email=@email COLLATE NOCASE LIMIT 1;";
                Set(cmd, "@email", DbType.String, emailAddr);
                object value = cmd.ExecuteScalar();
                return IsDbNull(value) ? Guid.Empty : new Guid((string)value);
            }, Guid.Empty);
        }

        public UserStateEnum GetUserStateByUniqueId(Guid uniqueId)
        {
            return GetUserStateByUniqueID(uniqueId);
        }

        /// <summary>
        /// Reads the user with its addresses as a user of the database directory.
        /// </summary>
        public bool GetUserByUniqueId(Guid uniqueId, ref ISMTPUser user)
        {
            DatabaseDirectoryUser found = Run(false, cmd =>
            {
                Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(uniqueId));
                cmd.CommandText = "SELECT email, typeID FROM EmailAddresses WHERE uniqueID=@uniqueID;";
                string primary = null;
                List<string> secondary = new List<string>();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (Convert.ToByte(reader.GetValue(1)) == 1) primary = reader.GetString(0); else secondary.Add(reader.GetString(0));
                    }
                }
                cmd.CommandText = "SELECT username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType FROM Users WHERE uniqueID=@uniqueID;";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (!reader.Read())
                        return null;
                    return new DatabaseDirectoryUser(uniqueId, reader.GetString(0), reader.GetString(1), reader.GetString(2), primary ?? string.Empty,
                        secondary.ToArray(), new Guid(reader.GetString(5)), (UserStateEnum)Convert.ToByte(reader.GetValue(3)),
                        (UserTypeEnum)Convert.ToByte(reader.GetValue(4)), new Guid(reader.GetString(6)), new Guid(reader.GetString(7)),
                        Convert.ToInt32(reader.GetValue(8)), (SecurityTypeEnum)Convert.ToByte(reader.GetValue(9)));
                }
            }, null);
            if (found == null)
                return false;
            user = found;
            return true;
        }

        public void SetUserInformation(ISMTPUser user)
        {
            SetUserInformation(user, true);
        }

        public void SetUserInformation(ISMTPUser user, bool reloadUserCache)
        {
            UpdateUserList(new List<ISMTPUser> { user }, reloadUserCache);
        }

        /// <summary>
        /// Inserts or replaces the users: a row of Users (the password of a database user), the primary address as typeID 1
        /// and the other addresses as typeID 2 of EmailAddresses.
        /// </summary>
        public void UpdateUserList(List<ISMTPUser> userList, bool reloadUserCache)
        {
            Run(true, cmd =>
            {
                foreach (ISMTPUser user in userList)
                {
                    IDatabaseDirectoryUser databaseUser = user as IDatabaseDirectoryUser;
                    cmd.Parameters.Clear();
                    Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(user.UniqueID));
                    cmd.CommandText = "DELETE FROM Users WHERE uniqueID=@uniqueID; DELETE FROM EmailAddresses WHERE uniqueID=@uniqueID;";
                    cmd.ExecuteNonQuery();

                    Set(cmd, "@username", DbType.String, user.Username ?? string.Empty);
                    Set(cmd, "@name", DbType.String, user.Name ?? string.Empty);
                    Set(cmd, "@password", DbType.String, (databaseUser != null ? databaseUser.Password : null) ?? string.Empty);
                    Set(cmd, "@userState", DbType.Byte, (byte)user.UserState);
                    Set(cmd, "@userType", DbType.Byte, (byte)user.UserType);
                    Set(cmd, "@usergroupID", DbType.String, Functions.GuidToString(user.UsergroupID));
                    Set(cmd, "@policyGUID", DbType.String, Functions.GuidToString(user.PolicyGUID));
                    Set(cmd, "@userConfigurationPolicyGUID", DbType.String, Functions.GuidToString(user.UserConfigurationPolicyGUID));
                    Set(cmd, "@languageID", DbType.Int32, user.LanguageID);
                    Set(cmd, "@securityType", DbType.Byte, (byte)user.SecurityType);
                    cmd.CommandText = "INSERT INTO Users (uniqueID, username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType) " +
                                      "VALUES (@uniqueID, @username, @name, @password, @userState, @userType, @usergroupID, @policyGUID, @userConfigurationPolicyGUID, @languageID, @securityType);";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO EmailAddresses (uniqueID, email, typeID) VALUES (@uniqueID, @email, @typeID);";
                    Set(cmd, "@email", DbType.String, user.PrimarySMTPAddress ?? string.Empty);
                    Set(cmd, "@typeID", DbType.Byte, (byte)1);
                    cmd.ExecuteNonQuery();
                    foreach (string address in user.SecondarySMTPAddresses ?? new string[0])
                    {
                        Set(cmd, "@email", DbType.String, address);
                        Set(cmd, "@typeID", DbType.Byte, (byte)2);
                        cmd.ExecuteNonQuery();
                    }
                }
                return true;
            }, false);
        }

        public void DeleteUser(Guid uniqueId)
        {
            DeleteUser(uniqueId, true);
        }

        public void DeleteUser(Guid uniqueId, bool reloadUserCache)
        {
            DeleteUsers(new List<Guid> { uniqueId }, reloadUserCache);
        }

        public void DeleteUsers(List<Guid> uniqueIdList, bool reloadUserCache)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "DELETE FROM Users WHERE uniqueID=@uniqueID; DELETE FROM EmailAddresses WHERE uniqueID=@uniqueID;";
                foreach (Guid uniqueId in uniqueIdList)
                {
                    Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(uniqueId));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }, false);
        }

        #endregion

        #region Domains

        public List<IDomain> GetDomainList()
        {
            return Run(false, cmd =>
            {
                List<IDomain> domains = new List<IDomain>();
                cmd.CommandText = "SELECT uniqueID, domainName, domainType, catchAllMailboxID, autoDetectMailboxesExpirationDateTime, usergroupID FROM Domains;";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long expiry = Convert.ToInt64(reader.GetValue(4));
                        domains.Add(new Domain(new Guid(reader.GetString(0)), reader.GetString(1), (DomainTypeEnum)Convert.ToByte(reader.GetValue(2)),
                            new Guid(reader.GetString(3)), expiry == 0 ? DateTime.MinValue : Conversion.FromFileTimeUtc(expiry), new Guid(reader.GetString(5))));
                    }
                }
                return domains;
            }, new List<IDomain>());
        }

        public void SetDomainInformation(IDomain domain)
        {
            Run(true, cmd => WriteDomain(cmd, domain), false);
        }

        public void SetDomainList(List<IDomain> domainList)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "DELETE FROM Domains;";
                cmd.ExecuteNonQuery();
                foreach (IDomain domain in domainList)
                    WriteDomain(cmd, domain);
                return true;
            }, false);
        }

        public void DeleteDomain(IDomain domain)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "DELETE FROM Domains WHERE uniqueID=@uniqueID;";
                Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(domain.UniqueID));
                return cmd.ExecuteNonQuery();
            }, 0);
        }

        private static bool WriteDomain(SQLiteCommand cmd, IDomain domain)
        {
            Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(domain.UniqueID));
            cmd.CommandText = "DELETE FROM Domains WHERE uniqueID=@uniqueID;";
            cmd.ExecuteNonQuery();
            Set(cmd, "@domainName", DbType.String, domain.DomainName);
            Set(cmd, "@domainType", DbType.Byte, (byte)domain.DomainType);
            Set(cmd, "@catchAllMailboxID", DbType.String, Functions.GuidToString(domain.CatchAllMailboxID));
            Set(cmd, "@usergroupID", DbType.String, Functions.GuidToString(domain.UsergroupID));
            Set(cmd, "@expiry", DbType.Int64, Conversion.ToFileTimeUtc(domain.AutoDetectMailboxesExpirationDateTime));
            cmd.CommandText = "INSERT INTO Domains (uniqueID, domainName, domainType, catchAllMailboxID, usergroupID, autoDetectMailboxesExpirationDateTime) " +
                              "VALUES (@uniqueID, @domainName, @domainType, @catchAllMailboxID, @usergroupID, @expiry);";
            cmd.ExecuteNonQuery();
            return true;
        }

        #endregion

        #region Notifications

        public NotificationListEx GetNotificationList()
        {
            return Run(false, cmd =>
            {
                NotificationListEx list = new NotificationListEx();
                cmd.CommandText = "SELECT uniqueID, emailAddress, notificationType, usergroupID FROM Notifications;";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        list.Notification.AddNotificationRow(new Guid(reader.GetString(0)), reader.GetString(1), Convert.ToUInt16(reader.GetValue(2)), new Guid(reader.GetString(3)));
                }
                return list;
            }, new NotificationListEx());
        }

        public void SetNotificationList(NotificationListEx list)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "DELETE FROM Notifications;";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO Notifications (uniqueID, emailAddress, notificationType, usergroupID) VALUES (@uniqueID, @emailAddress, @notificationType, @usergroupID);";
                foreach (DataRow row in list.Notification.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString((Guid)row["notificationID"]));
                    Set(cmd, "@emailAddress", DbType.String, (string)row["emailAddress"]);
                    Set(cmd, "@notificationType", DbType.Int32, Convert.ToInt32(row["notificationType"]));
                    Set(cmd, "@usergroupID", DbType.String, Functions.GuidToString((Guid)row["usergroupID"]));
                    cmd.ExecuteNonQuery();
                }
                return true;
            }, false);
        }

        #endregion

        #region Logging

        public void AddLogMessage(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level, string message, Guid userId)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "INSERT INTO LogMessages (createTime, logType, logLevel, message, uniqueID) VALUES (@createTime, @logType, @logLevel, @message, @uniqueID);";
                Set(cmd, "@createTime", DbType.Int64, Conversion.ToFileTimeUtc(DateTime.UtcNow));
                Set(cmd, "@logType", DbType.Byte, (byte)type);
                Set(cmd, "@logLevel", DbType.Byte, (byte)level);
                Set(cmd, "@message", DbType.String, message ?? string.Empty);
                Set(cmd, "@uniqueID", DbType.String, Functions.GuidToString(userId));
                return cmd.ExecuteNonQuery();
            }, 0);
        }

        /// <summary>
        /// The messages of the type and level, the newest first.
        /// </summary>
        public DataSet GetLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
            return Run(false, cmd =>
            {
                DataSet messages = new DataSet("LogMessages");
                DataTable table = messages.Tables.Add("LogMessages");
                table.Columns.Add("CreateTime", typeof(DateTime));
                table.Columns.Add("Message", typeof(string));
                table.Columns.Add("UniqueID", typeof(Guid));
                cmd.CommandText = "SELECT createTime, message, uniqueID FROM LogMessages WHERE logType=@logType AND logLevel=@logLevel ORDER BY createTime DESC;";
                Set(cmd, "@logType", DbType.Byte, (byte)type);
                Set(cmd, "@logLevel", DbType.Byte, (byte)level);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        table.Rows.Add(Conversion.FromFileTimeUtc(Convert.ToInt64(reader.GetValue(0))), reader.GetString(1), new Guid(reader.GetString(2)));
                }
                return messages;
            }, new DataSet("LogMessages"));
        }

        public void ClearLogMessages(DatabaseLogTypeEnum type, DatabaseLogLevelEnum level)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "DELETE FROM LogMessages WHERE logType=@logType AND logLevel=@logLevel;";
                Set(cmd, "@logType", DbType.Byte, (byte)type);
                Set(cmd, "@logLevel", DbType.Byte, (byte)level);
                return cmd.ExecuteNonQuery();
            }, 0);
        }

        public void AddSecurityLogEntry(DateTime createTime, Guid uniqueUserId, Guid userGroupId, SecurityActionTypeEnum actionType, string actionText)
        {
            Run(true, cmd =>
            {
                cmd.CommandText = "INSERT INTO SecurityLog (createTime, uniqueUserID, usergroupID, actionType, actionText) VALUES (@createTime, @uniqueUserID, @usergroupID, @actionType, @actionText);";
                Set(cmd, "@createTime", DbType.Int64, Conversion.ToFileTimeUtc(createTime));
                Set(cmd, "@uniqueUserID", DbType.String, Functions.GuidToString(uniqueUserId));
                Set(cmd, "@usergroupID", DbType.String, Functions.GuidToString(userGroupId));
                Set(cmd, "@actionType", DbType.Byte, (byte)actionType);
                Set(cmd, "@actionText", DbType.String, actionText ?? string.Empty);
                return cmd.ExecuteNonQuery();
            }, 0);
        }

        #endregion

        #region Licence management

        public byte GetLoginLicenseErrors()
        {
            byte errors;
            return byte.TryParse(GetSolutionSetting(LOGIN_LICENSE_ERRORS_SETTING), out errors) ? errors : (byte)0;
        }

        public void SetLoginLicenseErrors(byte errorCount)
        {
            SetSolutionSetting(LOGIN_LICENSE_ERRORS_SETTING, errorCount.ToString());
        }

        #endregion

        #region Statistics

        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            IncrementStatistics(new IStatisticsContainer[] { statContainer });
        }

        /// <summary>
        /// Adds the counts of the processed mails to the hourly statistics of the base, as mails the gateway received (the
        /// edition's containers name no direction).
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            if (statContainer == null)
                return;
            PellaLor.Enterprise.Data.IStatisticsContainer[] containers = new PellaLor.Enterprise.Data.IStatisticsContainer[statContainer.Length];
            for (int index = 0; index != statContainer.Length; index++)
            {
                IStatisticsContainer current = statContainer[index];
                containers[index] = new EnterpriseStatisticsContainer(current.UniqueUserID, current.FilterResponses, MailDirectionEnum.Inbound,
                    current.PolicyGUID, current.UsergroupID, current.ProcessingServerID, current.CreateTimestamp);
            }
            IncrementStatistics(containers);
        }

        /// <summary>
        /// The counts of the period per filter, of every policy and direction, of the user group and user (Guid.Empty: all).
        /// </summary>
        public PeriodStatisticsEx GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueId)
        {
            PeriodStatisticsEx statistics = new PeriodStatisticsEx();
            foreach (PellaLor.Enterprise.Data.Statistics.PeriodStatistics period in
                     GetPeriodStatistics(startDate, endDate, userGroupId, Guid.Empty, uniqueId, MailDirectionEnum.InboundOrOutboundOrInternalMail))
            {
                statistics.StatisticsData.AddStatisticsDataRow(period.TimeStamp, period.FilterGUID, (ulong)period.Processed, (ulong)period.Blocked,
                    (ulong)period.Ignored, (ulong)period.UserBlocked, (ulong)period.UserUnblocked, period.UsergroupID);
            }
            return statistics;
        }

        public TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, ulong numberOfEntries)
        {
            TopMailboxStatisticsEx statistics = new TopMailboxStatisticsEx();
            foreach (PellaLor.Enterprise.Data.Statistics.TopMailboxesStatistics top in
                     GetTopMailboxStatistics(startDate, endDate, Guid.Empty, userGroupId, MailDirectionEnum.InboundOrOutboundOrInternalMail, numberOfEntries))
            {
                statistics.Mailbox.AddMailboxRow(top.ProcessingUniqueID, top.ProcessingUsername, top.ProcessingTotal, top.BlockingUniqueID,
                    top.BlockingUsername, top.BlockingTotal, top.IgnoringUniqueID, top.IgnoringUsername, top.IgnoringTotal);
            }
            return statistics;
        }

        #endregion
    }
}
