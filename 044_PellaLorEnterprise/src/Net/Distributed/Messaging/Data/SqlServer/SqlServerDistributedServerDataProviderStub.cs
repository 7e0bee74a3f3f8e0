/*
 * Stores and reads hourly mail-filter statistics in SQL Server tables whose names begin with a
 * configured prefix, with every GUID stored as a numeric id from a GuidMap table. GetGuidMapId
 * looks up that id, or inserts a new map row and returns its identity, and the statistics read,
 * increment and user-deletion paths all go through it. IncrementHistoricalStatistics tallies
 * filter responses over runs of consecutive containers with the same key and, at the end of each
 * run, adds the tallies to the matching row or inserts a new one. GetHistoricalPeriodStatistics
 * builds an aggregated query whose column layout shifts with its options. DeleteUsers reassigns
 * user rows to the id of the empty GUID before deleting their map entries, and every command runs
 * on the caller's connection and transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Data.SqlServer;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Filter;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Data.Statistics;

namespace PellaLor.Enterprise.Net.Distributed.Messaging.Data.SqlServer
{
   /// <summary>
   /// Holds no per-call state: only the table prefix, the lock shared with whoever created the
   /// instance, and two SQL strings fixed at construction.
   /// </summary>
   internal sealed class SqlServerDistributedServerDataProviderStub : ISqlServerDistributedServerDataProviderStub
   {
      #region Fields

      private readonly String _historicalStatisticUpdate;
      private readonly String _historicalStatisticInsert;

      private readonly SqlServerTypeEnum _sqlServerType;
      /// <summary>
      /// Write-locked by GetGuidMapId and DeleteGuidMapId, so every caller that shares this lock
      /// runs GuidMap lookups, inserts and deletes one at a time.
      /// </summary>
      private readonly IReaderWriterLock _syncObject;
      private readonly string _tablePrefix;

      #endregion Fields

      #region .Ctor

      public SqlServerDistributedServerDataProviderStub ( SqlServerTypeEnum sqlServerType, IReaderWriterLock syncObject, string tablePrefix )
      {
         _sqlServerType = sqlServerType;
         _syncObject = syncObject;
         _tablePrefix = tablePrefix;

         // The update adds deltas to a row matched on all eight key columns, so each combination
         // of day, hour, user, filter, user group, server, policy and direction keeps one row; the
         // insert binds the same names plus the two user counters.
         _historicalStatisticUpdate = "UPDATE [" + _tablePrefix + "HistoricalStatistics] SET blocked=blocked+@blocked, ignored=ignored+@ignored, processed=processed+@processed WHERE createtime=@createtime AND hour=@hour AND uniqueGuidID=@uniqueGuidID AND filterGuidID=@filterGuidID AND usergroupID=@usergroupGuidID AND processingServerGuidID=@processingServerGuidID AND policyGuidID=@policyGuidID AND mailDirection=@mailDirection;";
         _historicalStatisticInsert = "INSERT INTO [" + _tablePrefix + "HistoricalStatistics] (createtime, hour, uniqueGuidID, filterGuidID, processed, blocked, ignored, userBlocked, userUnBlocked, usergroupID, policyGuidID, processingServerGuidID, mailDirection) VALUES (@createtime, @hour, @uniqueGuidID, @filterGuidID, @processed, @blocked, @ignored, @userBlocked, @userUnBlocked, @usergroupGuidID, @policyGuidID, @processingServerGuidID, @mailDirection);";
      }

      #endregion .Ctor

      #region Methods

      #region GuidMap

      /// <summary>
      /// Wraps the single GUID in a one-element list so the batch overload does the work.
      /// </summary>
      public void DeleteGuidMapId ( Guid guid, SqlServerConnection connection, IDbTransaction transaction )
      {
         List<Guid> list = new List<Guid>( 1 );
         list.Add( guid );
         this.DeleteGuidMapId( list, connection, transaction );
      }

      public void DeleteGuidMapId ( List<Guid> guidList, SqlServerConnection connection, IDbTransaction transaction )
      {
         int i = guidList.Count;
         if ( i != 0 )
            using ( new ReaderWriterLockManager( this._syncObject, ReaderWriterLockTypeEnum.WriteLock ) )
               using ( SqlServerCommand cmd = new SqlServerCommand( connection ) )
               {
                  cmd.Transaction = transaction as DbTransaction;

                  StringBuilder inStatement = new StringBuilder( 1024 );
                  inStatement.Append( "DELETE FROM [" + _tablePrefix + "GuidMap] WHERE guid in (" );

                  for ( int index = 0; index != i; )
                  {
                     #region Parameters

                     SqlServerParameter param = new SqlServerParameter( "@guid" + index, SqlDbType.UniqueIdentifier, connection );
                     param.Value = guidList[index];
                     cmd.Parameters.Add( param );

                     #endregion Parameters

                     #region CommandText

                     inStatement.Append( "@guid" + index );
                     // The index advances here rather than in the loop header, so a comma goes
                     // only between entries and never after the last one.
                     if ( ++index != i )
                        inStatement.Append( ',' );

                     #endregion CommandText
                  }

                  #region CommandText

                  inStatement.Append( ");" );

                  cmd.CommandText = inStatement.ToString();
                  cmd.ExecuteNonQuery();

                  #endregion CommandText
               }
      }

      /// <summary>
      /// Returns the numeric id for a GUID, creating it if absent. The lookup and the insert run
      /// under one write lock, so callers that share the lock cannot both see the GUID as missing
      /// and insert it twice.
      /// </summary>
      public long GetGuidMapId ( Guid guid, SqlServerConnection connection, IDbTransaction transaction )
      {
         Object obj = null;

         using ( new ReaderWriterLockManager( this._syncObject, ReaderWriterLockTypeEnum.WriteLock ) )
            using ( SqlServerCommand cmd = new SqlServerCommand( connection ) )
            {
               cmd.Transaction = transaction as DbTransaction;
               cmd.CommandText = "SELECT id FROM [" + _tablePrefix + "GuidMap] WHERE guid=@guid;";
               SqlServerParameter param = new SqlServerParameter( "@guid", SqlDbType.UniqueIdentifier, connection );
               param.Value = guid;
               cmd.Parameters.Add( param );
               obj = cmd.ExecuteScalar();

               // No row was found. The INSERT reuses the @guid parameter that is still bound, and
               // the parameters are cleared only afterwards, because the SELECT @@IDENTITY that
               // follows takes none.
               if ( Functions.IsDbNull( obj ) )
               {
                  String sqlString;

                  sqlString = "INSERT INTO [" + _tablePrefix + "GuidMap] (guid) VALUES (@guid);";
                  cmd.CommandText = sqlString;
                  cmd.ExecuteNonQuery();

                  cmd.Parameters.Clear();

                  // @@IDENTITY returns the last identity value generated on this connection, which
                  // here is the new map row's id. Convert.ToInt64 then turns either result into a
                  // long.
                  sqlString = "SELECT @@IDENTITY;";
                  cmd.CommandText = sqlString;
                  obj = cmd.ExecuteScalar();
               }
            }

         return Convert.ToInt64( obj );
      }

      #endregion GuidMap

      /// <summary>
      /// Builds and runs an aggregated query and maps each row to a PeriodStatistics. If any step
      /// throws, the error is published when the exception log is enabled, and the list gathered so
      /// far is returned rather than rethrown.
      /// </summary>
      public PeriodStatisticsList GetHistoricalPeriodStatistics ( DateTime startDate, DateTime endDate, Guid userGroupId, Guid policyGUID, Guid uniqueId, PellaLor.Common.Plugin.v1.MailDirectionEnum mailDirection, SqlServerConnection connection, IDbTransaction transaction )
      {
         StringBuilder queryString = new StringBuilder( 256 );
         // Hourly grouping applies only when the range is exactly today's midnight to tomorrow's
         // midnight. Any other range groups by day.
         bool hourField = (startDate == DateTime.Today && endDate == DateTime.Today.AddDays( 1 ));
         PeriodStatisticsList periodStatisticList = new PeriodStatisticsList();
         try
         {

            queryString.Append( "SELECT licenseType, createTime," );
            if ( hourField )
               queryString.Append( "hour," );
            // A given uniqueId is emitted as a literal column right after createTime (or hour),
            // which moves every later column one place to the right.
            if ( uniqueId != Guid.Empty )
               queryString.AppendFormat( "'{0}',", uniqueId );
            // The usergroupID column is the passed userGroupId written as a literal, not a value
            // read from the rows. The statistics table is joined with two aliases of GuidMap, and
            // the WHERE clause below links them.
            queryString.AppendFormat( "gmFilterID.guid AS filterGUID, gmPolicyID.guid AS policyGUID, SUM(processed) AS processed, SUM(blocked) AS blocked, SUM(ignored) AS ignored, SUM(userBlocked) AS userBlocked, SUM(userUnBlocked) AS userUnBlocked, SUM(whitelisted), SUM(blacklisted), SUM(userWhitelisted), SUM(userBlacklisted), CONVERT(UNIQUEIDENTIFIER, '{0}') AS usergroupID FROM [" + this._tablePrefix + "HistoricalStatistics], [" + this._tablePrefix + "GuidMap] gmFilterID, [" + this._tablePrefix + "GuidMap] gmPolicyID", userGroupId );

            StringBuilder sqlString = new StringBuilder( 128 );

            // The bounds are compared as UTC file-time numbers, the same form
            // IncrementHistoricalStatistics stores. DateTime.MinValue and DateTime.MaxValue mean
            // no bound.
            if ( startDate > DateTime.MinValue )
               sqlString.AppendFormat( "createTime>={0}", Conversion.ToFileTimeUtc( startDate ) );

            if ( endDate < DateTime.MaxValue )
               sqlString.AppendFormat( "{0}createTime<={1}", (sqlString.Length != 0) ? " AND " : String.Empty, Conversion.ToFileTimeUtc( endDate ) );

            // GUID filters become numeric ids through GetGuidMapId, which also inserts a map row
            // for a GUID not yet known. The id is formatted straight into the SQL text.
            if ( userGroupId != Guid.Empty )
               sqlString.AppendFormat( "{0}usergroupID={1}", (sqlString.Length == 0) ? String.Empty : " AND ", GetGuidMapId( userGroupId, connection, transaction ) );

            if ( uniqueId != Guid.Empty )
               sqlString.AppendFormat( "{0}uniqueGuidID={1}", (sqlString.Length == 0) ? String.Empty : " AND ", GetGuidMapId( uniqueId, connection, transaction ) );

            if ( policyGUID != Guid.Empty )
               sqlString.AppendFormat( "{0}policyGuidID={1}", sqlString.Length == 0 ? String.Empty : " AND ", GetGuidMapId( policyGUID, connection, transaction ) );
            
            // Always appended, so the WHERE clause is never empty. It joins filter and policy ids to
            // their GUIDs and limits the rows to one mail direction.
            sqlString.AppendFormat( "{0}filterGuidID=gmFilterID.id AND policyGuidID=gmPolicyID.id AND mailDirection={1}", (sqlString.Length == 0) ? String.Empty : " AND ", MailDirectionEnumIndexMapper.GetIndex( mailDirection ) );

            queryString.Append( $" WHERE {sqlString}" );
            queryString.Append( " GROUP BY licenseType, createTime" );

            if ( hourField )
               queryString.Append( ", hour" );

            // The user group id is added to the GROUP BY only when a user group filter was given.
            queryString.Append( (userGroupId != Guid.Empty) ? ", gmFilterID.guid, gmPolicyID.guid, usergroupID;" : ", gmFilteRID.guid, gmPolicyID.guid;" );

            using ( SqlServerCommand cmd = new SqlServerCommand( connection ) )
            {
               cmd.Transaction = transaction as DbTransaction;
               cmd.CommandText = queryString.ToString();

               using ( SqlServerDataReader reader = cmd.ExecuteReader() as SqlServerDataReader )
               {
                  if ( reader != null )
                  {
                     // The column layout is licenseType at 0 and createTime at 1, then hour at 2
                     // when hourly, then the optional uniqueId literal, then filter and policy
                     // GUIDs, nine sums and the user group. With hourly grouping and a uniqueId,
                     // filter is at 4, processed at 6 and user group at 15. With neither, filter
                     // is at 2.
                     int firstColumn = hourField ? 3 : 2;
                     int filterColumn = hourField ? 3 : 2;
                     if ( uniqueId != Guid.Empty )
                        filterColumn = firstColumn + 1;
                     int policyGUIDColumn = filterColumn + 1;
                     int processedColumn = policyGUIDColumn + 1;
                     int blockedColumn = processedColumn + 1;
                     int ignoredColumn = blockedColumn + 1;
                     int userBlockedColumn = ignoredColumn + 1;
                     int userUnBlockedColumn = userBlockedColumn + 1;
                     int whitelistedColumn = userUnBlockedColumn + 1;
                     int blacklistedColumn = whitelistedColumn + 1;
                     int userWhitelistedColumn = blacklistedColumn + 1;
                     int userBlacklistedColumn = userWhitelistedColumn + 1;
                     int userGroupColumn = userBlacklistedColumn + 1;
                     
                     while ( reader.Read() )
                     {
                        #region Set from DB

                        // createTime holds the day, so for hourly rows the hour column is added
                        // back; a day value plus hour 14 gives 14:00.
                        DateTime statisticTimestamp = Conversion.FromFileTimeUtc( reader.GetInt64( 1 ) );
                        if ( hourField )
                           statisticTimestamp = statisticTimestamp.AddHours( reader.GetInt32( 2 ) );

                        //Statistic from DB
                        periodStatisticList.Add( new PeriodStatistics( statisticTimestamp, reader.GetInt64( processedColumn ), reader.GetInt64( blockedColumn ), reader.GetInt64( ignoredColumn ), reader.GetInt64( whitelistedColumn ), reader.GetInt64( blacklistedColumn ), reader.GetInt64( userBlockedColumn ), reader.GetInt64( userUnBlockedColumn ), reader.GetInt64( userWhitelistedColumn ), reader.GetInt64( userBlacklistedColumn ), reader.GetGuid( filterColumn ), reader.GetGuid( policyGUIDColumn ), reader.GetGuid( userGroupColumn ), mailDirection, (MailFilterLicenseTypeRequiredEnum) reader.GetInt32(0) ) );

                        #endregion Set from DB
                     }
                  }
               }
            }
         }
         catch ( Exception e )
         {
            // Only the dates and GUIDs are attached to the logged exception; the policy and
            // direction are not.
            if ( ExceptionLog.Enabled )
            {
               System.Collections.Specialized.NameValueCollection nvc = new System.Collections.Specialized.NameValueCollection();
               nvc.Add( "startDate", startDate.ToString() );
               nvc.Add( "endDate", endDate.ToString() );
               nvc.Add( "usergroupId", Functions.GuidToString( userGroupId ) );
               nvc.Add( "uniqueId", Functions.GuidToString( uniqueId ) );

               ExceptionLog.Publish( e, ExceptionLevelEnum.Error, nvc );
            }
         }

         return periodStatisticList;
      }

      /// <summary>
      /// Expects containers that share a key to be adjacent. Responses are tallied per filter GUID
      /// until the key changes or the array ends, and then each filter's tallies are written. If a
      /// key shows up again later, it is written again, and the UPDATE adds to the same row.
      /// </summary>
      public void IncrementHistoricalStatistics ( IStatisticsContainer[] statContainer, SqlServerConnection connection, IDbTransaction transaction )
      {
         using ( SqlServerCommand cmd = new SqlServerCommand( connection ) )
         {
            cmd.Transaction = transaction as DbTransaction;

            // Caches GUID-to-id lookups for the whole call, so each GUID costs at most one
            // GetGuidMapId round trip.
            Dictionary<Guid, long> allGuids = new Dictionary<Guid, long>();
            // Each array holds three counters: slot 0 processed (pass), slot 1 ignored (whitelist)
            // and slot 2 blocked (reject or silent discard).
            Dictionary<Guid, uint[]> filterPolicyResponseStatistic = new Dictionary<Guid, uint[]>();

            for ( int statIndex = 0, statLength = statContainer.Length; statIndex != statLength; statIndex++ )
            {
               IStatisticsContainer statistic = statContainer[statIndex];

               for ( int responseIndex = 0, responseLength = statistic.FilterResponses.Count; responseIndex != responseLength; responseIndex++ )
               {
                  IPair<Guid, MailFilterResponseEnum> mailFilterResponse = statistic.FilterResponses[responseIndex];

                  // A filter entry is created even for a response no case counts, so that filter
                  // is still written, with zero deltas.
                  if ( !filterPolicyResponseStatistic.ContainsKey( mailFilterResponse.First ) )
                     filterPolicyResponseStatistic.Add( mailFilterResponse.First, new uint[3] );

                  switch ( mailFilterResponse.Second )
                  {
                     case MailFilterResponseEnum.Pass:
                     case MailFilterResponseEnum.PassWithModification:
                        filterPolicyResponseStatistic[mailFilterResponse.First][0]++;
                        break;
                     // Pass and Ignore are one response of the plug-ins: the whitelisted mails count as
                     // ignored, as the other statistics count them
                     case MailFilterResponseEnum.Whitelist:
                        filterPolicyResponseStatistic[mailFilterResponse.First][1]++;
                        break;
                     case MailFilterResponseEnum.Reject:
                     case MailFilterResponseEnum.SilentDiscard:
                        filterPolicyResponseStatistic[mailFilterResponse.First][2]++;
                        break;
                  }
               }

               // nextItem is null at the last element; the condition below treats that case as the
               // end of a run.
               IStatisticsContainer nextItem = (statIndex + 1 == statLength) ? null : statContainer[statIndex + 1];

               // A run ends when the six key fields of the next container differ from the current
               // one. Example: two containers with the same key, where the first has Pass and
               // Reject for filter F and the second has Whitelist, give F one processed, one
               // ignored and one blocked at the second index.
               if ( statIndex + 1 == statLength || nextItem != null && ( statistic.UniqueUserID != nextItem.UniqueUserID || statistic.PolicyGUID != nextItem.PolicyGUID || statistic.ProcessingServerID != nextItem.ProcessingServerID || statistic.UsergroupID != nextItem.UsergroupID || statistic.CreateTimestamp != nextItem.CreateTimestamp || statistic.MailDirection != nextItem.MailDirection ) )
               {
                  // The key values come from the last container of the run, which matches all the
                  // others by the boundary rule.
                  foreach ( Guid filterGuid in filterPolicyResponseStatistic.Keys )
                  {
                     uint[] responseBlock = filterPolicyResponseStatistic[filterGuid];

                     #region Prepare statistic

                     if ( !allGuids.ContainsKey( statistic.UniqueUserID ) )
                        allGuids.Add( statistic.UniqueUserID, this.GetGuidMapId( statistic.UniqueUserID, connection, transaction ) );

                     if ( !allGuids.ContainsKey( filterGuid ) )
                        allGuids.Add( filterGuid, this.GetGuidMapId( filterGuid, connection, transaction ) );

                     if ( !allGuids.ContainsKey( statistic.ProcessingServerID ) )
                        allGuids.Add( statistic.ProcessingServerID, this.GetGuidMapId( statistic.ProcessingServerID, connection, transaction ) );

                     if ( !allGuids.ContainsKey( statistic.PolicyGUID ) )
                        allGuids.Add( statistic.PolicyGUID, this.GetGuidMapId( statistic.PolicyGUID, connection, transaction ) );

                     if ( !allGuids.ContainsKey( statistic.UsergroupID ) )
                        allGuids.Add( statistic.UsergroupID, this.GetGuidMapId( statistic.UsergroupID, connection, transaction ) );

                     #endregion Prepare statistic

                     #region Increment statistic

                     // One command object serves every filter, so its parameter list is cleared
                     // before the next set of parameters is bound.
                     cmd.CommandText = this._historicalStatisticUpdate;
                     cmd.Parameters.Clear();

                     SqlServerParameter param = new SqlServerParameter( "@blocked", SqlDbType.BigInt, connection );
                     param.Value = responseBlock[2];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@ignored", SqlDbType.BigInt, connection );
                     param.Value = responseBlock[1];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@processed", SqlDbType.BigInt, connection );
                     param.Value = responseBlock[0];
                     cmd.Parameters.Add( param );

                     // The day is stored as the file time of the date part, and the hour is stored
                     // separately; a timestamp of 14:35 gives that day's midnight file time and
                     // hour 14.
                     param = new SqlServerParameter( "@createTime", SqlDbType.BigInt, connection );
                     param.Value = Conversion.ToFileTimeUtc( statistic.CreateTimestamp.Date );
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@hour", SqlDbType.TinyInt, connection );
                     param.Value = statistic.CreateTimestamp.Hour;
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@uniqueGuidID", SqlDbType.BigInt, connection );
                     param.Value = allGuids[statistic.UniqueUserID];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@filterGuidID", SqlDbType.BigInt, connection );
                     param.Value = allGuids[filterGuid];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@usergroupGuidID", SqlDbType.BigInt, connection );
                     param.Value = allGuids[statistic.UsergroupID];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@processingServerGuidID", SqlDbType.BigInt, connection );
                     param.Value = allGuids[statistic.ProcessingServerID];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@policyGuidID", SqlDbType.BigInt, connection );
                     param.Value = allGuids[statistic.PolicyGUID];
                     cmd.Parameters.Add( param );

                     param = new SqlServerParameter( "@mailDirection", SqlDbType.TinyInt, connection );
                     param.Value = (byte) MailDirectionEnumIndexMapper.GetIndex( statistic.MailDirection );
                     cmd.Parameters.Add( param );

                     // No row matched the key, so the same bound parameters drive an INSERT, with
                     // the two user counters added as zero.
                     if ( cmd.ExecuteNonQuery() == 0 )
                     {
                        cmd.CommandText = this._historicalStatisticInsert;

                        param = new SqlServerParameter( "@userBlocked", SqlDbType.BigInt, connection );
                        param.Value = 0;
                        cmd.Parameters.Add( param );

                        param = new SqlServerParameter( "@userUnBlocked", SqlDbType.BigInt, connection );
                        param.Value = 0;
                        cmd.Parameters.Add( param );

                        cmd.ExecuteNonQuery();
                     }

                     #endregion Increment statistic
                  }

                  // Resets the tallies so the next run starts from zero.
                  filterPolicyResponseStatistic.Clear();
               }
            }
         }
      }

      /// <summary>
      /// Moves the history of the given users onto the empty GUID's id, so the rows and their
      /// counts remain, then removes the users' GuidMap entries.
      /// </summary>
      public void DeleteUsers ( List<Guid> uniqueIDList, SqlServerConnection connection, IDbTransaction transaction )
      {
         using ( SqlServerCommand cmd = new SqlServerCommand( connection ) )
         {
            cmd.Transaction = transaction as DbTransaction;

            #region Set statistics to empty

            {
               StringBuilder sqlStatement = new StringBuilder( 1024 );
               sqlStatement.Append( "UPDATE " + _tablePrefix+ "HistoricalStatistics SET uniqueGuidID=@emptyID WHERE uniqueGuidID IN (" );

               SqlServerParameter param = new SqlServerParameter( "@emptyID", SqlDbType.BigInt, connection );
               // GetGuidMapId creates the empty GUID's map row if it does not exist yet.
               param.Value = this.GetGuidMapId( Guid.Empty, connection, transaction );
               cmd.Parameters.Add( param );

               for ( int i = 0, iLen = uniqueIDList.Count; i != iLen; i++ )
               {
                  #region Parameters

                  param = new SqlServerParameter( "@guid" + i, SqlDbType.BigInt, connection );
                  // The IN list holds numeric ids rather than GUIDs. A user GUID unknown to the
                  // map gets a row inserted here, and that row is deleted again at the end.
                  param.Value = this.GetGuidMapId( uniqueIDList[i], connection, transaction );
                  cmd.Parameters.Add( param );

                  #endregion Parameters

                  #region CommandText

                  if ( i != 0 )
                     sqlStatement.Append( ',' );
                  sqlStatement.Append( "@guid" + i );

                  #endregion CommandText
               }

               sqlStatement.Append( ");" );

               cmd.CommandText = sqlStatement.ToString();
               cmd.ExecuteNonQuery();
            }

            #endregion Set statistics to empty
         }

         #region Processing Source Management

         // Runs after the update command is disposed and takes the write lock on its own.
         this.DeleteGuidMapId( uniqueIDList, connection, transaction );

         #endregion Processing Source Management
      }

      #endregion Methods
   }
}
