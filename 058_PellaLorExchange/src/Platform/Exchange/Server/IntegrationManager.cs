/*
 * Drives integration into the local Exchange server. Each registration operation resolves the
 * ServerDirectory singleton, takes its LocalExchangeServer and delegates to that
 * ExchangeServerInstance. These operations wrap the call in activity-log entries and catch every
 * exception, so callers get a bool instead of a throw. Register and Unregister serialize on a
 * writer lock and manage a named mutex that exists only after a successful Register. Unregister, a
 * repeated Register or Dispose discards that mutex. The instance registers itself with
 * SingletonDisposer when constructed and removes itself on Dispose unless
 * Configuration.ShutdownFlag is set.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Interop.Win32;
using System.Security.AccessControl;
using Microsoft.Win32;
using PellaLor.Common.Platform;
using PellaLor.Common.Threading;
using PellaLor.Common.Policy.Filter;

namespace PellaLor.Exchange.Platform.Exchange.Server
{
    internal sealed class IntegrationManager : ISingleton, IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Named mutex created by a successful Register and null otherwise. It is guarded by
        /// SyncObject and disposed at the start of every Register and Unregister and in Dispose.
        /// </summary>
        private Mutex _eventRegistrationMutex = null;
        #endregion

        #region ISingleton Members

        public SingletonDisposeStrategyEnum DisposeStrategy
        {
            get { return SingletonDisposeStrategyEnum.ImmediateDispose; }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Writer lock shared by Register, Unregister and Dispose, so mutex replacement and server
        /// registration never interleave. It is disposed and set to null at the end of Dispose.
        /// </summary>
        private IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        #endregion

        /// <summary>
        /// Registration with SingletonDisposer ties this object's disposal to the singleton
        /// lifetime; Dispose reverses it unless shutdown is in progress.
        /// </summary>
        internal IntegrationManager()
        {
            SingletonDisposer.Current.Register(this);
        }

        /// <summary>
        /// Three-valued result: Undefined when no ServerDirectory or no local server can be
        /// resolved, otherwise True or False taken from the local instance's own flag.
        /// </summary>
        public TriState SupportsInstallationLifetimeIntegration
        {
            get
            {
                ServerDirectory serverD = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (serverD != null)
                {
                    ExchangeServerInstance serverI = serverD.LocalExchangeServer;

                    if (serverI != null)
                    {
                        if (serverI.SupportsInstallationLifetimeIntegration == false)
                        {
                            return TriState.False;
                        }

                        return TriState.True;
                    }
                }

                return TriState.Undefined;
            }
        }

        /// <summary>
        /// False also covers the case where no directory or local server exists, so a false result
        /// does not by itself mean an existing server is unintegrated.
        /// </summary>
        public bool IsIntegrated
        {
            get
            {
                ServerDirectory serverD = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (serverD != null)
                {
                    ExchangeServerInstance serverI = serverD.LocalExchangeServer;

                    if (serverI != null)
                    {
                        return serverI.CheckIntegrationStatus();
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Lighter variant of Register that takes no lock, creates no mutex and runs no status
        /// check. It returns AddIntegration's result only when the server reports CanIntegrate, and
        /// false otherwise. A missing directory or server is thrown and caught here, reaching the
        /// exception log only as a warning.
        /// </summary>
        internal bool AddRegistration()
        {
            bool retValue = false;

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                    ActivityStatusEnum.Running, "Integration procedure running");

            try
            {
                ServerDirectory directory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (directory != null)
                {
                    ExchangeServerInstance server = directory.LocalExchangeServer;

                    if (server != null)
                    {
                        if (server.CanIntegrate)
                        {
                            retValue = server.AddIntegration();
                        }
                    }
                    else
                    {
                        throw new Exception("Local Exchange instance does not support integration");
                    }
                }
                else
                {
                    throw new Exception("Failed to acquire local Exchange instance");
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
                    ActivityStatusEnum.Running, "Integration procedure finished");

            return retValue;
        }

        /// <summary>
        /// Counterpart of AddRegistration; unlike it, a missing directory or server simply yields
        /// false and nothing is logged.
        /// </summary>
        internal bool RemoveRegistration()
        {
            bool retValue = false;

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                    ActivityStatusEnum.Running, "Integration procedure running");

            try
            {
                ServerDirectory directory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (directory != null)
                {
                    ExchangeServerInstance server = directory.LocalExchangeServer;

                    if (server != null)
                    {
                        if (server.CanIntegrate)
                        {
                            retValue = server.RemoveIntegration();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(ex, ExceptionLevelEnum.Warning);
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
                    ActivityStatusEnum.Running, "Integration procedure finished");

            return retValue;
        }

        /// <summary>
        /// Full integration: registers the local server, creates the named mutex, then re-checks
        /// the integration status. Only when that check passes does it log success and set
        /// ExchangeConfiguration.EventSinkServiceRunning. Each failure step throws an exception
        /// with its own message, which is wrapped in a fixed context exception and logged as an
        /// error.
        /// </summary>
        public bool Register()
        {
            bool retValue = false;

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                    ActivityStatusEnum.Running, "Integration procedure running");

            try
            {
                // The lock is held until the finally block, so concurrent Register, Unregister and
                // Dispose calls wait on each other.
                SyncObject.AcquireWriterLock();

                // Any mutex left from an earlier successful registration is discarded first, so it
                // does not survive a new attempt that fails.
                if (_eventRegistrationMutex != null)
                {
                    _eventRegistrationMutex.Dispose();
                    _eventRegistrationMutex = null;
                }

                ServerDirectory directory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (directory != null)
                {
                    ExchangeServerInstance server = directory.LocalExchangeServer;

                    if (server != null)
                    {
                        if (server.CanIntegrate)
                        {
                            // The key is opened writable because the marker value may be deleted
                            // below. The result is null when the key does not exist, which skips
                            // the cleanup.
                            RegistryKey installationKey = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", true);

                            // One-shot cleanup: the marker value is deleted before acting on it,
                            // so the cleanup runs once per marker written.
                            if (installationKey != null && installationKey.GetValue("SEM4177Fix", null) != null)
                            {
                                installationKey.DeleteValue("SEM4177Fix");

                                // Only for an Exchange2003 server without installation-lifetime
                                // integration are the old registration and every ghost
                                // registration the server lists removed before registering again.
                                if (server.ExchangeVersion == ExchangeServerVersionEnum.Exchange2003 && server.SupportsInstallationLifetimeIntegration == false)
                                {
                                    server.Unregister();

                                    foreach (string GhostRegistration in server.GhostRegistrations)
                                    {
                                        server.RemoveGhostRegistrations(GhostRegistration);
                                    }
                                }
                            }

                            if (installationKey != null)
                                installationKey.Close();

                            // Runs whether or not the cleanup above happened.
                            retValue = server.Register();

                            if (retValue == true)
                            {
                                // The security object grants only ReadPermissions to the Network
                                // Service account. If that account name cannot be resolved, the
                                // mutex is still created without any added rule and the failure is
                                // logged.
                                MutexSecurity securityMutex = new MutexSecurity();

                                MutexAccessRule mutexRule = null;

                                string stringAccount;
                                string stringDomain;

                                if (EnvironmentEx.GetWellKnownUserName(Win32Kernel.WELL_KNOWN_SID_TYPE.WinNetworkServiceSid, out stringDomain, out stringAccount) == true)
                                {
                                    // The account name is built as domain, backslash, account; for
                                    // example, domain D and account A give D\A.
                                    mutexRule = new MutexAccessRule(String.Concat(stringDomain, "\\", stringAccount), MutexRights.ReadPermissions, AccessControlType.Allow);
                                    securityMutex.AddAccessRule(mutexRule);
                                }
                                else
                                {
                                    if (ActivityLog.Enabled)
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                                            ActivityStatusEnum.Error, "Failed to set Mutex Access rule");

                                    if (ExceptionLog.Enabled)
                                        ExceptionLog.Publish("Failed to set Mutex Access rule", ExceptionLevelEnum.Error, false);
                                }

                                // Stored in the field, so it stays alive until the next Register,
                                // Unregister or Dispose.
                                _eventRegistrationMutex = new Mutex("SFSEMIISSMTP", securityMutex);

                                // If creating the mutex left this thread as owner, ownership is
                                // released at once, so the mutex remains only as a named object
                                // and is not held.
                                if (_eventRegistrationMutex.IsOwner)
                                    _eventRegistrationMutex.ReleaseMutex();

                                // The result is overwritten by the status check, so true from
                                // server.Register alone is not enough for success.
                                retValue = server.CheckIntegrationStatus();

                                if (retValue == true)
                                {
                                    if (ActivityLog.Enabled)
                                        ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                                            ActivityStatusEnum.Success, "Integration successfull into " + server.Name);

                                    // Set only on this verified path; neither Register nor
                                    // Unregister sets it back to false.
                                    ExchangeConfiguration.EventSinkServiceRunning = true;
                                }
                                else
                                {
                                    throw new Exception("Integration Status check failed for " + server.Name);
                                }
                            }
                            else
                            {
                                throw new Exception("Failed to integrate into " + server.Name);
                            }
                        }
                        else
                        {
                            throw new Exception("Local Exchange Server not eligable for integration");
                        }
                    }
                    else
                    {
                        throw new Exception("No Local Exchange Server found");
                    }
                }
                else
                {
                    throw new Exception("No Exchange Server Directory registered");
                }
            }
            catch (Exception ex)
            {
                // The inner exception carries the specific message thrown above, while the outer
                // one adds a fixed context for the log.
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(new Exception("Error occurred during Exchange integration", ex), ExceptionLevelEnum.Error);

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                        ActivityStatusEnum.Error, "Error occurred during Exchange integration");
            }
            finally
            {
                // Released even when an exception was caught, so a failed attempt does not block
                // later calls or Dispose.
                SyncObject.ReleaseWriterLock();
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
                    ActivityStatusEnum.Running, "Integration procedure finished");

            return retValue;
        }

        /// <summary>
        /// Mirrors Register: it discards the mutex first, then asks the local server to unregister.
        /// A false result from server.Unregister, a missing directory or server, or CanIntegrate
        /// being false are all thrown and logged as errors, and the method returns false.
        /// </summary>
        public bool Unregister()
        {
            bool retValue = false;

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup,
                    ActivityStatusEnum.Running, "Integration removal procedure running");

            try
            {
                SyncObject.AcquireWriterLock();

                if (_eventRegistrationMutex != null)
                {
                    _eventRegistrationMutex.Dispose();
                    _eventRegistrationMutex = null;
                }

                ServerDirectory directory = ObjectContainer.ResolveSingleton<ServerDirectory>(true);

                if (directory != null)
                {
                    ExchangeServerInstance server = directory.LocalExchangeServer;

                    if (server != null)
                    {
                        if (server.CanIntegrate)
                        {
                            retValue = server.Unregister();

                            if (retValue == false)
                            {
                                throw new Exception("Failed to remove integration from " + server.Name);
                            }
                        }
                        else
                        {
                            throw new Exception("Local Exchange Server not eligable for integration");
                        }
                    }
                    else
                    {
                        throw new Exception("No Local Exchange Server found");
                    }
                }
                else
                {
                    throw new Exception("No Exchange Server Directory registered");
                }
            }
            catch (Exception ex)
            {
                if (ExceptionLog.Enabled)
                    ExceptionLog.Publish(new Exception("Error occurred during Exchange integration removal", ex), ExceptionLevelEnum.Error);

                if (ActivityLog.Enabled)
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
                        ActivityStatusEnum.Error, "Error occurred during Exchange integration removal");

                // Reset explicitly, so any caught exception is reported as failure.
                retValue = false;
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }

            if (ActivityLog.Enabled)
                ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown,
                    ActivityStatusEnum.Running, "Integration removal procedure finished");

            return retValue;
        }        

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Mutex disposal and singleton unregistration run under the writer lock, so they cannot
        /// overlap a running Register or Unregister. The lock itself is disposed only after the
        /// using block has released it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (_eventRegistrationMutex != null)
                {
                    _eventRegistrationMutex.Dispose();
                    _eventRegistrationMutex = null;
                }

                if (Configuration.ShutdownFlag == false)
                {
                    SingletonDisposer.Current.Unregister(this);
                }
            }

            if (SyncObject != null)
            {
                SyncObject.Dispose();
                SyncObject = null;
            }
        }
    }
}
