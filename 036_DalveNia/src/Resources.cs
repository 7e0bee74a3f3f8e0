namespace DalveNia
{
    /// <summary>
    /// The texts of the migration: the provider, the connection strings ({0}: the database file
    /// of the command line) and the commands. The Sem3 commands read the v3 database (sem.dat:
    /// Configuration, User, EmailAddress, Notification, Statistic, UserSetting, VersionInfo), the
    /// Sem4 commands write the tables of the v4 SQLite databases (Configuration, Users,
    /// Notifications, GuidMap, Statistics, UserStatistics), whose statistics keep their GUIDs as
    /// GuidMap numbers.
    /// </summary>
    internal static class Resources
    {
        internal const string ProviderInvariantName = "System.Data.SQLite";

        internal const string Sem3ConnectionString = "Data Source={0};Version=3;";

        internal const string Sem4ConnectionString = "Data Source={0};Version=3;";

        internal const string Sem3SqliteVersionSelectCommandText = "SELECT sqlite_version();";

        internal const string Sem3VersionInfoTableSelectCommandText = "SELECT version FROM VersionInfo;";

        internal const string Sem3DefaultLanguage = @"SELECT value FROM Configuration WHERE key='UserGroup\-1\Settings' AND name='defaultlanguage';";

        /// <summary>A v3 setting kept in the v4 configuration, as text.</summary>
        internal const string Sem4FillterInsertCommandText =
            "INSERT INTO Configuration (regkey, name, length, value) VALUES (@key, @name, IFNULL(LENGTH(CAST(@value AS BLOB)), 0), @value);";

        internal const string Sem3FilterConfigurationSelectCommandText = "SELECT name, value FROM Configuration WHERE key='{0}';";

        internal const string Sem3UserFilterConfigurationSelectCommandText = "SELECT uniqueID, filterGUID, key, value FROM UserSetting;";

        internal const string Sem3UserTableSelectCommandText = "SELECT username, userState FROM User;";

        internal const string SEM3UserPostProcessingType = "SELECT uniqueID, mailboxType FROM User;";

        internal const string Sem4UsersTableDeleteCommandText = "DELETE FROM Users;";

        internal const string Sem4UsersTableInsertCommandText =
            "INSERT INTO Users (uniqueID, username, name, password, userState, userType, usergroupID, policyGUID, userConfigurationPolicyGUID, languageID, securityType) " +
            "VALUES (@uniqueID, @username, @username, '', @userstate, 0, @usergroupID, @policyGUID, @userConfigurationPolicyGUID, @languageID, @securityType);";

        /// <summary>The v4 user of the v3 user's name takes its state, language, group and policies.</summary>
        internal const string Sem4UsersTableUpdateCommandText =
            "UPDATE Users SET userState=@userstate, usergroupID=@usergroupID, policyGUID=@policyGUID, userConfigurationPolicyGUID=@userConfigurationPolicyGUID, " +
            "languageID=@languageID, securityType=@securityType WHERE username=@username;";

        internal const string Sem3NotificationTableSelectCommandText = "SELECT email, notificationSetting FROM Notification;";

        internal const string Sem3EmailAddressTableSelectUniqueIdByEmailCommandText = "SELECT uniqueID FROM EmailAddress WHERE email=@emailAddress;";

        internal const string Sem4NotificationsTableDeleteCommandText = "DELETE FROM Notifications;";

        internal const string Sem4NotificationsTableInsertCommandText =
            "INSERT INTO Notifications (uniqueID, emailAddress, notificationType, usergroupID) VALUES (@uniqueID, @emailAddress, @notificationType, @usergroupID);";

        /// <summary>The policy that the v4 statistics count under (none in a new database).</summary>
        internal const string Sem3ConfigurationTableSelectPolicyGuidCommandText =
            "SELECT guid FROM GuidMap WHERE id=(SELECT policyGUID FROM Statistics LIMIT 1);";

        /// <summary>The processing server that the v4 statistics count under (none in a new database).</summary>
        internal const string Sem3ConfigurationTableSelectProcessingServerIdCommandText =
            "SELECT guid FROM GuidMap WHERE id=(SELECT processingServerID FROM Statistics LIMIT 1);";

        internal const string Sem4GuidMapTableSelectIdByGuidCommandText = "SELECT id FROM GuidMap WHERE guid=@guid;";

        internal const string Sem4GuidMapTableSelectNextIdCommandText = "SELECT IFNULL(MAX(id), 0) + 1 FROM GuidMap;";

        internal const string Sem4GuidMapTableInsertCommandText = "INSERT INTO GuidMap (id, guid) VALUES (@id, @guid);";

        /// <summary>The v3 rows with their day (a UTC file time) as its UTC date and time.</summary>
        internal const string Sem3StatisticTableSelectCommandText =
            "SELECT datetime(createtime / 10000000 - 11644473600, 'unixepoch'), hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked FROM Statistic;";

        internal const string Sem4StatisticsTableDeleteCommandText = "DELETE FROM Statistics;";

        /// <summary>A v3 row counted as inbound mail, its GUIDs mapped to their GuidMap numbers.</summary>
        internal const string Sem4StatisticsTableInsertCommandText =
            "INSERT OR IGNORE INTO GuidMap (guid) VALUES (@filterGUID), (@usergroupID), (@policyGUID), (@processingServerID);" +
            "INSERT INTO Statistics (createTime, hour, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, policyGUID, processingServerID, mailDirection) " +
            "VALUES (@createtime, @hour, (SELECT id FROM GuidMap WHERE guid=@filterGUID), @processed, @blocked, @ignored, @userBlocked, @userUnBlocked, " +
            "(SELECT id FROM GuidMap WHERE guid=@usergroupID), (SELECT id FROM GuidMap WHERE guid=@policyGUID), (SELECT id FROM GuidMap WHERE guid=@processingServerID), 0);";

        internal const string Sem4UserStatisticsTableDeleteCommandText = "DELETE FROM UserStatistics;";

        /// <summary>A v3 row of a user counted as inbound mail, its GUIDs mapped to their GuidMap numbers.</summary>
        internal const string Sem4UserStatisticsTableInsertCommandText =
            "INSERT OR IGNORE INTO GuidMap (guid) VALUES (@uniqueID), (@filterGUID), (@usergroupID), (@policyGUID), (@processingServerID);" +
            "INSERT INTO UserStatistics (createTime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, policyGUID, processingServerID, mailDirection) " +
            "VALUES (@createtime, @hour, (SELECT id FROM GuidMap WHERE guid=@uniqueID), (SELECT id FROM GuidMap WHERE guid=@filterGUID), @processed, @blocked, @ignored, @userBlocked, @userUnBlocked, " +
            "(SELECT id FROM GuidMap WHERE guid=@usergroupID), (SELECT id FROM GuidMap WHERE guid=@policyGUID), (SELECT id FROM GuidMap WHERE guid=@processingServerID), 0);";
    }
}
