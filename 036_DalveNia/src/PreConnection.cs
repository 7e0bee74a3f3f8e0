/*
 * Turns lists of entity objects into SQLite parameter sets and passes them, with the caller's
 * provider name, connection string and command text, to Connection.Set; the other methods wrap
 * Connection.Get and Connection.GetObject for single-value or row reads. Each Set overload builds
 * one parameter array per list item, in list order, and sends all arrays in a single
 * Connection.Set call. Configuration entities are flattened into key, name and value strings under
 * fixed key prefixes. The class keeps no state, so every call carries its own connection details.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DalveNia.Entities.Sem4;

namespace DalveNia
{
    public static class PreConnection
    {
        #region Set

        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<Users> users)
        {
            // Capacity is the list count, one array per user; an empty list still reaches
            // Connection.Set, just with no arrays.
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(users.Count);

            foreach (Users user in users)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@uniqueID", System.Data.DbType.String) { Value = user.UniqueId.ToString() },
                        new SQLiteParameter("@username", System.Data.DbType.String) { Value = user.Username },
                        new SQLiteParameter("@userstate", System.Data.DbType.Byte) { Value = user.UserState },
                        new SQLiteParameter("@usergroupID", System.Data.DbType.String) { Value = user.UserGroupId.ToString() },
                        new SQLiteParameter("@policyGUID", System.Data.DbType.String) { Value = user.PolicyGuid.ToString() },
                        new SQLiteParameter("@userConfigurationPolicyGUID", System.Data.DbType.String) { Value = user.UserConfigurationPolicyGuid.ToString() },
                        new SQLiteParameter("@languageID", System.Data.DbType.Int32) { Value = user.LanguageId },
                        new SQLiteParameter("@securityType", System.Data.DbType.Int32) { Value = user.SecurityType }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<Notifications> notifications)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(notifications.Count);

            foreach (Notifications notification in notifications)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@uniqueID", System.Data.DbType.String) { Value = notification.UniqueId.ToString() },
                        new SQLiteParameter("@emailAddress", System.Data.DbType.String) { Value = notification.EmailAddress },
                        new SQLiteParameter("@notificationType", System.Data.DbType.UInt16) { Value = notification.NotificationType },
                        new SQLiteParameter("@usergroupID", System.Data.DbType.String) { Value = notification.UsergroupId.ToString() }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        /// <summary>
        /// Writes statistics rows with twelve parameters each; of the three string ids at the end,
        /// only the Get overload below fills them within this class, after reading the rows.
        /// </summary>
        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<UserStatistics> userStatistics)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(userStatistics.Count);

            foreach (UserStatistics statistic in userStatistics)
            {
                // @createtime is the Int64 that Conversion.ToFileTimeUtc returns for Createtime,
                // not the DateTime itself; the string fields may be null when their source columns
                // were DB null.
                var param = new[]
                    {
                        new SQLiteParameter("@createtime", System.Data.DbType.Int64) { Value = Conversion.ToFileTimeUtc(statistic.Createtime) },
                        new SQLiteParameter("@hour", System.Data.DbType.Int32) { Value = statistic.Hour },
                        new SQLiteParameter("@uniqueID", System.Data.DbType.String) { Value = statistic.UniqueId },
                        new SQLiteParameter("@filterGUID", System.Data.DbType.String) { Value = statistic.FilterGuid },
                        new SQLiteParameter("@processed", System.Data.DbType.Int32) { Value = statistic.Processed },
                        new SQLiteParameter("@blocked", System.Data.DbType.Int32) { Value = statistic.Blocked },
                        new SQLiteParameter("@ignored", System.Data.DbType.Int32) { Value = statistic.Ignored },
                        new SQLiteParameter("@userBlocked", System.Data.DbType.Int32) { Value = statistic.UserBlocked },
                        new SQLiteParameter("@userUnBlocked", System.Data.DbType.Int32) { Value = statistic.UserUnBlocked },
                        new SQLiteParameter("@usergroupID", System.Data.DbType.String) { Value = statistic.UsergroupId },
                        new SQLiteParameter("@policyGUID", System.Data.DbType.String) { Value = statistic.PolicyGuid },
                        new SQLiteParameter("@processingServerID", System.Data.DbType.String) { Value = statistic.ProcessingServerId }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }
        
        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<FilterConfiguration> filterConfiguration, string key)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(filterConfiguration.Count);

            foreach (FilterConfiguration filter in filterConfiguration)
            {
                // @value may be null, since FilterConfiguration leaves it null for a DB null
                // column.
                var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = "v3Convert\\FilterConfig\\" + key },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = filter.Name },
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = filter.Value }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<UserFilterConfiguration> filterConfiguration)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(filterConfiguration.Count);

            foreach (UserFilterConfiguration filter in filterConfiguration)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = "v3Convert\\UserFilterConfig" },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = filter.UniqueUserID + "\\" + filter.FilterGuid + "\\" + filter.Key },
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = filter.Value }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }
        
        /// <summary>
        /// Writes post-processing settings under v3Convert\PostProcessing; Value is already text
        /// because PostProcessing converts its integer column when read.
        /// </summary>
        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<PostProcessing> postProcessingConfig)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(postProcessingConfig.Count);

            foreach (PostProcessing post in postProcessingConfig)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = "v3Convert\\PostProcessing" },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = post.Name },
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = post.Value }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<ProductKey> productKeys)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(productKeys.Count);

            foreach (ProductKey key in productKeys)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = "v3Convert\\ProductKeys" },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = key.Type },
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = key.Key }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        /// <summary>
        /// Writes each user's post-processing type under v3Convert\UserPostProcessing; the user
        /// Guid is formatted with "D", 32 hex digits in hyphenated groups without braces, and the
        /// integer type is sent as decimal text, so 4 becomes "4".
        /// </summary>
        internal static void Set(string providerInvariantName, string connectionString, string commandText, List<UserPostProcessingType> userPostProcessingTypes)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(userPostProcessingTypes.Count);

            foreach (UserPostProcessingType userProcess in userPostProcessingTypes)
            {
                var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = "v3Convert\\UserPostProcessing" },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = userProcess.UniqueUserID.ToString("D") },
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = userProcess.ProcessingType.ToString() }
                    };
                parameters.Add(param);
            }

            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        /// <summary>
        /// Writes a single row linking a policy Guid, as a string, to an integer id; the list holds
        /// exactly one parameter array.
        /// </summary>
        internal static void Set(string providerInvariantName, string connectionString, string commandText, Guid policyGuid, int nextId)
        {
            var parameters = new List<SQLiteParameter[]>(1);
            parameters.Add (new[]
                {
                    new SQLiteParameter("@guid", System.Data.DbType.String) { Value = policyGuid.ToString() },
                    new SQLiteParameter("@id", System.Data.DbType.Int32) { Value = nextId }
                });
            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }
        
        #endregion Set

        #region Filling

        /// <summary>
        /// Looks up each notification's unique id by its email address, one query per notification,
        /// and replaces UniqueId on the same objects; the list itself is never reassigned despite
        /// being passed by ref.
        /// </summary>
        internal static void Fill(string providerInvariantName, string connectionString, string commandText, ref List<Notifications> notifications)
        {
            foreach (Notifications notification in notifications)
            {
                SQLiteParameter[] parameters = new[] { new SQLiteParameter("@emailAddress", System.Data.DbType.String) { Value = notification.EmailAddress } };
                Guid uniqueId = Connection.Get<Guid>(providerInvariantName, connectionString, commandText, parameters);
                // The Guid that Connection.Get returned passes through
                // Conversion.ConvertFromOctetGuid before it is stored.
                notification.UniqueId = Conversion.ConvertFromOctetGuid(uniqueId);
            }
        }

        /// <summary>
        /// Reads statistics rows with no parameters, then stamps every row with the given group,
        /// policy and processing server ids as strings, so the statistics Set overload has values
        /// for those three parameters.
        /// </summary>
        internal static List<UserStatistics> Get(string providerInvariantName, string connectionString, string commandText, Guid userGroupGuid, Guid policyGuid, Guid processingServerGuid)
        {
            List<UserStatistics> statistics = Connection.Get<UserStatistics>(providerInvariantName, connectionString, commandText);
            foreach (var statistic in statistics)
            {
                statistic.UsergroupId = userGroupGuid.ToString();
                statistic.PolicyGuid = policyGuid.ToString();
                statistic.ProcessingServerId = processingServerGuid.ToString();
            }
            return statistics;
        }

        /// <summary>
        /// Reads a single Guid with an empty parameter array, where GetObject below passes null
        /// instead.
        /// </summary>
        internal static Guid Get (string providerInvariantName, string connectionString, string commandText)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[0];
            return Connection.Get<Guid>(providerInvariantName, connectionString, commandText, parameters);
        }

        internal static int Get(string providerInvariantName, string connectionString, string commandText, Guid guid)
        {
            // Although the parameter is typed String, the Guid object itself is assigned as its
            // value.
            SQLiteParameter[] parameters = new[] { new SQLiteParameter("@guid", System.Data.DbType.String) { Value = guid } };
            long val = Connection.Get<long>(providerInvariantName, connectionString, commandText, parameters);
            // The long is narrowed by formatting and reparsing: 42 becomes "42" and then 42, while
            // a value outside the int range makes int.Parse throw an OverflowException.
            return int.Parse(val.ToString());
        }

        /// <summary>
        /// Returns whatever Connection.GetObject yields for commandText, with no parameters and no
        /// conversion.
        /// </summary>
        internal static object GetObject(string providerInvariantName, string connectionString, string commandText)
        {
            return Connection.GetObject(providerInvariantName, connectionString, commandText, null);
        }

        internal static int GetInt(string providerInvariantName, string connectionString, string commandText)
        {
            // Connection.Get is already asked for an int, so Convert.ToInt32 returns the same
            // number.
            var val = Connection.Get<int>(providerInvariantName, connectionString, commandText, null);
            return Convert.ToInt32(val);
        }

        /// <summary>
        /// Stores one integer setting as a key, name and value triple, the same shape the
        /// configuration Set overloads use; value goes out as decimal text, so 7 is sent as "7".
        /// </summary>
        internal static void SetInt(string providerInvariantName, string connectionString, string commandText, string key, string name, int value)
        {
            List<SQLiteParameter[]> parameters = new List<SQLiteParameter[]>(1);
            var param = new[]
                    {
                        new SQLiteParameter("@key", System.Data.DbType.String) { Value = key },
                        new SQLiteParameter("@name", System.Data.DbType.String) { Value = name},
                        new SQLiteParameter("@value", System.Data.DbType.String) { Value = value.ToString() }
                    };
            parameters.Add(param);
            Connection.Set(providerInvariantName, connectionString, commandText, parameters);
        }

        #endregion Filling
    }
}
