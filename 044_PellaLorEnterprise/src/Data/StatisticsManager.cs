/*
 * Buffers statistics containers reported by processing nodes and writes them to the enterprise
 * data store in sorted batches every ten seconds. It also routes historical statistics queries to
 * a server node over the distributed event pool. IncrementStatistics queues a container locally,
 * then broadcasts it so other nodes queue it too and the server records historical data. Receiving
 * nodes call the same internal method with distribution turned off, so nothing is broadcast again.
 * Queries whose start date lies far in the past are sent as server-only commands carrying a lock
 * ID; the calling thread waits on a per-request monitor until the reply handler stores the result
 * in the shared lock map and pulses it, or two minutes pass. The singleton is created on first use
 * of the closed generic type and schedules its own flush timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PellaLor.Common;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Net.Distributed.Messaging.Commands;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.Data.Statistics;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.UserDirectory;

namespace PellaLor.Enterprise.Data
{
    /// <summary>
    /// The statistics manager monitors the incoming clients and calculates the correct incremental statistics load required for the statistics database.
    /// </summary>
    public sealed class StatisticsManager<TUserDirectory, TUserType> : ExDisposable, IStatisticsProvider, IDistributedObject, IClusterAwareObject, ISingleton
        where TUserDirectory : IEnterpriseUserDirectory<TUserType>
        where TUserType : IEnterpriseUser
    {
        #region Variables

        /// <summary>
        /// Tag for broadcasting newly reported containers so that receiving nodes buffer them for
        /// their own cached statistics flush.
        /// </summary>
        private const string EVENTTAG_INCREMENT_STATISTICS = "INCSTAT";
        /// <summary>
        /// Tag for server-only commands that add containers to the historical statistics store;
        /// these commands are not sent when historical statistics are disabled.
        /// </summary>
        private const string EVENTTAG_INCREMENT_HISTORICAL_STATISTICS = "INCHISTORICALSTAT";
        /// <summary>
        /// Tag used in both directions of a historical period query: the request goes to the
        /// server, and the reply carrying the list and the lock ID comes back on the same tag.
        /// </summary>
        private const string EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS = "RETHISTORICALSTAT";
        /// <summary>
        /// Same request and reply pattern as the period query tag, used for the top mailbox
        /// ranking.
        /// </summary>
        private const string EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES = "RETHISTORICALTOPMAILBOX";

        /// <summary>
        /// Fallback for the DisableHistoricStatistics setting when the configuration section omits
        /// it, so historical increments are sent unless configuration says otherwise.
        /// </summary>
        private const bool DISABLE_HISTORICAL_STATISTICS = false;
        /// <summary>
        /// Delay between flushes of the buffered containers; each flush schedules the next one this
        /// far after it finishes, so the period grows by however long the flush takes.
        /// </summary>
        private const int INCREMENT_STATISTICS_INTERVAL_MILLISECONDS = 10000; //10 sec

        /// <summary>
        /// Source of per-request lock IDs, advanced with Interlocked.Increment so that concurrent
        /// queries get distinct IDs.
        /// </summary>
        private int _historicalStatLockID;
        /// <summary>
        /// Set only in the constructor from configuration; it stays false when the configuration
        /// file does not exist.
        /// </summary>
        private readonly bool _disableHistoricalStatistics;

        /// <summary>
        /// Maps a request's lock ID first to the monitor object the caller waits on and, once the
        /// reply arrives, to the reply list; every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, object> _historicalStatLockMap = new Dictionary<int, object>();

        #endregion

        /// <summary>
        /// Gets the current StatisticsManager singleton instance.
        /// </summary>
        public static StatisticsManager<TUserDirectory, TUserType> Current
        {
            // Returns the instance created by the static initializer of this closed generic type;
            // each TUserDirectory and TUserType pair gets its own instance, subscriptions and
            // timer.
            get { return _instance; }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticsManager&lt;TUserDirectory, TUserType&gt;" /> class.
        /// </summary>
        StatisticsManager()
        {
            // Registering with the singleton disposer lets it dispose this instance according to
            // DisposeStrategy.
            SingletonDisposer.Current.Register(this);

            // Each tag is published here and subscribed below, so this node can both send and
            // handle all four command types.
            DistributedEventPool.Current.Publish(EVENTTAG_INCREMENT_STATISTICS);
            DistributedEventPool.Current.Publish(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS);
            DistributedEventPool.Current.Publish(EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS);
            DistributedEventPool.Current.Publish(EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES);

            // Received increments are buffered without being sent on, historical increments go
            // straight to the data manager, and the two retrieve handlers serve requests on the
            // server and wake waiting callers on the requesting node.
            DistributedEventPool.Current.Subscribe(EVENTTAG_INCREMENT_STATISTICS, IncrementStatisticsFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS, IncrementHistoricalStatisticsFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS, RetrieveHistoricalStatisticsFired);
            DistributedEventPool.Current.Subscribe(EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES, RetrieveHistoricalTopMailboxesFired);

            // The configuration file name comes from AppSettings and is resolved against the
            // configuration directory.
            var configPath = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
            if (FileHelper.FileExists(configPath))
            {
                using (var configFileManager = new ConfigurationFileManager(configPath))
                {
                    // Only the first Statistics section is read, and the flag falls back to
                    // DISABLE_HISTORICAL_STATISTICS when the key is absent.
                    var configSection = configFileManager.GetSection("Statistics")[0];
                    _disableHistoricalStatistics = configSection.GetBoolean("DisableHistoricStatistics", DISABLE_HISTORICAL_STATISTICS);
                }
            }

            // The first flush runs ten seconds after construction, and IncrementStatisticsTimeout
            // re-arms the timer after each run.
            _taskItem = new TaskItem(DateTime.UtcNow.AddMilliseconds(INCREMENT_STATISTICS_INTERVAL_MILLISECONDS),
                                     IncrementStatisticsTimeout);
            TaskTimer.Current.AddTaskItem(_taskItem);
        }

        #endregion

        #region Methods
        /// <summary>
        /// The statistic manager will cache and increment the data in the data base continuously.
        /// The statistics consist of daily summary statistics for the mailbox and/or mailgroup level.
        /// </summary>
        /// <param name="statContainer">The stat container.</param>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            // Runs the work on another thread and returns at once; distributeData is true because
            // the container was reported on this node, so it is also broadcast.
            AsynchroniousInvoke.FireAndForget(IncrementStatisticsInternal, statContainer, true);
        }
        /// <summary>
        /// The statistic manager will cache and increment the data in the data base continuously.
        /// The statistics consist of daily summary statistics for the mailbox and/or mailgroup level.
        /// </summary>
        /// <param name="statContainer">The statistics container.</param>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            // Array overload with the same fire-and-forget behaviour; the whole array travels as
            // one distributed command.
            AsynchroniousInvoke.FireAndForget(IncrementStatisticsInternal, statContainer, true);
        }

        /// <summary>
        /// Retrieves the period statistics.
        /// </summary>
        /// <param name="startDate">The start date. If set to <c>null</c> the current time is presumed.</param>
        /// <param name="endDate">The end date. <c>null</c> means in the future.</param>
        /// <param name="usergroupID">The usergroup ID. Empty means all groups.</param>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="uniqueID">The unique ID. Empty means all users of the usergroup.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns></returns>
        public PeriodStatisticsList GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid usergroupID, Guid policyGUID, Guid uniqueID, MailDirectionEnum mailDirection)
        {
            // A start date of DateTime.MinValue skips the age check, so the query always goes to
            // the data manager's cached query.
            if (startDate != DateTime.MinValue)
            {
                //calculate difference from timespan between the given values and todays data.
                //This value is necessary to evaluate the datapoint as historical datapoint or cached datapoint.
                if (startDate < DateTime.Today.AddDays(-31))
                {
                    //Historical Statistics
                    PeriodStatisticsList psl = null;


                    // This branch is reached only for start dates more than 31 days before today:
                    // a start 40 days back goes to the server's historical store, while one 10
                    // days back falls through to the cached query. A fresh ID and monitor object
                    // are registered so the reply handler can find this waiting thread.
                    int lockID = Interlocked.Increment(ref _historicalStatLockID);
                    object lockObject = new object();
                    lock (_historicalStatLockMap)
                    {
                        _historicalStatLockMap.Add(lockID, lockObject);
                    }

                    // The monitor is entered before the command is sent, so the reply handler's
                    // Monitor.Enter blocks until Wait below releases it and a pulse cannot arrive
                    // before this thread is waiting.
                    Monitor.Enter(lockObject);
                    // The payload order (start, end, usergroup, policy, unique ID, direction, lock
                    // ID) must match the indexes that RetrieveHistoricalStatisticsFired reads.
                    DistributedEventPool.Current.DistributeCommand(
                        new DistributedEventCommand(EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS, new object[] {
                            startDate, endDate, usergroupID, policyGUID ,uniqueID, mailDirection, lockID },
                                                CommandTypeEnum.ServerOnly | CommandTypeEnum.ResultExpected));

                    // Wait releases the monitor and returns true only if pulsed within two
                    // minutes, by which point the reply handler has replaced the map entry with
                    // the list; on timeout psl stays null.
                    if (Monitor.Wait(lockObject, TimeSpan.FromMinutes(2)))
                    {
                        lock (_historicalStatLockMap)
                        {
                            psl = _historicalStatLockMap[lockID] as PeriodStatisticsList;
                        }
                    }

                    // Releases the monitor taken before sending. Once the entry is removed below,
                    // a reply arriving later fails its lookup in the handler, which logs the
                    // exception.
                    Monitor.Exit(lockObject);
                    
                    lock (_historicalStatLockMap)
                    {
                        _historicalStatLockMap.Remove(lockID);
                    }
                    // Null here means no reply arrived within two minutes.
                    return psl;
                }
            }

            // Recent start dates and DateTime.MinValue are answered directly by the data manager.
            return EnterpriseDataManager.Current.GetPeriodStatistics(startDate, endDate, usergroupID, policyGUID, uniqueID, mailDirection);
        }

        public TopMailboxesStatisticsList GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid policyGuid, Guid usergroupID, MailDirectionEnum mailDirection, ulong numberOfEntries)
        {
            // A start date of DateTime.MinValue skips the historical route, just as in
            // GetPeriodStatistics.
            if (startDate != DateTime.MinValue)
            {
                //calculate difference from timespan between the given values and todays data.
                //This value is necessary to evaluate the datapoint as historical datapoint or cached datapoint.
                if (startDate < DateTime.Today.AddDays(-30))
                {
                    //Historical Statistics
                    TopMailboxesStatisticsList tmbsl = null;

                    // Start dates more than 30 days before today take the server route; the lock
                    // ID and monitor are registered exactly as they are for period statistics.
                    int lockID = Interlocked.Increment(ref _historicalStatLockID);
                    object lockObject = new object();
                    lock (_historicalStatLockMap)
                    {
                        _historicalStatLockMap.Add(lockID, lockObject);
                    }

                    try
                    {
                        // Entering before sending ensures the handler's pulse cannot arrive before
                        // Wait.
                        Monitor.Enter(lockObject);
                        // The payload order (start, end, policy, usergroup, direction, entry
                        // count, lock ID) must match the indexes read in
                        // RetrieveHistoricalTopMailboxesFired.
                        DistributedEventPool.Current.DistributeCommand(
                            new DistributedEventCommand(EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES, new object[] {
                        startDate, endDate, policyGuid, usergroupID, mailDirection, numberOfEntries, lockID },
                                                    CommandTypeEnum.ServerOnly | CommandTypeEnum.ResultExpected));

                        // After a pulse, the map holds the list with usernames already filled in
                        // by the reply handler; on timeout tmbsl stays null.
                        if (Monitor.Wait(lockObject, TimeSpan.FromMinutes(2)))
                        {
                            lock (_historicalStatLockMap)
                            {
                                tmbsl = _historicalStatLockMap[lockID] as TopMailboxesStatisticsList;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        if(ExceptionLog.Enabled)
                        {
                            ExceptionLog.Publish(ex);
                        }

                        // Any exception while sending or waiting is logged and replaced by an
                        // empty list.
                        tmbsl = new TopMailboxesStatisticsList();
                    }
                    finally
                    {
                        if (lockObject != null)
                        {
                            // Releases the monitor and drops the map entry on every path,
                            // including after an exception.
                            Monitor.Exit(lockObject);
                            lock (_historicalStatLockMap)
                            {
                                _historicalStatLockMap.Remove(lockID);
                            }
                        }
                    }
                    
                    // The result is null after a timeout, empty after an exception, and otherwise
                    // the server's ranking.
                    return tmbsl;
                }
            }

            // Recent start dates are answered directly by the data manager.
            return EnterpriseDataManager.Current.GetTopMailboxStatistics(startDate, endDate, policyGuid, usergroupID, mailDirection, numberOfEntries);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Guards _statisticsAyncList between the increment methods that add to it and the timer
        /// flush that empties it.
        /// </summary>
        private readonly IReaderWriterLock _lock = new MonitorReaderWriterLock();
        /// <summary>
        /// Containers waiting for the next flush; IncrementStatisticsTimeout copies and clears this
        /// list.
        /// </summary>
        private readonly List<IStatisticsContainer> _statisticsAyncList = new List<IStatisticsContainer>();
        /// <summary>
        /// The pending flush task, replaced on every reschedule and removed on dispose.
        /// </summary>
        private TaskItem _taskItem;

        private void IncrementStatisticsInternal(IStatisticsContainer statContainer, bool distributeData)
        {
            if(statContainer != null)
            {
                // A container is buffered when it was reported here (distributeData) or when its
                // ProcessingServerID differs from this node's DistributedClientID. A received
                // container stamped with this node's own ID is skipped, so it is not added a
                // second time when the broadcast reaches this node.
                if (distributeData || statContainer.ProcessingServerID != ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).DistributedClientID)
                {
                    using(ReaderWriterLockManager rw = new ReaderWriterLockManager(_lock, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        _statisticsAyncList.Add(statContainer);
                    }
                }
                // Only a call for a locally reported container sends it on; the event handlers
                // pass false, which stops containers from being re-broadcast in a loop.
                if (distributeData)
                {
                    if (EnterpriseDataManager.Current.IsDistributed)
                    {
                        // Sent to servers and clients only in a distributed setup, so that other
                        // nodes buffer it for their own flush.
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_INCREMENT_STATISTICS, statContainer, CommandTypeEnum.ServerAndClients | CommandTypeEnum.Transaction | CommandTypeEnum.Aggregatable));
                    }
                    if (!_disableHistoricalStatistics)
                    {
                        // Historical increments go to the server unless configuration disables
                        // them, whether or not the setup is distributed.
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS, statContainer, CommandTypeEnum.ServerOnly | CommandTypeEnum.Transaction | CommandTypeEnum.Aggregatable));
                    }
                }
            }
        }

        /// <summary>
        /// Array version: applies the same per-element filter under a single lock, and forwards the
        /// whole array as one command.
        /// </summary>
        private void IncrementStatisticsInternal(IStatisticsContainer[] statContainer, bool distributeData)
        {
            if (statContainer != null)
            {
                using(ReaderWriterLockManager rw = new ReaderWriterLockManager(_lock, ReaderWriterLockTypeEnum.ReaderWriterLock))
                {
                    foreach (IStatisticsContainer tmp in statContainer)
                    {
                        if (distributeData || tmp.ProcessingServerID != ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).DistributedClientID)
                        {
                            _statisticsAyncList.Add(tmp);
                        }
                    }
                }
                if (distributeData)
                {
                    if (EnterpriseDataManager.Current.IsDistributed)
                    {
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_INCREMENT_STATISTICS, statContainer, CommandTypeEnum.ServerAndClients | CommandTypeEnum.Transaction | CommandTypeEnum.Aggregatable));
                    }
                    if (!_disableHistoricalStatistics)
                    {
                        DistributedEventPool.Current.DistributeCommand(new DistributedEventCommand(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS, statContainer, CommandTypeEnum.ServerOnly | CommandTypeEnum.Transaction | CommandTypeEnum.Aggregatable));
                    }
                }
            }
        }

        private void IncrementStatisticsTimeout()
        {
            // After disposal the timer is not re-armed, which ends the flush cycle.
            if (!IsDisposed && TaskTimer.Current != null)
            {
                // The task item that fired is removed before any work starts; a new one is created
                // at the end.
                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);

                try
                {
                    List<IStatisticsContainer> sortListObject = null;

                    // Copying and clearing under the writer lock hands this batch to the flush
                    // while producers keep adding to the emptied list. If persisting the batch
                    // throws, it is not queued again.
                    using(ReaderWriterLockManager rw = new ReaderWriterLockManager(_lock, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        sortListObject = new List<IStatisticsContainer>(_statisticsAyncList);
                        _statisticsAyncList.Clear();
                    }

                    // An empty batch causes no data manager call.
                    if (sortListObject.Count != 0)
                    {
                        // Sort list for detecting data containers with different time stamps. That way the data will be in an
                        // incremental order to be persisted and not just in whatever random order the processing server has added them.
                        sortListObject.Sort();

                        // A single call persists the whole sorted batch.
                        EnterpriseDataManager.Current.IncrementStatistics(sortListObject.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged as fatal but not rethrown, so the timer is still re-armed
                    // below.
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Fatal);
                    }
                }

                if (TaskTimer.Current != null)
                {
                    // Re-arms the timer ten seconds after this flush finished.
                    _taskItem = new TaskItem(DateTime.UtcNow.AddMilliseconds(INCREMENT_STATISTICS_INTERVAL_MILLISECONDS),
                                             IncrementStatisticsTimeout);
                    TaskTimer.Current.AddTaskItem(_taskItem);
                }
            }
        }

        /// <summary>
        /// Handles broadcast increments from other nodes with distributeData false, so the
        /// container is buffered subject to the server ID filter but never sent on; payloads of any
        /// other type are ignored.
        /// </summary>
        private void IncrementStatisticsFired(object sender, EventArgs e)
        {
            ObjectEventArgs changeEvent = e as ObjectEventArgs;
            if(changeEvent != null)
            {
                if (changeEvent.Result is IStatisticsContainer)
                {
                    IncrementStatisticsInternal(changeEvent.Result as IStatisticsContainer, false);
                }
                else if (changeEvent.Result is IStatisticsContainer[])
                {
                    IncrementStatisticsInternal(changeEvent.Result as IStatisticsContainer[], false);
                }
            }
        }

        /// <summary>
        /// Handles historical increments on the server: single containers are written directly,
        /// while arrays are sorted first, as in the cached flush, so they are applied in order.
        /// </summary>
        private void IncrementHistoricalStatisticsFired(object sender, EventArgs e)
        {
            ObjectEventArgs changeEvent = e as ObjectEventArgs;
            if (changeEvent != null)
            {
                if (changeEvent.Result is IStatisticsContainer)
                {
                    EnterpriseDataManager.Current.IncrementHistoricalStatistics(changeEvent.Result as IStatisticsContainer);
                }
                else if (changeEvent.Result is IStatisticsContainer[])
                {
                    List<IStatisticsContainer> sortListObject = new List<IStatisticsContainer>(changeEvent.Result as IStatisticsContainer[]);
                    sortListObject.Sort();
                    EnterpriseDataManager.Current.IncrementHistoricalStatistics(sortListObject.ToArray());
                }
            }
        }

        /// <summary>
        /// Serves both halves of a historical period query: with FeedbackObjectEventArgs this node
        /// runs the query and sets the client-only reply, and otherwise it receives the reply and
        /// wakes the waiting caller.
        /// </summary>
        private void RetrieveHistoricalStatisticsFired(object sender, EventArgs e)
        {
            object[] result = null;

            if(e is FeedbackObjectEventArgs)
            {
                // Request indexes 0 to 5 are the query parameters, and index 6 is the caller's
                // lock ID, which is echoed in the reply.
                result = (e as FeedbackObjectEventArgs).Result as object[];
                PeriodStatisticsList psl = EnterpriseDataManager.Current.GetHistoricalPeriodStatistics(
                    Convert.ToDateTime(result[0]), Convert.ToDateTime(result[1]),
                    (Guid)result[2], (Guid)result[3], (Guid)result[4], (MailDirectionEnum)result[5]);

                (e as FeedbackObjectEventArgs).FeedbackResult = new DistributedEventCommand(EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS, new object[] { psl, result[6] }, CommandTypeEnum.ClientOnly);
            }
            else
            {
                // The reply payload is the list followed by the lock ID.
                result = (e as ObjectEventArgs).Result as object[];

                object lockObject = null;
                try
                {
                    int lockID = Convert.ToInt32(result[1]);
                    lock (_historicalStatLockMap)
                    {
                        // The monitor object is fetched and its entry replaced by the list under
                        // the map lock before pulsing, so the caller finds the list when it wakes.
                        // An unknown lock ID, as after a timeout, throws here and is logged.
                        lockObject = _historicalStatLockMap[lockID];
                        _historicalStatLockMap[lockID] = result[0];
                    }
                    // Entering blocks until the caller is inside Monitor.Wait; Pulse then lets the
                    // caller resume once Exit in the finally block releases the monitor.
                    Monitor.Enter(lockObject);
                    Monitor.Pulse(lockObject);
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
                    if (lockObject != null)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            result = null;
        }

        /// <summary>
        /// Same request and reply pattern as RetrieveHistoricalStatisticsFired, for the top mailbox
        /// query, with usernames added on the requesting node.
        /// </summary>
        private void RetrieveHistoricalTopMailboxesFired(object sender, EventArgs e)
        {
            object[] result = null;

            if (e is FeedbackObjectEventArgs)
            {
                result = (e as FeedbackObjectEventArgs).Result as object[];
                // Request indexes 0 to 5 are the query parameters, and index 6 is the lock ID
                // echoed in the reply.
                TopMailboxesStatisticsList tmbsl = EnterpriseDataManager.Current.GetHistoricalTopMailboxStatistics(
                    Convert.ToDateTime(result[0]), Convert.ToDateTime(result[1]),
                    (Guid)result[2], (Guid)result[3], (MailDirectionEnum)result[4], Convert.ToUInt64(result[5]));

                (e as FeedbackObjectEventArgs).FeedbackResult = new DistributedEventCommand(EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES, new object[] { tmbsl, result[6] }, CommandTypeEnum.ClientOnly);
            }
            else
            {
                result = (e as ObjectEventArgs).Result as object[];

                object lockObject = null;
                TopMailboxesStatisticsList tmbsl = null;
                try
                {
                    int lockID = Convert.ToInt32(result[1]);
                    lock (_historicalStatLockMap)
                    {
                        lockObject = _historicalStatLockMap[lockID];
                    }

                    tmbsl = result[0] as TopMailboxesStatisticsList;

                    // Each entry's processing, blocking and ignoring unique IDs are matched
                    // against every user in the directory, so the cost grows with the number of
                    // users times the number of entries.
                    var userDir = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<TUserDirectory, TUserType>>(true).Current;

                    foreach (IUser user in (userDir.AllUsers))
                    {
                        foreach (TopMailboxesStatistics tmbs in tmbsl)
                        {
                            if (tmbs.ProcessingUniqueID == user.UniqueID)
                            {
                                tmbs.ProcessingUsername = user.Username;
                            }
                            if (tmbs.BlockingUniqueID == user.UniqueID)
                            {
                                tmbs.BlockingUsername = user.Username;
                            }
                            if (tmbs.IgnoringUniqueID == user.UniqueID)
                            {
                                tmbs.IgnoringUsername = user.Username;
                            }
                        }
                    }

                    lock (_historicalStatLockMap)
                    {
                        // The list with usernames filled in replaces the monitor object before the
                        // pulse, so the waiting caller picks up the list.
                        _historicalStatLockMap[lockID] = tmbsl;
                    }
                    
                    // Blocks until the caller is waiting, then pulses it; the finally block
                    // releases the monitor.
                    Monitor.Enter(lockObject);
                    Monitor.Pulse(lockObject);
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
                    if (lockObject != null)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            result = null;
        }

        #region IClusterAwareObject

        /// <summary>
        /// Determines whether this object is master of all the published update messages of the implementing object.
        /// </summary>
        /// <value><c>true</c> if this object is master of the cluster; otherwise, <c>false</c>.</value>
        public bool IsClusterMaster
        {
            // This manager never reports itself as cluster master.
            get { return false; }
        }

        /// <summary>
        /// Gets a string collection of cluster object keys, which this object has initialized the preload for.
        /// </summary>
        /// <value>The cluster object keys.</value>
        public string[] ClusterObjectKeys
        {
            // No cluster object keys are preloaded, and the update callback below does nothing.
            get { return null; }
        }

        /// <summary>
        /// Called when a cluster object update in the serialized cache has occurred.
        /// </summary>
        /// <param name="clusterObjectKey">The cluster object key of the update.</param>
        public void OnClusterObjectUpdateCallback(string clusterObjectKey)
        {
        }

        #endregion IClusterAwareObject

        #endregion

        #region runtime overrides

        /// <summary>
        /// Executes code which will be called when the object is disposed by "Dispose"
        /// or by the desctructor.
        /// </summary>
        /// <param name="disposing">Object is called from "Dispose"</param>
        protected override void Dispose(bool disposing)
                   {
                       if(disposing)
                       {
                            // The timer is removed only when one exists, the shutdown flag is not
                            // set and the task timer is still present.
                            if (_taskItem != null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
                            {
                                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
                            }

                            if(DistributedEventPool.Current != null)
                            {
                                DistributedEventPool.Current.UnPublish(EVENTTAG_INCREMENT_STATISTICS);
                                DistributedEventPool.Current.UnPublish(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS);
                            }
                       }
                   }
        #endregion

        #region Properties
        /// <summary>
        /// Created by the static initializer of the closed generic type, which runs the
        /// constructor: event registration, the configuration read and the first timer.
        /// </summary>
        private static readonly StatisticsManager<TUserDirectory, TUserType> _instance = new StatisticsManager<TUserDirectory, TUserType>();

        /// <summary>
        /// Gets the strategy by which the object is to be disposed by the singleton disposer.
        /// </summary>
        /// <value>The dispose strategy.</value>
        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            // The singleton disposer disposes this instance when the application ends.
            get { return SingletonDisposeStrategyEnum.OnAppEnd; }
        }
        #endregion

    }
}
