/*
 * Wraps the native library's community functions (server group setup, spam probability lookup,
 * credentials, report, revoke and health) behind one shared, reference-counted instance. Current
 * builds that instance under a writer lock. The constructor reads the timeout, refresh interval
 * and server group from the configuration file. Current then registers the server group with
 * native code, and every later access adds a reference instead. The per-message methods pass the
 * stored timeout to native code and turn its return code into a bool. They publish exceptions as
 * warnings, and Classify, Report and Revoke also write a trace through the session handler.
 * DisposeReference releases the session handler and clears the shared instance under the same
 * lock.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;

namespace PellaLor.Common.Core
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Datatypes;
    using Mail;
    using Diagnostics;
    using Threading;

    [ComVisible(false)]
    public sealed class CommunityCore : ReferenceCounter
    {
        // -------------------------------------------------------------
        // --- block: members
        // -------------------------------------------------------------

        // -------------------------------------------------------------
        // --- private constants
        // -------------------------------------------------------------

        const string TRACE_HEADER = "Community";
        /// <summary>
        /// Passed as the native timeout in milliseconds, so the default wait is 5000 ms.
        /// </summary>
        const uint DEFAULT_TIMEOUT = 5000;
        /// <summary>
        /// Passed as the native discovery interval in seconds, so the default is 3600 s.
        /// </summary>
        const uint DEFAULT_REFRESH = 3600;
        /// <summary>
        /// Server group used when the configuration file gives none or is not configured.
        /// </summary>
        const string DEFAULT_SERVER = "scan-cluster.example";

        // -------------------------------------------------------------
        // --- private properties
        // -------------------------------------------------------------

        static CommunityCore _instance = null;
        /// <summary>
        /// One lock guards instance creation, settings loading and disposal.
        /// </summary>
        static readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        // -------------------------------------------------------------
        // --- private Members
        // -------------------------------------------------------------

        SessionHandler _sessionHandler = null;

        /// <summary>
        /// Set once by LoadSettings in the constructor and read by every native call that takes a
        /// timeout.
        /// </summary>
        uint _timeout = DEFAULT_TIMEOUT;
        uint _refresh = DEFAULT_REFRESH;
        string _server = DEFAULT_SERVER;
        /// <summary>
        /// Makes DisposeReference run its cleanup at most once.
        /// </summary>
        bool _disposed;
        // -------------------------------------------------------------
        // --- block: Section methods
        // -------------------------------------------------------------

        #region class CoreHook functions

        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_SetCommunityServerGroup", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreSetCommunityServerGroup(string inServerGroupPtr, uint inServerGroupSize, uint inDiscoveryInterfalSec);

        /// <summary>
        /// Native code writes the score into the ref argument; the return value is a code from
        /// CoreReturnCodesEnum.
        /// </summary>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_GetProbability", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreGetProbability(uint inHandle, uint inTimeoutMsec, ref uint outSpamProbabilityRef);

        /// <summary>
        /// The secret is passed together with its length in characters.
        /// </summary>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_SetCommunityCredentials", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreSetCommunityCredentials(uint inHandle, uint inProduct, uint inAccount, string inSecretPwd, uint inSecretSize);

        /// <summary>
        /// The bool argument is the archival flag, which this class always passes as false.
        /// </summary>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_CommunityReport", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreReport(uint inHandle, uint inTimeoutMsec, bool inAllowArchival);

        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_CommunityRevoke", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreRevoke(uint inHandle, uint inTimeoutMsec, bool inAllowArchival);

        /// <summary>
        /// Fills three counters by reference; forceDiscovery is passed straight through from
        /// GetCommunityHealth.
        /// </summary>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_GetCommunityHealth", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
        static extern uint CoreGetCommunityHealth(bool forceDiscovery, ref uint outReachableServersRef, ref uint outUnreachableServersRef, ref uint outLatencyMsecRef);

        #endregion

        // --------------------------------------------------------
        // constructors
        // --------------------------------------------------------

        #region constructor

        CommunityCore()
        {
            // Runs while Current already holds the writer lock, and takes that lock again itself.
            LoadSettings();
        }
        #endregion

        #region destructors


        /// <summary>
        /// Reached only if DisposeReference has not already suppressed finalization.
        /// </summary>
        ~CommunityCore()
        {
            Dispose(false);
        }

        #endregion

        // -------------------------------------------------------------
        // --- class methods
        // -------------------------------------------------------------

        #region private method LoadSettings
        void LoadSettings()
        {
            using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // When the ConfigurationFile setting is missing or empty, all three fields keep
                // their defaults.
                if (!string.IsNullOrEmpty(Configuration.AppSettings["ConfigurationFile"]))
                {
                    // The setting is a file name resolved relative to
                    // Configuration.ConfigurationPath.
                    string coreConfigurationFile = Path.Combine(Configuration.ConfigurationPath, Configuration.AppSettings["ConfigurationFile"]);
                    using (Data.ConfigurationFileManager cfg = new Data.ConfigurationFileManager(coreConfigurationFile))
                    {
                        // Uses the first CoreSettings section and, inside it, the first subsection
                        // named after TRACE_HEADER.
                        Data.ConfigurationFileManager.ConfigurationFileSection coreSection = cfg.GetSection("CoreSettings")[0].GetSection(TRACE_HEADER)[0];
                        // Each key falls back to its own default independently, so a file may set
                        // only some of the three.
                        _refresh = coreSection.GetUInt32("Refresh", DEFAULT_REFRESH);
                        _server = coreSection.GetString("Server", DEFAULT_SERVER);
                        _timeout = coreSection.GetUInt32("Timeout", DEFAULT_TIMEOUT);
                    }
                }
            }
        }
        #endregion

        #region property CommunityCore
        /// <summary>
        /// The first successful get creates the instance, and each later get adds a reference. A
        /// failed get returns null.
        /// </summary>
        public static CommunityCore Current
        {
            get
            {
                try
                {
                    // Unlocked check for the common case; the check is repeated under the lock
                    // before creating.
                    if (_instance == null)
                    {
                        using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                        {
                            if (_instance == null)
                            {
                                _instance = new CommunityCore();
                                // The session handler is needed before any method runs, because
                                // all trace logging goes through it.
                                _instance._sessionHandler = SessionHandler.Current;
                                // The server string's character count is passed as its size,
                                // together with the refresh interval in seconds.
                                uint coreRetval = CoreSetCommunityServerGroup(_instance._server, Convert.ToUInt32(_instance._server.Length), _instance._refresh);
                                if (coreRetval != CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)
                                {
                                    // Thrown only to reach the catch below, which disposes the
                                    // half-built instance and returns null.
                                    throw new Exception("Could not initialize Community Module ; errorCode = " + CoreReturnCodesEnum.TranslateErrorCode(coreRetval));
                                }
                            }
                            else
                            {
                                // Another thread created the instance between the two checks, so
                                // this caller only takes a reference.
                                _instance.AddReference();
                            }
                        }
                    }
                    else
                    {
                        _instance.AddReference();
                    }
                }
                catch (Exception exception)
                {
                    // Any failure during creation is logged, and the instance is dropped so that
                    // the next access tries again from scratch.
                    if (ExceptionLog.Enabled) ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
                    if (_instance != null)
                    {
                        _instance.Dispose();
                        _instance = null;
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region method Classify
        /// <summary>
        /// Returns true for success and also for truncated datagram, protocol error and timeout.
        /// retry is true only for timeout. Invalid credentials are logged and return false without
        /// throwing. Any other code is thrown, logged with its name and returns false. For example,
        /// code 196613 (timed out) gives true with retry true, and score holds whatever native code
        /// wrote, or 0.
        /// </summary>
        public bool Classify(uint handle, string messageID, out uint score, out bool retry)
        {
            bool retval = false;

            uint coreRetval = 0;
            // The out values are set before the call so that they are defined on every exit path.
            score = 0;
            retry = false;

            try
            {
                coreRetval = CoreGetProbability(handle, _timeout, ref score);
                // These four codes count as a usable answer; all others fall through to the
                // failure handling below.
                retval = coreRetval == CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS || (coreRetval == CoreReturnCodesEnum.SFSG_SPAM_COMMUNITY_DATAGRAM_TRUNCATED || coreRetval == CoreReturnCodesEnum.SFSG_SPAM_COMMUNITY_PROTOCOL_ERROR) || coreRetval == CoreReturnCodesEnum.SFSG_SPAM_COMMUNITY_TIMED_OUT;
                retry = coreRetval == CoreReturnCodesEnum.SFSG_SPAM_COMMUNITY_TIMED_OUT;

                if (!retval)
                {
                    // Bad credentials are reported without the exception wrapper and do not go
                    // through the catch.
                    if (coreRetval == CoreReturnCodesEnum.SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS)
                    {
                        if (ExceptionLog.Enabled) ExceptionLog.Publish("CommunityCore.Clasify() ; Invalid credentials passed to community (SFSG_SPAM_COMMUNITY_INVALID_CREDENTIALS)", ExceptionLevelEnum.Warning, false);
                    }
                    else
                    {
                        // Sends every other failure code to the catch, which logs it with its
                        // translated name.
                        throw new Exception("CoreRetval != SFSG_GENERIC_SUCCESS");
                    }
                }
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish(new Exception("CommunityCore :: Classify :: coreRetval==" + CoreReturnCodesEnum.TranslateErrorCode(coreRetval), exception), ExceptionLevelEnum.Warning);
                retval = false;
            }
            finally
            {
                // The finally block writes the trace whether the call succeeded, failed or threw.
                if (_sessionHandler.DoLogTrace)
                {
                    _sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
                }
            }

            return retval;
        }
        #endregion

        #region SetCommunityCredentials
        /// <summary>
        /// Takes the handle, account ID and secret from the mail and delegates to the overload
        /// below.
        /// </summary>
        public bool SetCommunityCredentials(ICoreMail mail)
        {
            return SetCommunityCredentials(mail.ScanningEngineHandle, mail.ScanningEngineAccountID, mail.ScanningEngineSecretPassword);
        }

        public bool SetCommunityCredentials(uint handle, ulong accountID, string secretPwd)
        {
            // Fixed product value passed to native code as inProduct.
            const uint sfsProdScanningEngineProductFamilyEnum = 6;
            uint coreRetval = 0;
            try
            {
                // An account ID above uint.MaxValue (for example 4294967296) makes
                // Convert.ToUInt32 throw, and a null secret throws on Length. Both are caught and
                // return false.
                coreRetval = CoreSetCommunityCredentials(handle, sfsProdScanningEngineProductFamilyEnum, Convert.ToUInt32(accountID), secretPwd, Convert.ToUInt32(secretPwd.Length));
                return coreRetval == CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
                return false;
            }
        }
        #endregion

        #region classification feedbacks

        #region method Report
        /// <summary>
        /// Delegates with the mail's engine handle and message ID.
        /// </summary>
        public bool Report(ICoreMail mail)
        {
            return Report(mail.ScanningEngineHandle, mail.MessageID);
        }

        public bool Report(uint handle, string messageID)
        {
            uint coreRetval = 0;

            try
            {
                // Only the generic success code counts as success here; the community codes that
                // Classify accepts make Report return false.
                coreRetval = CoreReport(handle, _timeout, false);
                return coreRetval == CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
                return false;
            }
            finally
            {
                // The trace is written even when the report failed or threw.
                if (_sessionHandler.DoLogTrace)
                {
                    _sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
                }
            }
        }
        #endregion

        #region method Revoke
        /// <summary>
        /// Same pattern as Report: only generic success returns true, archival is off, and the
        /// trace is always written.
        /// </summary>
        public bool Revoke(uint handle, string messageID)
        {
            bool retval = false;

            uint coreRetval = 0;

            try
            {
                coreRetval = CoreRevoke(handle, _timeout, false);
                retval = (coreRetval == CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
                retval = false;
            }
            finally
            {
                if (_sessionHandler.DoLogTrace)
                {
                    _sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
                }
            }

            return retval;
        }
        
        #endregion

        #endregion

        #region PellaLor Community health statistics

        #region method GetCommunityHealth
        /// <summary>
        /// All three outputs are zeroed first, so a failed or throwing call leaves them at 0 and
        /// returns false.
        /// </summary>
        public bool GetCommunityHealth(bool forceDiscovery, out uint reachableServers, out uint unreachableServers, out uint latencyMsec)
        {
            bool retval = false;

            uint coreRetval = 0;

            reachableServers = unreachableServers = latencyMsec = 0;
            try
            {
                coreRetval = CoreGetCommunityHealth(forceDiscovery, ref reachableServers, ref unreachableServers, ref latencyMsec);
                retval = coreRetval == CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS;
            }
            catch (Exception exception)
            {
                if (ExceptionLog.Enabled) ExceptionLog.Publish(exception, ExceptionLevelEnum.Warning);
                retval = false;
            }

            return retval;
        }
        #endregion

        #endregion

        /// <summary>
        /// Under the writer lock, cleanup runs only once. It disposes the SessionHandler taken in
        /// Current and clears the shared instance, so the next Current builds a new one. It also
        /// stops the finalizer from running later.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            using (ReaderWriterLockManager syncLock = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (!_disposed)
                {
                    _disposed = true;
                    if (_sessionHandler != null)
                    {
                        _sessionHandler.Dispose();
                        _sessionHandler = null;
                    }
                    _instance = null;
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
