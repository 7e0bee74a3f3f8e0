/*
 * Collects mail statistics containers, forwards them across the cluster and writes them in batches
 * to SMTPDataManager. It also answers statistics queries locally or, for older ranges, by a
 * request and reply over the distributed event pool. Containers wait in a list guarded by a writer
 * lock, and a timer task that reschedules itself drains that list every 10 seconds. Historical
 * queries park the calling thread on a lock object stored in _historicalStatLockMap, and the reply
 * handler puts the result in that entry and pulses the lock.
 */
namespace PellaLor.SMTP.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Threading;
    using PellaLor.Common;
    using PellaLor.Common.Data.Schemas;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Net.Distributed.Messaging;
    using PellaLor.Common.Net.Distributed.Messaging.Commands;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Reflection;
    using PellaLor.Common.Threading;
    using PellaLor.Common.UserDirectory;
    using PellaLor.SMTP.UserDirectory;

    public sealed partial class StatisticsManager : IDistributedObject, IStatisticsProvider, IDisposable, ISingleton
    {
        /// <summary>
        /// Tags of the four distributed command kinds: the increment tags carry containers, and the
        /// retrieve tags carry request and reply arrays.
        /// </summary>
        private const string EVENTTAG_INCREMENT_STATISTICS = "INCSTAT";

        private const string EVENTTAG_INCREMENT_HISTORICAL_STATISTICS = "INCHISTORICALSTAT";

        private const string EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS = "RETHISTORICALSTAT";

        private const string EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES = "RETHISTORICALTOPMAILBOX";

        private const Boolean DISABLE_HISTORICAL_STATISTICS = false;

        /// <summary>
        /// Delay between flushes of the pending list; each run of IncrementStatisticsTimeout
        /// schedules the next one this far ahead.
        /// </summary>
        private const Int32 INCREMENT_STATISTICS_INTERVAL_MILLISECONDS = 10000;

        private Boolean _disposed = false;

        /// <summary>
        /// Request id counter; Interlocked.Increment gives each historical query its own key in
        /// _historicalStatLockMap, starting at 1.
        /// </summary>
        private Int32 _historicalStatLockID = 0;

        /// <summary>
        /// Per request id, holds the lock object the caller waits on until the reply handler
        /// replaces it with the result; the caller removes the entry when done. Every access locks
        /// the dictionary itself.
        /// </summary>
        private readonly Dictionary<Int32, Object> _historicalStatLockMap;

        /// <summary>
        /// When true, locally raised containers are not sent as INCHISTORICALSTAT commands.
        /// </summary>
        private readonly Boolean _disableHistoricalStatistics;

        /// <summary>
        /// Guards _statisticsAyncList; every access in this class takes it as a writer.
        /// </summary>
        private readonly IReaderWriterLock _lock;

        /// <summary>
        /// The pending flush on TaskTimer; each flush replaces it, and Dispose removes it.
        /// </summary>
        private TaskTimer.TaskItem _taskItem;

        /// <summary>
        /// Containers waiting for the next flush, in arrival order.
        /// </summary>
        private readonly List<IStatisticsContainer> _statisticsAyncList;

        private static readonly StatisticsManager _instance;

        /// <summary>
        /// Creates the one instance before Current is first read.
        /// </summary>
        static StatisticsManager()
        {
            _instance = new StatisticsManager();
        }

        public static StatisticsManager Current
        {
            get
            {
                return StatisticsManager._instance;
            }
        }

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get
            {
                return SingletonDisposeStrategyEnum.Manual;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the same teardown as Dispose when the instance was never disposed explicitly.
        /// </summary>
        ~StatisticsManager()
        {
            this.Dispose(false);
        }

        #endregion

        #region IStatisticsProvider Members

        /// <summary>
        /// Queues and distributes on another path through AsynchroniousInvoke. Passing true marks the data
        /// as raised on this server, so it is also sent to the cluster.
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer statContainer)
        {
            AsynchroniousInvoke.FireAndForget(new Action<IStatisticsContainer, Boolean>(this.IncrementStatisticsInternal),
                statContainer,
                true);
        }

        /// <summary>
        /// The array form queues the whole batch under one lock and distributes it as one command.
        /// </summary>
        public void IncrementStatistics(IStatisticsContainer[] statContainer)
        {
            AsynchroniousInvoke.FireAndForget(new Action<IStatisticsContainer[], Boolean>(this.IncrementStatisticsInternal),
                statContainer,
                true);
        }

        public PeriodStatisticsEx GetPeriodStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, Guid uniqueId)
        {
            PeriodStatisticsEx periodStatistics;
            Int32 lockID;
            Object lockObj;

            // Ranges starting more than 31 days before today go to the cluster's historical store;
            // later starts, and DateTime.MinValue, are served locally. For example, a start 40
            // days back goes remote and one 10 days back stays local.
            if (startDate != DateTime.MinValue && startDate < DateTime.Today.AddDays(-31))
            {
                periodStatistics = null;
                lockID = Interlocked.Increment(ref this._historicalStatLockID);

                // The lock object is registered under the new id before the command is sent, so
                // the reply handler can find it.
                lockObj = new Object();
                lock (this._historicalStatLockMap)
                {
                    this._historicalStatLockMap.Add(lockID, lockObj);
                }

                // The lock is taken before the command is distributed, so a reply that arrives
                // early blocks in Monitor.Enter until Wait releases the lock, and its Pulse cannot
                // be lost.
                Monitor.Enter(lockObj);
                DistributedEventPool.Current.DistributeCommand(
                    new DistributedEventCommand(
                        StatisticsManager.EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS,
                        new Object[] { startDate, endDate, userGroupId, uniqueId, lockID },
                        CommandTypeEnum.adServerOnly | CommandTypeEnum.adResultExpected));
            }
            else
            {
                return SMTPDataManager.Current.GetPeriodStatistics(startDate, endDate, userGroupId, uniqueId);
            }

            // Waits up to two minutes for the pulse; on timeout the result stays null. After a
            // pulse the entry holds the reply, and the as cast gives null when that reply is not a
            // PeriodStatisticsEx.
            if (Monitor.Wait(lockObj, new TimeSpan(0, 2, 0)))
            {
                lock (this._historicalStatLockMap)
                {
                    periodStatistics = this._historicalStatLockMap[lockID] as PeriodStatisticsEx;
                }
            }

            // Wait reacquires the lock in both cases, so it is released here before the entry is
            // dropped. A reply arriving after removal finds no key, and its handler only logs the
            // exception.
            Monitor.Exit(lockObj);
            lock (this._historicalStatLockMap)
            {
                this._historicalStatLockMap.Remove(lockID);
            }

            return periodStatistics;
        }

        public TopMailboxStatisticsEx GetTopMailboxStatistics(DateTime startDate, DateTime endDate, Guid userGroupId, UInt64 numberOfEntries)
        {
            TopMailboxStatisticsEx periodStatistics;
            Int32 lockID;
            Object lockObj;

            // Same request and reply scheme as GetPeriodStatistics, but the remote threshold is 30
            // days before today.
            if (startDate != DateTime.MinValue && startDate < DateTime.Today.AddDays(-30))
            {
                periodStatistics = null;
                lockID = Interlocked.Increment(ref this._historicalStatLockID);

                lockObj = new Object();
                lock (this._historicalStatLockMap)
                {
                    this._historicalStatLockMap.Add(lockID, lockObj);
                }

                try
                {
                    Monitor.Enter(lockObj);
                    DistributedEventPool.Current.DistributeCommand(
                        new DistributedEventCommand(
                            StatisticsManager.EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES,
                            new Object[] { startDate, endDate, userGroupId, numberOfEntries, lockID },
                            CommandTypeEnum.adServerOnly | CommandTypeEnum.adResultExpected));

                    if (Monitor.Wait(lockObj, new TimeSpan(0, 2, 0)))
                    {
                        lock (this._historicalStatLockMap)
                        {
                            periodStatistics = this._historicalStatLockMap[lockID] as TopMailboxStatisticsEx;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex);
                    }

                    // If sending or waiting throws, the exception is logged and an empty result is
                    // returned instead of null; a plain timeout still returns null.
                    periodStatistics = new TopMailboxStatisticsEx();
                }
                finally
                {
                    // Releases the lock and drops the request entry whether the wait succeeded,
                    // timed out or threw.
                    if (lockObj != null)
                    {
                        Monitor.Exit(lockObj);
                        lock (this._historicalStatLockMap)
                        {
                            this._historicalStatLockMap.Remove(lockID);
                        }
                    }
                }

                return periodStatistics;
            }
            else
            {
                return SMTPDataManager.Current.GetTopMailboxStatistics(startDate, endDate, userGroupId, numberOfEntries);
            }
        }

        /// <summary>
        /// Queues one container for the next flush and, when it was raised on this server, forwards
        /// it. distributeData is true for local calls and false for containers received from the
        /// cluster. A received container is queued only if another server processed it, because
        /// this server's own containers were queued when raised. Example: with DistributedClientID
        /// 5, a received container with ProcessingServerID 5 is skipped and one with 7 is queued.
        /// </summary>
        private void IncrementStatisticsInternal(IStatisticsContainer statContainer, Boolean distributeData)
        {
            if (statContainer != null)
            {
                if (distributeData || (!distributeData && statContainer.ProcessingServerID != Engine.Current.DistributedClientID))
                {
                    // All data has to be process due to it can arrive when parallel shutdown process is in progress.
                    using (ReaderWriterLockManager lm = new ReaderWriterLockManager(this._lock, ReaderWriterLockTypeEnum.Writer))
                    {
                        this._statisticsAyncList.Add(statContainer);
                    }
                }

                // Only locally raised data is forwarded, so received containers are never sent on
                // again.
                if (distributeData)
                {
                    // INCSTAT goes to the server and clients only when the data manager runs
                    // distributed. INCHISTORICALSTAT goes to the server alone unless historical
                    // statistics are disabled.
                    if (SMTPDataManager.Current.IsDistributed)
                    {
                        DistributedEventPool.Current.DistributeCommand(
                            new DistributedEventCommand(
                                StatisticsManager.EVENTTAG_INCREMENT_STATISTICS,
                                statContainer,
                                CommandTypeEnum.adServerAndClients | CommandTypeEnum.adTransaction | CommandTypeEnum.adAggregatable));
                    }

                    if (!this._disableHistoricalStatistics)
                    {
                        DistributedEventPool.Current.DistributeCommand(
                            new DistributedEventCommand(
                                StatisticsManager.EVENTTAG_INCREMENT_HISTORICAL_STATISTICS,
                                statContainer,
                                 CommandTypeEnum.adServerOnly | CommandTypeEnum.adTransaction | CommandTypeEnum.adAggregatable));
                    }
                }
            }
        }

        /// <summary>
        /// Batch form of the method above: the filter runs for each element under one writer lock,
        /// and the array is distributed as a single command.
        /// </summary>
        private void IncrementStatisticsInternal(IStatisticsContainer[] statContainer, Boolean distributeData)
        {
            if (statContainer != null)
            {
                ReaderWriterLockManager lockManager = new ReaderWriterLockManager(this._lock, ReaderWriterLockTypeEnum.Writer);
                try
                {
                    foreach (IStatisticsContainer sc in statContainer)
                    {
                        if (distributeData || (!distributeData && sc.ProcessingServerID != Engine.Current.DistributedClientID))
                        {
                            // All data has to be process due to it can arrive when parallel shutdown process is in progress.
                            this._statisticsAyncList.Add(sc);
                        }
                    }
                }
                finally
                {
                    // Released in finally, so an exception while iterating cannot leave the writer
                    // lock held.
                    lockManager.Dispose();
                }

                if (distributeData)
                {
                    if (SMTPDataManager.Current.IsDistributed)
                    {
                        DistributedEventPool.Current.DistributeCommand(
                            new DistributedEventCommand(
                                StatisticsManager.EVENTTAG_INCREMENT_STATISTICS,
                                statContainer,
                                CommandTypeEnum.adServerAndClients | CommandTypeEnum.adTransaction | CommandTypeEnum.adAggregatable));
                    }

                    if (!this._disableHistoricalStatistics)
                    {
                        DistributedEventPool.Current.DistributeCommand(
                            new DistributedEventCommand(
                                StatisticsManager.EVENTTAG_INCREMENT_HISTORICAL_STATISTICS,
                                statContainer,
                                CommandTypeEnum.adServerOnly | CommandTypeEnum.adTransaction | CommandTypeEnum.adAggregatable));
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the pending list and reschedules itself. The current task item is removed first.
        /// The list is then copied and cleared under the writer lock, so producers wait only for
        /// the copy and not for the database write.
        /// </summary>
        private void IncrementStatisticsTimeout()
        {
            if (!this._disposed && TaskTimer.Current != null)
            {
                TaskTimer.Current.RemoveTaskItem(ref this._taskItem, true);

                try
                {
                    List<IStatisticsContainer> statContainer = null;

                    using (ReaderWriterLockManager lm = new ReaderWriterLockManager(this._lock, ReaderWriterLockTypeEnum.Writer))
                    {
                        statContainer = new List<IStatisticsContainer>(this._statisticsAyncList);
                        this._statisticsAyncList.Clear();
                    }

                    if (statContainer != null && statContainer.Count > 0)
                    {
                        // Containers are sorted with their own comparison before the batch goes to
                        // SMTPDataManager. If sorting or the write throws, the exception is logged
                        // as critical and the batch already taken from the list is not queued
                        // again.
                        statContainer.Sort();
                        SMTPDataManager.Current.IncrementStatistics(statContainer.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.Critical);
                    }
                }

                // Rescheduling comes after the catch, so a failed flush does not end the cycle.
                // The cycle ends once the instance is disposed or TaskTimer.Current is null.
                if (TaskTimer.Current != null)
                {
                    this._taskItem = new TaskTimer.TaskItem(
                        DateTime.Now.AddMilliseconds(StatisticsManager.INCREMENT_STATISTICS_INTERVAL_MILLISECONDS),
                        new TaskTimerItemNoParamCallback(this.IncrementStatisticsTimeout));

                    TaskTimer.Current.AddTaskItem(this._taskItem);
                }
            }
        }

        /// <summary>
        /// Takes a container or an array from the event argument and queues it with distributeData
        /// false, so it is not forwarded again; any other result type is ignored.
        /// </summary>
        private void IncrementStatisticsFired(object sender, EventArgs e)
        {
            if ((e as ObjectEventArgs).Result is IStatisticsContainer)
            {
                this.IncrementStatisticsInternal((e as ObjectEventArgs).Result as IStatisticsContainer, false);
            }
            else if ((e as ObjectEventArgs).Result is IStatisticsContainer[])
            {
                this.IncrementStatisticsInternal((e as ObjectEventArgs).Result as IStatisticsContainer[], false);
            }
        }

        private void IncrementHistoricalStatisticsFired(object sender, EventArgs e)
        {
            // Historical writes run with ThreadPriorityChanger set to Lowest for the span of this
            // using block.
            using (new ThreadPriorityChanger(ThreadPriority.Lowest))
            {
                if ((e as ObjectEventArgs).Result is IStatisticsContainer)
                {
                    SMTPDataManager.Current.IncrementHistoricalStatistics((e as ObjectEventArgs).Result as IStatisticsContainer);
                }
                else if ((e as ObjectEventArgs).Result is IStatisticsContainer[])
                {
                    // An array is copied to a list and sorted before the write, as in the flush
                    // path.
                    List<IStatisticsContainer> list = new List<IStatisticsContainer>((e as ObjectEventArgs).Result as IStatisticsContainer[]);
                    list.Sort();
                    SMTPDataManager.Current.IncrementHistoricalStatistics(list.ToArray());
                }
            }
        }

        /// <summary>
        /// Serves both sides of a historical query. With FeedbackObjectEventArgs this node answers
        /// a request whose array holds start, end, user group id, unique id and request id. Its
        /// reply, addressed to clients only, carries the statistics and the same request id.
        /// Otherwise this node receives a reply whose array holds the result and the request id.
        /// </summary>
        private void RetrieveHistoricalStatisticsFired(object sender, EventArgs e)
        {
            Object[] o;

            if (e is FeedbackObjectEventArgs)
            {
                o = (e as FeedbackObjectEventArgs).Result as Object[];

                PeriodStatisticsEx ps = SMTPDataManager.Current.GetHistoricalPeriodStatistics(
                    Convert.ToDateTime(o[0]), Convert.ToDateTime(o[1]), (Guid)o[2], (Guid)o[3]);

                (e as FeedbackObjectEventArgs).FeedbackResult =
                    new DistributedEventCommand(
                        StatisticsManager.EVENTTAG_RETRIEVE_HISTORICAL_STATISTICS,
                        new Object[] { ps, o[4] },
                        CommandTypeEnum.adClientOnly);
            }
            else
            {
                o = (e as ObjectEventArgs).Result as Object[];
                Object lockObje = null;
                try
                {
                    // Swaps the waiting caller's lock object for the result, then pulses it to
                    // wake the caller in GetPeriodStatistics. If the key is gone because the
                    // caller timed out, the lookup throws, the exception is logged and nothing is
                    // pulsed.
                    Int32 key = Convert.ToInt32(o[1]);
                    lock (this._historicalStatLockMap)
                    {
                        lockObje = this._historicalStatLockMap[key];
                        this._historicalStatLockMap[key] = o[0];
                    }
                    Monitor.Enter(lockObje);
                    Monitor.Pulse(lockObje);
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
                    // Monitor.Exit runs only when the lock object was found; the woken caller
                    // continues only after this release.
                    if (lockObje != null)
                    {
                        Monitor.Exit(lockObje);
                    }
                }
            }

            o = null;
        }

        /// <summary>
        /// Same two roles as RetrieveHistoricalStatisticsFired, for top-mailbox queries; the
        /// request's fourth element is the number of entries.
        /// </summary>
        private void RetrieveHistoricalTopMailboxesFired(object sender, EventArgs e)
        {
            Object[] o;

            if (e is FeedbackObjectEventArgs)
            {
                o = (e as FeedbackObjectEventArgs).Result as Object[];

                TopMailboxStatisticsEx ps = SMTPDataManager.Current.GetHistoricalTopMailboxStatistics(
                    Convert.ToDateTime(o[0]), Convert.ToDateTime(o[1]), (Guid)o[2], Convert.ToUInt64(o[3]));

                (e as FeedbackObjectEventArgs).FeedbackResult =
                    new DistributedEventCommand(
                        StatisticsManager.EVENTTAG_RETRIEVE_HISTORICAL_TOPMAILBOXES,
                        new Object[] { ps, o[4] },
                        CommandTypeEnum.adClientOnly);
            }
            else
            {
                o = (e as ObjectEventArgs).Result as Object[];
                Object lockObj = null;
                TopMailboxStatisticsEx tms = null;
                try
                {
                    Int32 key = Convert.ToInt32(o[1]);
                    lock (this._historicalStatLockMap)
                    {
                        lockObj = this._historicalStatLockMap[key];
                    }
                    tms = o[0] as TopMailboxStatisticsEx;
                    // Before handing the result over, fills the processing, blocking and ignoring
                    // user names of each row by matching unique ids against every directory user,
                    // so the work grows with users times rows. If the reply holds no
                    // TopMailboxStatisticsEx, the loop throws, the exception is logged and the
                    // caller is not pulsed. That caller returns null after its two-minute timeout.
                    List<IPluginUser> userDir = ObjectContainer.ResolveSingleton<UserDirectoryProvider>().Current.AllUsers;
                    foreach (IUser u in userDir)
                    {
                        foreach (TopMailboxStatistics.MailboxRow mr in tms.Mailbox.Rows)
                        {
                            if (mr.processingUniqueID == u.UniqueID)
                            {
                                mr.processingUsername = u.Username;
                            }

                            if (mr.blockingUniqueID == u.UniqueID)
                            {
                                mr.blockingUsername = u.Username;
                            }

                            if (mr.ignoringUniqueID == u.UniqueID)
                            {
                                mr.ignoringUsername = u.Username;
                            }
                        }
                    }

                    // The entry is replaced only after the names are filled, so the woken caller
                    // never reads a partly filled result.
                    lock (this._historicalStatLockMap)
                    {
                        this._historicalStatLockMap[key] = tms;
                    }
                    Monitor.Enter(lockObj);
                    Monitor.Pulse(lockObj);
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
                    if (lockObj != null)
                    {
                        Monitor.Exit(lockObj);
                    }
                }
            }

            o = null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Runs its body only once; later calls do nothing. During shutdown the task item is not
        /// removed. Only the two increment tags are unpublished. GC.SuppressFinalize keeps the
        /// finalizer from repeating this teardown.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                this._disposed = true;

                if (this._taskItem != null && !Configuration.ShutdownFlag && TaskTimer.Current != null)
                {
                    TaskTimer.Current.RemoveTaskItem(ref this._taskItem, true);
                }

                if (DistributedEventPool.Current != null)
                {
                    DistributedEventPool.Current.UnPublish(EVENTTAG_INCREMENT_STATISTICS);
                    DistributedEventPool.Current.UnPublish(EVENTTAG_INCREMENT_HISTORICAL_STATISTICS);
                }

                GC.SuppressFinalize(this);
            }
        }

        #endregion
    }
}
