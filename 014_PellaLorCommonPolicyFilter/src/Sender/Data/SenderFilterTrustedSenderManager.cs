/*
 * Keeps a single reference-counted proxy to the trusted-sender data provider loaded from the
 * Plugins folder. Callers get it through Current, which builds it once or adds a reference.
 * Provider calls run under the shared reader lock, while creating the instance and changing the
 * per-policy retention map take the writer lock. A timer task runs RetentionDeleteCallback, which
 * calls CleanUp for every registered policy with its retention days and then schedules the next
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PellaLor.Common.Data;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Security;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Policy.Filter.Sender.Data
{
    /// <summary>
    /// database procxy for trusted sender filter
    /// </summary>
    internal sealed class SenderFilterTrustedSenderManager : ReferenceCounter, ITrustedSenderFilterDataManager
    {
        internal const string DATABASE_LOGICAL_NAME = "SenderFilterTrustedSender";

        private TaskItem _taskItem;

        private static SenderFilterTrustedSenderManager _instance;

        private readonly static IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        private ITrustedSenderFilterDataProvider _database;

        private readonly Dictionary<Guid, int> _policyRetentionMap = new Dictionary<Guid, int>();

        internal SenderFilterTrustedSenderManager()
        {
            // init TrustedSenderFilter database manager (for creation and update)
            _database = DataProviderInfo.GetDatabaseProvider<ITrustedSenderFilterDataProvider>(Path.Combine(Configuration.AssemblyPath, "Plugins"), false);

            Start();
        }

        private void Start()
        {
            // Removing any pending item first means a restart replaces the scheduled run instead
            // of adding a second one.
            Stop();
            if (!Configuration.ShutdownFlag)
            {
                // Today at midnight plus 30.5 hours is 06:30 tomorrow, so a start at 14:00 or at
                // 03:00 both run next at 06:30 the following day.
                _taskItem = new TaskItem(DateTime.Today.AddHours(30.5), RetentionDeleteCallback);
                TaskTimer.Current.AddTaskItem(_taskItem);
            }
        }

        private void Stop()
        {
            if (_taskItem != null && !Configuration.ShutdownFlag)
            {
                TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
            }
        }

        internal static SenderFilterTrustedSenderManager Current
        {
            get
            {
                // get database: multi-thread safe
                if (_instance == null)
                {
                    // This is double-checked creation: the first null test runs without a lock, so
                    // it is repeated under the writer lock.
                    using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        // re-check
                        if (_instance == null)
                        {
                            _instance = new SenderFilterTrustedSenderManager();
                        }
                        else
                        {
                            // Another thread created the instance between the two checks, so this
                            // caller only adds a reference; the thread that constructs it does not
                            // call AddReference.
                            _instance.AddReference();
                        }
                    }
                }
                else
                {
                    _instance.AddReference();
                }

                return _instance;
            }
        }

        public void Register(Guid policyGuid, int retentionDays)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Dictionary.Add throws ArgumentException if the policy is already registered, so
                // each policy must be unregistered before it is registered again.
                _policyRetentionMap.Add(policyGuid, retentionDays);
            }
        }

        public void UnRegister(Guid policyGuid)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Removing a policy that was never registered does nothing.
                _policyRetentionMap.Remove(policyGuid);
            }
        }

        protected override void DisposeReference(bool disposing)
        {
            Stop();
            if (_database != null)
            {
                _database.Dispose();
                _database = null;
            }
            // Clearing the static field makes the next Current call construct a new manager with a
            // fresh provider and timer.
            _instance = null;
        }

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.SelfMaintained; }
        }

        #region public method: AddTrustedSender

        public void AddTrustedSender(Guid policyGuid, Guid uniqueUserID, string recipientEmailAddress)
        {
            // A reader lock lets provider calls run alongside each other; they are held off only
            // while the writer lock is taken for creation, Register or UnRegister.
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                _database.AddTrustedSender(policyGuid, uniqueUserID, recipientEmailAddress);
            }
        }

        #endregion public method: AddTrustedSender

        #region public method: ClearTrustedSenderList

        /// <summary>
        /// Entfernen der Trusted Sender Liste
        /// </summary>
        public void ClearTrustedSenderList(Guid policyGuid)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                _database.ClearTrustedSenderList(policyGuid);
            }
        }

        #endregion public method: ClearTrustedSenderList

        public void CleanUp(Guid policyGuid, int retentionDays)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                _database.CleanUp(policyGuid, retentionDays);
            }
        }

        public void DeleteUsers(Guid[] uniqueUserIDList)
        {
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                _database.DeleteUsers(uniqueUserIDList);
            }
        }

        #region public method: IsSenderTrustes

        /// <summary>
        /// Prüfung ob ein Sender von diesem Empfänger als sicher gekennzeichnet ist
        /// </summary>
        public bool IsSenderTrusted(Guid receivingUniqueUserID, string senderEmailAddress)
        {
            bool result;
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                // The result is captured inside the lock and returned after the lock is released.
                result = _database.IsSenderTrusted(receivingUniqueUserID, senderEmailAddress);
            }
            return result;
        }

        #endregion public method: IsSenderTrustes

        private void RetentionDeleteCallback()
        {
            // Stop removes the item that has just fired, and Start below schedules the next 06:30
            // run after the cleanup finishes.
            Stop();

            // Holding the reader lock keeps Register and UnRegister from changing the map while it
            // is being enumerated.
            using (new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                foreach (var item in _policyRetentionMap)
                {
                    CleanUp(item.Key, item.Value);
                }
            }

            Start();
        }
    }
}
