/*
 * Implements a Microsoft SQL Server data provider for statistics, users and their email addresses,
 * per-filter user settings, trusted senders, serial keys, log entries, notification recipients,
 * module settings and a configuration store that splits long values into chunks. Nearly every
 * public method opens its own SqlConnection from the shared static connection string and asks the
 * shared ConnectionStatus whether to open it. Each then runs T-SQL, publishes any exception
 * through ExceptionManager and returns an empty or default result instead of throwing. User and
 * user-group lookups read in-memory caches that load on first use and reload after writes. The
 * constructor must run first, since it builds the connection string and the connection status.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Net.Sockets;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.MailServer;

namespace PellaLor.Enterprise.Data.MSSql
{
	/// <summary>
	/// PellaLor Enterprise Data Provider - Microsoft SQL version
	/// </summary>
	public sealed class SqlDataProvider : IDataProvider, IModule, ICaching, IDisposable, IConfigurable
	{
        /// <summary>
        /// Gets the type name of the provider admin for this data provider. 
        /// The provider admin is an extension to the general admin main page 
        /// and provides provider specific configuration
        /// </summary>
        /// <value>Provider admin type name</value>
        public string ProviderAdmin
        {
            get
            {
                // Returned in the assembly-qualified "type, assembly" form, which Type.GetType can
                // resolve by loading the named assembly.
                return "PellaLor.Enterprise.Data.MSSql.ProviderAdmin,PellaLor.Enterprise.Data.MSSql";
            }
        }

		/// <summary>
		/// Gets the full name of the current module
		/// </summary>
		/// <value>Module full name</value>
		public string ModuleFullName
		{
			get
			{
				return "Microsoft SQL DataProvider";
			}
		}

		/// <summary>
		/// Gets the short name of the current module
		/// </summary>
		/// <value>Module short name</value>
		public string ModuleShortName
		{
			get
			{
				return "SFMSSqlDP";
			}
		}


		/// <summary>
		/// Gets the module identifier
		/// </summary>
		public Guid ModuleGUID
		{
			get
			{
				// A new Guid is parsed on every call, but the value is constant. It selects this
				// module's configuration section in the constructor, BuildConfigurationString,
				// GetSettings, SetSettings and ConnectionStatus, so changing it would separate the
				// provider from its stored settings.
				return new Guid("{97D04B97-13C5-46f4-B7B0-2E12EDF839C5}");
			}
		}


		/// <summary>
		/// Gets the module description
		/// </summary>
		/// <value>Module description</value>
		public string ModuleDescription
		{
			get
			{
				return "Microsoft Sql Server Data Provider";
			}
		}


		/// <summary>
		/// Connection states in connection pool
		/// </summary>
		private static ConnectionStatus _connectionState = null;


        /// <summary>
        /// Guards the static connection string during construction and SetSettings, the user cache
        /// lookups, configuration-key reads and toolbar credential access. Because it is static,
        /// this one lock serialises these paths across all provider instances in the process.
        /// </summary>
        private static readonly object _syncObject = new object();


        /// <summary>
        /// Invalidated indicator to reflect changes in the configuration
        /// </summary>
        private static bool sInvalidated = true;


        /// <summary>
        /// Connection string to the SQL server
        /// </summary>
        private static string sConnectionString = "";


		/// <summary>
		/// Overall functional indicator
		/// </summary>
		private bool mIsConnectionOpen = false;


		/// <summary>
		/// User cache
		/// </summary>
		private DataSet mAllUsersCache = null;


		/// <summary>
		/// UserGroup cache
		/// </summary>
		private UserGroupListEx mUserGroupCache = null;


		/// <summary>
		/// Constructor
		/// </summary>
		public SqlDataProvider()
		{
            // The lock makes checking and building the static connection string, and the one-time
            // creation of the shared ConnectionStatus, atomic. Two instances constructed at the
            // same time therefore cannot both create a status object or read a half-built string.
            lock (_syncObject)
            {

                // Initialize configuration
                if (sInvalidated)
                {
                    // Rebuilds the shared connection string from configuration whenever
                    // sInvalidated is set. SetSettings sets the flag so that instances created
                    // later pick up the changed values.
                    sConnectionString = this.BuildConfigurationString();
                }

                // Initialize connection pool status
                if (_connectionState == null)
                {
                    // Created once for the whole process and shared by all instances. A failed
                    // open seen by one instance makes every instance skip the database until a
                    // probe in DoConnect succeeds.
                    _connectionState = new ConnectionStatus(ModuleGUID);
                }
             }
        }


        /// <summary>
        /// Builds the connection string based on configuration values
        /// </summary>
        /// <returns>Connection string</returns>
        private string BuildConfigurationString()
        {
            // Reads this module's configuration section; every value name in it becomes a
            // connection-string keyword.
            PellaLor.Enterprise.Configuration.ConfigurationSection section = PellaLor.Enterprise.Configuration.GetSection(ModuleGUID, true);
            string cs = "";
            foreach (string valueName in section.GetValueNames())
            {
                // Appends one keyword=value; pair per configured value, in the order GetValueNames
                // returns them. For example, values Server and Database give
                // "Server=...;Database=...;" with a trailing semicolon. An empty section yields an
                // empty string, so every later open fails and is handled inside OpenConnection.
                cs += (valueName + "=" + section.GetString(valueName) + ";");
            }

            return cs;
        }


        private IDbConnection CreateConnection()
        {
            // Returns the SQL connection typed as IDbConnection for the code written against the
            // generic ADO.NET interfaces (configuration keys and toolbar users). The object is
            // still a SqlConnection, which GetToolbarUserCredentials relies on when it casts the
            // reader back to SqlDataReader.
            return new SqlConnection(sConnectionString);
        }


        /// <summary>
        /// Opens the connection to the database
        /// Gets information from connection pool before performing operation
        /// Updates the connection pool in case the database could not be accessed
        /// </summary>
        private bool OpenConnection(SqlConnection connection)
        {
            // The cast selects the IDbConnection overload; without it the call would resolve to
            // this overload again and recurse without end.
            return OpenConnection((IDbConnection)connection);
        }


        /// <summary>
        /// Opens the connection to the database
        /// Gets information from connection pool before performing operation
        /// Updates the connection pool in case the database could not be accessed
        /// </summary>
        /// <returns>Boolean that tells if the connection was successful or not</returns>
        private bool OpenConnection(IDbConnection connection)
        {
            try
            {
                // DoConnect returns true at once while the last open succeeded; after a failure it
                // first probes the server port. When it returns false, Open is skipped entirely,
                // nothing throws, and the method reports false.
                if (_connectionState.DoConnect())
                {
                    connection.Open();
                }
            }
            catch (Exception exc)
            {
                // A failed open is logged at error level and the shared status is marked
                // disconnected, together with the time of failure. Later calls from any instance
                // then go through the TCP probe in DoConnect before a real open is tried again.
                ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.ERROR);

                _connectionState.Connect = false;
                _connectionState.LastConnection = DateTime.Now;
            }

            // The result is the shared flag rather than a local outcome: true after a successful
            // open, false after a failed open or a failed probe. Every caller skips its database
            // work when this returns false.
            return _connectionState.Connect;
        }


        /// <summary>
        /// Gets the top lists since the date pStartDate and to the date pEndDate.
        /// Returns a TopList dataset
        /// </summary>
        /// <param name="pStartDate">Start date for report</param>
        /// <param name="pEndDate">End date for report</param>
        /// <param name="count">Number of returned records</param>
        /// <param name="usergroupID">Usergroup identifier</param>
        /// <returns>Top lists</returns>
        public TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int usergroupID)
        {
            // The dataset is returned even when the database cannot be reached or a query fails;
            // it then simply has fewer rows, or none.
            TopListsEx TopData = new TopListsEx();

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        // The procedure name given here is only an initial command text. It is
                        // replaced below by the batch built in sb, which runs as plain text.
                        using (SqlCommand cmd = new SqlCommand("SEM_P_PeriodTopList", conn))
                        {
                            cmd.CommandType = CommandType.Text;

                            StringBuilder sb = new StringBuilder(256);
                            // Stage one stores in a temporary table the single FilterGUID with the
                            // highest total Processed count for the period and group. Because of
                            // TOP 1, only that filter's rows feed the Processed ranking below.
                            sb.Append("CREATE TABLE #tempstats (FilterGUID VARCHAR(200), Processed BIGINT);");
                            sb.Append("INSERT INTO #tempstats SELECT TOP 1 FilterGUID, SUM(Processed) AS Processed FROM SEM_Statistic ");
                            // Only the date part of each bound is written, as yyyy-MM-dd, and both
                            // ends are compared inclusively with >= and <=.
                            sb.AppendFormat("WHERE [createtime]>='{0}' AND [createtime]<='{1}' AND usergroupID={2} ", pStartDate.ToString("yyyy-MM-dd"), pEndDate.ToString("yyyy-MM-dd"), usergroupID);
                            sb.Append("GROUP BY FilterGUID ORDER BY Processed DESC;");
                            // A count of -1 drops the TOP clause and returns every user. Any other
                            // value becomes TOP n; for example, count 10 gives "SELECT TOP 10
                            // UniqueID, ...". The same expression is repeated for each of the
                            // three rankings.
                            sb.AppendFormat("SELECT {0} UniqueID, SUM(Processed) AS Processed ", (count != -1 ? "TOP " + count : ""));
                            sb.Append("FROM SEM_Statistic ");
                            sb.AppendFormat("WHERE [createtime]>='{0}' AND [createtime]<='{1}' AND usergroupID={2} ", pStartDate.ToString("yyyy-MM-dd"), pEndDate.ToString("yyyy-MM-dd"), usergroupID);
                            // Restricts the Processed totals to the filter chosen in stage one,
                            // summed per UniqueID and sorted from highest to lowest.
                            sb.Append("AND FilterGUID IN (SELECT FilterGUID FROM #tempstats) GROUP BY UniqueID ORDER BY Processed DESC;");
                            // The temporary table is dropped in the same batch. CREATE, INSERT and
                            // DROP produce no result sets, so the reader sees exactly three, in
                            // the order Processed, Blocked, Ignored.
                            sb.Append("DROP TABLE #tempstats;");

                            // The Blocked and Ignored rankings are summed over all filters, unlike
                            // the Processed ranking, and are read with NOLOCK.
                            sb.AppendFormat("SELECT {0} [UniqueId], SUM([Blocked]) as Blocked ", (count != -1 ? "TOP " + count : ""));
                            sb.Append("FROM SEM_Statistic (NOLOCK) ");
                            sb.AppendFormat("WHERE [createtime]>='{0}' AND [createtime]<='{1}' AND usergroupID={2} ", pStartDate.ToString("yyyy-MM-dd"), pEndDate.ToString("yyyy-MM-dd"), usergroupID);
                            sb.Append("GROUP BY [UniqueId] ORDER BY Blocked DESC;");

                            sb.AppendFormat("SELECT {0} [UniqueId], SUM([Ignored]) as Ignored ", (count != -1 ? "TOP " + count : ""));
                            sb.Append("FROM SEM_Statistic (NOLOCK) ");
                            sb.AppendFormat("WHERE [createtime]>='{0}' AND [createtime]<='{1}' AND usergroupID={2} ", pStartDate.ToString("yyyy-MM-dd"), pEndDate.ToString("yyyy-MM-dd"), usergroupID);
                            sb.Append("GROUP BY [UniqueId] ORDER BY Ignored DESC;");

                            cmd.CommandText = sb.ToString();

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // Result set 1
                                while (reader.Read())
                                {
                                    // Each row becomes one TopStatistics entry tagged with its
                                    // ranking name. GetInt64 reads column 1 without conversion, so
                                    // a summed column that does not arrive as bigint makes the
                                    // read throw, and the catch below then returns whatever rows
                                    // were already added.
                                    TopData.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Processed");
                                }

                                // Result set 2
                                if (reader.NextResult())
                                {
                                    while (reader.Read())
                                    {
                                        TopData.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Blocked");
                                    }
                                }

                                // Result set 3
                                if (reader.NextResult())
                                {
                                    while (reader.Read())
                                    {
                                        TopData.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Ignored");
                                    }
                                }

                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Any failure is logged, and the partly filled dataset is still returned after
                    // the finally block.
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    // Closing is wrapped on its own so that an error while closing cannot replace
                    // the result. The using block then disposes the connection as well.
                    try { conn.Close(); }
                    catch { }
                }

                // AcceptChanges marks every added row as unchanged, so the caller receives a
                // dataset without pending changes.
                TopData.AcceptChanges();
                return TopData;
            }
        }


        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            // Close is called only when mIsConnectionOpen is set. Otherwise each method opens and
            // disposes its own connection per call.
            if (mIsConnectionOpen)
            {
                this.Close();
            }
        }


        /// <summary>
        /// Gets the periodical statistics since the date pStartDate and to the date pEndDate.
        /// Returns a PeriodicalStatistics dataset to the ASP Web Service
        /// </summary>
        /// <param name="pStartDate">Start date</param>
        /// <param name="pEndDate">End date</param>
        /// <param name="userGroupID">User group identifier</param>
        /// <returns>Periodical statistics</returns>
        public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
        {
            // Delegates to the four-argument overload with useCachedValues set to true.
            return GetPeriodStatistics(pStartDate, pEndDate, true, userGroupID);
        }


        /// <summary>
        /// Gets the periodical statistics since the date pStartDate and to the date pEndDate.
        /// Returns a PeriodicalStatistics dataset to the ASP Web Service
        /// </summary>
        /// <param name="pStartDate">Start date</param>
        /// <param name="pEndDate">End date</param>
        /// <param name="useCachedValues">Indicates if cached values should be used or not</param>
        /// <param name="userGroupID">User group identifier</param>
        /// <returns>Periodical statistics</returns>
        public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID)
        {
            string query = "";

            try
            {
                query = "SELECT [createtime]";
                // Hourly detail is chosen only when the start falls on today and the end on
                // tomorrow, comparing dates without time. The [Hour] column is then added to both
                // the SELECT and the GROUP BY, giving one row per hour and filter instead of one
                // per day.
                if (pStartDate.Date == DateTime.Today)
                {
                    if (pEndDate.Date == DateTime.Today.AddDays(1))
                    {
                        query += ", [Hour]";
                    }
                }
                // Sums are taken per createtime, filter and group. Without hours the result has
                // eight columns and with hours it has nine, which the reader below uses to tell
                // the two shapes apart.
                query += ", [FilterGUID], SUM([Processed]) as Processed, SUM([Blocked]) as Blocked, SUM([Ignored]) as Ignored, SUM([UserBlocked]) as UserBlocked, SUM([UserUnBlocked]) as UserUnBlocked, userGroupID FROM SEM_Statistic (NOLOCK)";

                string where = "";
                // DateTime.MinValue as start and DateTime.MaxValue as end mean an open bound and
                // add no condition.
                if (pStartDate > DateTime.MinValue)
                {
                    where += "[createtime] >= '" + pStartDate.ToString("yyyyMMdd HH:mm:ss") + "'";
                }

                // The end bound is exclusive (<) while the start is inclusive (>=), so a range
                // from today to tomorrow covers exactly one day. Both bounds are written with
                // their time as yyyyMMdd HH:mm:ss.
                if (pEndDate < DateTime.MaxValue)
                {
                    where += (where != "" ? " AND " : "") + "[createtime] < '" + pEndDate.ToString("yyyyMMdd HH:mm:ss") + "'";
                }

                // Int32.MinValue as the group identifier selects rows of every group.
                if (userGroupID != Int32.MinValue)
                {
                    where += (where != "" ? " AND " : "") + "userGroupID=" + userGroupID;
                }

                // When no condition was added, the query has no WHERE clause and sums over the
                // whole table.
                query += (where != "") ? " WHERE " + where : "";

                // The GROUP BY repeats the select list's non-aggregated columns in the same order,
                // including [Hour] in the hourly case, and must be kept in step with the SELECT
                // above.
                query += " GROUP BY [createtime]";
                if (pStartDate.Date == DateTime.Today)
                {
                    if (pEndDate.Date == DateTime.Today.AddDays(1))
                    {
                        query += ", [Hour]";
                    }
                }
                query += ", [FilterGUID], [userGroupID]";
            }
            catch (Exception exc)
            {
                // Building the query only concatenates strings. A failure here is logged as a
                // warning, and the query text built so far is still sent below.
                ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
            }

            // Fetch statistics from database
            PeriodicalStatisticsEx ds = new PeriodicalStatisticsEx();
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = query;
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // A single GLOBAL period row is added before reading, and every
                                // data row is linked to it as parent. The dataset therefore has
                                // exactly one period row whenever the query runs.
                                ds.PeriodStatistics.AddPeriodStatisticsRow("GLOBAL", "GLOBAL", "GLOBAL", "", userGroupID);

                                while (reader.Read())
                                {
                                    DateTime createTime = (DateTime)reader["createtime"];
                                    // Nine fields identify the hourly shape, and the hour is added
                                    // to the day value. For example, a createtime at midnight with
                                    // Hour 14 becomes 14:00 of that day.
                                    if (reader.FieldCount == 9)
                                    {
                                        createTime = createTime.AddHours((int)reader["Hour"]);
                                    }

                                    // Sums and the group are converted with Convert, so any
                                    // numeric column type returned by SUM is accepted.
                                    ds.StatisticsData.AddStatisticsDataRow(createTime,
                                        reader["FilterGUID"].ToString(),
                                        Convert.ToInt64(reader["Processed"]),
                                        Convert.ToInt64(reader["Blocked"]),
                                        Convert.ToInt64(reader["Ignored"]),
                                        Convert.ToInt64(reader["UserBlocked"]),
                                        Convert.ToInt64(reader["UserUnBlocked"]),
                                        Convert.ToInt32(reader["UserGroupID"]),
                                        ds.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow);
                                }
                            }
                        }
                    }

                    // The group's money-saved ratio and currency symbol are added inside the try
                    // even when the connection could not be opened. The configuration row can
                    // therefore be present without any statistics rows.
                    IUserGroupConfiguration conf = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
                    ds.StatisticsConfiguration.AddStatisticsConfigurationRow(conf.MoneySaveRatio, conf.MoneySavedCurrencySymbol);
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }

                ds.AcceptChanges();
                return ds;
            }
        }


        /// <summary>
        /// Increments the statistics for a given mail type and affiliate value.
        /// </summary>
        /// <param name="pStatisticsType">Mail Type identifier</param>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <param name="pSenderSMTPEmail">Senders SMTP email</param>
        /// <param name="pFilterId">Filter identifier</param>
        /// <param name="userGroupID">User group identifier</param>
        public void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // The counter column is chosen from the statistics type; any type not
                            // named earlier in the chain updates UserUnBlocked. The row key is
                            // today's date, the current hour, filter, user and group, so each
                            // combination has one counter row per hour.
                            cmd.CommandText = string.Format(
                                "UPDATE SEM_Statistic SET {0}={0}+1 WHERE [createtime]='{1}' AND [Hour]={2} AND [FilterGUID]=@filterGuid AND [UniqueID]=@uniqueId AND [UserGroupID]={3}",
                                pStatisticsType == STATISTICS_TYPE.BLOCKED_MSGS ? "Blocked" :
                                pStatisticsType == STATISTICS_TYPE.IGNORED_MSGS ? "Ignored" :
                                pStatisticsType == STATISTICS_TYPE.USER_BLOCKED ? "UserBlocked" :
                                pStatisticsType == STATISTICS_TYPE.PROCESSED_MSGS ? "Processed" : "UserUnBlocked",
                                DateTime.Today.ToString("yyyyMMdd"), DateTime.Now.Hour,
                                userGroupID);
                            // Filter and user identifiers are sent as parameters. The column name,
                            // date, hour and group are formatted into the text.
                            AddParameter(cmd, "@filterGuid", pFilterId);
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            // An update that touched no rows means no counter row exists yet for
                            // this hour, so one is inserted.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                // Each of the five counters is written as the literal 1 or 0
                                // depending on the type. For example, BLOCKED_MSGS inserts
                                // Processed 0, Blocked 1, Ignored 0, UserBlocked 0 and
                                // UserUnBlocked 0.
                                cmd.CommandText = string.Format(
                                    "INSERT INTO SEM_Statistic ([createtime],[Hour],[UniqueID],[FilterGUID],[Processed],[Blocked],[Ignored],[UserBlocked],[UserUnBlocked],[UserGroupID])" +
                                    " VALUES ('{0}',{1},@uniqueId,@filterGuid,{2},{3},{4},{5},{6},{7})", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.Hour,
                                    pStatisticsType == STATISTICS_TYPE.PROCESSED_MSGS ? "1" : "0",
                                    pStatisticsType == STATISTICS_TYPE.BLOCKED_MSGS ? "1" : "0",
                                    pStatisticsType == STATISTICS_TYPE.IGNORED_MSGS ? "1" : "0",
                                    pStatisticsType == STATISTICS_TYPE.USER_BLOCKED ? "1" : "0",
                                    pStatisticsType == STATISTICS_TYPE.USER_UNBLOCKED ? "1" : "0",
                                    userGroupID);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and swallowed, so the caller cannot tell whether the
                    // increment was stored.
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Update statistics on a filtered message, with a list of passed filters.
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <param name="pSenderSMTPEmail">Senders SMTP email</param>
        /// <param name="mailSizeInBytes">Size of filtered mail (this decides amount of money spent)</param>
        /// <param name="filterResults">List of filter previously passed by message</param>
        /// <param name="userGroupID">User group identifier</param>
        public void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
        {
            StatisticsUpdateContainer[] statContainer;
            // Wraps the single message in a one-element array so that the batch overload does all
            // the work over one connection.
            statContainer = new StatisticsUpdateContainer[] { new StatisticsUpdateContainer(pUniqueUserId, pSenderSMTPEmail, mailSizeInBytes, filterResults, userGroupID) };
            // use multiple row version
            this.IncrementStatistics(ref statContainer);
        }


        /// <summary>
        /// Update statistics on a filtered message, with a list of passed filters.
        /// </summary>
        /// <param name="statContainer">Multiple statistics update containers</param>
        public void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    // One connection and one command serve every container and every filter entry
                    // in the batch. An exception stops the rest of the batch, while increments
                    // already executed remain, since no transaction is used.
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            string filter = null;
                            STATISTICS_TYPE eStatisticsType = STATISTICS_TYPE.PROCESSED_MSGS;
                            FILTER_RESPONSE filterResult = FILTER_RESPONSE.OK;

                            // Containers are processed in array order. The array is passed by
                            // reference, but neither it nor its elements are replaced here.
                            for (int i = 0, l = statContainer.Length; i != l; i++)
                            {
                                StatisticsUpdateContainer s = statContainer[i];
                                // Each element of filterResults is read as a DictionaryEntry whose
                                // key is the filter identifier and whose value is a
                                // FILTER_RESPONSE. An element of any other type fails the cast and
                                // ends the batch through the outer catch.
                                foreach (DictionaryEntry entry in s.filterResults)
                                {
                                    filter = Convert.ToString(entry.Key);
                                    filterResult = (FILTER_RESPONSE)entry.Value;

                                    // OK counts as processed, BLOCK and TRUSTED both count as
                                    // blocked, and SUSPECT counts as ignored. NONE, IGNORE and any
                                    // other response skip to the next entry through continue,
                                    // which applies to the enclosing foreach.
                                    switch (filterResult)
                                    {
                                        case FILTER_RESPONSE.OK:
                                            eStatisticsType = STATISTICS_TYPE.PROCESSED_MSGS;
                                            break;
                                        case FILTER_RESPONSE.BLOCK:
                                            eStatisticsType = STATISTICS_TYPE.BLOCKED_MSGS;
                                            break;
                                        case FILTER_RESPONSE.TRUSTED:
                                            eStatisticsType = STATISTICS_TYPE.BLOCKED_MSGS;
                                            break;
                                        case FILTER_RESPONSE.SUSPECT:
                                            eStatisticsType = STATISTICS_TYPE.IGNORED_MSGS;
                                            break;
                                        case FILTER_RESPONSE.NONE:
                                            continue; // no statistical effects
                                        case FILTER_RESPONSE.IGNORE:
                                            continue; // no statistical effects
                                        default:
                                            continue; // no statistical effects
                                    }

                                    // Parameters from the previous entry must be removed first.
                                    // The same names are added again, and a name declared twice
                                    // would make the statement fail.
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = string.Format(
                                    "UPDATE SEM_Statistic SET {0}={0}+1 WHERE [createtime]='{1}' AND [Hour]={2} AND [FilterGUID]=@filterGuid AND [UniqueID]=@uniqueId AND [UserGroupID]={3}",
                                    eStatisticsType == STATISTICS_TYPE.BLOCKED_MSGS ? "Blocked" :
                                    eStatisticsType == STATISTICS_TYPE.IGNORED_MSGS ? "Ignored" :
                                    eStatisticsType == STATISTICS_TYPE.USER_BLOCKED ? "UserBlocked" :
                                    eStatisticsType == STATISTICS_TYPE.PROCESSED_MSGS ? "Processed" : "UserUnBlocked",
                                    DateTime.Today.ToString("yyyyMMdd"), DateTime.Now.Hour,
                                    s.userGroupID);
                                    AddParameter(cmd, "@filterGuid", filter);
                                    AddParameter(cmd, "@uniqueId", s.pUniqueUserId);

                                    // Uses the same update-then-insert pattern as the
                                    // single-message overload. When no counter row exists for this
                                    // hour, filter, user and group, one is inserted with only the
                                    // selected counter at 1.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        cmd.CommandText = string.Format(
                                            "INSERT INTO SEM_Statistic ([createtime],[Hour],[UniqueID],[FilterGUID],[Processed],[Blocked],[Ignored],[UserBlocked],[UserUnBlocked],[UserGroupID])" +
                                            " VALUES ('{0}',{1},@uniqueId,@filterGuid,{2},{3},{4},{5},{6},{7})", DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.Hour,
                                            eStatisticsType == STATISTICS_TYPE.PROCESSED_MSGS ? "1" : "0",
                                            eStatisticsType == STATISTICS_TYPE.BLOCKED_MSGS ? "1" : "0",
                                            eStatisticsType == STATISTICS_TYPE.IGNORED_MSGS ? "1" : "0",
                                            eStatisticsType == STATISTICS_TYPE.USER_BLOCKED ? "1" : "0",
                                            eStatisticsType == STATISTICS_TYPE.USER_UNBLOCKED ? "1" : "0",
                                            s.userGroupID);
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Clears the global statistics records
        /// </summary>
        /// <param name="userGroupID">User group identifier</param>
        public void ClearGlobalStatistics(int userGroupID)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // Removes every statistics row of the group across all dates, hours,
                            // users and filters. The group identifier is a number formatted into
                            // the text.
                            cmd.CommandText = "DELETE FROM [SEM_Statistic] WHERE userGroupID=" + userGroupID;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }

        
        /// <summary>
        /// Closes the provider and releases the connection
        /// </summary>
        public void Close()
        {
        }


        /// <summary>
        /// Opens the provider and acquires a new connection
        /// </summary>
        public void Open()
        {
        }


        /// <summary>
        /// Gets a single users statistics since the date pStartDate and to the date pEndDate.
        /// Returns a PeriodicalStatistics dataset to the ASP Web Service
        /// </summary>
        /// <param name="pUniqueUserId">User identifier, if this is "GLOBAL" then the statistics for all users are fetched</param>
        /// <param name="pStartDate">Start date</param>
        /// <param name="pEndDate">End date</param>
        /// <param name="userGroupID">User group identifier</param>
        /// <returns>Periodical statistics</returns>
        public PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
        {
            string query = "";
            
            try
            {
                bool hourly = false;

                // Hourly detail is used only when the start is exactly today at midnight and the
                // end exactly tomorrow at midnight. Unlike GetPeriodStatistics, the times are
                // compared too, so a start of today at 08:00 falls back to the daily query.
                if (pStartDate == DateTime.Today)
                {
                    if (pEndDate == DateTime.Today.AddDays(1))
                    {
                        // The hourly shape returns ten columns, including [Hour] and [UniqueID],
                        // limited to today's date. In this branch the two date arguments serve
                        // only to select the shape.
                        query = "SELECT [createtime], [Hour], [UniqueID], [FilterGUID], SUM([Processed]) as Processed, SUM([Blocked]) as Blocked, SUM([Ignored]) as Ignored, SUM([UserBlocked]) as UserBlocked, SUM([UserUnBlocked]) as UserUnBlocked, [UserGroupID] FROM SEM_Statistic (NOLOCK)";
                        query += " WHERE [UniqueId] = @uniqueId AND [createtime] = '" + DateTime.Today.ToString("yyyyMMdd") + "'";
                        query += " GROUP By [createtime], [Hour],  [UniqueId], [FilterGUID], [UserGroupID]";
                        hourly = true;
                    }
                }

                if (!hourly)
                {
                    // The daily shape returns nine columns: one row per day, filter and group for
                    // the user.
                    query = "SELECT [createtime], [UniqueId], [FilterGUID], SUM(Processed) as Processed, SUM(Blocked) as Blocked, SUM(Ignored) as Ignored, SUM(UserBlocked) as UserBlocked, SUM(UserUnBlocked) as UserUnBlocked, [UserGroupID] FROM SEM_Statistic (NOLOCK)";

                    query += " WHERE [UniqueId] =@uniqueId";
                    // Bounds are cut to yyyyMMdd and both are inclusive here, so a range ending on
                    // a date includes that whole day. MinValue and MaxValue leave that side open.
                    if (pStartDate > DateTime.MinValue)
                    {
                        query += " AND [createtime] >= '" + pStartDate.ToString("yyyyMMdd") + "'";
                    }
                    if (pEndDate < DateTime.MaxValue)
                    {
                        query += " AND [createtime] <= '" + pEndDate.ToString("yyyyMMdd") + "'";
                    }
                    query += " GROUP By [createtime], [UniqueId], [FilterGUID], [UserGroupID]";
                }
            }
            catch (Exception exc)
            {
                // A failure while building the text is logged as a warning only, and the text
                // built so far is still run below.
                ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
            }

            // Fetch statistics from database
            PeriodicalStatisticsEx ds = new PeriodicalStatisticsEx();
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
	            try
				{
                    if (OpenConnection(conn))
					{
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = query;
                            // The user identifier is the only parameter. AddParameter sends a null
                            // identifier as an empty string, which matches only rows whose
                            // UniqueId is empty.
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The period row is created from the first data row and
                                    // carries that row's UniqueId and group. When the query
                                    // returns nothing, the dataset has neither a period row nor
                                    // data rows.
                                    if (ds.PeriodStatistics.Rows.Count == 0)
                                    {
                                        ds.PeriodStatistics.AddPeriodStatisticsRow(reader["UniqueId"].ToString(), "", "", "", Convert.ToInt32(reader["UserGroupID"]));
                                    }

                                    // A FieldCount of 10 identifies the hourly shape, whose Hour
                                    // is added to the day; the daily shape adds 0 hours.
                                    ds.StatisticsData.AddStatisticsDataRow(((DateTime)reader["createtime"]).AddHours(reader.FieldCount == 10 ? (int)reader["Hour"] : 0),
                                        reader["FilterGUID"].ToString(),
                                        Convert.ToInt64(reader["Processed"]),
                                        Convert.ToInt64(reader["Blocked"]),
                                        Convert.ToInt64(reader["Ignored"]),
                                        Convert.ToInt64(reader["UserBlocked"]),
                                        Convert.ToInt64(reader["UserUnBlocked"]),
                                        Convert.ToInt32(reader["UserGroupID"]),
                                        ds.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow);
                                }
                            }
                        }

                        // The configuration row is added only when the connection opened, unlike
                        // in GetPeriodStatistics.
                        IUserGroupConfiguration conf = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
                        ds.StatisticsConfiguration.AddStatisticsConfigurationRow(conf.MoneySaveRatio, conf.MoneySavedCurrencySymbol);
                    }
                }
	            catch (Exception exc)
				{
                    ExceptionManager.Publish(exc);
				}
	            finally
				{
                    try { conn.Close(); }
                    catch { }
				}
            }
            
            // AcceptChanges runs after the connection is disposed and also after a failure, so the
            // caller always gets a dataset without pending changes.
            ds.AcceptChanges();
            return ds;
        }


        /// <summary>
        ///  Gets and returns the module settings.
        /// </summary>
        /// <returns>Module settings</returns>
        public DataSet GetSettings()
        {
            // Reads the same section that the connection string is built from. The returned table
            // therefore lists every connection-string keyword with its value.
            PellaLor.Enterprise.Configuration.ConfigurationSection config = PellaLor.Enterprise.Configuration.GetSection(ModuleGUID, true);
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            // Columns are added between BeginInit and EndInit, and rows between BeginLoadData and
            // EndLoadData, which suspends notifications and constraint checks during loading.
            dt.BeginInit();
            dt.Columns.Add(new DataColumn("Property", typeof(string)));
            dt.Columns.Add(new DataColumn("Value", typeof(string)));
            dt.EndInit();
            dt.BeginLoadData();

            string[] names = config.GetValueNames();
            foreach (string name in names)
            { 
                // A value that cannot be read comes back as an empty string through the default
                // argument.
                dt.Rows.Add(new object[] { name, config.GetString(name, "") });
            }

            dt.EndLoadData();
            ds.AcceptChanges();
            return ds;
        }


        /// <summary>
        /// Sets the module settings from the supplied dataset.
        /// </summary>
        /// <param name="pSettings">DataSet containing the module settings values</param>
        public void SetSettings(DataSet pSettings)
        {
            PellaLor.Enterprise.Configuration.ConfigurationSection config;
            // Shares the lock with the constructor, so a new instance cannot build its connection
            // string while values are being written.
            lock (_syncObject)
            {
                config = PellaLor.Enterprise.Configuration.GetSection(ModuleGUID, false);
                foreach (DataRow row in pSettings.Tables[0].Rows)
                {
                    // Each row supplies a name in column 0 and a value in column 1, the layout
                    // GetSettings returns. Only table 0 is read, and no name is removed here.
                    config.SetString(row[0].ToString(), row[1].ToString());
                }

                config.AcceptChanges();
                sInvalidated = true; // Will force the connection string to be rebuilt next time an instance of DataProvider is created
                BuildConfigurationString();
            }
        }


        /// <summary>
        /// Gets the user settings for the supplied user identifier.
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        /// <param name="lFilterGUIDs">Filter identifiers</param>
        /// <returns>Settings for each filter, in the order of the filter identifiers</returns>
        public StringDictionary[] GetUserSettings(string pUniqueUserId, ref StringCollection lFilterGUIDs)
        {
            // One dictionary is created per requested filter, in the same order, so a filter with
            // no stored settings yields an empty dictionary at its index.
            StringDictionary[] settingsList = new StringDictionary[lFilterGUIDs.Count];

            StringBuilder query = new StringBuilder(128);
            for (int i = 0, n = lFilterGUIDs.Count; i != n; i++)
            {
                settingsList[i] = new StringDictionary();

                if (query.Length != 0)
                {
                    query.Append(" UNION ");
                }

                // Each SELECT tags its rows with the filter's index as FldOrder, and the parts are
                // joined with UNION. For example, two filters give "... 0 AS FldOrder ...
                // @filterGuid0 UNION ... 1 AS FldOrder ... @filterGuid1 ORDER BY FldOrder;". LOWER
                // on both sides makes the filter match case-insensitive.
                query.AppendFormat("SELECT [Key], [Value], {0} AS FldOrder FROM SEM_UserSetting WHERE [UniqueId]=@uniqueId AND LOWER(FilterGuid)=LOWER(@filterGuid{0})", i);
            }

            // With an empty collection no SELECT is built and the batch is only this ORDER BY.
            // Execution then fails, the error is logged, and the empty array is returned.
            query.Append(" ORDER BY FldOrder;");

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand(query.ToString(), conn))
                        {
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            for (int i = 0, n = lFilterGUIDs.Count; i != n; i++)
                            {
                                // Parameter names match the @filterGuid{index} placeholders built
                                // above; the user parameter is shared by all parts.
                                AddParameter(cmd, "@filterGuid" + i, lFilterGUIDs[i]);
                            }

                            // CloseConnection closes the connection when the reader is disposed,
                            // which is why this method has no finally block with Close.
                            using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                while (reader.Read())
                                {
                                    // Column 2 (FldOrder) selects the target dictionary. Add
                                    // throws on a key already present in that dictionary, which
                                    // ends reading and leaves the remaining rows unread.
                                    settingsList[reader.GetInt32(2)].Add(reader.GetString(0), reader.GetString(1));
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
                }
            }

            return settingsList;
        }


        /// <summary>
        /// Gets the user settings for the supplied user identifier and filter config.
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        /// <param name="pFilterGuid">Unique filter identifier</param>
        /// <returns>User settings</returns>
        public StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid)
        {
            // Retrieve user settings
            StringDictionary settingsList = new StringDictionary();
            // The filter identifier is lowercased before an exact comparison, matching the
            // lowercased form SetUserSettings writes. A null identifier throws here, before the
            // error handling.
            pFilterGuid = pFilterGuid.ToLower();
         
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("SELECT [Key], [Value] FROM SEM_UserSetting WHERE [UniqueId]=@uniqueId AND FilterGuid=@filterGuid", conn))
                        {
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            AddParameter(cmd, "@filterGuid", pFilterGuid);
                            using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                            {
                                while (reader.Read())
                                {
                                    // Add throws on a repeated key, which ends reading; the
                                    // dictionary then holds only the rows read so far.
                                    settingsList.Add(reader.GetString(0), reader.GetString(1));
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
                }
            }

            return settingsList;
        }


        /// <summary>
        /// Sets the settings for a specific filter and user.
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        /// <param name="pFilterGuid">Unique filter identifier</param>
        /// <param name="pSettings">Dictionary containing user settings</param>
        public void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings)
        {
            // Lowercasing keeps writes and single-filter reads in agreement. A null identifier
            // throws before the try and reaches the caller.
            pFilterGuid = pFilterGuid.ToLower();
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // All existing settings of the user for this filter are deleted first,
                            // so afterwards the stored set equals pSettings and keys absent from
                            // the dictionary disappear.
                            cmd.CommandText = "DELETE FROM SEM_UserSetting WHERE [UniqueId] = @uniqueId AND [FilterGuid] = @filterGuid";
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            AddParameter(cmd, "@filterGuid", pFilterGuid);
                            cmd.ExecuteNonQuery();
                        }

                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Empty keys are skipped. For each other key an update is tried, and
                            // if no row matched, an insert runs with the same four parameters
                            // already attached.
                            foreach (string key in pSettings.Keys)
                            {
                                if (key != "")
                                {
                                    // Parameters are cleared on each pass because the same four
                                    // names are added again for the next key.
                                    cmd.Parameters.Clear();
                                    cmd.CommandText = "UPDATE SEM_UserSetting SET [Value]=@value WHERE [UniqueId]=@uniqueId AND [FilterGuid]=@filterGuid AND [Key]=@key";
                                    AddParameter(cmd, "@value", pSettings[key]);
                                    AddParameter(cmd, "@uniqueId", pUniqueUserId);
                                    AddParameter(cmd, "@filterGuid", pFilterGuid);
                                    AddParameter(cmd, "@key", key);
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        cmd.CommandText = "INSERT INTO SEM_UserSetting ([uniqueID], [filterGUID], [key], [value]) VALUES (@uniqueId, @filterGuid, @key, @value)";
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
                }
            }
        }


        /// <summary>
        /// Removes the user settings. If the filterGUID is empty all settings for the given user are removed.
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        /// <param name="filterGUID">Filter identifier</param>
        public void ClearUserSettings(string pUniqueUserId, string filterGUID)
        {
            // Only a non-null identifier is lowercased. Null and empty both lead below to deleting
            // every setting of the user.
            if (filterGUID != null)
            {
                filterGUID = filterGUID.ToLower();
            }

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "DELETE FROM SEM_UserSetting WHERE [UniqueId]=@uniqueId";
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            // The filter condition and its parameter are added only for a
                            // non-empty identifier.
                            if ((filterGUID != null) && (filterGUID.Length != 0))
                            {
                                cmd.CommandText += " AND [filterGUID]=@filterGuid";
                                AddParameter(cmd, "@filterGuid", filterGUID);
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
                }
            }
        }


        /// <summary>
        /// Removes all settings for the given user
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        public void ClearUserSettings(string pUniqueUserId)
        {
            ClearUserSettings(pUniqueUserId, null);
        }


        /// <summary>
        /// Get mailbox type by user identifier
        /// </summary>
        /// <param name="pUniqueUserID">Unique user identifier</param>
        /// <returns>Mailbox type</returns>
        public MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID)
        {
            // Returns the enum's default value when the cache cannot be loaded or the user has no
            // row in it.
            MAILBOX_TYPE mailboxType = default(MAILBOX_TYPE);
            lock (_syncObject)
            {
                // The cache loads on first use under the static lock. If loading fails it stays
                // null, and the next call tries again.
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                if (mAllUsersCache == null)
                {
                    return mailboxType;
                }

                // Select takes a filter expression, so FormatDBString doubles single quotes in the
                // identifier to keep the quoted literal intact. The cache holds one row per user
                // and address, and the first match is used.
                DataRow[] dr = mAllUsersCache.Tables[0].Select("uniqueID='" + FormatDBString(pUniqueUserID) + "'");
                if (dr.Length > 0)
                {
                    // The stored value is narrowed through Int32 and Int16 before the enum cast;
                    // for example, a stored 2 becomes (MAILBOX_TYPE)2.
                    mailboxType = (MAILBOX_TYPE)(short)Convert.ToInt32(dr[0]["mailboxType"]);
                }
            }

            return mailboxType;
        }


        /// <summary>
        /// Gets the user state by the user identifier.
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <returns>User state</returns>
        public USER_STATE GetUserStateById(string pUniqueUserId)
        {
            // Starts with no flags. The found row, or failing that the configured defaults, adds
            // flags with bitwise OR.
            USER_STATE userState = (USER_STATE)0;
            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                // A missing cache is treated like an unknown user. Because the cache comes from an
                // inner join with email addresses, a user without any address is also not found
                // here.
                DataRow[] dr = mAllUsersCache == null ? new DataRow[0] : mAllUsersCache.Tables[0].Select("uniqueID='" + FormatDBString(pUniqueUserId) + "'");
                if (dr.Length > 0)
                {
                    // The three bit columns map one to one to the three flags. For example,
                    // FilterEnabled and antivirusEnabled set with ToolbarEnabled clear give
                    // MAILBOX_FILTERING_ENABLED | ANTIVIRUS_FILTERING_ENABLED.
                    if ((bool)dr[0]["FilterEnabled"])
                    {
                        userState |= USER_STATE.MAILBOX_FILTERING_ENABLED;
                    }

                    if ((bool)dr[0]["ToolbarEnabled"])
                    {
                        userState |= USER_STATE.TOOLBAR_ENABLED;
                    }

                    if ((bool)dr[0]["antivirusEnabled"])
                    {
                        userState |= USER_STATE.ANTIVIRUS_FILTERING_ENABLED;
                    }

                    // A user found in the cache gets exactly its stored flags, and the defaults
                    // below are not applied.
                    return userState;
                }
            }

            // Unknown users get the configured defaults for mailbox and antivirus filtering; the
            // toolbar flag is never set by default.
            if (Configuration.DefaultMailboxFilteringEnabled)
            {
                userState |= USER_STATE.MAILBOX_FILTERING_ENABLED;
            }

            if (Configuration.DefaultAntivirusFilteringEnabled)
            {
                userState |= USER_STATE.ANTIVIRUS_FILTERING_ENABLED;
            }

            return userState;
        }


        /// <summary>
        /// Gets the user state by email address.
        /// </summary>
        /// <param name="pEmail">Email address</param>
        /// <returns>User state</returns>
        public USER_STATE GetUserStateByEmail(string pEmail)
        {
            USER_STATE userState = (USER_STATE)0;
            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                // The address is lowercased before lookup, matching SetUserEmails and
                // SetUserInformation, which store addresses lowercased. A null address throws
                // NullReferenceException.
                DataRow[] dr = mAllUsersCache == null ? new DataRow[0] : mAllUsersCache.Tables[0].Select("Email='" + FormatDBString(pEmail.ToLower()) + "'");
                if (dr.Length > 0)
                {
                    if ((bool)dr[0]["FilterEnabled"])
                    {
                        userState |= USER_STATE.MAILBOX_FILTERING_ENABLED;
                    }

                    if ((bool)dr[0]["ToolbarEnabled"])
                    {
                        userState |= USER_STATE.TOOLBAR_ENABLED;
                    }

                    if ((bool)dr[0]["antivirusEnabled"])
                    {
                        userState |= USER_STATE.ANTIVIRUS_FILTERING_ENABLED;
                    }

                    return userState;
                }
            }

            // Same default flags as in GetUserStateById, applied when no cached row matches the
            // address.
            if (Configuration.DefaultMailboxFilteringEnabled)
            {
                userState |= USER_STATE.MAILBOX_FILTERING_ENABLED;
            }

            if (Configuration.DefaultAntivirusFilteringEnabled)
            {
                userState |= USER_STATE.ANTIVIRUS_FILTERING_ENABLED;
            }

            return userState;
        }


        /// <summary>
        /// Gets the user unique id by email address.
        /// </summary>
        /// <param name="pEmail">User email address</param>
        /// <returns>User unique identifier</returns>
        public string GetUserUniqueIdByEmail(string pEmail)
        {
            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                if (mAllUsersCache == null)
                {
                    // An empty string, not null, signals both a cache that could not be loaded and
                    // an unknown address.
                    return "";
                }

                DataRow[] dr = mAllUsersCache.Tables[0].Select("Email='" + FormatDBString(pEmail.ToLower()) + "'");
                if (dr.Length > 0)
                {
                    // A user with several addresses has several rows, but all of them carry the
                    // same UniqueId, so the first row is enough.
                    return dr[0]["UniqueId"].ToString();
                }
            }

            return "";
        }


        /// <summary>
        /// Deletes the specified user.
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        public void DeleteUser(string pUniqueUserId)
        {
            DeleteUser(pUniqueUserId, true);
        }


        /// <summary>
        /// Deletes the specified user.
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <param name="reloadUserCache">True if you want to reload user cache after deleting user</param>
        public void DeleteUser(string pUniqueUserId, bool reloadUserCache)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {

                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // One batch with a shared parameter removes the user row, all its
                            // email addresses and the rows in SEM_SEMSettings with the same
                            // UniqueId. Rows in other tables, such as user settings and
                            // statistics, are left in place.
                            cmd.CommandText = "DELETE FROM SEM_User WHERE [UniqueId]=@uniqueId;DELETE FROM SEM_EmailAddress WHERE [UniqueId]=@uniqueId;DELETE FROM SEM_SEMSettings WHERE [UniqueId]=@uniqueId;";
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }

            // The cache reloads after the connection is disposed, whether or not the delete
            // succeeded. Callers deleting many users can pass false and reload once at the end.
            if (reloadUserCache)
            {
                ReloadUserCache();
            }
        }


        /// <summary>
        /// Get user group identifier by user identifier
        /// </summary>
        /// <param name="pUniqueUserId">Unique user identifier</param>
        /// <returns>User group identifier</returns>
        public int GetUserGroupIDById(string pUniqueUserId)
        {

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                if (mAllUsersCache == null)
                {
                    // -1 means the cache could not be loaded; the same value below means the user
                    // is unknown.
                    return -1;
                }

                DataRow[] dr = mAllUsersCache.Tables[0].Select("uniqueID='" + FormatDBString(ref pUniqueUserId) + "'");
                if (dr.Length > 0)
                {
                    return Convert.ToInt32(dr[0]["usergroupID"]);
                }
            }

            return -1;
        }


        /// <summary>
        /// Sets the user state
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <param name="pState">Bit vector of user settings</param>
        public void SetUserState(string pUniqueUserId, USER_STATE pState)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Each flag is reduced to the literal 1 or 0 by masking. For example,
                            // a state containing only TOOLBAR_ENABLED writes FilterEnabled 0,
                            // ToolbarEnabled 1 and antivirusEnabled 0.
                            cmd.CommandText = string.Format("UPDATE SEM_User SET [FilterEnabled]={0}, [ToolbarEnabled]={1}, [antivirusEnabled]={2} WHERE [UniqueId]=@uniqueId",
                                ((int)pState & (int)USER_STATE.MAILBOX_FILTERING_ENABLED) == (int)USER_STATE.MAILBOX_FILTERING_ENABLED ? "1" : "0",
                                ((int)pState & (int)USER_STATE.TOOLBAR_ENABLED) == (int)USER_STATE.TOOLBAR_ENABLED ? "1" : "0",
                                ((int)pState & (int)USER_STATE.ANTIVIRUS_FILTERING_ENABLED) == (int)USER_STATE.ANTIVIRUS_FILTERING_ENABLED ? "1" : "0");
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);
                            // When no user row exists, one is inserted with just these three
                            // flags, so mailboxType and userGroupID take the table defaults.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = string.Format("INSERT INTO SEM_User ([uniqueID], [filterEnabled], [toolbarEnabled], [antivirusEnabled]) VALUES (@uniqueId, {0}, {1}, {2})",
                                ((int)pState & (int)USER_STATE.MAILBOX_FILTERING_ENABLED) == (int)USER_STATE.MAILBOX_FILTERING_ENABLED ? "1" : "0",
                                ((int)pState & (int)USER_STATE.TOOLBAR_ENABLED) == (int)USER_STATE.TOOLBAR_ENABLED ? "1" : "0",
                                ((int)pState & (int)USER_STATE.ANTIVIRUS_FILTERING_ENABLED) == (int)USER_STATE.ANTIVIRUS_FILTERING_ENABLED ? "1" : "0");
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }

                // The cache reloads even after a failed write, so the in-memory flags follow what
                // the database actually holds.
                ReloadUserCache();
            }
        }


        /// <summary>
        /// Sets the user email addresses. As can be read from the method name it's only the email addresses
        /// where an e-mail address is not includes that user is broken cache. This is the reason why the ReloadUserCache is called.
        /// </summary>
        /// <param name="pUniqueUserId">User identifier</param>
        /// <param name="emailAddresses">All email addresses for the given user identifier</param>
        public void SetUserEmails(string pUniqueUserId, string[] emailAddresses)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;

                            StringBuilder sb = new StringBuilder(128);
                            // The batch first removes all current addresses of the user, so the
                            // final set equals emailAddresses.
                            sb.Append("DELETE FROM SEM_EmailAddress WHERE uniqueID=@uniqueId;");
                            AddParameter(cmd, "@uniqueId", pUniqueUserId);

                            int index = 0;
                            foreach (string emailAddr in emailAddresses)
                            {
                                // Each address gets its own numbered parameter and shares
                                // @uniqueId; two addresses, for example, give @email0 and @email1
                                // after the DELETE. Addresses are lowercased so that the email
                                // lookups, which lowercase their input, find them.
                                sb.AppendFormat("INSERT INTO SEM_EmailAddress (email, uniqueID) VALUES (@email{0},@uniqueId);", index);
                                AddParameter(cmd, "@email" + index, emailAddr.ToLower());
                                index++;
                            }

                            cmd.CommandText = sb.ToString();
                            // The whole batch runs in one call only after all parameters are
                            // built. A null entry, which throws while building, therefore leaves
                            // the stored addresses untouched, and an empty array only deletes.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }

                ReloadUserCache();
            }
        }


        /// <summary>
        /// Saves users in batch.
        /// </summary>
        /// <param name="users">List of users</param>
        public void SaveUsers(IUser[] users)
        {
            SaveUsers(users, true);
        }


        /// <summary>
        /// Saves users in batch.
        /// </summary>
        /// <param name="users">List of users</param>
        /// <param name="reloadUserCache">True if you want to reload user cache after saving users</param>
        public void SaveUsers(IUser[] users, bool reloadUserCache)
        {
            // Each user is saved over its own connection without a cache reload, and the cache
            // reloads once at the end when requested.
            for (int i = 0, n = users.Length; i != n; i++)
            {
                this.SetUserInformation(users[i], false);
            }

            if (reloadUserCache)
            {
                ReloadUserCache();
            }
        }


        /// <summary>
        /// Sets user information
        /// </summary>
        /// <param name="user">User data</param>
        public void SetUserInformation(IUser user)
        {
            SetUserInformation(user, true);
        }


        /// <summary>
        /// Sets user information
        /// </summary>
        /// <param name="user">User data</param>
        /// <param name="reloadUserCache">True if you want to reload user cache after saving information</param>
        public void SetUserInformation(IUser user, bool reloadUserCache)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // The update writes all five user fields first; a user without a row
                            // is inserted with the same values.
                            cmd.CommandText = string.Format("UPDATE SEM_User SET [FilterEnabled]={0}, [ToolbarEnabled]={1}, [antivirusEnabled]={2}, [mailboxType]={3}, [userGroupID]={4} WHERE [UniqueId]=@uniqueId",
                                user.FilterEnabled ? "1" : "0", user.ToolbarEnabled ? "1" : "0", user.AntivirusEnabled ? "1" : "0", (int)user.MailboxType, user.UserGroupID);
                            AddParameter(cmd, "@uniqueId", user.UniqueID);
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = string.Format("INSERT INTO SEM_User ([uniqueID], [filterEnabled], [toolbarEnabled], [antivirusEnabled], [mailboxType], [userGroupID]) VALUES (@uniqueId, {0}, {1}, {2}, {3}, {4})",
                                user.FilterEnabled ? "1" : "0", user.ToolbarEnabled ? "1" : "0", user.AntivirusEnabled ? "1" : "0", (int)user.MailboxType, user.UserGroupID);
                                cmd.ExecuteNonQuery();
                            }


                            // The command is reused for the address batch. @uniqueId is already
                            // attached, and the numbered email parameters are added to it, so the
                            // user's addresses are replaced by user.SMTPAdddresses in the same way
                            // as in SetUserEmails.
                            StringBuilder sb = new StringBuilder(256);
                            sb.Append("DELETE FROM SEM_EmailAddress WHERE uniqueID=@uniqueId;");

                            int index = 0;
                            foreach (string emailAddr in user.SMTPAdddresses)
                            {
                                sb.AppendFormat("INSERT INTO SEM_EmailAddress (email, uniqueID) VALUES (@email{0},@uniqueId);", index);
                                AddParameter(cmd, "@email" + index, emailAddr.ToLower());
                                index++;
                            }

                            cmd.CommandText = sb.ToString();
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }

                // Reloading is left to the caller when false is passed, which SaveUsers uses to
                // reload only once per batch.
                if (reloadUserCache)
                {
                    ReloadUserCache();
                }
            }
        }


        /// <summary>
        /// Gets a string collection of unique identifiers that represents each user
        /// within the data store. A custom unique identifier might not uniquely 
        /// identify users between different servers, thus adding a provider identifier
        /// is a possibility. E.g if uniqueIdentifier is info@testdomain.com the unique 
        /// identifier that crosses providers might be info@testdomain.com@provider001
        /// or something similar.
        /// </summary>
        /// <returns>List of all unique users within the store</returns>
        public StringCollection GetAllUniqueIDs()
        {
            StringCollection lUniqueIDs = new StringCollection();

            lock (_syncObject)
            {
                if (mAllUsersCache == null)
                {
                    ReloadUserCache();
                }

                if (mAllUsersCache == null)
                {
                    // Returns an empty collection when the cache could not be loaded.
                    return lUniqueIDs;
                }

                string uniqueID;
                foreach (DataRow dr in mAllUsersCache.Tables[0].Rows)
                {
                    uniqueID = dr["uniqueID"].ToString();
                    // The cache has one row per address, so a user with three addresses appears
                    // three times. Contains keeps only the first occurrence, preserving cache
                    // order.
                    if (!lUniqueIDs.Contains(uniqueID))
                    {
                        lUniqueIDs.Add(uniqueID);
                    }
                }
            }

            return lUniqueIDs;
        }


        /// <summary>
        /// Gets the administration state for a specific active directory group
        /// </summary>
        /// <param name="pUniqueGroupID">Unique group identifier</param>
        /// <returns>Group administration state</returns>
        public GROUP_STATE GetADGroupStateByID(string pUniqueGroupID)
        {
            // Stays IGNORE_ADMINISTRATION_ACCESS when the group is unknown, the connection is
            // unavailable or the read fails.
            GROUP_STATE groupState = GROUP_STATE.IGNORE_ADMINISTRATION_ACCESS;

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                // The open is checked outside the try because OpenConnection handles its own
                // exceptions. The finally block therefore closes only a connection that was
                // opened.
                if (OpenConnection(conn))
                {
                    try
                    {
                        string query = "SELECT administrationAccess FROM SEM_ActiveDirectoryGroup WHERE UniqueId=@uniqueId";
                        using (SqlCommand cmd = new SqlCommand(query, conn))
                        {
                            AddParameter(cmd, "@uniqueId", pUniqueGroupID);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // 0 = Disallow ADMINISTRATION
                                // 1 = Inherit ADMINISTRATION
                                while (reader.Read())
                                {
                                    // Any non-zero value maps to inheriting access. If several
                                    // rows share the identifier, the last one read decides.
                                    groupState = Convert.ToBoolean(reader[0]) ? GROUP_STATE.INHERIT_ADMINISTRATION_ACCESS : GROUP_STATE.IGNORE_ADMINISTRATION_ACCESS;
                                }
                                reader.Close();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(exc);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return groupState;
        }


        /// <summary>
        /// Sets the AD group administration access state
        /// </summary>
        /// <param name="pUniqueGroupID">Unique group identifier</param>
        /// <param name="name">Group name</param>
        /// <param name="state">Administration state</param>
        /// <param name="group">Group</param>
        /// <param name="domain">Domain</param>
        public void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Any state other than IGNORE_ADMINISTRATION_ACCESS is stored as 1,
                            // the reverse of the mapping in GetADGroupStateByID.
                            cmd.CommandText = string.Format("UPDATE SEM_ActiveDirectoryGroup SET [administrationAccess]={0}, [name]=@name, [GroupName]=@group, [DomainName]=@domain WHERE [UniqueId]=@uniqueId",
                                (state == GROUP_STATE.IGNORE_ADMINISTRATION_ACCESS) ? 0 : 1);
                            AddParameter(cmd, "@name", name);
                            AddParameter(cmd, "@group", group);
                            AddParameter(cmd, "@domain", domain);
                            AddParameter(cmd, "@uniqueId", pUniqueGroupID);
                            // No matching group row means a first save, so the same values are
                            // inserted with the parameters already attached.
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                cmd.CommandText = string.Format("INSERT INTO SEM_ActiveDirectoryGroup (uniqueID, name, administrationAccess, groupName, domainName) VALUES (@uniqueId, @name, {0}, @group, @domain)",
                                    (state == GROUP_STATE.IGNORE_ADMINISTRATION_ACCESS) ? 0 : 1);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Appends or inserts a incoming e-mail address
        /// </summary>
        /// <param name="emailAddress">E-mail address</param>
        /// <param name="receivedTimeStamp">Received time stamp</param>
        public void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // An address seen before has its counter raised by one, and its
                            // firstReceived value is kept.
                            cmd.CommandText = "UPDATE SEM_TrustedSenderFilter_EmailAddress SET receivedCount=receivedCount+1 WHERE email=@email;";
                            AddParameter(cmd, "@email", emailAddress);
                            if (cmd.ExecuteNonQuery() == 0)
                            {
                                // The update's parameter is cleared because the insert adds @email
                                // again. A new address starts with count 1 and receivedTimeStamp
                                // as its first-received time, formatted yyyy-MM-dd HH:mm:ss.
                                cmd.Parameters.Clear();
                                cmd.CommandText = string.Format(
                                    "INSERT INTO SEM_TrustedSenderFilter_EmailAddress (email, receivedCount, firstReceived) VALUES (@email, 1, '{0}')",
                                    receivedTimeStamp.ToString("yyyy-MM-dd HH:mm:ss"));
                                AddParameter(cmd, "@email", emailAddress.ToLower());
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Removes an incoming e-mail address history
        /// </summary>
        /// <param name="emailAddress">E-mail address</param>
        public void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "DELETE FROM SEM_TrustedSenderFilter_EmailAddress WHERE email=@email;";
                            // The address is lowercased before deletion, the same form in which
                            // the insert above stores it.
                            AddParameter(cmd, "@email", emailAddress.ToLower());
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Retrieves an incoming e-mail address history
        /// </summary>
        /// <param name="emailAddress">E-mail address</param>
        /// <param name="count">Times received</param>
        /// <param name="receivedTimestamp">Received time stamp</param>
        /// <returns>true if addr exists</returns>
        public bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp)
        {
            bool found = false;

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT email, receivedCount, firstReceived FROM SEM_TrustedSenderFilter_EmailAddress WHERE email=@email;";
                            AddParameter(cmd, "@email", emailAddress.ToLower());

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Only the first row is read. count and receivedTimestamp are
                                    // written only when a row exists; otherwise the caller's
                                    // values stay as they were.
                                    count = reader.GetInt32(1);
                                    receivedTimestamp = (DateTime)reader[2];

                                    found = true;
                                    break;
                                }
                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                    // A failure reports not found, even if count was already written before the
                    // error.
                    found = false;
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }

            return found;
        }


        /// <summary>
        /// Inserts a serialkey into remote database
        /// </summary>
        /// <param name="serialKey">Serial key</param>
        /// <param name="serialKeyType">Serial key type</param>
        public void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            // Keys are stored in upper case.
                            serialKey = serialKey.ToUpper();
                            // A key without dashes is split into five-character groups. Each
                            // Insert accounts for the dashes added before it, so 5, 11, 17 and 23
                            // fall after 5, 10, 15 and 20 original characters;
                            // ABCDEFGHIJKLMNOPQRSTUVWXY becomes ABCDE-FGHIJ-KLMNO-PQRST-UVWXY. A
                            // key shorter than 20 characters makes Insert throw, which is logged
                            // and nothing is stored.
                            if (serialKey.IndexOf('-') == -1)
                            {
                                serialKey = serialKey.Insert(5, "-").Insert(11, "-").Insert(17, "-").Insert(23, "-");
                            }

                            cmd.CommandType = CommandType.Text;
                            // The key type is written as its integer value, and the key text as a
                            // parameter.
                            cmd.CommandText = string.Format("INSERT INTO SEM_SerialKey (serialKey, serialKeyType) VALUES (@serialKey, {0});", Convert.ToInt32(serialKeyType));
                            AddParameter(cmd, "@serialKey", serialKey);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Gets all the serialkeys stored in the remote database
        /// </summary>
        /// <returns>Serial keys</returns>
        public DataSet GetSerialKeys()
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add("SerialKeys");
            dt.BeginInit();
            // Typed columns let the rows below take the reader's string and Int32 values by
            // position.
            dt.Columns.Add("serialKey", System.Type.GetType("System.String"));
            dt.Columns.Add("serialKeyType", System.Type.GetType("System.Int32"));
            dt.EndInit();

            dt.BeginLoadData();
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT serialKey, serialKeyType FROM SEM_SerialKey";

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    DataRow dr = dt.NewRow();
                                    dr[0] = reader.GetString(0);
                                    dr[1] = reader.GetInt32(1);
                                    dt.Rows.Add(dr);
                                }
                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
            dt.EndLoadData();
            ds.AcceptChanges();

            return ds;
        }


        /// <summary>
        /// Gets the RSA parameters
        /// </summary>
        /// <returns>RSA parameters</returns>
        public RSAParameters GetRSAParameters()
        {
            RSAParameters rsaParams = new RSAParameters();

            bool failed;
            // The key is kept in the setting named pk. failed is true only when that setting could
            // not be queried, and this is raised as an exception rather than treated as a missing
            // key.
            string key = GetSEMSetting("pk", out failed);
            if (failed)
            {
                throw new InvalidOperationException("The RSA parameters could not be read");
            }

            // A missing or empty setting means no key exists yet. A new 1024-bit key pair is
            // generated, exported with its private parts, stored through SetRSAPameters and
            // returned, so later calls read the same key.
            if ((key == null) || (key.Length == 0))
            {
                // generate new keys
                RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(1024);
                rsaParams = rsaProvider.ExportParameters(true);
                SetRSAPameters(rsaParams);
                return rsaParams; // the generated keys
            }
            else
            {
                // The stored form is eight hex fields separated by '~' in the order D, DP, DQ,
                // Exponent, InverseQ, Modulus, P, Q, which must match the order SetRSAPameters
                // writes. Fewer than eight fields throw IndexOutOfRangeException to the caller.
                string[] ss = key.Split('~');

                rsaParams.D = CommonFunc.ConvertHexStringToBytes(ss[0]);
                rsaParams.DP = CommonFunc.ConvertHexStringToBytes(ss[1]);
                rsaParams.DQ = CommonFunc.ConvertHexStringToBytes(ss[2]);
                rsaParams.Exponent = CommonFunc.ConvertHexStringToBytes(ss[3]);
                rsaParams.InverseQ = CommonFunc.ConvertHexStringToBytes(ss[4]);
                rsaParams.Modulus = CommonFunc.ConvertHexStringToBytes(ss[5]);
                rsaParams.P = CommonFunc.ConvertHexStringToBytes(ss[6]);
                rsaParams.Q = CommonFunc.ConvertHexStringToBytes(ss[7]);
            }

            return rsaParams;
        }


        /// <summary>
        /// Sets the RSA parameters
        /// </summary>
        /// <param name="rsaParams">RSA parameters</param>
        public void SetRSAPameters(RSAParameters rsaParams)
        {
            // Serialises the parameters in the fixed order that GetRSAParameters reads back: each
            // byte array becomes a hex string, and the strings are joined with '~'.
            StringBuilder key = new StringBuilder(2048);
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.D));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DP));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DQ));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Exponent));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.InverseQ));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Modulus));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.P));
            key.Append('~');
            key.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Q));

            // SetSEMSetting replaces any earlier value; write errors are logged there and not
            // reported back to this method.
            SetSEMSetting("pk", key.ToString());
        }


        /// <summary>
        /// Gets the SEM authentication account credentials
        /// </summary>
        /// <returns>A dataset of all SEM authentication account credentials which should be include into PellaLor Enterprise</returns>
        public DataSet GetUserAccountCredentials()
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add("UserAccount");
            dt.BeginInit();
            dt.Columns.Add("username", System.Type.GetType("System.String"));
            dt.Columns.Add("password", System.Type.GetType("System.String"));
            dt.Columns.Add("domain", System.Type.GetType("System.String"));
            dt.EndInit();

            // A single row is built from the username, password and domain settings, each read
            // through its own query and connection.
            DataRow dr = dt.NewRow();
            dr[0] = GetSEMSetting("username");
            dr[1] = GetSEMSetting("password");
            dr[2] = GetSEMSetting("domain");

            dt.BeginLoadData();
            dt.Rows.Add(dr);
            dt.EndLoadData();
            dt.AcceptChanges();

            return ds;
        }


        /// <summary>
        /// Sets the SEM authentication account credentials
        /// </summary>
        /// <param name="username">SEM account username</param>
        /// <param name="password">SEM account password</param>
        /// <param name="domain">SEM account domain</param>
        public void SetUserAccountCredentials(string username, string password, string domain)
        {
            // Three separate replace operations, not one transaction, so a failure in one leaves
            // the others as written.
            SetSEMSetting("username", username);
            SetSEMSetting("password", password);
            SetSEMSetting("domain", domain);
        }


        /// <summary>
        /// Gets the PellaLor Enterprise setting value
        /// </summary>
        /// <param name="name">name of setting</param>
        /// <returns>value of the setting</returns>
        public string GetSEMSetting(string name)
        {
            bool failed;
            return GetSEMSetting(name, out failed);
        }


        /// <summary>
        /// Gets the PellaLor Enterprise setting value
        /// </summary>
        /// <param name="name">name of setting</param>
        /// <param name="failed">True if the setting could not be read</param>
        /// <returns>value of the setting</returns>
        private string GetSEMSetting(string name, out bool failed)
        {
            string semValue = null;
            // failed starts true and becomes false only once ExecuteScalar has returned. A
            // connection that cannot be opened and a query that throws both report failure.
            failed = true;

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT value FROM SEM_SEMSettings WHERE name=@name;";
                            AddParameter(cmd, "@name", name);

                            try
                            {
                                // ExecuteScalar gives null when no row matches, and that is
                                // returned as null with failed false. A DBNull value converts to
                                // an empty string.
                                object value = cmd.ExecuteScalar();
                                failed = false;
                                if (value != null)
                                {
                                    semValue = Convert.ToString(value);
                                }
                            }
                            catch (Exception)
                            {
                                // The inner catch swallows the query error without logging and
                                // keeps failed true.
                                semValue = null;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                    semValue = null;
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }

            return semValue;
        }


        /// <summary>
        /// Sets the PellaLor Enterprise setting
        /// </summary>
        /// <param name="name">name of setting</param>
        /// <param name="value">value of the setting</param>
        public void SetSEMSetting(string name, string value)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Delete and insert run in one batch so the name ends up with exactly
                            // one row. AddParameter stores a null value as an empty string.
                            cmd.CommandText = "DELETE FROM SEM_SEMSettings WHERE name=@name;INSERT INTO SEM_SEMSettings (name, value) VALUES (@name, @value);";
                            AddParameter(cmd, "@name", name);
                            AddParameter(cmd, "@value", value);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Gets the entities for notification e.g. subutilze statistics enterprise messages, license-key expiration, antivirus fired, login to sem etc.
        /// </summary>
        public DataSet GetNotificationEntities()
        {
            DataSet ds = new DataSet();
            // Each row holds the notification email, setting and group in columns 0, 1 and 2,
            // filled by position from the reader.
            DataTable dt = ds.Tables.Add("SerialKeys");
            dt.BeginInit();
            dt.Columns.Add("serialKey", System.Type.GetType("System.String"));
            dt.Columns.Add("serialKeyType", System.Type.GetType("System.Int32"));
            dt.Columns.Add("userGroupID", System.Type.GetType("System.Int32"));
            dt.EndInit();

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT email, notificationSetting, userGroupID FROM [SEM_Notification]";

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    DataRow dr = dt.NewRow();
                                    dr[0] = reader.GetString(0);
                                    dr[1] = reader.GetInt32(1);
                                    dr[2] = reader.GetInt32(2);
                                    dt.Rows.Add(dr);
                                }
                                reader.Close();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
            dt.EndLoadData();
            ds.AcceptChanges();

            return ds;
        }


        /// <summary>
        /// Sets the entities for notification e.g. subutilze statistics enterprise messages, license-key expiration, antivirus fired, login to sem etc.
        /// </summary>
        /// <example>
        /// a DataSet example
        /// memberof SetNotificationEntities() method
        /// <![CDATA[DataSet ds = new DataSet();
        /// DataTable dt = ds.Tables.Add("Data");
        /// dt.BeginInit();
        /// dt.Columns.Add("email", System.Type.GetType("System.String"));
        /// dt.Columns.Add("notification", System.Type.GetType("System.Int32"));
        /// dt.Columns.Add("userGroupID", System.Type.GetType("System.Int32"));
        /// dt.EndInit();
        /// 
        /// dt.BeginLoadData();
        /// dt.Rows.Add(new object[] { "notification01@email.com", (int)NOTIFICATION_OPTION.NOTIFICATION_VIRUSDETECTED, userGroupID });
        /// dt.Rows.Add(new object[] { "notification02@email.com", (int)NOTIFICATION_OPTION.NOTIFICATION_CLOUDCONNECTIVITYFAIL, userGroupID });
        /// dt.Rows.Add(new object[] { "notification03@email.com", (int)NOTIFICATION_OPTION.NOTIFICATION_SUSPENDED_USER, userGroupID });
        /// dt.EndLoadData();
        /// ds.AcceptChanges();
        /// 
        /// SetNotificationEntities(ds);]]>
        /// </example>
        /// <param name="ds">A dataset containing the email address, 
        /// notification 
        /// and the usergroupid sorted in a table named: "Data"</param>
        public void SetNotificationEntities(DataSet ds)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            StringBuilder sb = new StringBuilder(128);
                            // The whole SEM_Notification table is cleared and rebuilt from table 0
                            // of ds, so rows absent from ds disappear for every group, and an
                            // empty table leaves no notifications.
                            sb.Append("DELETE FROM SEM_Notification;");
                            int index = 0;
                            foreach (DataRow dr in ds.Tables[0].Rows)
                            {
                                // Columns are read by position: column 0 is the email (sent as
                                // parameter @email{index}), and columns 1 and 2, the setting and
                                // the group, are converted to integers and written as literals.
                                sb.AppendFormat("INSERT INTO SEM_Notification (email, notificationSetting, userGroupID) VALUES (@email{0}, {1}, {2});",
                                    index, Convert.ToInt32(dr[1]), Convert.ToInt32(dr[2]));
                                AddParameter(cmd, "@email" + index, dr[0].ToString());
                                index++;
                            }

                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = sb.ToString();
                            // The batch runs once, after all rows are built. A conversion error in
                            // any row therefore leaves the table unchanged, because execution has
                            // not started.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Stores a log entry.
        /// </summary>
        /// <param name="createtime">The date/time of the event</param>
        /// <param name="logType">Log type</param>
        /// <param name="logtxt">The message</param>
        public void InsertLogEntry(DateTime createtime, int logType, string logtxt)
        {
            // Stores the entry with an empty user identifier.
            InsertLogEntry(createtime, logType, logtxt, null);
        }

        /// <summary>
        /// Stores a log entry.
        /// </summary>
        /// <param name="createtime">The date/time of the event</param>
        /// <param name="logType">log type</param>
        /// <param name="logtxt">The message</param>
        /// <param name="userID">User unique identifier</param>
        public void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // createtime is formatted into a quoted literal by its default
                            // ToString, which follows the current culture. The text and the user
                            // id are parameters, and a null user id becomes an empty string.
                            cmd.CommandText = string.Format("INSERT INTO [SEM_Log] ([createtime], [type], [logtext], [userID]) VALUES('{0}', {1}, @logtext, @userID);",
                                createtime, logType);
                            AddParameter(cmd, "@logtext", logtxt);
                            AddParameter(cmd, "@userID", userID == null ? "" : userID);
                                cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Gets the stored log entries.
        /// </summary>
        /// <param name="logType">Type of log to retrieve, default value is log type LOG_TYPE_ERR</param>
        /// <returns>Log entries</returns>
        public DataSet GetLogEntries(int logType)
        {
            DataSet ds = new DataSet("Log");

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        // Fill adds a table with the entries of the requested type to the dataset.
                        // When the connection cannot be opened, the dataset is returned without
                        // tables.
                        using (SqlDataAdapter da = new SqlDataAdapter("SELECT l.createtime, l.type, l.logtext, l.userID FROM SEM_Log l WHERE l.type=" + logType + ";", conn))
                        {
                            da.Fill(ds);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }

            return ds;
        }


        /// <summary>
        /// Clears stored log entries of the given type.
        /// </summary>
        /// <param name="logType">Type of log to remove</param>
        public void ClearLog(int logType)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Removes only entries of the given type; entries of other types
                            // remain.
                            cmd.CommandText = string.Format("DELETE FROM [SEM_Log] WHERE type={0};", logType);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Gets all values in the supplied configurationKey
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="includeSubKeys">True if you want to include sub keys</param>
        /// <returns>Dataset containing data</returns>
        public DataSet GetConfigurationKey(string key, bool includeSubKeys)
        {
            // Runs under the static lock. It returns null when nothing matches or on error;
            // otherwise it returns a dataset with one table per stored key and a single row of
            // values in each.
            lock (_syncObject)
            {
                DataSet ds = null;

                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        if (OpenConnection(conn))
                        {
                            DataTable dt = null;
                            ListDictionary columns = new ListDictionary();
                            using (IDbCommand command = conn.CreateCommand())
                            {
                                // With sub keys, LIKE @key + '%' matches every key starting with
                                // the given text, including keys that only share the prefix (Mail
                                // also matches MailServer), and LIKE wildcards inside the key act
                                // as wildcards. Only sequenceID 0 is read, giving one row per name
                                // even for values stored in several chunks.
                                if (includeSubKeys)
                                {
                                    command.CommandText = "SELECT [key], [name], [typeID] FROM [SEM_Configuration] WHERE [key] LIKE @key + '%' AND [sequenceID]=0 ORDER BY [key];";
                                }
                                else
                                {
                                    command.CommandText = "SELECT [key], [name], [typeID] FROM [SEM_Configuration] WHERE [key]=@key AND [sequenceID]=0;";
                                }
                                AddParameter(command, "@key", key);

                                using (IDataReader reader = command.ExecuteReader())
                                {
                                    string tableKey = null;
                                    while (reader.Read())
                                    {
                                        if (ds == null)
                                        {
                                            ds = new DataSet();
                                        }

                                        string currentTableKey = reader.GetString(0);
                                        // Rows are ordered by key, so a change of key starts a new
                                        // table named after it, after the previous table is closed
                                        // with EndInit. The ListDictionary keeps the keys in the
                                        // order seen, with the column names of each.
                                        if (currentTableKey != tableKey)
                                        {
                                            if (dt != null)
                                            {
                                                dt.EndInit();
                                                dt.AcceptChanges();
                                            }

                                            dt = ds.Tables.Add(currentTableKey);
                                            dt.BeginInit();
                                            tableKey = currentTableKey;
                                            columns[currentTableKey] = new StringCollection();
                                        }

                                        string name = reader.GetString(1);
                                        DataType dataType = (DataType)reader.GetInt32(2);
                                        // Only Int16, Int32, Int64, String and Boolean names
                                        // become columns. Names stored with any other type are
                                        // neither added nor read back below.
                                        switch (dataType)
                                        {
                                            case DataType.Int16:
                                                dt.Columns.Add(name, typeof(Int16));
                                                ((StringCollection)columns[currentTableKey]).Add(name);
                                                break;
                                            case DataType.Int32:
                                                dt.Columns.Add(name, typeof(Int32));
                                                ((StringCollection)columns[currentTableKey]).Add(name);
                                                break;
                                            case DataType.Int64:
                                                dt.Columns.Add(name, typeof(Int64));
                                                ((StringCollection)columns[currentTableKey]).Add(name);
                                                break;
                                            case DataType.String:
                                                dt.Columns.Add(name, typeof(String));
                                                ((StringCollection)columns[currentTableKey]).Add(name);
                                                break;
                                            case DataType.Boolean:
                                                dt.Columns.Add(name, typeof(Boolean));
                                                ((StringCollection)columns[currentTableKey]).Add(name);
                                                break;
                                        }
                                    }
                                    // The reader is closed before the value queries below, since
                                    // the same connection carries only one open reader at a time.
                                    reader.Close();

                                    if (dt != null)
                                    {
                                        dt.EndInit();
                                        dt.AcceptChanges();
                                    }
                                }
                            }

                            // Read values
                            if (ds != null)
                            {
                                // Second pass: each table gets one row, filled by reading every
                                // column's value over the same open connection. A key with names A
                                // and B, for example, causes two value queries.
                                foreach (string currentTableKey in columns.Keys)
                                {
                                    dt = ds.Tables[currentTableKey];
                                    StringCollection sc = columns[currentTableKey] as StringCollection;
                                    DataRow dr = dt.NewRow();

                                    foreach (string name in sc)
                                    {
                                        // GetConfigurationValue returns each value already
                                        // converted to the type recorded for it, which matches the
                                        // column type chosen above.
                                        dr[name] = this.GetConfigurationValue(currentTableKey, name, conn);
                                    }

                                    dt.BeginLoadData();
                                    dt.Rows.Add(dr);
                                    dt.EndLoadData();
                                    dt.AcceptChanges();
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // On any failure a partly built dataset is disposed and null is returned,
                        // so callers get either all tables or nothing.
                        if (ds != null)
                        {
                            ds.Dispose();
                            ds = null;
                        }
                        ExceptionManager.Publish(exc, PellaLor.Enterprise.Diagnostics.EXCEPTION_LOG_LEVEL.WARNING);
                    }
                    finally
                    {
                        try { conn.Close(); }
                        catch { }
                    }
                }

                return ds;
            }
        }


        /// <summary>
        /// Gets the value in the specified configuration key and file
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="name">Name to retrieve</param>
        /// <returns>Value</returns>
        public object GetConfigurationValue(string key, string name)
        {
            object retVal = null;

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        // Returns null when the connection is unavailable, the name is missing,
                        // the stored type is NULL or the read fails.
                        retVal = GetConfigurationValue(key, name, conn);
                    }
                }
                catch (Exception exc)
                {
                    retVal = null;
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Gets the value in the specified configuration key and file
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="name">Name to retrieve</param>
        /// <param name="lConnection">Open database connection</param>
        /// <returns>Value</returns>
        private object GetConfigurationValue(string key, string name, IDbConnection lConnection)
        {
            object retVal = null;
            using (IDbCommand command = lConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Values longer than 1024 characters are stored as several rows, and ordering by
                // sequenceID puts the chunks back in writing order.
                command.CommandText = "SELECT [value], [sequenceID], [typeID] FROM [SEM_Configuration] WHERE [key]=@key AND [name]=@name ORDER BY [sequenceID];";
                AddParameter(command, "@key", key);
                AddParameter(command, "@name", name);
                using (IDataReader reader = command.ExecuteReader())
                {
                    DataType dataType = DataType.String;
                    StringBuilder sb = null;

                    while (reader.Read())
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder(128);
                        }

                        // Chunks are appended in order; a 2500-character string stored as 1024,
                        // 1024 and 452 characters joins back to 2500. The type from the last row
                        // decides the conversion, and SetConfigurationValue writes the same type
                        // on every chunk.
                        sb.Append(reader.GetString(0));
                        dataType = (DataType)reader.GetInt32(2);
                    }

                    // No matching rows leave sb null and the result null.
                    if (sb != null)
                    {
                        // Conversion follows the stored type, using Convert under the current
                        // culture, the same culture that formatted the value when it was written.
                        // A parse error propagates to the caller's catch, and types not listed
                        // leave null.
                        switch (dataType)
                        {
                            case DataType.String:
                                retVal = sb.ToString();
                                break;
                            case DataType.StringArray:
                                retVal = ConvertToStringArray(sb.ToString());
                                break;
                            case DataType.Int16:
                                retVal = Convert.ToInt16(sb.ToString());
                                break;
                            case DataType.Int32:
                                retVal = Convert.ToInt32(sb.ToString());
                                break;
                            case DataType.Int64:
                                retVal = Convert.ToInt64(sb.ToString());
                                break;
                            case DataType.NULL:
                                retVal = null;
                                break;
                            case DataType.Single:
                                retVal = Convert.ToSingle(sb.ToString());
                                break;
                            case DataType.Double:
                                retVal = Convert.ToDouble(sb.ToString());
                                break;
                            case DataType.Boolean:
                                retVal = Convert.ToBoolean(sb.ToString());
                                break;
                        }
                    }

                    reader.Close();
                }
            }

            return retVal;
        }


        /// <summary>
        /// Sets the data in the supplied configuration key
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="data">Dataset 
        /// with order of table names in key the order the values are used along with 
        /// the order of the names in the columns also specifying the data type 
        /// of the value. The column names must also match the column names stored 
        /// in the current configuration key</param>
        public void SetConfigurationKey(string key, DataSet data)
        {
            // A null dataset writes nothing and opens no connection.
            if (data != null)
            {
                using (SqlConnection conn = new SqlConnection(sConnectionString))
                {
                    try
                    {
                        if (OpenConnection(conn))
                        {
                            // Table names are not used: every column of every table is written
                            // under the key argument. Each row deletes and rewrites its values, so
                            // with several rows the last row's values remain.
                            foreach (DataTable table in data.Tables)
                            {
                                StringCollection columns = new StringCollection();
                                foreach (DataColumn dc in table.Columns)
                                {
                                    columns.Add(dc.ColumnName);
                                }

                                foreach (DataRow dr in table.Rows)
                                {
                                    foreach (string name in columns)
                                    {
                                        // The delete is required because SetConfigurationValue
                                        // only inserts. Without it, old chunks would remain and be
                                        // concatenated with the new ones when read.
                                        this.DeleteConfigurationValue(key, name, conn);
                                        this.SetConfigurationValue(key, name, dr[name], conn);
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(exc);
                    }
                    finally
                    {
                        try { conn.Close(); }
                        catch { }
                    }
                }
            }
        }


        /// <summary>
        /// Set configuration value
        /// </summary>
        /// <param name="key">path from root to name</param>
        /// <param name="name">name in key to set the value</param>
        /// <param name="value">the value to set</param>
        public void SetConfigurationValue(string key, string name, object value)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        // Deletes the old chunks before inserting, for the same reason as in
                        // SetConfigurationKey.
                        this.DeleteConfigurationValue(key, name, conn);
                        this.SetConfigurationValue(key, name, value, conn);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Set configuration value
        /// </summary>
        /// <param name="key">path from root to name</param>
        /// <param name="name">name in key to set the value</param>
        /// <param name="value">the value to set</param>
        /// <param name="lConnection">Open database connection</param>
        private void SetConfigurationValue(string key, string name, object value, IDbConnection lConnection)
        {
            StringBuilder sb = null;
            using (IDbCommand command = lConnection.CreateCommand())
            {
                string v = null;
                DataType dataType = DataType.String;

                // Maps the runtime type to a stored type code and its text. null and DBNull are
                // stored with the NULL type and the marker text [NULL], which the reader turns
                // back into null.
                if (value == null || value is DBNull)
                {
                    dataType = DataType.NULL;
                    v = "[NULL]";
                }
                else if (value is string)
                {
                    dataType = DataType.String;
                    v = Convert.ToString(value);
                }
                else if (value is string[])
                {
                    dataType = DataType.StringArray;
                    v = ConvertFromStringArray((string[])value);
                }
                else if (value is Int16)
                {
                    dataType = DataType.Int16;
                    v = Convert.ToString(value);
                }
                else if (value is Int32)
                {
                    dataType = DataType.Int32;
                    v = Convert.ToString(value);
                }
                else if (value is Int64)
                {
                    dataType = DataType.Int64;
                    v = Convert.ToString(value);
                }
                else if (value is Single)
                {
                    dataType = DataType.Single;
                    v = Convert.ToString(value);
                }
                else if (value is Double)
                {
                    dataType = DataType.Double;
                    v = Convert.ToString(value);
                }
                else if (value is Boolean)
                {
                    dataType = DataType.Boolean;
                    v = Convert.ToString(value);
                }
                else
                {
                    // Any other type is stored as its Convert.ToString text with type String, so
                    // it reads back as a string.
                    v = Convert.ToString(value);
                }

                AddParameter(command, "@key", key);
                AddParameter(command, "@name", name);

                int sequenceID = 0;
                // The text is cut into chunks of 1024 characters, each inserted with its own
                // sequence number and @value{n} parameter. For length 2500, chunk 0 covers
                // characters 0 to 1023, chunk 1 covers 1024 to 2047, and chunk 2 covers the
                // remaining 452.
                int length = v.Length;
                // An empty string would never enter the loop, so it is written as a single empty
                // chunk 0 to keep the name present.
                if (length == 0)
                {
                    sb = new StringBuilder(128);
                    sb.AppendFormat("INSERT INTO [SEM_Configuration] ([key], [name], [value], [sequenceID], [typeID]) VALUES (@key,@name,@value{0},{0},{1});",
                        sequenceID, (int)dataType);
                    AddParameter(command, "@value" + sequenceID, v);
                }
                else
                {
                    int startIndex = 0;
                    int currentLength = 0;
                    sb = new StringBuilder(length * 2);

                    while (startIndex < length)
                    {
                        // The last chunk takes whatever remains. For a length of exactly 1024, the
                        // first chunk already takes everything and the loop ends.
                        currentLength = (startIndex + 1024 < length) ? 1024 : length - startIndex;
                        sb.AppendFormat("INSERT INTO [SEM_Configuration] ([key], [name], [value], [sequenceID], [typeID]) VALUES (@key,@name,@value{0},{0},{1});",
                            sequenceID, (int)dataType);
                        AddParameter(command, "@value" + sequenceID, v.Substring(startIndex, currentLength));

                        startIndex += 1024;
                        sequenceID++;
                    }
                }

                command.CommandType = CommandType.Text;
                command.CommandText = sb.ToString();
                // All chunk inserts for the value run in one batch call, with the type code
                // repeated on each.
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">key to remove</param>
        public void DeleteConfigurationKey(string key)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        this.DeleteConfigurationKey(key, conn);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Deletes a configuration key
        /// </summary>
        /// <param name="key">key to remove</param>
        /// <param name="lConnection">Open database connection</param>
        public void DeleteConfigurationKey(string key, IDbConnection lConnection)
        {
            using (IDbCommand command = lConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // The LIKE prefix delete removes the key itself and every key that begins with the
                // same text, including all their names and chunks.
                command.CommandText = "DELETE FROM [SEM_Configuration] WHERE [key] LIKE @key + '%';";
                AddParameter(command, "@key", key);
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Deletes a configuration value
        /// </summary>
        /// <param name="key">Key to delete</param>
        /// <param name="name">Value to delete</param>
        public void DeleteConfigurationValue(string key, string name)
        {
            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        this.DeleteConfigurationValue(key, name, conn);
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Deletes a configuration value
        /// </summary>
        /// <param name="key">Key to delete</param>
        /// <param name="name">Value to delete</param>
        /// <param name="lConnection">Open database connection</param>
        public void DeleteConfigurationValue(string key, string name, IDbConnection lConnection)
        {
            using (IDbCommand command = lConnection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                // Removes every chunk of the name, which SetConfigurationValue needs before
                // rewriting it.
                command.CommandText = "DELETE FROM [SEM_Configuration] WHERE [key]=@key AND [name]=@name;";
                AddParameter(command, "@key", key);
                AddParameter(command, "@name", name);
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Gets a specific configuration key value names
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <returns>Value names</returns>
        public StringCollection GetConfigurationValueNames(string key)
        {
            StringCollection sc = new StringCollection();

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            // Names are read for the exact key only, one entry per stored row, in
                            // reader order.
                            cmd.CommandText = "SELECT [name] FROM [SEM_Configuration] WHERE [key]=@key";
                            AddParameter(cmd, "@key", key);

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    sc.Add(reader.GetString(0));
                                }
                                reader.Close();
                            }
                        }
                    }

                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
            return sc;
        }


        /// <summary>
        /// Hosted exchange switch
        /// </summary>
        public bool IsHostedExchange
        {
            get
            {
                // Only the exact text True counts; a missing or unreadable setting reads as false.
                return GetSEMSetting("HostedExchange") == bool.TrueString;
            }
            set
            {
                // Stores bool.TrueString or bool.FalseString, the exact texts the getter compares
                // against.
                SetSEMSetting("HostedExchange", value ? bool.TrueString : bool.FalseString);
            }
        }


        /// <summary>
        /// Gets usergroups
        /// </summary>
        /// <returns>users groups</returns>
        public UserGroupListEx GetUserGroups()
        {
            // Loaded on first use. If the load fails the cache stays null and null is returned.
            // The returned dataset is the cache itself, shared with later callers.
            if (mUserGroupCache == null)
            {
                ReloadUserGroupCache();
            }

            return mUserGroupCache;
        }


        /// <summary>
        /// Sets user group changes
        /// </summary>
        /// <param name="ds">data set containing changed usergroups</param>
        public void SetUserGroups(UserGroupListEx ds)
        {
            if (ds != null && ds.Tables.Count != 0)
            {

                using (SqlConnection conn = new SqlConnection(sConnectionString))
                {
                    try
                    {
                        if (OpenConnection(conn))
                        {
                            using (SqlCommand cmd = new SqlCommand("", conn))
                            {
                                cmd.CommandType = CommandType.Text;

                                // Rows of table 0 are read by position: 0 group id, 1 name, 2
                                // domains, 3 groups, 4 suspended, 5 deleted. Every row is written
                                // regardless of its row state.
                                foreach (DataRow dr in ds.Tables[0].Rows)
                                {
                                    cmd.Parameters.Clear();
                                    // Name, domains and groups are sent as parameters, the latter
                                    // two lowercased. The suspended and deleted values and the id
                                    // are formatted into the text.
                                    cmd.CommandText = string.Format("UPDATE [SEM_UserGroup] SET name=@name, domains=@domains, groups=@groups, suspended={0}, deleted={1} WHERE userGroupID={2};",
                                        Convert.ToString(dr[4]), Convert.ToString(dr[5]), Convert.ToInt32(dr[0]));
                                    AddParameter(cmd, "@name", Convert.ToString(dr[1]));
                                    AddParameter(cmd, "@domains", Convert.ToString(dr[2]).ToLower());
                                    AddParameter(cmd, "@groups", Convert.ToString(dr[3]).ToLower());
                                    // No row for this group id leads to an insert, with the three
                                    // parameters already attached.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        cmd.CommandText = string.Format("INSERT INTO [SEM_UserGroup] (userGroupID, name, domains, groups, suspended, deleted) VALUES ({0},@name,@domains,@groups,{1},{2});",
                                            Convert.ToInt32(dr[0]), Convert.ToString(dr[4]), Convert.ToString(dr[5]));
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(exc);
                    }
                    finally
                    {
                        try { conn.Close(); }
                        catch { }
                    }
                }

                // Reload user group cache
                ReloadUserGroupCache();
            }
        }


        /// <summary>
        /// Gets the toolbar user information by unique id
        /// </summary>
        /// <param name="uniqueID">unique id</param>
        /// <param name="toolbarType">toolbar type</param>
        /// <param name="accountID">account id</param>
        /// <param name="lastDayUsed">last day the toolbar was used</param>
        /// <returns>true if the toolbar user exists, false otherwise</returns>
        public bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed)
        {
            bool retValue = false;

            // The out values default to 0 and the current time, so they are defined when no row
            // exists or the read fails.
            accountID = 0;
            lastDayUsed = DateTime.Now;

            // Holds the static lock so the read and the possible update below are not interleaved
            // with other calls on this user under the same lock.
            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        if (OpenConnection(conn))
                        {
                            using (IDbCommand command = conn.CreateCommand())
                            {
                                bool updateNeeded = false;

                                command.CommandType = CommandType.Text;
                                command.CommandText = String.Format("SELECT accountID, uninstalled, lastDayUsed FROM SEM_ToolbarUser WHERE uniqueID=@uniqueID AND toolbarTypeID={0};", (int)toolbarType);
                                AddParameter(command, "@uniqueID", uniqueID);

                                // The cast works because CreateConnection returns a SqlConnection.
                                // Only the first row is read.
                                using (SqlDataReader dr = command.ExecuteReader() as SqlDataReader)
                                {
                                    while (dr.Read())
                                    {
                                        // lastDayUsed is stored as a UTC file-time number and
                                        // converted back with CommonFunc.
                                        lastDayUsed = CommonFunc.FromFileTimeUtc(Convert.ToInt64(dr["lastDayUsed"]));
                                        bool uninstalled = Convert.ToBoolean(dr["uninstalled"]);
                                        accountID = Convert.ToInt32(dr["accountID"]);
                                        // An update is needed when the toolbar was marked
                                        // uninstalled or was last used on another day, so a user
                                        // active every day causes at most one write per day.
                                        updateNeeded = (uninstalled || lastDayUsed.Date != DateTime.Now.Date);
                                        retValue = true;
                                        break;
                                    }
                                }

                                // The reader is disposed by this point, which lets the same
                                // connection run the update. The update clears uninstalled and
                                // records now as last use, and the out value reflects that.
                                if (retValue && updateNeeded)
                                {
                                    lastDayUsed = DateTime.Now;
                                    command.CommandText = string.Format("UPDATE SEM_ToolbarUser SET uninstalled=0, lastDayUsed={0} WHERE uniqueID=@uniqueID AND toolbarTypeID={1};",
                                        CommonFunc.ToFileTimeUtc(lastDayUsed), (int)toolbarType);
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(exc);
                        retValue = false;
                    }
                    finally
                    {
                        try { conn.Close(); }
                        catch { }
                    }
                }
            }

            return retValue;
        }


        /// <summary>
        /// Stores toolbar user information, uniquing the toolbar type
        /// </summary>
        /// <param name="uniqueID">unique id</param>
        /// <param name="toolbarType">toolbar type</param>
        /// <param name="accountID">account id</param>
        public bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID)
        {
            bool retValue = true;

            lock (_syncObject)
            {
                using (IDbConnection conn = CreateConnection())
                {
                    try
                    {
                        if (OpenConnection(conn))
                        {
                            using (IDbCommand command = conn.CreateCommand())
                            {
                                command.CommandType = CommandType.Text;
                                // Records now as last use, converted to a UTC file time, and
                                // clears the uninstalled mark for this user and toolbar type.
                                command.CommandText = string.Format("UPDATE SEM_ToolbarUser SET accountID={0}, uninstalled=0, lastDayUsed={1} WHERE uniqueID=@uniqueID AND toolbarTypeID={2};",
                                    accountID, CommonFunc.ToFileTimeUtc(DateTime.Now), (int)toolbarType);
                                AddParameter(command, "@uniqueID", uniqueID);
                                // No row for this user and toolbar type leads to an insert with
                                // the same values.
                                if (command.ExecuteNonQuery() == 0)
                                {
                                    command.CommandText = string.Format("INSERT INTO SEM_ToolbarUser (accountID, uniqueID, toolbarTypeID, uninstalled, lastDayUsed) VALUES ({0}, @uniqueID, {1}, {2}, {3});",
                                        accountID, (int)toolbarType, 0, CommonFunc.ToFileTimeUtc(DateTime.Now));
                                    command.ExecuteNonQuery();
                                }
                                retValue = true;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        ExceptionManager.Publish(exc);
                        // Only an exception turns the result false.
                        retValue = false;
                    }
                    finally
                    {
                        try { conn.Close(); }
                        catch { }
                    }
                }
            }

            return retValue;
        }


        /// <summary>
        /// Converts a string array into a string using specific a format and delimiter.
        /// </summary>
        /// <param name="variable">StringArray variable</param>
        /// <returns>Converted variable</returns>
        private string ConvertFromStringArray(string[] variable)
        {
            // Joins the elements with the separator #¤^, with none before the first element. An
            // empty array gives an empty string.
            StringBuilder sb = new StringBuilder(1024);

            foreach (string s in variable)
            {
                if (sb.Length != 0)
                {
                    sb.Append("#¤^");
                }

                sb.Append(s);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Converts a string into a string array using a specific delimeter.
        /// </summary>
        /// <param name="variable">String variable</param>
        /// <returns>Converted variable</returns>
        private string[] ConvertToStringArray(string variable)
        {
            // Splits on the same separator written by ConvertFromStringArray; this is used when a
            // StringArray configuration value is read.
            return CommonFunc.Split(variable, "#¤^");
        }


        /// <summary>
        /// Formats a string in order to work with T-SQL
        /// </summary>
        /// <param name="variable">String variable</param>
        /// <returns>Converted variable</returns>
        private string FormatDBString(string variable)
        {
            return FormatDBString(ref variable);
        }


        /// <summary>
        /// Formats a string in order to work with T-SQL
        /// </summary>
        /// <param name="variable">String variable</param>
        /// <returns>Converted variable</returns>
        private string FormatDBString(ref string variable)
        {
            // Doubling single quotes keeps a value inside a quoted literal of a DataTable.Select
            // filter; for example, a'b becomes a''b. A null string throws NullReferenceException.
            return variable.Replace("'", "''");
        }


        /// <summary>
        /// Adds a named parameter to the command
        /// </summary>
        /// <param name="command">Command to add the parameter to</param>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value, null is stored as an empty string</param>
        private static void AddParameter(IDbCommand command, string name, object value)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // A null value is replaced by an empty string, so this helper never sends DBNull; a
            // null user id, for example, is compared with ''.
            parameter.Value = value ?? string.Empty;
            command.Parameters.Add(parameter);
        }


        /// <summary>
        /// Reloads the user cache
        /// </summary>
        public void ReloadUserCache()
        {
            DataSet ds = new DataSet("UserCache");

            try
            {
                // The adapter opens and closes its own connection from the connection string,
                // bypassing OpenConnection and the shared status. The inner join keeps one row per
                // user and address and leaves out users without any address.
                using (SqlDataAdapter da = new SqlDataAdapter("SELECT u.*, ea.email FROM SEM_User u, SEM_EmailAddress ea WHERE u.uniqueID=ea.uniqueID;", sConnectionString))
                {
                    da.Fill(ds);
                }

                // The cache is swapped only after a successful fill. On failure the previous
                // cache, possibly null, stays in place.
                mAllUsersCache = ds;
            }
            catch (Exception exc)
            {
                ExceptionManager.Publish(exc);
            }
        }


        /// <summary>
        /// Reloads the user group cache
        /// </summary>
        public void ReloadUserGroupCache()
        {
            UserGroupListEx ds = new UserGroupListEx();

            using (SqlConnection conn = new SqlConnection(sConnectionString))
            {
                try
                {
                    if (OpenConnection(conn))
                    {
                        using (SqlCommand cmd = new SqlCommand("", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandText = "SELECT ug.userGroupID, ug.name, ug.domains, ug.groups, ug.suspended, ug.deleted FROM [SEM_UserGroup] ug;";

                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                ds.UserGroup.BeginLoadData();
                                while (reader.Read())
                                {
                                    ds.UserGroup.AddUserGroupRow(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetInt32(4), reader.GetInt32(5));
                                }
                                ds.UserGroup.EndLoadData();
                                ds.UserGroup.AcceptChanges();
                            }
                        }

                        // The group cache is replaced only when the connection opened and reading
                        // finished without error.
                        mUserGroupCache = ds;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionManager.Publish(exc);
                }
                finally
                {
                    try { conn.Close(); }
                    catch { }
                }
            }
        }


        /// <summary>
        /// Clears the providers internal cache.
        /// </summary>
        public void ClearCache()
        {
            // Only the user cache is reloaded; the user-group cache is left as it is.
            ReloadUserCache();
        }


        /// <summary>
        /// Connection pool status.
        /// Encapsulates the connection state in a connection pool environment.
        /// </summary>
        private class ConnectionStatus
        {

            public ConnectionStatus(Guid moduleGuid)
            {
                // The module identifier is kept so that DoConnect reads server and port from the
                // same configuration section the connection string is built from.
                _moduleGuid = moduleGuid;
            }
            /// <summary>
            /// Module GUID
            /// </summary>
            private Guid _moduleGuid;


            /// <summary>
            /// Connection to database state indicator
            /// </summary>
            private bool _connect = true;


            /// <summary>
            /// Last connection state check to database
            /// </summary>
            private DateTime _lastConnection = DateTime.Now;


            /// <summary>
            /// Connection state indicator
            /// </summary>
            public bool Connect
            {
                get
                {

                    return _connect;
                }
                set
                {
                    _connect = value;
                }
            }


            /// <summary>
            /// Last connection to the database
            /// </summary>
            public DateTime LastConnection
            {
                get
                {
                    return _lastConnection;
                }
                set
                {
                    _lastConnection = value;
                }
            }


			/// <summary>
			/// Check wether to connect to the database or not
			/// </summary>
			/// <returns>True if the database should be accessed otherwise false</returns>
			public bool DoConnect()
			{
				// While the last open succeeded, no probe runs. After a failure, a TCP connection
				// to the Server and Port values of the module's configuration (default localhost
				// and 1433) is tried. If it connects, the flag is set back to true, and
				// OpenConnection then tries a real open.
				if (!_connect)
				{
					try
					{
						using (PellaLor.Enterprise.Configuration.ConfigurationSection configSection = PellaLor.Enterprise.Configuration.GetSection(_moduleGuid, true))
						{
							using (TcpClient tcpClient = new TcpClient(configSection.GetString("Server", "localhost"), configSection.GetInt32("Port", 1433)))
							{
								// Reaching the port is taken as enough to allow the next real
								// open. The probe connection is closed at once.
								_connect = true;
								tcpClient.Close();
							}
						}
					}
					catch (Exception)
					{
					}
				}

				// A failed probe is ignored and the flag stays false, so each later call probes
				// again.
				return _connect;
			}
        }


		/// <summary>
		/// Serialized data types
		/// </summary>
        private enum DataType : byte
        {
			/// <summary>
			/// String
			/// </summary>
            String = 0,

			/// <summary>
			/// StringArray
			/// </summary>
            StringArray = 1,

			/// <summary>
			/// 16-bit integer
			/// </summary>
            Int16 = 2,

			/// <summary>
			/// 32-bit integer
			/// </summary>
            Int32 = 3,

			/// <summary>
			/// 64-bit integer
			/// </summary>
            Int64 = 4,

			/// <summary>
			/// NULL
			/// </summary>
            NULL = 5,

			/// <summary>
			/// Single
			/// </summary>
            Single = 6,

			/// <summary>
			/// Double
			/// </summary>
            Double = 7,

			/// <summary>
			/// Boolean
			/// </summary>
            Boolean = 8,
        }
    }
}
