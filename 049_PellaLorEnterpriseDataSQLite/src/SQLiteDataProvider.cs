using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Mono.Data.SqliteClient;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.MailServer;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Data.SQLite
{
  /// <summary>
  /// Summary description for SQLiteDataProvider.
  /// 
  /// Data Base Architecture description:
  /// 
  /// uniqueID - unique id generated
  /// usergroupID = - groupid that the user belongs to
  /// </summary>
  public class SQLiteDataProvider: IDataProvider, IModule, ICaching, IDisposable, IConfigurable
  {
    /// <summary>
    /// Static, so one lock serialises database work across every provider instance in the process
    /// and also guards the one-time read of the database path. Monitor locks are re-entrant, which
    /// is what lets methods that already hold it call others that take it again, such as
    /// GetPeriodStatistics calling itself and ArchiveStatistics, SetUserSettings calling
    /// ClearUserSettings, or SetUserState calling ReloadUserCache.
    /// </summary>
    protected static readonly object _syncObject = new object();
		
    #region members

    #region static

    /// <summary>
    /// Specifies the name of the database.
    /// </summary>
    private static string _dbName = "sem.dat";

    /// <summary>
    /// Stores the path to the database.
    /// Initialized first time object is instantiated.
    /// Can be overwritten in the configuration using SQLiteDBPath
    /// </summary>
    private static string _defaultDBPath=null;

		/// <summary>
    /// Stores the connection string to the database.
    /// Initialized first time object is instantiated
    /// depends on _defaultDBPath
    /// </summary>
    private static string _defaultConnectionString = "";

    #endregion

		#region Database validation

		/// <summary>
		/// Shared by all instances. ValidateDatabase sets it once it has finished, whether or not
		/// its work succeeded, and the DatabasePath setter resets it so that the next database call
		/// validates the newly addressed file. Nearly every public database method tests it first.
		/// </summary>
		protected static bool sIsValidated = false;

		#endregion

		#region "Cache of statistics enties"

		/// <summary>
		/// caches a edge of statistics values
		/// </summary>
		private class StatisticsContainer
		{
			/// <summary>
			/// Totals for one user group from the earliest stored row up to the end of yesterday,
			/// built once per day by the private GetPeriodStatistics and then combined with today's
			/// live rows instead of rescanning the whole history.
			/// </summary>
			public PeriodicalStatisticsEx GlobalStatisticsCache;
			/// <summary>
			/// Day on which GlobalStatisticsCache was last filled; MinValue means never. Any value
			/// other than today makes the next cached all-time request rebuild the cache.
			/// </summary>
			public DateTime Timestamp = DateTime.MinValue;

			/// <summary>
			/// Static, so it records one archive day for the whole process rather than one per user
			/// group; GetPeriodStatistics runs ArchiveStatistics whenever this differs from today
			/// and then stores today.
			/// </summary>
			public static DateTime ArchivedTimeStamp = DateTime.MinValue;
		}


		/// <summary>
		/// Generic cache of the funnels values
		/// </summary>
    private HybridDictionary _globalStatCache = new HybridDictionary();

		#endregion

		#region caches per filter for both input and arrived output filters, and per user based information

	   /// <summary>
		 /// Caches user settings
		 /// </summary>
		private Hashtable _userSettingsCache = Hashtable.Synchronized(new Hashtable());

		#endregion

		#region cache uniqueIDs information.
    /// <summary>
    /// Cache uniqueIDs to avoid having to go to the DB for evaluating them
    /// </summary>

    private DataSet mAllUsersCache;
    #endregion

    #region cache usergroupinformation
    /// <summary>
    /// Cache usergroups to avoid having to go to the DB for evaluating them
    /// </summary>

    private UserGroupListEx mUserGroupCache;

    #endregion 

    #region Database types

    /// <summary>
    /// Type codes persisted in the typeID column of the Configuration table. The numbers live in
    /// stored rows, so reordering or renumbering the members would make existing values come back
    /// as a different type.
    /// </summary>
    private enum DataType : byte
    {
      /// <summary>
      /// Also the code given to values of any type SetConfigurationValue does not recognise, so
      /// those are read back as text.
      /// </summary>
      String=0,
      /// <summary>
      /// Elements are joined with a fixed separator by ConvertFromStringArray and split again by
      /// ConvertToStringArray.
      /// </summary>
      StringArray=1,
      Int16=2,
      Int32=3,
      Int64=4,
      /// <summary>
      /// Stored with the placeholder text [NULL] and read back as null, so a null configuration
      /// value still leaves a row behind.
      /// </summary>
      NULL=5,
      Single=6,
      Double=7,
      Boolean=8
    }

    #endregion

    /// <summary>
    /// Specialized StringFormatter
    /// </summary>
    private StringFormatter _stringFormatter = new StringFormatter();

    // attempts at open
    private const int _retriesAtOpen = 10;
    // sleep time between attempts in ms.
    private const int _retrySleepTime = 500;

    #endregion

    #region constructors

    /// <summary>
    /// Under the shared lock, the first construction in the process reads SQLiteDBPath from this
    /// module's configuration section; later constructions reuse the stored value. Every
    /// construction then assigns DatabasePath, whose setter rebuilds the connection string and
    /// clears sIsValidated, so the next database call by any instance validates the file again.
    /// </summary>
    public SQLiteDataProvider()
    {
      lock(_syncObject)
      {
        // null marks the path as not yet read; an empty string means it was read and the
        // installation default applies.
        if(_defaultDBPath == null)
        {
          // Set before the configuration is read, so a failing read leaves the empty default in
          // place and later constructions do not try again.
          _defaultDBPath="";
          // Important: Always retrieve configuration information from the settings functions - don't try to retrieve values directly from the database - since
          // the getsettings function makes default fallback strategies in case the settings aren't present in a user-context
          using (Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true))
          {
            _defaultDBPath = section.GetString("SQLiteDBPath", "");
          }
        }
        // Goes through the setter rather than the field so the connection string is built even
        // when the path was read by an earlier instance.
        DatabasePath = _defaultDBPath;
      }
    }

    /// <summary>
    /// Returns this module's configuration section, looked up by ModuleGUID, as a DataSet; nothing
    /// here is read from the SQLite file itself.
    /// </summary>
    public DataSet GetSettings()
    {
      Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, true);
      return section.BuildDataSet(false);
    }
    /// <summary>
    /// Writes the edited DataSet back into the same configuration section that GetSettings and the
    /// constructor read from.
    /// </summary>
    public void SetSettings(DataSet pSettings)
    {
      Configuration.ConfigurationSection section = Configuration.GetSection(ModuleGUID, false);
      section.UpdateFromDataSet(ref pSettings, false);
    }

    #endregion

    #region IModule members

    public string ModuleFullName
    {
      get
      {
        return "SQLite DataProvider";
      }
    }
    
    public string ModuleShortName
    {
      get
      {
        return "SFSQLiteDP";
      }
    }

    /// <summary>
    /// A new Guid is parsed on each access; the value keys this module's configuration section, so
    /// changing it would detach the provider from its stored settings.
    /// </summary>
    public Guid ModuleGUID
    {
      get
      {
        return new Guid("{0F7BF885-12CA-44bf-ACCE-B0A59DB39D4C}");
      }
    }

    public string ModuleDescription
    {
      get
      {
        return "SQLite Data Provider";
      }
    }

    #region IDataProvider Members

    /// <summary>
    /// Static and shared. Changing the name does not alter the connection string until DatabasePath
    /// is assigned again, because only that setter combines the directory with this file name.
    /// </summary>
    public string DatabaseName
    {
      get
      {
        return _dbName;
      }
      set
      {
        _dbName = value;
      }
    }

    /// <summary>
    /// The getter returns only the configured directory, not the file path. The setter derives the
    /// full file path and the connection string from it and clears sIsValidated so the new file is
    /// checked and its tables created on the next call.
    /// </summary>
    public string DatabasePath
    {
      get
      {
        return _defaultDBPath;
      }
      set
      {
        _defaultDBPath=value;
        
        string DBPath=null;

        // An empty directory selects the db\SQLite folder below the installation path.
        if (_defaultDBPath.Length==0)
        {
					// Example: with the default name this resolves to the installation path
					// followed by db\SQLite\sem.dat.
					DBPath=Path.Combine(Enterprise.Configuration.InstallationPath, "db\\SQLite\\"+DatabaseName);
        }
        else
        {
          // Example: a configured directory D:\Data yields D:\Data\sem.dat.
          DBPath=Path.Combine(_defaultDBPath, DatabaseName);
        }

        // For D:\Data this produces URI=file:D:\Data\sem.dat,version=3,busy_timeout=5000, which
        // every later CreateConnection uses. version=3 selects the SQLite 3 file format and
        // busy_timeout gives, in milliseconds, how long SQLite waits on a locked database before
        // reporting it busy.
        _defaultConnectionString = String.Format("URI=file:{0},version=3,busy_timeout=5000", DBPath);

        // Forces ValidateDatabase to run against the newly addressed file before it is used.
        sIsValidated=false;
      }
    }

    /// <summary>
    /// Create a new connection and try to open it
    /// </summary>
    private IDbConnection CreateConnection()
    {
      // The returned connection has already had up to ten open attempts. OpenConnection never
      // throws, so if every attempt failed the connection comes back closed and the caller's first
      // command fails inside the caller's own try block, where the error is published.
      SqliteConnection conn = new SqliteConnection(_defaultConnectionString);
      OpenConnection(ref conn);
      return conn;
    }

    /// <summary>
    /// Open the connection, retrying a number of times if the database is busy
    /// </summary>
    private void OpenConnection(ref SqliteConnection conn)
    {
      // Ten attempts with a 500 ms pause after each failure except the last, so a permanently
      // failing open gives up after nine pauses, about 4.5 seconds of waiting.
      int attemptsLeft = _retriesAtOpen;
      do
      {
        try
        {
          conn.Open();
          break;
        }
        catch (Exception)
        {
          // No pause after the final attempt: with attemptsLeft at 1 the test is false, and the
          // loop then ends when the decrement reaches 0.
          if (attemptsLeft - 1 != 0)
          {
            try
            {
              Thread.Sleep(_retrySleepTime);
            }
            catch (Exception)
            {
              // do nothing
            }
          }
        }
      } while (--attemptsLeft != 0);
    }

    /// <summary>
    /// Convenience overload that always allows the per-group statistics cache to be used.
    /// </summary>
    public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, int userGroupID)
    {
      return GetPeriodStatistics(pStartDate, pEndDate, true, userGroupID);
    }


    /// <summary>
    /// Decides whether the request covers all time and prepares the cache entry. isGlobal is true
    /// only for the exact pair MinValue and MaxValue. When the group's cache was already filled
    /// today, the start is narrowed to today so the private overload adds only today's rows to the
    /// cached history.
    /// </summary>
    public PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool useCachedValues, int userGroupID)
    {
	    bool isGlobal=(pStartDate == DateTime.MinValue &&
				    pEndDate == DateTime.MaxValue);

			if (useCachedValues)
			{
				// Creates an empty container the first time a user group is seen; its Timestamp of
				// MinValue makes the private overload build the cache.
				if (!_globalStatCache.Contains(userGroupID))
				{
					_globalStatCache[userGroupID] = new StatisticsContainer();
				}
				// Example: group 3 was filled earlier today, so pStartDate becomes today's
				// midnight while isGlobal stays true for the call below.
				if ((isGlobal && ((StatisticsContainer)_globalStatCache[userGroupID]).Timestamp == DateTime.Today))
				{
					pStartDate = DateTime.Today;
				}
			}
    
      // isGlobal is passed as computed above, not recomputed from the possibly narrowed start
      // date, which keeps the cached path selected.
      return GetPeriodStatistics(pStartDate, pEndDate, isGlobal, useCachedValues, userGroupID);
    }

		/// <summary>
		/// Builds one SQL statement, runs it and converts the rows into a PeriodicalStatisticsEx.
		/// Two shapes exist: for a cached all-time request it unions the cached totals with today's
		/// sums; otherwise it groups the Statistic table by day (and by hour for today) and filter.
		/// The lock is held for the whole call and is re-entered through ArchiveStatistics and the
		/// recursive calls.
		/// </summary>
		private PeriodicalStatisticsEx GetPeriodStatistics(DateTime pStartDate, DateTime pEndDate, bool isGlobal, bool useCachedValues, int userGroupID)
		{
      if(!sIsValidated)
        ValidateDatabase();

			lock (_syncObject)
			{
				StringBuilder sqlGetPeriodStatistics = new StringBuilder(256);

				try
				{
					// Runs before the query so the read that follows already sees the collapsed
					// history. ArchiveStatistics publishes its errors instead of throwing, so the
					// date is stored even after a failed archive and the next attempt comes on the
					// following day.
					if (StatisticsContainer.ArchivedTimeStamp != DateTime.Today)
					{
						ArchiveStatistics();
						StatisticsContainer.ArchivedTimeStamp = DateTime.Today;
					}

					// Cached all-time path; it needs both the all-time flag and permission to use
					// the cache.
					if ((isGlobal && useCachedValues == true))
					{
						// The global statistics are stored in the database and the cached totals are refreshed once a day.
						StatisticsContainer _currentGlobalStatCache = (_globalStatCache[userGroupID] as StatisticsContainer);

						// If data is out of date, e.g. from yesterday, refetch data from scratch
						if (_currentGlobalStatCache.Timestamp == DateTime.MinValue || _currentGlobalStatCache.Timestamp != DateTime.Today)
						{
							// The previous day's dataset is disposed before it is replaced.
							if (_currentGlobalStatCache.GlobalStatisticsCache != null)
							{
								_currentGlobalStatCache.GlobalStatisticsCache.Dispose();
								_currentGlobalStatCache.GlobalStatisticsCache = null;
							}

							// get the global stats excluding today.
							// Store with a timestamp marking them as updated
							_currentGlobalStatCache.Timestamp = DateTime.Today;
							// Timestamp is set to today first, so this recursive call for the
							// range up to yesterday itself takes the cached path with no cache
							// yet: it yields a zero row stamped yesterday and a row stamped today
							// holding the summed history. The return call that follows takes the
							// cached path again, now summing those cached rows and adding today's
							// rows from midnight onward.
							_currentGlobalStatCache.GlobalStatisticsCache = GetPeriodStatistics(DateTime.MinValue, DateTime.Today.AddDays(-1), true, true, userGroupID);
              
							// get the global stats including today. Don't store values.
							return GetPeriodStatistics(DateTime.Today, DateTime.MaxValue, true, true, userGroupID);
						}

						// Add todays stats to the globalFilterStats and return it all to the caller

            long processed = 0;
            long blocked = 0;
            long ignored = 0;
            long userBlocked = 0;
            long userUnBlocked = 0;

            // When the cache holds nothing, as during the rebuild recursion, all five totals stay
            // 0.
            if (_currentGlobalStatCache.GlobalStatisticsCache != null)
            {
              // Adds every cached row, so the history collapses into a single set of totals
              // however many rows the cache holds.
              foreach (DataRow row in _currentGlobalStatCache.GlobalStatisticsCache.StatisticsData.Rows)
              {
                processed += Convert.ToInt64(row[FIELD_PROCESSED]);
                blocked += Convert.ToInt64(row[FIELD_BLOCKED]);
                ignored += Convert.ToInt64(row[FIELD_IGNORED]);
                userBlocked += Convert.ToInt64(row[FIELD_USERBLOCKED]);
                userUnBlocked += Convert.ToInt64(row[FIELD_USERUNBLOCKED]);
              }
            }

            // Take caches and stored into the period stat structure.
            sqlGetPeriodStatistics.AppendFormat("SELECT {0} AS createtime, '<all>' AS filterGUID, {1} AS processed, {2} AS blocked, {3} AS ignored, {4} AS userBlocked, {5} AS userUnblocked, {6} AS UserGroupID",
              CommonFunc.ToFileTimeUtc(DateTime.Today.AddDays(-1)),
              processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID);
						// The first SELECT turns the cached totals into one literal row dated
						// yesterday with filterGUID '<all>'; the UNION adds a second row dated
						// today.
						sqlGetPeriodStatistics.Append(" UNION SELECT ");
						sqlGetPeriodStatistics.Append(CommonFunc.ToFileTimeUtc(DateTime.Today));
						// Over the per-filter subquery, processed takes the largest per-filter
						// count while the other four counters are summed across filters.
						sqlGetPeriodStatistics.AppendFormat(" AS createtime, '<all>' AS filterGUID, MAX(t.processed) AS processed, SUM(t.blocked) AS blocked, SUM(t.ignored) AS ignored, SUM(t.userBlocked) AS userBlocked, SUM(t.userUnblocked) AS userUnblocked, {0} AS UserGroupID ", userGroupID);
						// The inner query groups by filterGUID, giving one row per filter for the
						// chosen range; its WHERE clause and closing parenthesis are appended
						// below.
						sqlGetPeriodStatistics.Append(" FROM (SELECT SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked FROM statistic");

            // check if we need to evaluate which records to retrieve
            StringBuilder TemporaryWhereClause = new StringBuilder(64);

            // In the cached path pStartDate is normally today (narrowed by the caller, or set by
            // the rebuild call), which restricts the inner sums to today's rows.
            if(pStartDate!=DateTime.MinValue)
            {
              TemporaryWhereClause.AppendFormat("createtime>='{0}'", 
                CommonFunc.ToFileTimeUtc(pStartDate));
            }

            if(pEndDate!=DateTime.MaxValue)
            {
              TemporaryWhereClause.AppendFormat("{0}createtime<='{1}'",
                TemporaryWhereClause.Length==0?"":" AND ", CommonFunc.ToFileTimeUtc(pEndDate));
            }

            // int.MinValue means no user-group restriction.
            if(userGroupID!=int.MinValue)
            {
              TemporaryWhereClause.AppendFormat("{0}UserGroupID={1}", TemporaryWhereClause.Length==0?"":" AND ", userGroupID);
            }
            
            // Example for group 3 with start today and open end: the statement ends with WHERE
            // createtime>= today's file time AND UserGroupID=3 GROUP BY filterGUID) t;
            sqlGetPeriodStatistics.AppendFormat("{0} GROUP BY filterGUID) t;", TemporaryWhereClause.Length==0 ? "" : " WHERE " + TemporaryWhereClause.ToString());
					}
					else
					{
						// Uncached or bounded requests read the Statistic table directly, one row
						// per day and filter, or per day, hour and filter for today.
						sqlGetPeriodStatistics.Append("SELECT createtime");

            // check if its today then we need to query including the hour indication
						if (pStartDate == DateTime.Today)
						{
							// Hour resolution needs exactly the range from today's midnight to
							// tomorrow's midnight; any other range is grouped per day.
							if (pEndDate == DateTime.Today.AddDays(1))
							{
								sqlGetPeriodStatistics.Append(", hour");
							}
						}
            // The requested group id is returned as a literal column, so rows carry it even when
            // userGroupID is int.MinValue and the rows of all groups are summed together.
            sqlGetPeriodStatistics.AppendFormat(", filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, {0} AS UserGroupID FROM Statistic", userGroupID);
            // Collects the optional conditions; each later condition gets an AND prefix only when
            // something was already added.
            StringBuilder CommandTermPart = new StringBuilder(128);

						// check if we need to evaluate which records to retrieve
						if (pStartDate > DateTime.MinValue)
						{
							CommandTermPart.AppendFormat("createtime >= '{0}'", CommonFunc.ToFileTimeUtc(pStartDate));
						}

						if (pEndDate < DateTime.MaxValue)
						{
							CommandTermPart.AppendFormat("{0}createtime <= '{1}'", CommandTermPart.Length != 0 ? " AND " : "", CommonFunc.ToFileTimeUtc(pEndDate));
						}

            if(userGroupID!=int.MinValue)
            {
              CommandTermPart.AppendFormat("{0}UserGroupID={1}", CommandTermPart.Length==0?"": " AND ", userGroupID);
            }

						// No WHERE clause at all when neither date is bounded and no group is
						// given.
						sqlGetPeriodStatistics.Append(CommandTermPart.Length != 0 ? " WHERE " + CommandTermPart.ToString() : "");

						// Repeats the test used for the column list so hour is grouped exactly
						// when it is selected.
						sqlGetPeriodStatistics.Append(" GROUP BY createtime");
						//append hour clause
						if (pStartDate == DateTime.Today)
						{
							if (pEndDate == DateTime.Today.AddDays(1))
							{
								sqlGetPeriodStatistics.Append(", hour");
							}
						}
            // With a group filter the group column joins the grouping; without one, rows of all
            // groups for the same day and filter are added together.
            if(userGroupID!=int.MinValue)
            {
              sqlGetPeriodStatistics.Append(", filterGUID, UserGroupID;");
            }
            else
            {
              sqlGetPeriodStatistics.Append(", filterGUID;");
            }
					}
				}
				catch (Exception ex)
				{
					// Only errors while building the text land here; the statement built so far is
					// still executed below.
					ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.System);
				}

				// Once the query runs the result gets one PeriodStatistics row named GLOBAL, and
				// every data row is linked to it as its parent.
				PeriodicalStatisticsEx resultSet = new PeriodicalStatisticsEx();
				using (IDbConnection conn = CreateConnection())
				{
					try
					{
						conn.Open();

						using (IDbCommand command = conn.CreateCommand())
						{
							command.CommandText = sqlGetPeriodStatistics.ToString();
							using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
							{
								// Added before reading so that even an empty result has the parent
								// row; it carries the requested group id.
								resultSet.PeriodStatistics.AddPeriodStatisticsRow("GLOBAL", "GLOBAL", "GLOBAL", "", userGroupID);

								// Retrieve data
								while (reader.Read())
								{
									// createtime is stored as a file-time number and converted
									// back to a date here.
									DateTime dt = CommonFunc.FromFileTimeUtc(Convert.ToInt64(reader["createtime"]));

									//append hour to createtime
									if (reader.FieldCount == 9)
									{
										// Only the hourly query returns nine columns (the other
										// shapes return eight), so the column count tells whether
										// an hour must be added. Example: createtime today and
										// hour 14 give today 14:00.
										dt = dt.AddHours(Convert.ToInt32(reader["hour"]));
									}
									// Counter columns are read by the FIELD_ names, which the
									// SELECT aliases must match.
									resultSet.StatisticsData.AddStatisticsDataRow(
                    dt, 
                    Convert.ToString(reader["filterGUID"]), 
                    Convert.ToInt64(reader[FIELD_PROCESSED]),
                    Convert.ToInt64(reader[FIELD_BLOCKED]),
                    Convert.ToInt64(reader[FIELD_IGNORED]),
                    Convert.ToInt64(reader[FIELD_USERBLOCKED]),
                    Convert.ToInt64(reader[FIELD_USERUNBLOCKED]),
                    Convert.ToInt32(reader["userGroupID"]),
                    resultSet.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow);
								}
							}
						}

            // Adds the group's money-saved ratio and currency symbol as the configuration row of
            // the result.
            IUserGroupConfiguration cfg = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
            resultSet.StatisticsConfiguration.AddStatisticsConfigurationRow(cfg.MoneySaveRatio, cfg.MoneySavedCurrencySymbol);
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
					finally
					{
						try
						{
							conn.Close();
						}
						catch
						{
							// do nothing
						}
					}
				}
            
				// Marks every added row unchanged so the caller receives a dataset with no pending
				// changes.
				resultSet.AcceptChanges();
				
				return resultSet;
			}
		}

		/// <summary>
		/// Collapses statistics older than 30 days into one row per filter, user and group with
		/// createtime 0 and hour 0, in one transaction. Rows already archived have createtime 0,
		/// below the cutoff, so they are folded in again and each combination keeps a single
		/// archived row. Example: rows from 40, 35 and 31 days ago with processed 2, 3 and 4 become
		/// one row with processed 9.
		/// </summary>
		private void ArchiveStatistics()
		{
			if(!sIsValidated)
				ValidateDatabase();

			lock(_syncObject)
			{
				//use connection pooling to increase performance
				using(IDbConnection conn=CreateConnection())
				{
					try
					{
						conn.Open();

						using (IDbTransaction tran = conn.BeginTransaction())
						{

							using (IDbCommand command = conn.CreateCommand())
							{
								// The final INSERT lists no column names, so its values go into
								// Statistic's columns in table order, which must be createtime,
								// hour, uniqueID, filterGUID, the five counters, then usergroupID.
								// The temp table exists only on this connection and is dropped at
								// the end so the name is free for the next run.
								command.CommandText = _stringFormatter.Format("CREATE TEMP TABLE tempstats " +
									"(uniqueID VARCHAR(200), filterGUID VARCHAR(200), processed INTEGER, blocked INTEGER, ignored INTEGER, userBlocked INTEGER, userUnBlocked INTEGER, usergroupID INTEGER);" +
									"INSERT INTO tempstats SELECT uniqueID, filterGUID, SUM(processed), SUM(blocked), SUM(ignored), SUM(userBlocked), SUM(userUnblocked), usergroupID FROM Statistic WHERE createtime<{0} GROUP BY filterGUID, uniqueID, usergroupID;" +
									"DELETE FROM statistic WHERE createtime<{0};" +
									"INSERT INTO statistic SELECT 0,0, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupid FROM tempstats;" +
									"DROP TABLE tempstats;",
									CommonFunc.ToFileTimeUtc(DateTime.Today.AddDays(-30)));

								// Activity entries bracket the statement, so a start entry without
								// an end entry marks an archive that failed.
								ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adOK, "Archiving statistics begun");

								command.ExecuteNonQuery();

								ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adUnspecified, STATUS_TYPE.adOK, "Archiving statistics ended");
							}

							// Commits the delete and re-insert together, so the old rows are not
							// removed without their summed replacement.
							tran.Commit();
						}
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds one to a single counter for the current day and hour of one user, filter and group. It
    /// updates an existing row first and inserts a new one only when no row matched, inside one
    /// transaction. GetField maps the statistics type to the column; InformUserOfPossibleSPAM
    /// counts as processed.
    /// </summary>
    public void IncrementStatistics(STATISTICS_TYPE pStatisticsType, string pUniqueUserId, string pSenderSMTPEmail, string pFilterId, int userGroupID)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbTransaction tran=conn.BeginTransaction())
            {

              string sql;

              using(IDbCommand command=conn.CreateCommand())
              {
                //changed primary key to include hour parameter
                //first try to update otherwise we insert a new value
                sql=_stringFormatter.Format("UPDATE Statistic SET {2}={2}+1 WHERE createtime='{0}' AND hour={1} AND uniqueID=:uniqueID AND filterGUID=:filterGUID AND usergroupid={3};", 
                  Convert.ToString(CommonFunc.ToFileTimeUtc(DateTime.Today)),
                  Convert.ToString(DateTime.Now.Hour),
                  GetField(pStatisticsType),
                  Convert.ToString(userGroupID)
                );
                // The key is today's midnight as a file time plus the local hour. Example: a call
                // at 14:20 updates the row for today with hour 14, and the first call after 15:00
                // inserts a new row with hour 15.
                command.CommandText=sql;
                // The user id and filter id are bound as parameters; they stay attached to the
                // command and are reused by the INSERT below.
                AddParameter(command, ":uniqueID", pUniqueUserId);
                AddParameter(command, ":filterGUID", pFilterId);

                // Zero affected rows means no row exists yet for this key.
                if(command.ExecuteNonQuery()==0)
                {
                  // Puts 1 in the counter of the given statistics type and 0 in the others; for
                  // example MoveToSpamFolder inserts blocked=1.
                  command.CommandText=_stringFormatter.Format("INSERT INTO Statistic (createtime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID) VALUES ('{0}',{1},:uniqueID,:filterGUID,{2},{3},{4},{5},{6},{7});", 
                    CommonFunc.ToFileTimeUtc(DateTime.Today),
                    DateTime.Now.Hour,
                    pStatisticsType==STATISTICS_TYPE.InformUserOfPossibleSPAM?1:0,
                    pStatisticsType==STATISTICS_TYPE.MoveToSpamFolder?1:0,
                    pStatisticsType==STATISTICS_TYPE.MoveGalrotroSMSToinform?1:0,
                    pStatisticsType==STATISTICS_TYPE.RemovedFromSpamFolderByUser?1:0,
                    pStatisticsType==STATISTICS_TYPE.MoveToInboxByUser?1:0, userGroupID);

                  command.ExecuteNonQuery();
                }
              }

              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Wraps the single message in a one-element array so it goes through the batch method.
    /// </summary>
    public void IncrementStatistics(string pUniqueUserId, string pSenderSMTPEmail, long mailSizeInBytes, ArrayList filterResults, int userGroupID)
    {
      StatisticsUpdateContainer[] containers = {new StatisticsUpdateContainer(pUniqueUserId, pSenderSMTPEmail, mailSizeInBytes, filterResults, userGroupID)};
      IncrementStatistics(ref containers);
    }

    /// <summary>
    /// Iteratively update statistics table given a container of many results
    /// </summary>
    /// <param name="statContainer">statContainer</param>
    public void IncrementStatistics(ref StatisticsUpdateContainer[] statContainer)
    {
      // Records every filter result of every container in one transaction on one connection. Each
      // entry holds a filter id as key and a FILTER_RESPONSE as value and becomes an
      // update-or-insert of the matching counter for the current day and hour. Any exception ends
      // the loop before the commit, so the batch's increments are not committed, and the stage and
      // iteration reached are published with it.
      if(!sIsValidated)
        ValidateDatabase();

      lock (_syncObject)
      {
        using (IDbConnection conn = CreateConnection())
        {
          string sql = "";
          // methodIndex and iteration only feed the error log: methodIndex records the last stage
          // reached (1 loop start, 2 update, 3 insert, 4 container finished, 6 commit) and
          // iteration counts filter results across all containers.
          int methodIndex = 0, iteration = 0;

          try
          {
            conn.Open();

            using (IDbTransaction tran = conn.BeginTransaction())
            {

              using (IDbCommand command = conn.CreateCommand())
              {
                try
                {
                  // Mark before using
                  methodIndex = 1;

                  // Initial values only; both are overwritten for each filter result before use.
                  STATISTICS_TYPE statsType = STATISTICS_TYPE.InformUserOfPossibleSPAM;
                  FILTER_RESPONSE filterType = FILTER_RESPONSE.NOTSPAM;

                  // Loop bounds are read once, so the array and its result lists must not change
                  // while the batch runs.
                  for (int i=0,i_=statContainer.Length;i!=i_;i++)
                  {
                    StatisticsUpdateContainer cont = statContainer[i];

                    // filterResults must hold DictionaryEntry items; any other element type makes
                    // the cast below throw and abandons the batch.
                    for (int j=0,j_=cont.filterResults.Count;j!=j_;j++)
                    {
                      ++iteration;

                      // Mark before using
                      methodIndex = 2;

                      // The key is the filter id, turned into text for the filterGUID parameter.
                      DictionaryEntry filterEntry = (DictionaryEntry)(cont.filterResults[j]);
                      string filterID = Convert.ToString(filterEntry.Key);
                      filterType = (FILTER_RESPONSE)filterEntry.Value;

                      // Maps responses to counters: NOTSPAM counts as processed, SPAM and
                      // SPAM_BY_BLACKLIST as blocked, SPAM_FROM_GALROTRO as ignored.
                      switch (filterType)
                      {
                        case FILTER_RESPONSE.NOTSPAM:
                          statsType = STATISTICS_TYPE.InformUserOfPossibleSPAM;
                          break;
                        case FILTER_RESPONSE.SPAM:
                          statsType = STATISTICS_TYPE.MoveToSpamFolder;
                          break;
                        case FILTER_RESPONSE.SPAM_BY_BLACKLIST:
                          statsType = STATISTICS_TYPE.MoveToSpamFolder;
                          break;
                        case FILTER_RESPONSE.SPAM_FROM_GALROTRO:
                          statsType = STATISTICS_TYPE.MoveGalrotroSMSToinform;
                          break;
                        default:
                          // Any other response is skipped; continue moves on to the next filter
                          // result of the same container.
                          continue;
                      }

                      //changed primary key to include hour parameter
                      //first try to update otherwise we insert a new value
                      command.CommandText = _stringFormatter.Format("UPDATE Statistic SET {2}={2}+1 WHERE createtime='{0}' AND hour={1} AND uniqueID=:uniqueID AND filterGUID=:filterGUID and usergroupID={3};",
                        Convert.ToString(CommonFunc.ToFileTimeUtc(DateTime.Today)),
                        DateTime.Now.Hour,
                        GetField(statsType), cont.userGroupID);
                      // The command is reused for every result, so the previous parameters must go
                      // before the current user and filter are bound.
                      command.Parameters.Clear();
                      AddParameter(command, ":uniqueID", cont.pUniqueUserId);
                      AddParameter(command, ":filterGUID", filterID);
                      // Example: the first NOTSPAM result of the hour for a user and filter finds
                      // no row and inserts processed=1; the next one updates it to 2.
                      if (command.ExecuteNonQuery() == 0)
                      {
                        // Mark before using
                        methodIndex = 3;

                        command.CommandText = _stringFormatter.Format("INSERT INTO Statistic (createtime, hour, uniqueID, filterGUID, processed, blocked, ignored, userBlocked, userUnBlocked, userGroupID) VALUES ('{0}',{1},:uniqueID,:filterGUID,{2},{3},{4},{5},{6},{7});",
                          CommonFunc.ToFileTimeUtc(DateTime.Today),
                          DateTime.Now.Hour,
                          statsType == STATISTICS_TYPE.InformUserOfPossibleSPAM ? 1 : 0,
                          statsType == STATISTICS_TYPE.MoveToSpamFolder ? 1 : 0,
                          statsType == STATISTICS_TYPE.MoveGalrotroSMSToinform ? 1 : 0,
                          statsType == STATISTICS_TYPE.RemovedFromSpamFolderByUser ? 1 : 0,
                          statsType == STATISTICS_TYPE.MoveToInboxByUser ? 1 : 0, cont.userGroupID);
                        command.ExecuteNonQuery();
                      }
                    }

                    // Mark before using
                    methodIndex = 4;
                  }
                }
                catch (Exception exTmp)
                {
                  // Hands the error to the outer handler, which logs stage and iteration; the
                  // commit below is not reached.
                  throw exTmp;
                }
              }
              // Mark before using
              methodIndex = 6;
              // One commit for the whole batch.
              tran.Commit();
            }
          }
          catch (Exception ex)
          {
            // Collects the diagnostic values published with the exception.
            NameValueCollection loginfo = new NameValueCollection(3);
            loginfo.Add("methodIndex", Convert.ToString(methodIndex));
            loginfo.Add("iteration", Convert.ToString(iteration));
            loginfo.Add("sql", sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch (Exception ex)
            {
              ExceptionManager.Publish(ex);
            }
          }
        }
      }
    }
    /// <summary>
    /// Clear all global statistics
    /// </summary>
    public void ClearGlobalStatistics(int userGroupID)
    {
      // Deletes every statistics row of the group, archived rows included, in a single statement.
      if (!sIsValidated)
        ValidateDatabase();

      lock (_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection conn = CreateConnection())
        {
          string sql = "";
          try
          {
            conn.Open();

            using (IDbTransaction tran = conn.BeginTransaction())
            {

              using (IDbCommand command = conn.CreateCommand())
              {

                try
                {
                  //do the deal, as fast as you can
                  sql = _stringFormatter.Format("DELETE FROM Statistic WHERE userGroupID={0};", userGroupID);
                  command.CommandText = sql;

                  command.ExecuteNonQuery();
                }
                catch (Exception exTmp)
                {
                  throw exTmp;
                }
              }

              tran.Commit();
            }
          }
          catch (Exception ex)
          {
            NameValueCollection loginfo = new NameValueCollection(3);
            loginfo.Add("sql", sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch (Exception ex)
            {
              ExceptionManager.Publish(ex);
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Connections are opened and closed within each call, so there is nothing to close here.
    /// </summary>
    public void Close()
    {
      // do nothing
    }

    /// <summary>
    /// Only makes sure the schema exists; no connection stays open.
    /// </summary>
    public void Open()
    {
      if(!sIsValidated)
        ValidateDatabase();
    }

    #endregion

    /// <summary>
    /// Builds three top lists for one user group over a date range: users by processed count within
    /// the busiest filter, users by blocked count and users by ignored count. All temporary tables
    /// are created, read and dropped on one connection inside one transaction, since SQLite
    /// temporary tables exist only for the connection that made them. count limits each list; -1
    /// returns every user.
    /// </summary>
    public TopListsEx GetPeriodTopStatistics(DateTime pStartDate, DateTime pEndDate, int count, int userGroupID)
    {
      if(!sIsValidated)
        ValidateDatabase();

      // The statement texts are built first, outside the lock, and run later in a fixed order.
      string sqlGetStatProcessed = "";
      string sqlSelectProcessed = "";
      string dropProcessedTemps = "";

      string sqlGetStatBlocked = "";
      string sqlSelectBlocked = "";
      string dropBlockedTemps = "";

      string sqlGetStatIgnored = "";
      string sqlSelectIgnored = "";
      string dropIgnoredTemps = "";

      // NOTE: This only supports global top lists.
      try
      {
        // Create sql command for retrieving top lists
        long fileTimeStart = CommonFunc.ToFileTimeUtc(pStartDate);
        long fileTimeEnd = CommonFunc.ToFileTimeUtc(pEndDate);

        // tempstats3 sums processed per filter, tempstats keeps only the filter with the highest
        // sum, and tempstats2 sums processed per user restricted to that filter. Example: filters
        // A with 500 and B with 300 processed in the range give a list of users ranked by their
        // processed count on A only.
        sqlGetStatProcessed = "CREATE TEMP TABLE tempstats (filterGUID VARCHAR(200), processed INTEGER);" +
                              "CREATE TEMP TABLE tempstats2 (uniqueID VARCHAR(200), processed INTEGER, filterGUID VARCHAR(200));" + 
                              "CREATE TEMP TABLE tempstats3 (filterGUID VARCHAR(200), processed INTEGER);" + 
                              "INSERT INTO tempstats3 SELECT filterGUID, SUM(processed) processed FROM Statistic WHERE createtime >= '" + fileTimeStart + "' AND createtime <= '" +
                              fileTimeEnd + "' AND usergroupID=" + userGroupID + " GROUP BY filterGUID;" +
                              "INSERT INTO tempstats SELECT filterGuid, processed FROM tempstats3 ORDER BY processed DESC LIMIT 1;" + 
                              "INSERT INTO tempstats2 SELECT uniqueID, SUM(processed) AS processed, filterGUID FROM Statistic WHERE createtime >= '" +
                              fileTimeStart + "' AND createtime <= '" + fileTimeEnd + "' AND usergroupID=" + userGroupID + " AND filterGUID IN (SELECT filterGUID FROM tempstats) GROUP BY uniqueID;";

        // -1 is the only value that disables the limit; any other value, including 0, goes into
        // LIMIT.
        if(count!=-1)
          sqlSelectProcessed = "SELECT uniqueID, processed FROM tempstats2 ORDER BY processed DESC LIMIT " + count + ";";
        else
          sqlSelectProcessed = "SELECT uniqueID, processed FROM tempstats2 ORDER BY processed DESC;";
            
        // All three tables must be dropped before the blocked step creates tempstats again under
        // the same name.
        dropProcessedTemps = "DROP TABLE tempstats2;DROP TABLE tempstats3;DROP TABLE tempstats;";

        //blocked
        sqlGetStatBlocked = "CREATE TEMP TABLE tempstats (uniqueId VARCHAR(200), blocked INTEGER);" +
                            "INSERT INTO tempstats SELECT uniqueId, SUM(blocked) FROM Statistic WHERE createtime >= '" +
                            CommonFunc.ToFileTimeUtc(pStartDate) + "' AND createtime <= '" + CommonFunc.ToFileTimeUtc(pEndDate) + 
                            "' AND usergroupID=" + userGroupID + " GROUP BY uniqueId;";
        // The blocked and ignored lists sum across all filters, unlike the processed list.
        if (count != -1)
          sqlSelectBlocked = "SELECT uniqueId, blocked FROM tempstats ORDER BY blocked DESC LIMIT " + count + ";";
        else
          sqlSelectBlocked = "SELECT uniqueId, blocked FROM tempstats ORDER BY blocked DESC;";

        // Likewise freed before the ignored step reuses the tempstats name.
        dropBlockedTemps = "DROP TABLE tempstats;";

        //ignored
        sqlGetStatIgnored = "CREATE TEMP TABLE tempstats (uniqueId VARCHAR(200), ignored INTEGER);" + 
                            "INSERT INTO tempstats SELECT uniqueId, SUM(ignored) FROM Statistic WHERE createtime >= '" +
                            CommonFunc.ToFileTimeUtc(pStartDate) + "' AND createtime <= '" + CommonFunc.ToFileTimeUtc(pEndDate) + 
                            "' AND usergroupID=" + userGroupID + " GROUP BY uniqueId;";
        if (count != -1)
          sqlSelectIgnored = "SELECT uniqueId, ignored FROM tempstats ORDER BY ignored DESC LIMIT " + count + ";";
        else
          sqlSelectIgnored = "SELECT uniqueId, ignored FROM tempstats ORDER BY ignored DESC;";

        dropIgnoredTemps = "DROP TABLE tempstats;";

      }
      catch (Exception ex1)
      {
        // Only text-building errors land here; the execution below still runs with whatever was
        // built.
        ExceptionManager.Publish(ex1, EXCEPTION_LOG_LEVEL.System);
      }

      lock(_syncObject)
      {
        TopListsEx resultSet=new TopListsEx();


        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using (IDbTransaction tran = conn.BeginTransaction())
            {
              using (IDbCommand command = conn.CreateCommand())
              {
                // Processed
                command.CommandText = sqlGetStatProcessed;
                // Creates and fills the processed temp tables before they are selected from.
                command.ExecuteNonQuery();

                command.CommandText = sqlSelectProcessed;

                //Retrieve data
                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                {
                  while (reader.Read())
                  {
                    // Each row carries the user id, an empty second column, the count and the list
                    // name, so one table holds all three lists, told apart by that name.
                    resultSet.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Processed");
                  }
                  reader.Close();
                }

                // Drop the processed tempstat tables and prepare the blocked ones
                command.CommandText = dropProcessedTemps + sqlGetStatBlocked;
                command.ExecuteNonQuery();

                // Blocked
                command.CommandText = sqlSelectBlocked;

                //Retrieve data
                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                {
                  while (reader.Read())
                  {
                    resultSet.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Blocked");
                  }
                  reader.Close();
                }

                // Drop the blocked tempstat tables and prepare the ignored ones
                command.CommandText = dropBlockedTemps + sqlGetStatIgnored;
                command.ExecuteNonQuery();

                // Ignored
                command.CommandText = sqlSelectIgnored;

                //Retrieve data
                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                {
                  while (reader.Read())
                  {
                    resultSet.TopStatistics.AddTopStatisticsRow(reader.GetString(0), "", reader.GetInt64(1), "Ignored");
                  }
                  reader.Close();
                }

                // Execute drop of tempstat tables
                command.CommandText = dropIgnoredTemps;
                // Leaves no temporary table behind on the connection.
                command.ExecuteNonQuery();
              }
              // Commits only temporary-table work; the Statistic table is only read.
              tran.Commit();
            }
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
            }
          }
        }
        // Marks the rows unchanged before they are returned.
        resultSet.AcceptChanges();
        return resultSet;
      }
    }

    /// <summary>
    /// Return period statistic for specific user.
    /// </summary>
    /// <param name="pUniqueUserId">pUniqueUserID</param>
    /// <param name="pStartDate">pStartDate</param>
    /// <param name="pEndDate">pEndDate</param>
    /// <param name="userGroupID">user group id</param>
    /// <returns>periodical statistics</returns>
    public PeriodicalStatisticsEx GetPeriodUserStatistics(string pUniqueUserId, DateTime pStartDate, DateTime pEndDate, int userGroupID)
    {
      // Rows are filtered by user and date only, not by userGroupID, which only selects the group
      // configuration row added at the end. For the range today-to-tomorrow the query returns
      // hourly rows of today; otherwise daily rows, with MinValue and MaxValue leaving that side
      // open.
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        string sqlGetPeriodUserStatistics="";
        try
        {
          // Exactly today's midnight to tomorrow's midnight selects the hourly form.
          if(pStartDate==DateTime.Today && pEndDate==DateTime.Today.AddDays(1))
					{
						// This form returns ten columns because of hour, which the reader uses to
						// detect it.
						sqlGetPeriodUserStatistics="SELECT createtime, hour, uniqueId, filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, userGroupID FROM Statistic";
						// Quotes in the id are doubled so it fits inside the SQL literal.
						sqlGetPeriodUserStatistics+=" WHERE uniqueId = '" + FormatDBString(pUniqueUserId) + "' AND"+
																	" createtime = '" + CommonFunc.ToFileTimeUtc(DateTime.Today) + "'";
						sqlGetPeriodUserStatistics+=" GROUP By createtime, hour, filterGUID, userGroupID";
					}
					else
					{
						// The daily form has nine columns and groups by day, filter and group.
						sqlGetPeriodUserStatistics="SELECT createtime, uniqueId, filterGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, userGroupID FROM Statistic";
						sqlGetPeriodUserStatistics+=" WHERE uniqueId ='" + FormatDBString(pUniqueUserId) + "'";
          
						if(pStartDate>DateTime.MinValue)
						{
							sqlGetPeriodUserStatistics+=" AND createtime >= '" +CommonFunc.ToFileTimeUtc(pStartDate) + "'";
						}
						if(pEndDate<DateTime.MaxValue)
						{
							sqlGetPeriodUserStatistics+=" AND createtime <= '"+CommonFunc.ToFileTimeUtc(pEndDate) + "'";
						}
						sqlGetPeriodUserStatistics+=" GROUP By createtime, filterGUID, userGroupID";
					}
        }
        catch(Exception ex)
        {
          ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.System);
        }

        PeriodicalStatisticsEx resultSet=new PeriodicalStatisticsEx();
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbCommand command=conn.CreateCommand())
            {
              command.CommandText=sqlGetPeriodUserStatistics;
              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                //retrieve data
                while(reader.Read())
                {
                  // The first row read supplies the user id and group of the single parent row;
                  // with no rows the result has neither parent nor data rows.
                  if(resultSet.PeriodStatistics.Rows.Count==0)
                  {
                    resultSet.PeriodStatistics.AddPeriodStatisticsRow(Convert.ToString(reader["uniqueId"]), "", "", "", Convert.ToInt32(reader["userGroupID"]));
                  }

                  // Example: an hourly row with createtime today and hour 9 becomes today 09:00;
                  // daily rows add 0 hours.
                  resultSet.StatisticsData.AddStatisticsDataRow(
                    CommonFunc.FromFileTimeUtc(Convert.ToInt64(reader["createtime"])).AddHours(reader.FieldCount == 10 ? Convert.ToInt32(reader["hour"]) : 0), 
                    Convert.ToString(reader["filterGUID"]), 
                    Convert.ToInt64(reader[FIELD_PROCESSED]),
                    Convert.ToInt64(reader[FIELD_BLOCKED]),
                    Convert.ToInt64(reader[FIELD_IGNORED]),
                    Convert.ToInt64(reader[FIELD_USERBLOCKED]),
                    Convert.ToInt64(reader[FIELD_USERUNBLOCKED]),
                    Convert.ToInt32(reader["usergroupID"]),
                    resultSet.PeriodStatistics.Rows[0] as PeriodicalStatistics.PeriodStatisticsRow);
                }
              }
            }
            // Reads the configuration of the requested group even if the rows belong to another
            // group.
            IUserGroupConfiguration cfg = UserGroupConfiguration.GetUserGroupConfiguration(userGroupID);
            resultSet.StatisticsConfiguration.AddStatisticsConfigurationRow(cfg.MoneySaveRatio, cfg.MoneySavedCurrencySymbol);
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
            
        resultSet.AcceptChanges();
      
        return resultSet;
      }
    }

    #region Settings

    /// <summary>
    /// Returns one StringDictionary per requested filter, in the order of lFilterGUIDs, holding the
    /// user's key/value settings for that filter. The array is cached per user id only, so a later
    /// call for the same user gets the cached array whatever filters it asks for, until
    /// ClearUserSettings removes the entry. All filters are read with one UNION query.
    /// </summary>
    public StringDictionary[] GetUserSettings(string pUniqueUserId,  ref StringCollection lFilterGUIDs)
    {
      if (!sIsValidated)
        ValidateDatabase();

      StringDictionary[] lsds = null;
      // The cache has its own lock; in this method it is held only to read here and to store at
      // the end, never across the database query, so two threads can load the same user and the
      // last store wins.
      lock (_userSettingsCache.SyncRoot)
      {
        // Retrieve string dictionaries that are already cached
        lsds = _userSettingsCache[pUniqueUserId] as StringDictionary[];
        // A cached array is returned as is; callers share it, so changing its dictionaries changes
        // the cache.
        if (lsds != null)
        {
          return lsds;
        }
      }

      // The dictionaries are created up front, so a filter without stored settings yields an empty
      // dictionary rather than null.
      lsds = new StringDictionary[lFilterGUIDs.Count];
      // Initialize a string builder
      StringBuilder sql = new StringBuilder(128);

      // Run through all the filters that have been requested
      for (int i = 0, i_ = lFilterGUIDs.Count; i != i_; i++)
      {
        string pFilterGuid = lFilterGUIDs[i];
        // initialize string dictionary
        lsds[i] = new StringDictionary();
        if (sql.Length != 0)
        {
          sql.Append(" UNION ");
        }
        
        // Each filter gets its own SELECT tagged with its index as FldOrder, which routes each row
        // to the right dictionary. Example: filters A and B build SELECT ..., 0 AS FldOrder ...
        // 'A' UNION SELECT ..., 1 AS FldOrder ... 'B'. The filter id is compared
        // case-insensitively through LOWER.
        sql.AppendFormat("SELECT key, value, {0} AS FldOrder FROM UserSetting WHERE uniqueId = '{1}' AND LOWER(filterGuid)=LOWER('{2}')", i, FormatDBString(pUniqueUserId), FormatDBString(pFilterGuid));

      }

      // Order by the FldOrder parameter to get everything in the right order
      sql.Append(" ORDER BY FldOrder;");
      // With an empty filter list the statement is only the ORDER BY clause, the query fails, the
      // error is published and an empty array is cached and returned.
      lock (_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection conn = CreateConnection())
        {
          try
          {
            conn.Open();

            using (IDbCommand command = conn.CreateCommand())
            {
              command.CommandText = sql.ToString();
              using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
              {
                //retrieve data
                while (reader.Read())
                {
                  try
                  {
                    // FldOrder, the third column, is the index into lsds.
                    lsds[reader.GetInt32(2)].Add(reader.GetString(0), reader.GetString(1));
                  }
                  catch (Exception inner) // possible duplicate key - not really sure why this happens, but for now to prevent the program from generating an exception a try/catch clause is included
                  {
                    ExceptionManager.Publish(new Exception(sql.ToString(), inner));
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
      lock (_userSettingsCache.SyncRoot)
      {
        // Stored even when the query failed, so an incomplete result stays cached until
        // ClearUserSettings runs for this user.
        _userSettingsCache[pUniqueUserId] = lsds;
      }
      return lsds;       
    }

    /// <summary>
    /// Reads one filter's settings straight from the database without using or filling the per-user
    /// cache. Duplicate keys are dropped, keeping the first value read.
    /// </summary>
    public StringDictionary GetUserSettings(string pUniqueUserId, string pFilterGuid)
    {
			if (!sIsValidated)
				ValidateDatabase();

			StringDictionary sd = new StringDictionary();

			// Lower-cased here and compared with LOWER in SQL as well, so the filter id matches in
			// any case.
			pFilterGuid=pFilterGuid.ToLower();
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbCommand command=conn.CreateCommand())
            {
              command.CommandText="SELECT key, value FROM UserSetting WHERE uniqueID = '" +FormatDBString(pUniqueUserId) + "' AND LOWER(filterGuid)=LOWER('" + FormatDBString(pFilterGuid) + "')";

              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                //retrieve data
                while(reader.Read())
                {
                  try
                  {
                    sd.Add(reader.GetString(0), reader.GetString(1));
                  }
                  catch
                  {
                    // do nothing
                  }
                }
              }
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
      return sd;
    }

    /// <summary>
    /// Replaces one filter's settings for a user: old rows are deleted first, then every non-empty
    /// key is inserted in a transaction. The filter id is stored in lower case, which
    /// ClearUserSettings relies on because it compares filterGUID exactly.
    /// </summary>
    public void SetUserSettings(string pUniqueUserId, string pFilterGuid, StringDictionary pSettings)
    {
      if(!sIsValidated)
        ValidateDatabase();

			pFilterGuid=pFilterGuid.ToLower();
			lock(_syncObject)
      {
        // Runs on its own connection and transaction and also drops the user's cached settings; if
        // the inserts below fail, the old settings are already gone.
        ClearUserSettings(pUniqueUserId, pFilterGuid);

        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbTransaction tran=conn.BeginTransaction())
            {
              foreach(string key in pSettings.Keys)
              {
                // Rows with an empty key are skipped.
                if(key!="")
                {
                  using(IDbCommand  command=conn.CreateCommand())
                  {
                    //update config
                    command.CommandText=String.Format("INSERT INTO UserSetting (uniqueID, filterGUID, key, value) VALUES ('{0}','{1}','{2}','{3}')", 
                      FormatDBString(pUniqueUserId),
                      FormatDBString(pFilterGuid),
                      FormatDBString(key),
                      FormatDBString(pSettings[key]));
                    command.ExecuteNonQuery();
                  }
                }
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// A null filter id makes the overload below delete every setting of the user.
    /// </summary>
    public void ClearUserSettings(string pUniqueUserId)
    {
      ClearUserSettings(pUniqueUserId, null);
    }

    /// <summary>
    /// Remove user settings for specific user
    /// </summary>
    /// <param name="pUniqueUserId">unique user id for specific user</param>
		/// <param name="filterGUID">filter guid to delete settings for</param>
    public void ClearUserSettings(string pUniqueUserId, string filterGUID)
		{
			// Removes the cached settings array first so a later GetUserSettings reloads from the
			// database, then deletes the user's rows, either for one filter or for all of them.
			if(!sIsValidated)
				ValidateDatabase();

			lock(_userSettingsCache.SyncRoot)
			{
				_userSettingsCache.Remove(pUniqueUserId);
			}

			//optimatization
			if(filterGUID != null)
				filterGUID=filterGUID.ToLower();

			lock(_syncObject)
			{
				//use connection pooling to increase performance
				using(IDbConnection conn=CreateConnection())
				{
					try
					{
						conn.Open();

						using(IDbTransaction tran=conn.BeginTransaction())
						{
							using(IDbCommand command=conn.CreateCommand())
							{

								if(filterGUID != null)
								{
									// Matches filterGUID exactly against the lower-cased id, so
									// only rows stored in lower case, as SetUserSettings writes
									// them, are removed.
									command.CommandText=String.Format("DELETE FROM UserSetting WHERE uniqueID='{0}' AND filterGUID='{1}';", FormatDBString(pUniqueUserId), FormatDBString(filterGUID));
								}
								else
								{
									command.CommandText=String.Format("DELETE FROM UserSetting WHERE uniqueID='{0}';", FormatDBString(pUniqueUserId));
								}

								command.ExecuteNonQuery();
							}

							tran.Commit();
						}
					}
					catch(Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
					finally
					{
						try
						{
							conn.Close();
						}
						catch
						{
							// do nothing
						}
					}
				}
			}

		}

    #endregion


    #region External modules interfaces

    /// <summary>
    /// Looks the user up in the in-memory user cache, not in the database. The cache comes from
    /// ReloadUserCache, which joins users with their email addresses, so a user without any address
    /// is not found and the default MAILBOX_TYPE is returned.
    /// </summary>
    public MAILBOX_TYPE GetMailboxTypeById(string pUniqueUserID)
    {
      if(!sIsValidated)
        ValidateDatabase();

			MAILBOX_TYPE type = default(MAILBOX_TYPE);

      lock(_syncObject)
      {
        if(mAllUsersCache==null)
        {
          ReloadUserCache();
        }

        // A DataTable filter expression, not SQL; doubling a quote is also how such expressions
        // escape one.
        string sql = "uniqueID='" + FormatDBString(pUniqueUserID) + "'";
        try
        {
          // If the cache could not be loaded it is still null, the lookup throws here, the error
          // is published and the default is returned.
          DataRow[] rows=mAllUsersCache.Tables[0].Select(sql);
          if (rows.Length>0)
          {
            // The first matching row wins; rows of one user differ only by email address.
            type=(MAILBOX_TYPE)Convert.ToInt32(rows[0]["mailboxType"]);
          }
        }
        catch(Exception ex)
        {
          NameValueCollection loginfo=new NameValueCollection();
          loginfo.Add("SQL",sql);
          ExceptionManager.Publish(ex, loginfo);
        }
      }

      return type;
    }

		/// <summary>
		/// Builds the flags from the cached user row, where each column equal to 1 adds its flag. A
		/// user not in the cache, or a failed lookup, gets the configured defaults, which can only
		/// add MailboxEnabled and AntivirusEnabled.
		/// </summary>
		public USER_STATE GetUserStateById(string pUniqueUserId)
		{
			// by default, Enterprise.Configuration.DefaultMailboxFilteringEnabled is chosen as true/false and USER_STATE.MailboxEnabled added
			// which true/false user wishes;

      if(!sIsValidated)
        ValidateDatabase();

			// No flags set.
			USER_STATE userState=0;

			lock(_syncObject)
			{
				if(mAllUsersCache==null)
				{
					ReloadUserCache();
				}

				string sql="uniqueID='" + FormatDBString(pUniqueUserId) + "'";

				try
				{
					DataRow[] rows=mAllUsersCache.Tables[0].Select(sql);
					if(rows.Length>0)
					{

						// The flags are compared as numbers, whatever integer type the column is
						// loaded as.
						if(1==Convert.ToInt32(rows[0]["filterEnabled"]))
						{
							userState|=USER_STATE.MailboxEnabled;
						}
						if(1==Convert.ToInt32(rows[0]["toolbarEnabled"]))
						{
							userState|=USER_STATE.ToolbarEnabled;
						}
            if (1 == Convert.ToInt32(rows[0]["antivirusEnabled"]))
            {
              userState |= USER_STATE.AntivirusEnabled;
            }
            // A found user returns only its stored flags; the configured defaults are not mixed
            // in.
            return userState;
					}
				}
				catch(Exception ex)
				{
					NameValueCollection loginfo=new NameValueCollection();
					loginfo.Add("SQL",sql);
					ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.User, loginfo);
				}
			}

      // Reached when no row matched or the lookup threw.
      if(Configuration.DefaultMailboxFilteringEnabled)
      {
        userState|=USER_STATE.MailboxEnabled;
      }

      if(Configuration.DefaultAntivirusFilteringEnabled)
      {
        userState|=USER_STATE.AntivirusEnabled;
      }

      return userState;
    }

    /// <summary>
    /// Same flag building as GetUserStateById, but the cached row is found by email address.
    /// </summary>
    public USER_STATE GetUserStateByEmail(string pEmail)
    {
			// by default, Enterprise.Configuration.DefaultMailboxFilteringEnabled is chosen as true/false and USER_STATE.MailboxEnabled added
			// which true/false user wishes;

      if(!sIsValidated)
        ValidateDatabase();

			USER_STATE userState=0;

			lock(_syncObject)
			{
				if(mAllUsersCache==null)
				{
					ReloadUserCache();
				}

				// Addresses are stored in lower case by SetUserEmails and SetUserInformation, so
				// the search term is lower-cased too.
				string sql="email='" + FormatDBString(pEmail.ToLower()) + "'";

				try
				{
					DataRow[] rows=mAllUsersCache.Tables[0].Select(sql);
					if(rows.Length>0)
					{
						// These are the same column names GetUserStateById reads. If the lookup
						// throws, the defaults apply.
						if(1==Convert.ToInt32(rows[0]["filterEnabled"]))
						{
							userState|=USER_STATE.MailboxEnabled;
						}
						if(1==Convert.ToInt32(rows[0]["toolbarEnabled"]))
						{
							userState|=USER_STATE.ToolbarEnabled;
						}
            if (1 == Convert.ToInt32(rows[0]["antivirusEnabled"]))
            {
              userState |= USER_STATE.AntivirusEnabled;
            }
            return userState;
					}
				}
				catch(Exception ex)
				{
					NameValueCollection loginfo=new NameValueCollection();
					loginfo.Add("SQL",sql);
					ExceptionManager.Publish(ex, loginfo);
				}
			}
			
      if(Configuration.DefaultMailboxFilteringEnabled)
      {
        userState|=USER_STATE.MailboxEnabled;
      }
      if(Configuration.DefaultAntivirusFilteringEnabled)
      {
        userState|=USER_STATE.AntivirusEnabled;
      }


			return userState;
    }

  	/// <summary>
  	/// Returns the unique id of the cached user owning the address, or an empty string when none
  	/// matches or the lookup fails.
  	/// </summary>
  	public string GetUserUniqueIdByEmail(string pEmail)
  	{
      if(!sIsValidated)
        ValidateDatabase();

  		string uniqueID;
      lock(_syncObject)
      {
        if(mAllUsersCache==null)
        {
          ReloadUserCache();
        }

        string sql="email='" + FormatDBString(pEmail.ToLower()) + "'";
        try
        {
          DataRow[] rows=mAllUsersCache.Tables[0].Select(sql);
          if(rows.Length>0)
          {
            uniqueID=rows[0]["uniqueId"].ToString();
            return uniqueID;
          }
        }
        catch(Exception ex)
        {
          NameValueCollection loginfo=new NameValueCollection();
          loginfo.Add("SQL",sql);
          ExceptionManager.Publish(ex, loginfo);
        }

        // An empty string, not null, signals that no user was found.
        return "";
      }
  	}

    /// <summary>
    /// Deletes the user and reloads the user cache straight away.
    /// </summary>
    public void DeleteUser(string pUniqueUserId)
    {
      DeleteUser(pUniqueUserId, true);
    }

    /// <summary>
    /// Removes the user row, its email addresses and its settings in one transaction; statistics
    /// rows stay. Pass false for reloadUserCache when deleting many users and reload once at the
    /// end.
    /// </summary>
    public void DeleteUser(string pUniqueUserId, bool reloadUserCache)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection  conn=CreateConnection())
        {
          string sql="";
          try
          {
            conn.Open();

            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand  command=conn.CreateCommand())
              {
                //do the deal, as fast as you can
                command.CommandText="DELETE FROM User WHERE uniqueID=:uniqueID;DELETE FROM EmailAddress WHERE uniqueID=:uniqueID;DELETE FROM UserSetting WHERE uniqueID=:uniqueID;";
                // The single :uniqueID parameter serves all three DELETE statements of the batch.
                AddParameter(command, ":uniqueID", pUniqueUserId);
                command.ExecuteNonQuery();
              }

              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            
            NameValueCollection loginfo=new NameValueCollection();
            loginfo.Add("SQL",sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally
          {
            if(conn!=null)
            {
              conn.Close();
            }
          }
        }//end using
      }//end lock
      // The reload happens after the database lock is released; ReloadUserCache takes the lock
      // itself.
      if(reloadUserCache) {
        ReloadUserCache();
      }
    }//end function

    /// <summary>
    /// Returns the cached group of the user, or -1 when the user is not cached or the lookup fails.
    /// </summary>
    public int GetUserGroupIDById(string pUniqueUserId)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        if(mAllUsersCache==null)
        {
          ReloadUserCache();
        }

        string sql="uniqueID='" + FormatDBString(ref pUniqueUserId) + "'";
        try
        {
          DataRow[] rows=mAllUsersCache.Tables[0].Select(sql);
          if(rows.Length>0)
          {
            return Convert.ToInt32(rows[0]["usergroupID"]);
          }
        }
        catch(Exception ex)
        {
          NameValueCollection loginfo=new NameValueCollection();
          loginfo.Add("SQL",sql);
          ExceptionManager.Publish(ex, loginfo);
        }

        return -1;
      }
    }

    /// <summary>
    /// Writes the three USER_STATE flags as 0/1 columns, updating the user's row or inserting one
    /// if none exists, then reloads the user cache while still holding the lock. A newly inserted
    /// row has only the id and flags, and it shows up in the cache only once it also has an email
    /// address.
    /// </summary>
    public void SetUserState(string pUniqueUserId, USER_STATE pState)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          string sql="";
          try
          {
						conn.Open();

						using(IDbTransaction tran=conn.BeginTransaction())
						{
							using(IDbCommand command=conn.CreateCommand())
							{
								//update the value into the database
								sql=String.Format("UPDATE User SET filterEnabled={0}, toolbarEnabled={1}, antivirusEnabled={2} WHERE uniqueID='{3}';", 
									((pState & USER_STATE.MailboxEnabled) == USER_STATE.MailboxEnabled ? "1" : "0"),
                  ((pState & USER_STATE.ToolbarEnabled) == USER_STATE.ToolbarEnabled ? "1" : "0"),
                  ((pState & USER_STATE.AntivirusEnabled) == USER_STATE.AntivirusEnabled ? "1" : "0"),
                  FormatDBString(pUniqueUserId));
								command.CommandText=sql;

								// Zero updated rows means the user has no row yet.
								if(command.ExecuteNonQuery()==0)
								{
                  sql = String.Format("INSERT INTO User (uniqueID, filterEnabled, toolbarEnabled, antivirusEnabled) VALUES ('{0}', {1}, {2}, {3});",
                    FormatDBString(pUniqueUserId),
                    ((pState & USER_STATE.MailboxEnabled) == USER_STATE.MailboxEnabled ? "1" : "0"),
                    ((pState & USER_STATE.ToolbarEnabled) == USER_STATE.ToolbarEnabled ? "1" : "0"),
                    ((pState & USER_STATE.AntivirusEnabled) == USER_STATE.AntivirusEnabled ? "1" : "0"));

									command.CommandText=sql;
									command.ExecuteNonQuery();
								}
							}
							tran.Commit();
						}
          }
          catch(Exception ex)
          {
            NameValueCollection loginfo=new NameValueCollection();
            loginfo.Add("SQL",sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }//end using
        ReloadUserCache();
      }//end lock
    }//end function

    /// <summary>
    /// Replaces all of a user's email addresses: one batch deletes the old ones and inserts each
    /// new one in lower case. An empty array removes every address, which also drops the user from
    /// the user cache on the reload below.
    /// </summary>
    public void SetUserEmails(string pUniqueUserId, string[] emailAddresses)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          string sql="";
          try
          {
						conn.Open();

						using(IDbTransaction tran=conn.BeginTransaction())
						{

							using(IDbCommand command=conn.CreateCommand())
							{
								StringBuilder sqlTmp=new StringBuilder(256);

								//first clear old email addresses for this uniqueID
								sqlTmp.AppendFormat("DELETE FROM EmailAddress WHERE uniqueID='{0}';", FormatDBString(pUniqueUserId));                
            
								foreach(string emailAddress in emailAddresses)
								{
									// Lower case is the stored form every email lookup expects.
									sqlTmp.AppendFormat("INSERT INTO EmailAddress (email, uniqueID) VALUES ('{0}','{1}');", FormatDBString(emailAddress.ToLower()), FormatDBString(pUniqueUserId));                
								}

								sql=sqlTmp.ToString();
								command.CommandText=sql;
								command.ExecuteNonQuery();

							}

							tran.Commit();
						}
          }
          catch(Exception ex)
          {
            NameValueCollection loginfo=new NameValueCollection();
            loginfo.Add("SQL",sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }//end using

				ReloadUserCache();
      }//end lock
    }//end function

    /// <summary>
    /// Saves the users and reloads the user cache afterwards.
    /// </summary>
    public void SaveUsers(IUser[] users)
    {
      SaveUsers(users, true);
    }

    /// <summary>
    /// Saves all users in one transaction on one connection. The private SetUserInformation
    /// publishes its own errors instead of throwing, so one failing user does not stop the others
    /// and the transaction is still committed.
    /// </summary>
    public void SaveUsers(IUser[] users, bool reloadUserCache)
    {
      if(!sIsValidated)
        ValidateDatabase();
      
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          try 
          {
						conn.Open();
						using(IDbTransaction tran=conn.BeginTransaction())
						{
							for(int i=0,i_=users.Length; i != i_; i++) 
							{
								// Passes the shared connection so each user's statements run
								// inside the transaction begun above.
								SetUserInformation(
									users[i], 
									conn);
							}						
							tran.Commit();
						}
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally 
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }          
        }//end using
        // Pass false for reloadUserCache to save several batches and reload once.
        if(reloadUserCache) {
          ReloadUserCache();
        }
      }//end lock
    }

    /// <summary>
    /// Saves one user and reloads the user cache.
    /// </summary>
    public void SetUserInformation(IUser user)
    {
      SetUserInformation(user, true);
    }

    /// <summary>
    /// Single-user form of SaveUsers with its own transaction; errors inside the private helper are
    /// published there, so this method's catch mainly sees connection and commit failures.
    /// </summary>
    public void SetUserInformation(IUser user, bool reloadUserCache)
    {
      if(!sIsValidated)
        ValidateDatabase();
      
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          string sql="";
          try 
          {
						conn.Open();
						using(IDbTransaction tran=conn.BeginTransaction()) 
						{
							SetUserInformation(user,conn);
							tran.Commit();
						}
          }
          catch(Exception ex)
          {
            NameValueCollection loginfo=new NameValueCollection(3);
            loginfo.Add("sql",sql);
            ExceptionManager.Publish(ex, loginfo);
          }
          finally 
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }          
        }//end using
        if(reloadUserCache) {
          ReloadUserCache();
        }
      }//end lock
    }

    /// <summary>
    /// Writes one user on the caller's connection: update-or-insert of the user row, then
    /// replacement of all its email addresses. It does not lock, open or commit; callers do. Errors
    /// are published, not thrown.
    /// </summary>
    private void SetUserInformation(IUser user, IDbConnection connection)
    {
      string sql="";
      try 
      {
        using(IDbCommand command=connection.CreateCommand()) 
        {
          //update the value into the database
          sql=_stringFormatter.Format("UPDATE User SET filterEnabled={0}, toolbarEnabled={1}, antivirusEnabled={2}, mailboxType={3}, usergroupID={4} WHERE uniqueID=:uniqueID;", 
            (user.FilterEnabled ? "1" : "0"),
            (user.ToolbarEnabled ? "1" : "0"),
            (user.AntivirusEnabled ? "1" : "0"),
            (int)user.MailboxType,
            user.UserGroupID);
          // Bound as a parameter for the update; the insert below embeds the id as a quoted
          // literal instead.
          command.CommandText=sql;
          AddParameter(command, ":uniqueID", user.UniqueID);

          // Zero rows updated means the user is new.
          if(command.ExecuteNonQuery()==0) 
          {
            sql=String.Format("INSERT INTO User (uniqueID, filterEnabled, toolbarEnabled, antivirusEnabled, mailboxType, usergroupID) VALUES ('{0}', {1}, {2}, {3}, {4}, {5});",
              FormatDBString(user.UniqueID),
              (user.FilterEnabled ? "1" : "0"), 
              (user.ToolbarEnabled ? "1" : "0"),
              (user.AntivirusEnabled ? "1" : "0"),
              (int)user.MailboxType,
              user.UserGroupID);

            command.CommandText=sql;
            command.ExecuteNonQuery();
          }

          // The address list is rewritten as one batch: delete all, then insert each address in
          // lower case.
          StringBuilder sqlTmp=new StringBuilder(256);

          //first clear old email addresses for this uniqueID
          sqlTmp.AppendFormat("DELETE FROM EmailAddress WHERE uniqueID='{0}';", 
            FormatDBString(user.UniqueID));

          foreach(string primary in user.SMTPAdddresses) 
          {

            sqlTmp.AppendFormat("INSERT INTO EmailAddress (email, uniqueID) VALUES ('{0}','{1}');", 
              FormatDBString(primary.ToLower()),
              FormatDBString(user.UniqueID));
          }

          sql=sqlTmp.ToString();
          command.CommandText=sql;

          command.ExecuteNonQuery();
        }
      }
      catch(Exception ex)
      {
        NameValueCollection loginfo=new NameValueCollection(3);
        loginfo.Add("sql",sql);
        ExceptionManager.Publish(ex, loginfo);
      }
    }
    /// <summary>
    /// Lists the distinct unique ids in the user cache, loading it first if needed. Only users with
    /// at least one email address appear, because the cache joins the two tables.
    /// </summary>
    public StringCollection GetAllUniqueIDs()
    {
      StringCollection col=new StringCollection();

      if(!sIsValidated)
        ValidateDatabase();

      string uniqueID;
      lock(_syncObject)
      {
        if(mAllUsersCache==null)
        {
          ReloadUserCache();
        }

        foreach(DataRow row in mAllUsersCache.Tables[0].Rows)
        {
          uniqueID = row["uniqueID"].ToString();
          // The join yields one row per address, so ids are added only once. Example: a user with
          // three addresses contributes one entry.
          if (!col.Contains(uniqueID))
            col.Add(uniqueID);
        }
      }
      return col;
    }

    #endregion

		#region external toolbar interfaces

    /// <summary>
    /// Reads the stored access of a directory group. A null id, a missing row or a failure all give
    /// Deactivated; a stored 0 gives Deactivated and any other value AdministratorGroup.
    /// </summary>
    public GROUP_STATE GetADGroupStateByID(string uniqueGroupID)
    {
      GROUP_STATE groupState = GROUP_STATE.Deactivated;

			if(!sIsValidated)
				ValidateDatabase();

      // A null id skips the database entirely.
      if (uniqueGroupID != null)
      {
        lock (_syncObject)
        {
          //use connection pooling to increase performance
          using (IDbConnection conn = CreateConnection())
          {
            try
            {
              conn.Open();

              using (IDbCommand command = conn.CreateCommand())
              {
                command.CommandText = String.Format("SELECT administrationAccess FROM ActiveDirectoryGroup WHERE uniqueID='{0}';", FormatDBString(uniqueGroupID));

                using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
                {
                  //retrieve data
                  while (reader.Read())
                  {
                    // If several rows matched, the last one read decides.
                    groupState = reader.GetInt32(0) == 0 ? GROUP_STATE.Deactivated : GROUP_STATE.AdministratorGroup;
                  }
                  reader.Close();
                }
              }
            }
            catch (Exception ex)
            {
              ExceptionManager.Publish(ex);
            }
            finally
            {
              try
              {
                conn.Close();
              }
              catch
              {
                // do nothing
              }
            }
          }
        }
      }

      return groupState;
    }

    /// <summary>
    /// Stores a directory group by update-or-insert; every state other than Deactivated is stored
    /// as 1, so only that distinction survives a round trip through GetADGroupStateByID.
    /// </summary>
    public void SetADGroupState(string pUniqueGroupID, string name, GROUP_STATE state, string group, string domain)
    {
      if (!sIsValidated)
        ValidateDatabase();

      lock (_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection conn = CreateConnection())
        {
          try
          {
            conn.Open();
            using (IDbTransaction tran = conn.BeginTransaction())
            {
              using (IDbCommand command = conn.CreateCommand())
              {
                //update the value into the database, insert it if it doesn't exist
                StringBuilder sqlStatement = new StringBuilder(128);

                sqlStatement.AppendFormat("UPDATE ActiveDirectoryGroup SET administrationAccess={0}, name='{1}', groupName='{2}', domainName='{3}' WHERE uniqueID='{4}';",
                  state == GROUP_STATE.Deactivated ? 0 : 1,
                  FormatDBString(name),
                  FormatDBString(group),
                  FormatDBString(domain),
                  FormatDBString(pUniqueGroupID));
                command.CommandText = sqlStatement.ToString();

                // Zero rows updated means the group is new.
                if (command.ExecuteNonQuery() == 0)
                {
                  // Clears the builder so the INSERT is not appended after the UPDATE text.
                  sqlStatement.Length = 0;

                  sqlStatement.Append("INSERT INTO ActiveDirectoryGroup (uniqueID, name, administrationAccess, groupName, domainName) VALUES ");
                  sqlStatement.AppendFormat("('{0}', '{1}', {2}, '{3}', '{4}');",
                    FormatDBString(pUniqueGroupID),
                    FormatDBString(name),
                    state == GROUP_STATE.Deactivated ? 0 : 1,
                    FormatDBString(group),
                    FormatDBString(domain));

                  command.CommandText = sqlStatement.ToString();
                  command.ExecuteNonQuery();
                }
              }

              tran.Commit();
            }
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

		#endregion

		#region TrustedSenderFilter methods

    /// <summary>
    /// Add email address to database doing insert/update if email address does not exist
    /// </summary>
    /// <param name="emailAddress">email address to add</param>
    /// <param name="receivedTimeStamp">time the email address was first received</param>
		public void TrustedSenderFilter_AppendEmailAddress(ref string emailAddress, ref DateTime receivedTimeStamp)
		{
			// Counts how often a sender address has been seen: an existing row's count goes up by
			// one, otherwise a row with count 1 and receivedTimeStamp is inserted, so the
			// timestamp is recorded only on first sight. Example: the third call for an address
			// leaves count 3 and the time passed on the first call.
			if(!sIsValidated)
				ValidateDatabase();

			lock(_syncObject)
			{
				//use connection pooling to increase performance
				using(IDbConnection  conn=CreateConnection())
				{
					try
					{
						conn.Open();
            // Because emailAddress is passed by reference, the caller's variable is replaced by
            // the lower-cased, quote-doubled text.
            emailAddress = FormatDBString(emailAddress.ToLower());
						using(IDbTransaction tran=conn.BeginTransaction())
						{
							using(IDbCommand  command=conn.CreateCommand())
							{
                StringBuilder sqlStatement = new StringBuilder(128);

                sqlStatement.AppendFormat("UPDATE TrustedSenderFilter_EmailAddress SET receivedCount=receivedCount+1 WHERE email='{0}';", emailAddress);
                command.CommandText = sqlStatement.ToString();

								// Zero rows updated means the address has not been seen before.
								if(command.ExecuteNonQuery()==0)
								{
                  sqlStatement.Length = 0;

                  sqlStatement.Append("INSERT INTO TrustedSenderFilter_EmailAddress (email, receivedCount, firstReceivedTimestamp) VALUES ");
                  // Stored as a file time; Trusted_SenderFilter_GetEmailData converts it back.
                  sqlStatement.AppendFormat("('{0}', {1}, '{2}');", emailAddress, 1, CommonFunc.ToFileTimeUtc(receivedTimeStamp));
                  command.CommandText = sqlStatement.ToString();

									command.ExecuteNonQuery();
								}
							}
							tran.Commit();
						}
					}
					catch(Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
					finally
					{
						try
						{
							conn.Close();
						}
						catch
						{
							// do nothing
						}
					}
				}
			}
		}

		/// <summary>
		/// Remove email address from database
		/// </summary>
    /// <param name="emailAddress">email address to remove</param>
    public void TrustedSenderFilter_RemoveEmailAddress(ref string emailAddress)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand command=conn.CreateCommand())
              {
                // Lower-cased because addresses are stored in lower case; unlike the append
                // method, this leaves the caller's variable unchanged.
                command.CommandText=String.Format("DELETE FROM TrustedSenderFilter_EmailAddress WHERE email='{0}';", FormatDBString(emailAddress.ToLower()));

                command.ExecuteNonQuery();
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }

        }
      }
    }

    /// <summary>
    /// Retrieve count and first received timestamp for a sender with provided email address
    /// </summary>
    /// <param name="emailAddress">email address to fetch traffic details for</param>
    /// <param name="count">count of times email address has been seen</param>
    /// <param name="receivedTimestamp">time the email address was first received</param>
    /// <returns>email address found</returns>
    public bool Trusted_SenderFilter_GetEmailData(ref string emailAddress, ref int count, ref DateTime receivedTimestamp)
    {
      // Fills count and receivedTimestamp only when a row exists and returns whether it did;
      // otherwise both keep the caller's values. Read errors are published and report false.
      bool found = false;

      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
				{
					try
					{
						conn.Open();

						using(IDbTransaction tran=conn.BeginTransaction())
						{
							using(IDbCommand  command=conn.CreateCommand())
							{
                command.CommandText = String.Format("SELECT email, receivedCount, firstReceivedTimestamp FROM TrustedSenderFilter_EmailAddress WHERE email='{0}';", FormatDBString(emailAddress.ToLower()));

								using(SqliteDataReader  reader=command.ExecuteReader() as SqliteDataReader)
								{
									//retrieve data
									while(reader.Read())
									{
										count=reader.GetInt32(1);
                    // Stored as a file time (TrustedSenderFilter_AppendEmailAddress), read back as one.
                    receivedTimestamp = CommonFunc.FromFileTimeUtc(Convert.ToInt64(reader[2]));
										found = true;
										// Only the first matching row is used.
										break;
									}
									reader.Close();
								}
							}
							tran.Commit();
						}
					}
					catch(Exception ex)
					{
						ExceptionManager.Publish(ex);
						// Set to false even if count was already assigned from a row before the
						// error.
						found=false;
					}
					finally
					{
						try
						{
							conn.Close();
						}
						catch
						{
							// do nothing
						}
					}
				}
          
      }

      return found;      
    }

    #endregion



    #region License

    /// <summary>
    /// Normalises the key to upper case, adds group dashes when it has none, and inserts it with
    /// its type. Errors, including a key too short for the dashes, are published.
    /// </summary>
    public void AddSerialKey(string serialKey, SERIALKEY_TYPE serialKeyType)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            //insert "-"
            serialKey=serialKey.ToUpper();
            // Keys that already contain a dash are stored as given after upper-casing.
            if(serialKey.IndexOf('-')==-1)
            {
              // Each Insert shifts the later positions by one, hence 5, 11, 17, 23: a 25-character
              // key becomes five groups of five separated by dashes. A key shorter than 20
              // characters makes one of the Insert calls throw.
              serialKey=serialKey.Insert(5, "-").Insert(11, "-").Insert(17, "-").Insert(23, "-");
            }

            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand command=conn.CreateCommand())
              {
                //update the value into the database
                command.CommandText=String.Format("INSERT INTO SerialKey (serialKey, serialKeyType) VALUES ('{0}', {1});", FormatDBString(serialKey), Convert.ToInt32(serialKeyType));

                command.ExecuteNonQuery();
              }

              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns all stored keys in a table named SerialKeys with columns serialKey and
    /// serialKeyType; on error the table holds whatever was read before the failure.
    /// </summary>
    public DataSet GetSerialKeys()
    {
      if(!sIsValidated)
        ValidateDatabase();

      DataSet ds=new DataSet();
      DataTable dt=ds.Tables.Add("SerialKeys");
      dt.BeginInit();
      dt.Columns.Add("serialKey", Type.GetType("System.String"));
      dt.Columns.Add("serialKeyType", Type.GetType("System.Int32"));
      dt.EndInit();
      // Load mode is entered before the lock and ended after it, so rows are added without per-row
      // notifications and checks.
      dt.BeginLoadData();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbCommand  command=conn.CreateCommand())
            {
              command.CommandText="SELECT serialKey, serialKeyType FROM SerialKey;";

              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                //retrieve data
                while(reader.Read())
                {
                  DataRow row=dt.NewRow();

                  row[0]=reader.GetString(0);
                  row[1]=reader.GetInt32(1);

                  dt.Rows.Add(row);
                }
                reader.Close();
              }
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }

      dt.EndLoadData();
      dt.AcceptChanges();

      return ds;
    }

    #endregion

    #region security
    /// <summary>
    /// Returns the provider's RSA key pair stored as the pk setting. If reading the setting fails
    /// it throws; if the setting is missing or empty it generates a new 1024-bit pair including
    /// private parts, stores it and returns it.
    /// </summary>
    public RSAParameters GetRSAParameters()
    {
      RSAParameters rsaParams=new RSAParameters();
      bool failed;
      // With the failed flag a read error throws instead of being taken as a missing key, which
      // would generate and store a new pair over the existing one.
      string strRsaParams=GetSEMSetting("pk", out failed);
      if(failed)
      {
        throw new InvalidOperationException("The RSA parameters could not be read");
      }

      // Also reached when the setting holds an empty string, which is how SetSEMSetting stores a
      // null value.
      if(strRsaParams==null || strRsaParams.Length==0)
      {
        //if no pk exists, create one
        RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(1024);
        rsaParams = rsaProvider.ExportParameters(true);
        SetRSAPameters(rsaParams);
        // The generated key is returned directly, even if storing it failed.
        return rsaParams;
      }

      //get rsa parameters from string
      string[] lstrRsaParams=strRsaParams.Split('~');

      // Fields are read in the fixed order SetRSAPameters writes them: D, DP, DQ, Exponent,
      // InverseQ, Modulus, P, Q. The two methods must change together.
      rsaParams.D=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[0]);
      rsaParams.DP=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[1]);
      rsaParams.DQ=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[2]);
      rsaParams.Exponent=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[3]);
      rsaParams.InverseQ=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[4]);
      rsaParams.Modulus=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[5]);
      rsaParams.P=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[6]);
      rsaParams.Q=CommonFunc.ConvertHexStringToBytes(lstrRsaParams[7]);
      return rsaParams;
    }

    /// <summary>
    /// Serialises all eight parameters as hex fields joined by '~' and stores them as the pk
    /// setting.
    /// </summary>
    public void SetRSAPameters(RSAParameters rsaParams)
    {
      //write rsa parameters to one string
      StringBuilder strResult=new StringBuilder(2048);

      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.D));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DP));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.DQ));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Exponent));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.InverseQ));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Modulus));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.P));
      strResult.Append('~');
      strResult.Append(CommonFunc.ConvertBytesToHexString(rsaParams.Q));

      // SetSEMSetting replaces any earlier pk row.
      SetSEMSetting("pk",strResult.ToString());
    }
    #endregion

    #region SPAMeliminator main properties

    /// <summary>
    /// Returns a single-row table UserAccount holding the stored username, password and domain
    /// settings.
    /// </summary>
    public DataSet GetUserAccountCredentials()
    {
      DataSet ds=new DataSet();
      DataTable dt=ds.Tables.Add("UserAccount");
      dt.BeginInit();
      dt.Columns.Add("username", Type.GetType("System.String"));
      dt.Columns.Add("password", Type.GetType("System.String"));
      dt.Columns.Add("domain", Type.GetType("System.String"));
      dt.EndInit();

      DataRow row=dt.NewRow();

      // Each value comes from a separate settings read on its own connection.
      row[0]=GetSEMSetting("username");
      row[1]=GetSEMSetting("password");
      row[2]=GetSEMSetting("domain");

      dt.BeginLoadData();
      dt.Rows.Add(row);
      dt.EndLoadData();
      dt.AcceptChanges();
      return ds;
    }

    /// <summary>
    /// Three separate writes, each in its own transaction, so a failure can leave the three values
    /// partly updated.
    /// </summary>
    public void SetUserAccountCredentials(string username, string password, string domain)
    {
      SetSEMSetting("username", username);
      SetSEMSetting("password", password);
      SetSEMSetting("domain", domain);
    }

    /// <summary>
    /// Drops the failed flag, so callers cannot tell a missing name from a read error; both give
    /// null.
    /// </summary>
    public string GetSEMSetting(string name)
    {
      bool failed;
      return GetSEMSetting(name, out failed);
    }

    /// <summary>
    /// failed tells a read that failed from a name that is missing.
    /// </summary>
    private string GetSEMSetting(string name, out bool failed)
    {
      // Starts as null and is returned as null for a missing name or any error.
      string result=null;
      // Starts true and becomes false once the query has run, so a missing name gives null with
      // failed false while any exception leaves it true.
      failed=true;

      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbCommand command=conn.CreateCommand())
            {
              try
              {
                command.CommandText=String.Format("SELECT value FROM SEMSettings WHERE name='{0}';", FormatDBString(name));
          
                object cvalue=command.ExecuteScalar();
                failed=false;
                // ExecuteScalar gives null when no row matches.
                if(cvalue!=null)
                {
                  result=Convert.ToString(cvalue);
                }
              }
              catch(Exception)
              {
                // Query errors are swallowed here without being published; only failures outside
                // the query reach the outer handler.
                result = null;                
              }
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
            result=null;
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
          return result;
        }
      }
    }

    /// <summary>
    /// Replaces the value in one batch: delete any row with the name, then insert the new one, so
    /// at most one row per name exists after a successful call. A null value is formatted as an
    /// empty string.
    /// </summary>
    public void SetSEMSetting(string name, string value)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand command=conn.CreateCommand())
              {
                //do the deal, as fast as you can
                command.CommandText=String.Format("DELETE FROM SEMSettings WHERE name='{0}';INSERT INTO SEMSettings (name, value) VALUES ('{0}', '{1}');", FormatDBString(name), FormatDBString(value));
                command.ExecuteNonQuery();
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }      
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    #endregion

    #region email notification

    /// <summary>
    /// Returns every notification entry as table NotificationEntities with email,
    /// notificationSetting and userGroupID columns.
    /// </summary>
    public DataSet GetNotificationEntities()
    {
      if(!sIsValidated)
        ValidateDatabase();

      DataSet ds=new DataSet();
      DataTable dt=ds.Tables.Add("NotificationEntities");
      dt.BeginInit();
      dt.Columns.Add("email", Type.GetType("System.String"));
      dt.Columns.Add("notificationSetting", Type.GetType("System.Int32"));
      dt.Columns.Add("userGroupID", Type.GetType("System.Int32"));
      dt.EndInit();
      dt.BeginLoadData();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();

            using(IDbCommand command=conn.CreateCommand())
            {
              command.CommandText="SELECT email, notificationSetting, userGroupID FROM Notification;";

              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                //retrieve data
                while(reader.Read())
                {
                  DataRow row=dt.NewRow();

                  row[0]=reader.GetString(0);
                  row[1]=reader.GetInt32(1);
                  row[2]=reader.GetInt32(2);

                  dt.Rows.Add(row);
                }
                reader.Close();
              }
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }

      dt.EndLoadData();
      dt.AcceptChanges();

      return ds;
    }

    /// <summary>
    /// Replaces the whole Notification table with the rows of the first table in ds, read by
    /// position: email, setting, group. An empty table clears all entries; a failure skips the
    /// commit, so the delete is not committed either.
    /// </summary>
    public void SetNotificationEntities(DataSet ds)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction  tran=conn.BeginTransaction())
            {
              using(IDbCommand  command=conn.CreateCommand())
              {
                //do the deal, as fast as you can
                StringBuilder sql=new StringBuilder(256);
                sql.Append("DELETE FROM Notification;");

                foreach(DataRow row in ds.Tables[0].Rows)
                {
                  sql.AppendFormat("INSERT INTO Notification (email, notificationSetting, userGroupID) VALUES ('{0}', {1}, {2});", FormatDBString(row[0].ToString()), Convert.ToInt32(row[1]), Convert.ToInt32(row[2]));
                }
                command.CommandText=sql.ToString();
                command.ExecuteNonQuery();
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }      
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    #endregion

    #region Log

    /// <summary>
    /// Writes the entry without a user id.
    /// </summary>
    public void InsertLogEntry(DateTime createtime, int logType, string logtxt)
    {
      InsertLogEntry(createtime, logType, logtxt, null);
    }
    /// <summary>
    /// Inserts one log row with the time as a file time; a null userID is stored as an empty
    /// string.
    /// </summary>
    public void InsertLogEntry(DateTime createtime, int logType, string logtxt, string userID)
    {
      if(!sIsValidated)
        ValidateDatabase();
      
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand command=conn.CreateCommand())
              {
                //do the deal, as fast as you can
                StringBuilder sql=new StringBuilder(256);
                // The text has its quotes doubled inline; the user id goes through FormatDBString.
                sql.AppendFormat("INSERT INTO Log (createtime, type, logtext, userID) VALUES ('{0}', {1}, '{2}', '{3}');",
                  CommonFunc.ToFileTimeUtc(createtime), 
                  logType, 
                  logtxt.Replace("'","''"),
                  userID == null ? "" : FormatDBString(userID));

                command.CommandText=sql.ToString();
                command.ExecuteNonQuery();
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }      
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills a DataSet named Log with all rows of one log type; createtime comes back as the stored
    /// file-time number, not as a date.
    /// </summary>
    public DataSet GetLogEntries(int logType)
    {
      if(!sIsValidated)
        ValidateDatabase();

      DataSet resultset=new DataSet("Log");

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection  conn=CreateConnection())
        {
          try
          {
            using(SqliteDataAdapter adaptor=new SqliteDataAdapter("SELECT l.createtime, l.type, l.logtext, l.userID FROM Log l WHERE l.type=" + logType + ";", conn as SqliteConnection))
            {
              adaptor.Fill(resultset);
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
        }
      }

      return resultset;
    }

    /// <summary>
    /// Deletes all entries of the given log type.
    /// </summary>
    public void ClearLog(int logType)
    {
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              using(IDbCommand command=conn.CreateCommand())
              {
                //do the deal, as fast as you can
                StringBuilder sql=new StringBuilder(64);
                sql.AppendFormat("DELETE FROM Log WHERE type={0};", logType);
                command.CommandText=sql.ToString();
                command.ExecuteNonQuery();
              }
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }      
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    #endregion

    #region configuration

    /// <summary>
    /// Retrieve configuration
    /// </summary>
    /// <param name="key">key to retrieve</param>
    /// <param name="includeSubKeys">include subkeys of the syntax key\\subkey</param>
    /// <returns>dataset containing configuration</returns>
    public DataSet GetConfigurationKey(string key, bool includeSubKeys)
    {
      // Builds a DataSet with one table per configuration key and a single row holding that key's
      // values. A first query reads the sequenceID 0 row of each value to learn names and types
      // and add columns; a second pass fetches each value on the same connection. Returns null
      // when nothing matches or on error.
      DataSet resultset = null;

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            // Open the database connection
            conn.Open();

            // Initialize data table
            DataTable dt = null;

            // Create a dictionary for keeping track of the respective columns of each datatable
            Dictionary<string, StringCollection> tableColumns = new Dictionary<string, StringCollection>();

            // Create a new data command
            using(IDbCommand command = conn.CreateCommand())
            {
              // Prepare the statement, if subkeys should be included, then they are by LIKE comparison
              if(includeSubKeys)
              {
                // LIKE with a trailing % also returns subkeys, and ORDER BY key keeps each key's
                // rows together, which the table switching below depends on. SQLite's LIKE ignores
                // ASCII case, and % or _ inside the key act as wildcards.
                command.CommandText="SELECT key, name, typeID FROM Configuration WHERE key LIKE :key || '%' AND sequenceID=0 ORDER BY key;";
              }
              else
              {
                // Only the first chunk of each value is read, so each name appears once.
                command.CommandText="SELECT key, name, typeID FROM Configuration WHERE key=:key AND sequenceID=0;";
              }
              // The key is bound as a parameter in both forms.
              AddParameter(command, ":key", key);

              using(SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
              {

                // Loop through the results
                string keyPresent = null;
                while(reader.Read())
                {
                  // Initialize the result set
                  if(resultset == null)
                  {
                    resultset = new DataSet();
                  }

                  // Check if we are entering a new key - then a new datatable must
                  // be created
                  string currentTableKey = reader.GetString(0);
                  // A new key starts a new table named after it. Example: with subkeys, rows for
                  // A\B followed by rows for A\B\C create two tables.
                  if(currentTableKey != keyPresent)
                  {
                    if(dt != null)
                    {
                      dt.EndInit();
                      dt.AcceptChanges();
                    }
                    // Relies on the ordering: each key's rows arrive together, so each table name
                    // is added only once.
                    dt = resultset.Tables.Add(currentTableKey);
                    dt.BeginInit();
                    keyPresent = currentTableKey;
                    // Remembers which columns the key got, for the value pass below.
                    tableColumns[currentTableKey] = new StringCollection();
                  }

                  string fldName = reader.GetString(1);
                  DataType type = (DataType)Convert.ToByte(reader.GetInt16(2));

                  // Only Int16, Int32, Int64, String and Boolean become columns; values typed
                  // StringArray, Single, Double or NULL get no column and are not returned.
                  switch(type)
                  {
                    case DataType.Int16:
                      dt.Columns.Add(fldName, typeof(short));
                      tableColumns[currentTableKey].Add(fldName);
                      break;
                    case DataType.Int32:
                      dt.Columns.Add(fldName, typeof(int));
                      tableColumns[currentTableKey].Add(fldName);
                      break;
                    case DataType.Int64:
                      dt.Columns.Add(fldName, typeof(long));
                      tableColumns[currentTableKey].Add(fldName);
                      break;
                    case DataType.String:
                      dt.Columns.Add(fldName, typeof(string));
                      tableColumns[currentTableKey].Add(fldName);
                      break;
                    case DataType.Boolean:
                      dt.Columns.Add(fldName, typeof(bool));
                      tableColumns[currentTableKey].Add(fldName);
                      break;
                  }
                }
                reader.Close();
                // Closes the schema of the last table, which the loop never reaches.
                if(dt != null)
                {
                  dt.EndInit();
                  dt.AcceptChanges();
                }
              }
            }

            // IF no data could be found, resultset will be null since nothing could be retrieved
            if(resultset != null)
            {
              // Iterate through the collected keys and fetch values and insert into datatables
              foreach(string currentTableKey in tableColumns.Keys)
              {
                // Each key yields exactly one row.
                dt = resultset.Tables[currentTableKey];
                StringCollection collectedValues = tableColumns[currentTableKey];

                // add new row which will contain all values.
                DataRow row = dt.NewRow();
                object value = null;

                foreach(string name in collectedValues)
                {
                  value = GetConfigurationValue(currentTableKey, name, conn);
                  // A missing or NULL value becomes DBNull.
                  row[name] = value == null ? DBNull.Value : value;
                }

                // add the values to the data table
                dt.BeginLoadData();
                dt.Rows.Add(row);
                dt.EndLoadData();
                dt.AcceptChanges();
              }
            }
          }
          catch(Exception ex)
          {
            // On any failure a partly built dataset is disposed so callers get null.
            if(resultset != null)
            {
              resultset.Dispose();
              resultset = null;
            }
            ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.System);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
      return resultset;
    }

    /// <summary>
    /// Retrieve single value inside single key
    /// </summary>
    /// <param name="key">key to retrieve value from</param>
    /// <param name="name">name of the value to retrieve</param>
    /// <returns>object containing the retrieved configuration value</returns>
    public object GetConfigurationValue(string key, string name)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      // Opens a connection and delegates; returns null when the value is missing, typed NULL, or
      // reading fails.
      object result =null;
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            // Open the database connection
            conn.Open();
            result=GetConfigurationValue(key, name, conn);
          }
          catch(Exception ex)
          {
            result = null;
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }          
        }
      }
      return result;
    }

    /// <summary>
    /// Reassembles a value from its chunks ordered by sequenceID and converts the text by the
    /// stored type code. Example: chunks abc (0) and def (1) typed String give abcdef. No rows give
    /// null.
    /// </summary>
    private object GetConfigurationValue(string key, string name, IDbConnection connection)
    {
      object result = null;
      using(IDbCommand command=connection.CreateCommand())
      {
        // Construct the SQL statement
        command.CommandText=String.Format("SELECT value, sequenceID, typeID FROM Configuration WHERE key='{0}' AND name='{1}' ORDER BY sequenceID;", FormatDBString(key), FormatDBString(name));
        using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
        {
          DataType type=DataType.String;
          StringBuilder sbuilder=null;
          while(reader.Read())
          {
            if(sbuilder==null)
              sbuilder=new StringBuilder(128);
            // Quotes doubled for the INSERT were undone by SQLite, so the stored text is the
            // original value.
            sbuilder.Append(reader.GetString(0));
            // Every chunk of a value carries the same type, so the last one read decides.
            type=(DataType)Convert.ToByte(reader.GetInt16(2));
          }
          if(sbuilder!=null)
          {
            switch(type)
            {
              case DataType.String:
                result=sbuilder.ToString();
                break;
              // Splits on the separator used by ConvertFromStringArray.
              case DataType.StringArray:
                result=ConvertToStringArray(sbuilder.ToString());
                break;
              case DataType.Int16:
                result=Convert.ToInt16(sbuilder.ToString());
                break;
              case DataType.Int32:
                result=Convert.ToInt32(sbuilder.ToString());
                break;
              case DataType.Int64:
                result=Convert.ToInt64(sbuilder.ToString());
                break;
              case DataType.NULL:
                result=null;
                break;
              // Single and Double are parsed with the current culture, as SetConfigurationValue
              // formats them, so writer and reader must share that culture.
              case DataType.Single:
                result=Convert.ToSingle(sbuilder.ToString());
                break;
              case DataType.Double:
                result=Convert.ToDouble(sbuilder.ToString());
                break;
              case DataType.Boolean:
                result=Convert.ToBoolean(sbuilder.ToString());
                break;

            }
          }
          reader.Close();
        }
      }
      return result;
    }

    /// <summary>
    /// Store configuration data
    /// </summary>
    /// <param name="key">key to store data into</param>
    /// <param name="data">dataset containing configuration to store</param>
    public void SetConfigurationKey(string key, DataSet data)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      // Writes every column of every row of every table under the single key argument; table names
      // are not used. Each value's old chunks are deleted before the new ones go in, all in one
      // transaction. With several rows the last row's values remain. A null dataset does nothing.
      if(data != null)
      {
        lock(_syncObject)
        {
          using(IDbConnection conn=CreateConnection())
          {
            try
            {
              // Open up the database connection
              conn.Open();
              using(IDbTransaction tran=conn.BeginTransaction())
              {
                //each datatable contains a config value
                foreach(DataTable dt in data.Tables)
                {
                  StringCollection collectedValues=new StringCollection();
                  foreach(DataColumn dc in dt.Columns)
                    collectedValues.Add(dc.ColumnName);
                  foreach(DataRow row in dt.Rows)
                  {
                    foreach(string name in collectedValues)
                    {
                      // DBNull values are stored with the NULL type.
                      object value=row[name];
                      DeleteConfigurationValue(key, name, conn);
                      SetConfigurationValue(key, name, value, conn);
                    }
                  }                  
                }
                tran.Commit();
              }
            }
            catch(Exception ex)
            {
              ExceptionManager.Publish(ex);
            }
            finally
            {
              try
              {
                conn.Close();
              }
              catch
              {
                // do nothing
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Replaces one value as a unit: delete and insert share a transaction, so a failure keeps the
    /// previous value.
    /// </summary>
    public void SetConfigurationValue(string key, string name, object value)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        // Create a new database connection
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            // Open the database connection
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              // First delete the configuration, and then set it
              DeleteConfigurationValue(key, name, conn);
              SetConfigurationValue(key, name, value, conn);
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            NameValueCollection loginfo=new NameValueCollection();
            loginfo.Add("Key", key);
            loginfo.Add("Name", name);
            loginfo.Add("Value", Convert.ToString(value));
            ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.System, loginfo);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Values of any type other than those listed below are stored as strings.
    /// </summary>
    private void SetConfigurationValue(string key, string name, object value, IDbConnection connection)
    {
      // Converts the value to text with a type code, then inserts it as rows of at most 1024
      // characters each, numbered by sequenceID from 0. It runs on the caller's connection and
      // transaction and deletes nothing; callers call DeleteConfigurationValue first.
      StringBuilder BufferedSqlInsert=null;
      using(IDbCommand command=connection.CreateCommand())
      {
        string svalue=null;
        DataType dt=DataType.String;
        if(value==null || value is DBNull)
        {
          dt=DataType.NULL;
          // Placeholder text, read back as null through the NULL type code.
          svalue="[NULL]";
        }
        else if(value is string)
        {
          dt=DataType.String;
          svalue=FormatDBString(Convert.ToString(value));
        }
        else if(value is string[])
        {
          dt=DataType.StringArray;
          // Elements are joined before quotes are doubled.
          svalue=FormatDBString(ConvertFromStringArray((string[])value));
        }
        else if(value is Int16)
        {
          dt=DataType.Int16;
          svalue=Convert.ToString(value);
        }
        else if(value is Int32)
        {
          dt=DataType.Int32;
          svalue=Convert.ToString(value);
        }
        else if(value is Int64)
        {
          dt=DataType.Int64;
          svalue=Convert.ToString(value);
        }
        else if(value is Single)
        {
          dt=DataType.Single;
          svalue=Convert.ToString(value);
        }
        else if(value is Double)
        {
          dt=DataType.Double;
          svalue=Convert.ToString(value);
        }
        else if(value is Boolean)
        {
          // Stored as True or False, which Convert.ToBoolean parses back.
          dt=DataType.Boolean;
          svalue=Convert.ToString(value);
        }
        else
        {
          // They keep the String type code, so they come back as text rather than as their
          // original type.
          svalue=FormatDBString(Convert.ToString(value));
        }
        //split insert into multiple inserts if lenth is to large
        int seqcounter=0;
        int strLength=svalue.Length;
        // An empty value still gets one row with sequenceID 0, which GetConfigurationKey needs in
        // order to see the name at all.
        if(strLength==0)
        {
          BufferedSqlInsert=new StringBuilder(128);
          BufferedSqlInsert.AppendFormat("INSERT INTO Configuration (key, name, value, sequenceID, typeID) VALUES ('{0}','{1}','{2}',{3},{4});", FormatDBString(key), FormatDBString(name), svalue, seqcounter, (Int16)dt);
        }
        else
        {
          int offset=0;
          int length=0;
          BufferedSqlInsert=new StringBuilder(strLength*2);
          // Example: 2500 characters give rows of 1024, 1024 and 452 characters with sequenceID 0,
          // 1 and 2.
          while(offset<strLength)
          {
            length=(offset+1024<strLength)?1024:strLength-offset;
            // key and name are repeated on every chunk so each row is found by them.
            BufferedSqlInsert.AppendFormat("INSERT INTO Configuration (key, name, value, sequenceID, typeID) VALUES ('{0}','{1}','{2}',{3},{4});", FormatDBString(key), FormatDBString(name), svalue.Substring(offset,length), seqcounter, (Int16)dt);
            offset+=1024;
            seqcounter++;
          }
        }
        // All chunk inserts run as one batch.
        command.CommandText=BufferedSqlInsert.ToString();
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Delete configuration data
    /// </summary>
    /// <param name="key">key to remove configuration from</param>
    public void DeleteConfigurationKey(string key)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      // Deletes a key and everything under it in one transaction.
      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              DeleteConfigurationKey(key, conn);
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Deletes every row whose key starts with the given text, so besides subkeys it also removes
    /// keys that merely share the prefix. Example: deleting Mail also removes MailServer. SQLite's
    /// LIKE ignores ASCII case, and % or _ in the key act as wildcards.
    /// </summary>
    private void DeleteConfigurationKey(string key, IDbConnection connection)
    {
      // Create a new data command
      using(IDbCommand command=connection.CreateCommand())
      {
        // Subkeys are included by LIKE comparison
        command.CommandText=String.Format("DELETE FROM Configuration WHERE key LIKE '{0}%';", FormatDBString(key));
        command.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Delete single configuration value for key
    /// </summary>
    /// <param name="key">key for the value specified</param>
    /// <param name="name">name of value to delete</param>
    public void DeleteConfigurationValue(string key, string name)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            conn.Open();
            using(IDbTransaction tran=conn.BeginTransaction())
            {
              // Delegates inside a transaction.
              DeleteConfigurationValue(key, name, conn);
              tran.Commit();
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes every chunk of one value by key and exact name.
    /// </summary>
    private void DeleteConfigurationValue(string key, string name, IDbConnection connection)
    {
      // Create a new data command
      using(IDbCommand command=connection.CreateCommand())
      {
        command.CommandText=String.Format("DELETE FROM Configuration WHERE key='{0}' AND name='{1}';", FormatDBString(key), FormatDBString(name));
        command.ExecuteNonQuery();
      }

    }

    /// <summary>
    /// Retrieve the names of the configuration values that exists for a specific key
    /// </summary>
    /// <param name="key">key to retrieve information for</param>
    /// <returns>return string collection with information</returns>
    public StringCollection GetConfigurationValueNames(string key)
    {
      // Check that the database is validated
      if(!sIsValidated)
        ValidateDatabase();

      
      // Lists the names stored under the exact key; every chunk row is returned, so a value stored
      // in three chunks appears three times.
      StringCollection collection = new StringCollection();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            // Open the database connection
            conn.Open();

            // Create a new data command
            using(IDbCommand command=conn.CreateCommand())
            {
              command.CommandText=String.Format("SELECT name FROM Configuration WHERE key='{0}';", FormatDBString(key));
              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                // Loop through the results
                while(reader.Read())
                {
                  collection.Add(reader.GetString(0));
                }
                reader.Close();
              }
            }
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }

      return collection;
    }

    #endregion

    /// <summary>
    /// True only when the stored text is exactly bool.TrueString; a missing setting reads as false.
    /// </summary>
    public bool IsHostedExchange
    {
      get {
        string pKey = GetSEMSetting("HostedExchange");
        return pKey == bool.TrueString;
      }
      set {
        SetSEMSetting("HostedExchange", value ? bool.TrueString : bool.FalseString);
      }
    }

    /// <summary>
    /// Returns the cached group list, loading it on first use. The same instance is handed to every
    /// caller until SetUserGroups or ClearCache reloads it. The null check is made without the
    /// lock.
    /// </summary>
    public UserGroupListEx GetUserGroups()
    {
      if (!sIsValidated)
        ValidateDatabase();

      if (mUserGroupCache == null)
      {
        ReloadUserGroupCache();
      }

      return mUserGroupCache;
    }

    /// <summary>
    /// Saves group rows by update-or-insert, reading the first table's columns by position: 0 id, 1
    /// name, 2 domains, 3 groups, 4 suspended, 5 deleted. Domains and groups are stored in lower
    /// case, and rows absent from the dataset are not deleted. The cache is reloaded afterwards,
    /// even if saving failed.
    /// </summary>
    public void SetUserGroups(UserGroupListEx ds)
    {
      if (!sIsValidated)
        ValidateDatabase();

      if (ds != null && ds.Tables.Count > 0)
      {
        lock (_syncObject)
        {
          //use connection pooling to increase performance
          using (IDbConnection conn = CreateConnection())
          {
            try
            {
              //do the deal, as fast as you can
              conn.Open();
              using (IDbTransaction tran = conn.BeginTransaction())
              {
                using (IDbCommand command = conn.CreateCommand())
                {
                  foreach (DataRow row in ds.Tables[0].Rows)
                  {
                    // suspended and deleted are written into the statement as text, so their
                    // values must already read as SQL numbers such as 0 or 1.
                    command.CommandText = _stringFormatter.Format("UPDATE UserGroup SET name=:name, domains=:domains, groups=:groups, suspended={0}, deleted={1} WHERE userGroupID={2};",
                      Convert.ToString(row[4]),
                      Convert.ToString(row[5]),
                      Convert.ToInt32(row[0]));
                    // Parameters are cleared for each row because the command is reused.
                    command.Parameters.Clear();
                    AddParameter(command, ":name", Convert.ToString(row[1]));
                    AddParameter(command, ":domains", Convert.ToString(row[2]).ToLower());
                    AddParameter(command, ":groups", Convert.ToString(row[3]).ToLower());
                    // Zero rows updated means the group id is new.
                    if (command.ExecuteNonQuery() == 0)
                    {
                      command.CommandText = String.Format("INSERT INTO UserGroup (userGroupID, name, domains, groups, suspended, deleted) VALUES ({0},'{1}','{2}','{3}',{4},{5});",
                        Convert.ToInt32(row[0]),
                        FormatDBString(Convert.ToString(row[1])),
                        FormatDBString(Convert.ToString(row[2]).ToLower()),
                        FormatDBString(Convert.ToString(row[3]).ToLower()),
                        Convert.ToString(row[4]),
                        Convert.ToString(row[5]));
                      command.ExecuteNonQuery();
                    }
                  }
                }
                tran.Commit();
              }
            }
            catch (Exception ex)
            {
              ExceptionManager.Publish(ex);
            }
            finally
            {
              try
              {
                conn.Close();
              }
              catch
              {
                // do nothing
              }
            }
          }//end using
        }//end lock
        ReloadUserGroupCache();
      }//end if
    }//end function

    /// <summary>
    /// Looks up a user's toolbar account of the given type. When found it returns true with the
    /// account id; if the entry was marked uninstalled or last used on another day, it is reset to
    /// installed and stamped with now, and lastDayUsed reports now. When not found it returns false
    /// with account 0 and lastDayUsed now.
    /// </summary>
    public bool GetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, out int accountID, out DateTime lastDayUsed)
    {
      bool result=false;

      accountID=0;
      lastDayUsed = DateTime.Now;
      if (!sIsValidated)
        ValidateDatabase();

      lock (_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection conn = CreateConnection())
        {
          try
          {
            conn.Open();

            using (IDbCommand command = conn.CreateCommand())
            {
              bool update=false;
              command.CommandText=_stringFormatter.Format(
                "SELECT accountID, uninstalled, lastDayUsed FROM ToolbarUser WHERE uniqueID=:uniqueID AND toolbarTypeID={0};",
                (int)toolbarType);
              AddParameter(command, ":uniqueID", uniqueID);

              using (SqliteDataReader reader = command.ExecuteReader() as SqliteDataReader)
              {
                while (reader.Read())
                {
                  lastDayUsed = CommonFunc.FromFileTimeUtc(Convert.ToInt64(reader["lastDayUsed"]));
                  bool uninstalled = Convert.ToBoolean(reader["uninstalled"]);
                  accountID = Convert.ToInt32(reader["accountID"]);
                  // Example: an entry last used yesterday triggers the update and lastDayUsed
                  // becomes the current time; one used earlier today is left unchanged and
                  // reported as stored.
                  update = (uninstalled || lastDayUsed.Date!=DateTime.Now.Date);
                  result = true;
                  break;
                }
              }
              if(result == true)
              {
                if(update==true) 
                {
                  // The transaction begins only after the reader is disposed; the :uniqueID
                  // parameter bound for the SELECT is reused by the UPDATE.
                  using (IDbTransaction tran = conn.BeginTransaction())
                  {
                    lastDayUsed = DateTime.Now;
                    command.CommandText=_stringFormatter.Format("UPDATE ToolbarUser SET uninstalled=0, lastDayUsed={0} WHERE uniqueID=:uniqueID AND toolbarTypeID={1};",
                      CommonFunc.ToFileTimeUtc(lastDayUsed), (int)toolbarType);
                    command.ExecuteNonQuery();
                    tran.Commit();
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
            result=false;
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Stores the account id for a user and toolbar type by update-or-insert, marking it installed
    /// and used now. Returns false only when an exception occurred.
    /// </summary>
    public bool SetToolbarUserCredentials(string uniqueID, ToolbarTypeEnum toolbarType, int accountID)
    {
      bool success = true;

      if (!sIsValidated)
        ValidateDatabase();

      lock (_syncObject)
      {
        //use connection pooling to increase performance
        using (IDbConnection conn = CreateConnection())
        {
          try
          {
            conn.Open();
            using (IDbTransaction tran = conn.BeginTransaction())
            {
              using (IDbCommand command = conn.CreateCommand())
              {
                command.CommandText = _stringFormatter.Format("UPDATE ToolbarUser SET accountID={0}, uninstalled=0, lastDayUsed={1} WHERE uniqueID=:uniqueID AND toolbarTypeID={2};",
                  accountID, CommonFunc.ToFileTimeUtc(DateTime.Now), (int)toolbarType);
                AddParameter(command, ":uniqueID", uniqueID);

                // Zero rows updated means no entry exists yet; the insert reuses the bound
                // :uniqueID parameter.
                if (command.ExecuteNonQuery() == 0)
                {
                  command.CommandText = _stringFormatter.Format("INSERT INTO ToolbarUser (accountID, uniqueID, toolbarTypeID, uninstalled, lastDayUsed) VALUES ({0}, :uniqueID, {1}, {2}, {3});",
                    accountID, (int)toolbarType, 0, CommonFunc.ToFileTimeUtc(DateTime.Now));
                  command.ExecuteNonQuery();
                }

                success = true;
              }
              tran.Commit();
            }
          }
          catch (Exception ex)
          {
            success=false;
            ExceptionManager.Publish(ex);
          }
        }
      }
      return success;
    }

    #endregion

    #region methods     
    
    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public string ProviderAdmin
    {
      get
      {
        return "";
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Disposes every cached statistics dataset and empties the cache; the provider holds no open
    /// connection to release.
    /// </summary>
    public void Dispose()
    {
      // dispose statistics cache if any.
      foreach (StatisticsContainer _container in _globalStatCache.Values)
      {
        if (_container != null && _container.GlobalStatisticsCache != null)
        {
          _container.GlobalStatisticsCache.Dispose();
          _container.GlobalStatisticsCache = null;
        }
      }
      _globalStatCache.Clear();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Joins the elements with the separator #¤^. Example: a, b and c give a#¤^b#¤^c.
    /// </summary>
    private string ConvertFromStringArray(string[] variable)
    {
      StringBuilder sbuilder=new StringBuilder(1024);
      foreach(string str in variable)
      {
				if (sbuilder.Length != 0)
        {
          sbuilder.Append("#¤^");
        }
				sbuilder.Append(str);

      }
      return sbuilder.ToString();
    }

    /// <summary>
    /// Inverse of ConvertFromStringArray, splitting on the same separator.
    /// </summary>
    private string[] ConvertToStringArray(string variable)
    {
      return CommonFunc.Split(variable, "#¤^");
    }

    private string FormatDBString(string variable)
    {
      return FormatDBString(ref variable);
    }

    /// <summary>
    /// Doubles single quotes for SQL string literals and DataTable filter expressions. Example:
    /// it's becomes it''s. Null stays null, which String.Format renders as empty text.
    /// </summary>
    private string FormatDBString(ref string variable)
    {
      return variable == null ? null : variable.Replace("'", "''");
    }

    /// <summary>
    /// A null value is bound as an empty string.
    /// </summary>
    private static void AddParameter(IDbCommand command, string name, string value)
    {
      IDbDataParameter parameter = command.CreateParameter();
      parameter.ParameterName = name;
      parameter.Value = value == null ? String.Empty : value;
      command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Validates with the default argument.
    /// </summary>
    private void ValidateDatabase()
    {
      ValidateDatabase(false);
    }

		/// <summary>
		/// Makes the database file match the structure embedded in the assembly, once per process
		/// or per DatabasePath change. Under the lock, after a second check of sIsValidated, it
		/// reads the existing tables, rebuilds those missing a column, creates missing tables with
		/// indexes and initial SQL, runs all of that as one batch, then applies versioned SQL above
		/// the stored version. sIsValidated is set even when these steps fail.
		/// </summary>
		private void ValidateDatabase(bool forceNew)
    {
      // Fast path without taking the lock.
      if(sIsValidated)
      {
        return;
      }

      // Create "use of the object" lock
      lock(_syncObject)
      {
        // Checked again inside the lock because another thread may have finished validation while
        // this one waited.
        if(sIsValidated)
        {
          return;
        }
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            // get the database structure.
            DBStructure dbStructure = GetDatabaseStructure();
            // All schema changes are collected here and sent as one batch after reading.
            StringBuilder strSQLCommand = new StringBuilder(1024);
            // Names of the tables already present; StringDictionary keys ignore case, so table
            // names match regardless of case.
            StringDictionary collectTableInformation = new StringDictionary();

            conn.Open();
            using(IDbCommand command=conn.CreateCommand())
            {
              // Lists tables with their CREATE statements; names starting with sqlite_ are skipped
              // below.
              command.CommandText = "SELECT tbl_name, sql FROM sqlite_master WHERE type='table';";
              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                DataView tableSchemaDv=new DataView(dbStructure.TableSchema);
                while(reader.Read())
                {
                  string tableName = reader.GetString(0);
                  // we don't parse anything else.
                  if(!tableName.StartsWith("sqlite_"))
                  {
                    // The stored CREATE TABLE text is parsed for the current column list.
                    string tableSQL = reader.GetString(1);
                    collectTableInformation.Add(tableName, tableName);
                    // A table absent from the embedded structure returns null and is left
                    // untouched.
                    DBStructure.TableSchemaRow tableSchemaRow = GetTable(ref tableSchemaDv, ref tableName);
                    DBStructure.columnRow[] columnRows = tableSchemaRow != null ? tableSchemaRow.GetcolumnRows() : null;
                    if(columnRows != null)
                    {
                      // check for matching columns
                      bool columnsChanged = false;
                      StringDictionary existingcolumns = new StringDictionary();
                      // The columns lie between the first '(' and the last ')', and each
                      // comma-separated piece must start with the column name, a space and the
                      // type. Example: CREATE TABLE Log (createtime INTEGER, type INTEGER) yields
                      // createtime INTEGER and type INTEGER.
                      int startIndex = tableSQL.IndexOf('(');
                      int endIndex = tableSQL.LastIndexOf(')');
                      string[] columnDefinitions = tableSQL.Substring(startIndex + 1, endIndex - startIndex - 1).Split(',');
                      foreach(string columnDefinition in columnDefinitions)
                      {
                        string[] c_details = columnDefinition.Trim().Split(' ');
                        // StringDictionary lower-cases keys, so the presence test below ignores
                        // case and BuildAppendColumnSQL later sees the names in lower case.
                        existingcolumns.Add(c_details[0], c_details[1]);
                      }
                      
                      // Only a missing column triggers a rebuild; extra columns alone do not.
                      foreach(DBStructure.columnRow row in columnRows)
                      {
                        //if the column doesnt exist add a new column
                        if(!existingcolumns.ContainsKey(row.name))
                        {
                          columnsChanged = true;
                          break;
                        }
                      }
                      if(columnsChanged)
                      {
                        // The rebuild drops the table, which also drops its indexes, so they are
                        // created again right after.
                        BuildAppendColumnSQL(ref strSQLCommand, ref tableName, ref columnRows, ref existingcolumns);

                        DBStructure.indexRow[] indexRows=tableSchemaRow.GetindexRows();
                        if(indexRows.Length>0)
                        {
                          // Loop through the indicies and build construct the command building process
                          foreach(DBStructure.indexRow indexRow in indexRows)
                          {
                            bool multipleIdx=false;
                            strSQLCommand.AppendFormat("CREATE INDEX {0} ON {1} (", indexRow.name, tableSchemaRow.name);

                            DBStructure.idxcolumnRow[] idxColumnRows=indexRow.GetidxcolumnRows();

                            foreach(DBStructure.idxcolumnRow idxcolumnRow in idxColumnRows)
                            {
                              strSQLCommand.AppendFormat("{0}{1}", (multipleIdx?",":""), idxcolumnRow.name);
                              multipleIdx=true;
                            }

                            strSQLCommand.Append(");");
                          }
                        }
                      }                    
                    }
                  }
                }
                reader.Close();
              }
              //check if we have tables missing. If we look through the collected table information
              // including all the tables that are present, we can determine which are missing.
              foreach(DBStructure.TableSchemaRow tableRow in dbStructure.TableSchema)
              {
                // Every structure table not found in the database is created here.
                if(!collectTableInformation.ContainsKey(tableRow.name))
                {
                  // Create the table
                  bool multiple=false;
                  strSQLCommand.AppendFormat("CREATE TABLE {0} (", tableRow.name);
                  DBStructure.columnRow[] columnRows=tableRow.GetcolumnRows();
                      
                  foreach(DBStructure.columnRow columnRow in columnRows)
                  {
                    strSQLCommand.AppendFormat("{0}{1} {2}", (multiple?",":""), columnRow.name, columnRow.type);
                    multiple=true;
                  }

                  strSQLCommand.Append(");");

                  //the indicies
                  DBStructure.indexRow[] indexRows=tableRow.GetindexRows();
                  if(!collectTableInformation.ContainsKey(tableRow.name) && indexRows.Length>0)
                  {
                    // Loop through the indicies and build construct the command building process
                    foreach(DBStructure.indexRow indexRow in indexRows)
                    {
                      bool multipleIdx=false;
                      strSQLCommand.AppendFormat("CREATE INDEX {0} ON {1} (", indexRow.name, tableRow.name);

                      DBStructure.idxcolumnRow[] idxColumnRows=indexRow.GetidxcolumnRows();

                      foreach(DBStructure.idxcolumnRow idxcolumnRow in idxColumnRows)
                      {
                        strSQLCommand.AppendFormat("{0}{1}", (multipleIdx?",":""), idxcolumnRow.name);
                        multipleIdx=true;
                      }

                      strSQLCommand.Append(");");
                    }
                  }
                  
                  // additional commands
                  if(!tableRow.IsinitSQLNull() && tableRow.initSQL.Length>0)
                  {
                    // initSQL seeds a newly created table, so it runs only when the table did not
                    // exist.
                    strSQLCommand.Append(tableRow.initSQL);
                    strSQLCommand.Append(';');
                  }
                }
              }
              // Did we actually find anything, then create the tables
              if(strSQLCommand.Length != 0)
              {
                //create missing tables, updating new table columns
                try
                {
                  // The batch runs once; if a statement fails the error is published and the
                  // version scripts still run.
                  command.CommandText = strSQLCommand.ToString();
                  command.ExecuteNonQuery();
                }
                catch(Exception ex)
                {
                  ExceptionManager.Publish(ex, EXCEPTION_LOG_LEVEL.User);
                }
              }

              //execute command pr version tags
              string initialPath = System.Environment.CurrentDirectory;
              
              // The current directory is switched to the assembly path while the version scripts
              // run and set back afterwards.
              System.Environment.CurrentDirectory = Enterprise.Configuration.AssemblyPath;

              DataView dvDBData=new DataView(GetDatabaseData().query);
              // Scripts run in version order, then by order within a version.
              dvDBData.Sort="version, order";

              foreach(DataRowView row in dvDBData)
              {
                // Versions are compared as integers after removing dots. Example: 1.2.3 becomes
                // 123.
                int versionNumberStr = Convert.ToInt32(Convert.ToString(row["version"]).Replace(".",""));
                
                string sql = Convert.ToString(row["sql"]);

                // The stored version is read again for each script, so once a script raises
                // VersionInfo the later scripts at or below the new version are skipped; nothing
                // else here writes a version above 0.0.0. A failing script is ignored.
                if (GetDatabaseVersion(conn) < versionNumberStr && sql.Length>0)
                {
                  //execute sql command
                  try
                  {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                  }
                  catch (Exception)
                  {
                    // do nothing
                  }
                }
              }
              System.Environment.CurrentDirectory = initialPath;
            }
          }
          catch (Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
          finally
          {
            try
            {
              conn.Close();
            }
            catch
            {
              // do nothing
            }
          }
          // Set after the finally, so a failed validation is not retried until DatabasePath is
          // assigned again.
          sIsValidated=true;
				}
			}
    }

    /// <summary>
    /// Appends statements that rebuild a table to a new column list while keeping the data of
    /// columns present in both. Old rows are copied into a temporary table foo, the table is
    /// dropped and recreated from the structure, the shared columns are copied back and foo is
    /// dropped. Example: existing (a INTEGER, b TEXT) and new (a INTEGER, c TEXT) keep a, lose b
    /// and give c no copied values.
    /// </summary>
    private void BuildAppendColumnSQL(ref StringBuilder sTableSQL, ref string tableName, ref DBStructure.columnRow[] crows, ref StringDictionary existingcolumns)
    {
      bool multiple = false;
      StringBuilder sbExisting = new StringBuilder(128), sbExistingReversed = new StringBuilder(128);
      StringCollection existingColumnNames = new StringCollection();
      // existingcolumns keys come back lower-cased, so foo and the copies use lower-case names;
      // SQLite column names ignore case, so they still match the real table.
      foreach(DictionaryEntry existingcolumn in existingcolumns)
      {
        if(multiple)
        {
          sbExisting.Append(',');
          sbExistingReversed.Append(',');
        }
        else
          multiple = true;
        sbExisting.Append(existingcolumn.Key);
        sbExisting.Append(' ');
        sbExisting.Append(existingcolumn.Value);
        // This builder holds just the names without types, used to copy the rows into foo.
        sbExistingReversed.Append(existingcolumn.Key);
        existingColumnNames.Add(Convert.ToString(existingcolumn.Key));
      }
      multiple = false;
      StringBuilder sbNew = new StringBuilder(128);
      StringCollection newColumns = new StringCollection();
      foreach(DBStructure.columnRow crow in crows)
      {
        if(multiple)
          sbNew.Append(',');
        else
          multiple = true;
        sbNew.Append(crow.name);
        sbNew.Append(' ');
        sbNew.Append(crow.type);
        // Stored in lower case so the comparison with existing names ignores case.
        newColumns.Add(crow.name.ToLower());
      }

      multiple=false;
      StringBuilder columnsToStore=new StringBuilder(128);
      foreach(string columnName in existingColumnNames)
      {
        // Only columns present in both lists are copied back.
        if(newColumns.Contains(columnName.ToLower()))
        {
          if(multiple)
            columnsToStore.Append(',');
          else
            multiple=true;
          columnsToStore.Append(columnName);
        }
      }

      // foo is dropped at the end of each rebuild, so several tables can be rebuilt in the same
      // batch.
      sTableSQL.AppendFormat("CREATE TEMP TABLE foo ({0});", sbExisting.ToString());
      sTableSQL.AppendFormat("INSERT INTO foo SELECT {0} FROM {1};", sbExistingReversed.ToString(), tableName);
      sTableSQL.AppendFormat("DROP TABLE {0};", tableName);
      sTableSQL.AppendFormat("CREATE TABLE {0} ({1});", tableName, sbNew.ToString());
      // The same column list serves as target and source.
      sTableSQL.AppendFormat("INSERT INTO {0} ({1}) SELECT {2} FROM foo;", tableName, columnsToStore.ToString(), columnsToStore.ToString());
      sTableSQL.Append("DROP TABLE foo;");
    }

    // useful for accessing information using the dataview
    private DBStructure.columnRow[] GetTableColumns(ref DBStructure ds, ref string tableName)
    {
      // Wraps the structure in a view for the overload below.
      DataView dvtable = new DataView(ds.TableSchema);

      return GetTableColumns(ref dvtable, ref tableName);
    }

    /// <summary>
    /// Filters the view by table name and returns that table's columns, or null when the name is
    /// unknown. The filter stays set on the passed view.
    /// </summary>
    private DBStructure.columnRow[] GetTableColumns(ref DataView dv, ref string tableName)
    {
      // Create a filter for the tablename
      dv.RowFilter=String.Format("name='{0}'", tableName);

      // Retrieve the filtered set
      if (dv.Count != 0)
      {
        DBStructure.TableSchemaRow tRow=(DBStructure.TableSchemaRow)dv[0].Row;
        return tRow.GetcolumnRows();
      }

      return null;
    }

    /// <summary>
    /// Sets the view's row filter to the table name and returns the first match or null;
    /// ValidateDatabase reuses one view and refilters it for every table it reads.
    /// </summary>
    private DBStructure.TableSchemaRow GetTable(ref DataView dv, ref string tableName)
    {
      // Create a filter for the tablename
      dv.RowFilter=String.Format("name='{0}'", tableName);

      // Retrieve the filtered set
      if(dv.Count != 0)
      {
        return (DBStructure.TableSchemaRow)dv[0].Row;
      }

      return null;
    }
 
    /// <summary>
    /// Loads the schema description from the embedded resource DBStructure.xml into a typed
    /// dataset. A missing resource or a parse error leaves it empty, and validation then creates
    /// nothing. Virtual, so a subclass can supply another structure.
    /// </summary>
    protected virtual DBStructure GetDatabaseStructure()
    {
      DBStructure ds=new DBStructure();

			Assembly execAssembly=Assembly.GetExecutingAssembly();
      Stream stream=execAssembly.GetManifestResourceStream("PellaLor.Enterprise.Data.SQLite.DBStructure.xml");

      if(null!=stream)
      {
        try
        {
          XmlTextReader xReader=new XmlTextReader(stream);
          // With no resolver, no external DTD or entity is fetched while parsing.
          xReader.XmlResolver=null;
          ds.ReadXml(xReader);
          xReader.Close();
        }
        catch(Exception ex)
        {
          ExceptionManager.Publish(ex);
        }
        finally
        {
          stream.Close();
        }
      }
      return ds;
    }

    /// <summary>
    /// Loads the versioned scripts from the embedded DBData.xml; its query table supplies version,
    /// order and sql for ValidateDatabase. A missing resource yields no scripts.
    /// </summary>
    protected virtual DBData GetDatabaseData()
    {
      DBData ds=new DBData();

			Assembly execAssembly=Assembly.GetExecutingAssembly();
      Stream stream=execAssembly.GetManifestResourceStream("PellaLor.Enterprise.Data.SQLite.DBData.xml");

      if(null!=stream)
      {
        try 
        {
          XmlTextReader xReader=new XmlTextReader(stream);
          xReader.XmlResolver=null;
          ds.ReadXml(xReader);
          xReader.Close();
        }
        catch(Exception ex)
        {
          ExceptionManager.Publish(ex);
        }
        finally
        {
          stream.Close();
        }
      }
      return ds;
    }

    /// <summary>
    /// Reads the stored version as an integer with the dots removed. If that fails, for example
    /// because the table is empty and the resulting empty text cannot be converted, it inserts
    /// 0.0.0 and returns 0.
    /// </summary>
    private int GetDatabaseVersion(IDbConnection conn)
    {
      int result=0;
      using(IDbCommand command = conn.CreateCommand())
      {
        try
        {
          command.CommandText="SELECT version FROM VersionInfo;";
          // Example: a stored 2.1.0 yields 210.
          result = Convert.ToInt32(Convert.ToString(command.ExecuteScalar()).Replace(".",""));
        }
        catch(Exception)
        {
          try
          {
            command.CommandText="INSERT INTO VersionInfo (version) VALUES ('0.0.0');";
            command.ExecuteNonQuery();
            result = 0;
          }
          catch(Exception)
          {
            // do nothing
          }
        }
      }
      return result;            
    }

    private void EXPORT_REGISTRY_USERGROUP_SETTINGS(string[] cmdParams)
    {
    }
    //-----------------------------------------------
    private string GetField(STATISTICS_TYPE pStatisticsType)
    {
      // Maps a statistics type to the Statistic column it increments; any type not listed counts
      // as processed.
      switch(pStatisticsType)
      {
        case STATISTICS_TYPE.MoveToSpamFolder:
          return FIELD_BLOCKED;
        case STATISTICS_TYPE.MoveGalrotroSMSToinform:
          return FIELD_IGNORED;
        case STATISTICS_TYPE.RemovedFromSpamFolderByUser:
          return FIELD_USERBLOCKED;
        case STATISTICS_TYPE.MoveToInboxByUser:
          return FIELD_USERUNBLOCKED;
        default:
          return FIELD_PROCESSED;
      }
    }

    /// <summary>
    /// Column names of the Statistic counters; statements and reader lookups both use them, so they
    /// must match the table and the SELECT aliases.
    /// </summary>
    private const string FIELD_PROCESSED="processed";

    private const string FIELD_BLOCKED="blocked";

    private const string FIELD_IGNORED="ignored";

    private const string FIELD_USERBLOCKED="userBlocked";

    private const string FIELD_USERUNBLOCKED="userUnBlocked";

    #endregion


		/// <summary>
		/// Replaces the in-memory user cache with one row per user and email address from a join of
		/// User and EmailAddress, so users without an address are left out. The new data replaces
		/// the old only after the fill succeeds; on error the previous cache stays. It does not run
		/// ValidateDatabase.
		/// </summary>
		public void ReloadUserCache()
		{
			DataSet dsTmp=new DataSet("UserCache");
			//use connection pooling to increase performance
			lock (_syncObject)
			{
				using(IDbConnection conn=CreateConnection())
				{
					try
					{
						// u.* brings every user column the lookups read, such as mailboxType,
						// filterEnabled and usergroupID, plus the email.
						using(SqliteDataAdapter adaptor=new SqliteDataAdapter("SELECT u.*, ea.email FROM User u, EmailAddress ea WHERE u.uniqueID=ea.uniqueID;", conn as SqliteConnection))
						{
							adaptor.Fill(dsTmp);
						}

						mAllUsersCache =dsTmp;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
				}
			}

		}


    /// <summary>
    /// Reloads the group cache from UserGroup; on error the previous cache stays.
    /// </summary>
    public void ReloadUserGroupCache()
    {
      UserGroupListEx resultSet=new UserGroupListEx();

      if(!sIsValidated)
        ValidateDatabase();

      lock(_syncObject)
      {
        //use connection pooling to increase performance
        using(IDbConnection conn=CreateConnection())
        {
          try
          {
            using(IDbCommand command=conn.CreateCommand())
            {
              command.CommandText="SELECT ug.userGroupID, ug.name, ug.domains, ug.groups, ug.suspended, ug.deleted FROM UserGroup ug;";
              using(SqliteDataReader reader=command.ExecuteReader() as SqliteDataReader)
              {
                //retreive data
                resultSet.UserGroup.BeginLoadData();
                while(reader.Read())
                {
                  // Columns are read by position in the order of the SELECT; a NULL in any of them
                  // makes the getter throw, which keeps the old cache.
                  resultSet.UserGroup.AddUserGroupRow(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetInt32(4), reader.GetInt32(5));
                }
                resultSet.UserGroup.EndLoadData();
                resultSet.UserGroup.AcceptChanges();
              }
            }
            
            mUserGroupCache = resultSet;
          }
          catch(Exception ex)
          {
            ExceptionManager.Publish(ex);
          }
        }
      }
    }


    /// <summary>
    /// Empties the statistics caches and reloads the user and group caches; the next all-time
    /// statistics request rebuilds its totals.
    /// </summary>
    public void ClearCache() 
    {
			// dispose statistics cache if any.
			foreach (StatisticsContainer _container in _globalStatCache.Values)
			{
				if (_container != null && _container.GlobalStatisticsCache != null)
				{
					_container.GlobalStatisticsCache.Dispose();
					_container.GlobalStatisticsCache = null;
				}
			}
			_globalStatCache.Clear();
      ReloadUserCache();
      ReloadUserGroupCache();
    }
  }
}
