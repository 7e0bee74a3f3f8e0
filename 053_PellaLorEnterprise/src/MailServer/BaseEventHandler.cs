/*
 * Provides the shared plumbing for COM event sink handlers in a mail server: settings read from
 * the local machine registry, remote calls made with a timeout, recovery restarts, and the saving,
 * copying and logging of messages. The constructor loads settings once. Later property reads
 * refresh some of them, and WriteHeaders advances the call counter that DoSinkLogging and
 * WriteMailformedMessages also check. CallAndWait runs a delegate on a worker thread and counts
 * timeouts and invocation failures. On the tenth failure in a row it calls RestartService, which
 * launches an extracted helper executable under the writer lock. The static restarting flag is
 * shared by all instances, and while it is set it suppresses both new calls and nested restarts.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using ADODB;
using CDO;
using PellaLor.Enterprise.Tools.COM.ADO;

namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Base class for all COM Sink event handlers
    /// </summary>
    internal class BaseEventHandler
    {
        // Registry setting roots
        protected const string SW_REGISTRY_SETTINGS_ROOT = @"Software\PellaLor\Enterprise\Settings\";
        /// <summary>
        /// Its Directory value gives the installation folder from which the log and work
        /// directories are derived.
        /// </summary>
        protected const string SW_REGISTRY_INSTALLATION_ROOT = @"Software\PellaLor\Installation\";
        /// <summary>
        /// Key under the local machine hive holding this module's sink settings. The constructor,
        /// the lazy getters and both restart methods read it, and the ComCredentialsChanged setter
        /// writes to it.
        /// </summary>
        protected const string SW_REGISTRY_ROOT = @"Software\PellaLor\Enterprise\Modules\E000835D-EEFB-41e2-AFEA-D77C7795C78D";

        // Default Registry Settings
        protected const bool DEFAULT_WRITEHEADERS = true;
        protected const bool DEFAULT_WRITEMAILFORMEDMESSAGES = false;
        /// <summary>
        /// Used as a number in the constructor: true converts to 1, so the expected
        /// SinkInterfaceVersion is 2.
        /// </summary>
        protected const bool DEFAULT_USENEWSAVETOFILEINTERFACE = true;
        /// <summary>
        /// Milliseconds a synchronous CallAndWait waits for its worker thread, that is 60 seconds.
        /// </summary>
        protected const int DEFAULT_CALLANDWAITSLEEPTIME = 60000;
        protected const bool DEFAULT_DOSERVICEMONITORING = true;
        /// <summary>
        /// Stored inverted in the registry as SMTPDisabled, so this default becomes a stored
        /// default of false.
        /// </summary>
        protected const bool DEFAULT_SMTPFILTERINGENABLED = true;
        protected const bool DEFAULT_CONTENTTYPEFILTERING = true;
        protected const bool DEFAULT_DOSINKLOGGING = false;
        protected const bool DEFAULT_DOVSNETDEBUG = false;
        protected const bool DEFAULT_FORCESINKPROCESSING = true;

        /// <summary>
        /// Writer lock taken by RestartService and RestartExchangeInformationStore, so only one
        /// restart sequence runs at a time on this handler.
        /// </summary>
        protected readonly PellaLor.Enterprise.Tools.ReaderWriterLock SyncObject = new PellaLor.Enterprise.Tools.ReaderWriterLock();

        /// <summary>
        /// Set at the end of the constructor; the settings load runs only while it is false.
        /// </summary>
        public bool _initialized = false;
        /// <summary>
        /// Consecutive failures to extract a message body. Any successful SaveMessage on a record
        /// or CDO message resets it to zero, and it throttles event log entries.
        /// </summary>
        public int _smtpExtractErrorCount = 0;
        public int _failureCount = 0;
        /// <summary>
        /// Call counter advanced only by WriteHeaders. The cached registry settings are re-read
        /// whenever it is zero or a multiple of 100.
        /// </summary>
        public int _callCount = 0;
        /// <summary>
        /// Consecutive failed remote calls. CallAndWait increments it atomically and clears it on
        /// success, RestartService resets it after a restart attempt, and IsEnabled compares it
        /// against 10.
        /// </summary>
        public int _serviceCallFailures = 0;
        /// <summary>
        /// Serializes appends from DumpFields and LogToFile on this handler, so their lines do not
        /// interleave within a file.
        /// </summary>
        public object _writeLock = new object();

        /// <summary>
        /// Remoting settings start empty, so the GetExchange methods can detect an unloaded value
        /// by its zero length. The constructor fills them when the module key exists.
        /// </summary>
        public string _exchangeServerPort = "";
        public string _exchangeServerMachineName = "";
        public string _exchangeServerAddress = "";
        /// <summary>
        /// Cached work and log directories; empty means not yet resolved.
        /// </summary>
        public string _exchangeTempDirectory = "";
        public string _exchangeLogDirectory = "";

        public bool _contentTypeFiltering = true;
        public bool _smtpFilteringEnabled = true;
        public bool _writeHeaders = true;
        public bool _writeMalformedMessages = false;
        public bool _useNewSaveToFileInterface = true;
        /// <summary>
        /// Overwritten from CallAndWaitSleepTime in the registry when the module key exists.
        /// </summary>
        public int _callAndWaitSleepTime = DEFAULT_CALLANDWAITSLEEPTIME;
        public bool _doServiceMonitoring = true;
        public bool _doSinkLogging = false;
        /// <summary>
        /// Static. While a restart is in progress on any handler, every handler's CallAndWait skips
        /// its call and returns null, and further restarts are blocked.
        /// </summary>
        public static bool _isRestartingService = false;
        /// <summary>
        /// -1 marks the version as not yet read; see ExchangeVersion.
        /// </summary>
        public int _exchangeVersion = -1;
        public bool _doVSNetDebug = false;
        public bool _forceSinkProcessing = true;

        /// <summary>
        /// Three states let UNKNOWN trigger a registry read; after that, TRUE or FALSE is served
        /// from the cache.
        /// </summary>
        private PellaLor.Enterprise.TriState _comCredentialsChanged = TriState.UNKNOWN;

        /// <summary>
        /// Loads settings from the module key, falling back to the defaults above for each missing
        /// value. If the key itself is absent, the field initializers stand. Order matters: sink
        /// logging must be known before GetExchangeLogDirectory runs, because that method creates
        /// the log folder only when logging is on.
        /// </summary>
        public BaseEventHandler()
        {
            if (!_initialized)
            {
                // Get registry settings from configuration class.
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (regKey != null)
                {
                    _writeHeaders = Convert.ToBoolean(regKey.GetValue("WriteHeaders", DEFAULT_WRITEHEADERS));
                    _contentTypeFiltering = Convert.ToBoolean(regKey.GetValue("ContentFiltering", DEFAULT_CONTENTTYPEFILTERING));
                    // Port and host default to 2410 and the loopback address. They are combined
                    // into the remoting URL a few lines down.
                    _exchangeServerPort = regKey.GetValue("Remoting", "2410").ToString();
                    _exchangeServerMachineName = regKey.GetValue("RemotingMachineName", "127.0.0.1").ToString();
                    // The registry stores the opposite sense, SMTPDisabled. When it is missing the
                    // default is !true, which is false, so filtering stays enabled.
                    _smtpFilteringEnabled = !Convert.ToBoolean(regKey.GetValue("SMTPDisabled", !DEFAULT_SMTPFILTERINGENABLED));
                    // The interface counts as new only when SinkInterfaceVersion equals 2: true
                    // converts to 1, plus 1 gives 2, which is also the default for a missing
                    // value. A stored 1 therefore selects text-mode saving in SaveMessage.
                    _useNewSaveToFileInterface = Convert.ToInt32(regKey.GetValue("SinkInterfaceVersion", Convert.ToInt32(DEFAULT_USENEWSAVETOFILEINTERFACE) + 1)) == (Convert.ToInt32(DEFAULT_USENEWSAVETOFILEINTERFACE) + 1);
                    _callAndWaitSleepTime = Convert.ToInt32(regKey.GetValue("CallAndWaitSleepTime", DEFAULT_CALLANDWAITSLEEPTIME));
                    _doServiceMonitoring = Convert.ToBoolean(regKey.GetValue("ServiceMonitoring", DEFAULT_DOSERVICEMONITORING));
                    _doVSNetDebug = Convert.ToBoolean(regKey.GetValue("VSNetSinkDebug", DEFAULT_DOVSNETDEBUG));
                    _exchangeServerAddress = $"tcp://{_exchangeServerMachineName}:{_exchangeServerPort}/PellaLorExServer";
                    // The field's initializer, true, serves as the default here.
                    _forceSinkProcessing = Convert.ToBoolean(regKey.GetValue("ForceSinkProcessing", _forceSinkProcessing));
                    
                    regKey.Close();
                    regKey = null; // no longer needed so free it
                }

                // Both getters read the registry at this point because _callCount is still 0.
                _doSinkLogging = DoSinkLogging;
                _writeMalformedMessages = WriteMailformedMessages;

                // Called for its side effects: it caches the log path, and it creates the folder
                // when sink logging, set just above, is on.
                GetExchangeLogDirectory(); // get the sink log directory
                // Triggers the lazy lookup so the version is cached from construction onward.
                _exchangeVersion = ExchangeVersion;

                _initialized = true;
            }
        }
        
        /// <summary>
        /// Detect whether or not Exchange Store executable is executing as 64Bit.
        /// </summary>
        public static bool Is64Bit
        {
            // Read from the shared settings key rather than the module key. It is static and
            // uncached, so every access reads the registry afresh. A missing key or value gives
            // false, which selects the x86 resources in the restart methods.
            get
            {
                bool is64Bit = false;

                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\PellaLor\Enterprise\Settings");
                if (regKey != null)
                {
                    is64Bit = Convert.ToBoolean(regKey.GetValue("Is64Bit", false));
                    
                    regKey.Close();
                    regKey = null; // no longer needed so free it
                }

                return is64Bit;
            }
        }

        /// <summary>
        /// Return the version of Exchange being used
        /// </summary>
        public int ExchangeVersion
        {
            get
            {
                // Fetched only once; after that, any value other than -1 is returned without
                // asking again.
                if (_exchangeVersion == -1)
                {
                    _exchangeVersion = Environment.ExchangeVersionNumber;
                }

                return _exchangeVersion;
            }
        }

        /// <summary>
        /// Resolves the log folder as the installation Directory value plus Logs\SinkLog\, falling
        /// back to the parent of this assembly's folder when the value is missing. If the
        /// installation key is absent, the result stays empty and the next call tries again. The
        /// trailing backslash lets LogToDirectory append a file name directly.
        /// </summary>
        public string GetExchangeLogDirectory()
        {
            if (_exchangeLogDirectory.Length == 0)
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_INSTALLATION_ROOT);
                if (regKey != null)
                {
                    _exchangeLogDirectory = String.Format(@"{0}\Logs\SinkLog\", regKey.GetValue("Directory", Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName));
                    regKey.Close();
                    regKey = null; // no longer needed so free it.

                    // If creating the folder fails, sink logging is turned off for this handler
                    // and the exception is not passed on.
                    try
                    {
                        if (_doSinkLogging)
                        {
                            if (!Directory.Exists(_exchangeLogDirectory))
                            {
                                Directory.CreateDirectory(_exchangeLogDirectory);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _doSinkLogging = false;
                    }
                }
            }

            return _exchangeLogDirectory;
        }

        /// <summary>
        /// Uses the installation Directory value plus Work; without the installation key it uses a
        /// GUID-named folder under the user's temporary path. The folder is created if missing, but
        /// creation errors are ignored, so the returned path may not exist. Once set, the path is
        /// cached.
        /// </summary>
        public string GetExchangeTemporaryDirectory()
        {
            if (_exchangeTempDirectory.Length == 0)
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_INSTALLATION_ROOT);
                if (regKey != null)
                {
                    _exchangeTempDirectory = String.Format(@"{0}\Work", regKey.GetValue("Directory", Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName));
                    regKey.Close();
                    regKey = null; // no longer needed so free it.
                }
                else
                {
                    // Doubled braces in the format string produce literal braces around the folder
                    // name.
                    _exchangeTempDirectory = String.Format(@"{0}\{{EA305136-BA20-487e-A4D8-59611269E000}}", System.IO.Path.GetTempPath());
                }

                try
                {
                    if (!System.IO.Directory.Exists(_exchangeTempDirectory))
                    {
                        System.IO.Directory.CreateDirectory(_exchangeTempDirectory);
                    }
                }
                catch (System.Exception)
                {
                }
            }

            return _exchangeTempDirectory;
        }

        /// <summary>
        /// Returns the cached port, which the constructor has normally set already. Otherwise it
        /// reads Remoting from the module key, defaulting to 2410 whether the value or the whole
        /// key is missing.
        /// </summary>
        public string GetExchangeServerPort()
        {
            if (_exchangeServerPort.Length == 0)
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (regKey != null)
                {
                    _exchangeServerPort = regKey.GetValue("Remoting", "2410").ToString();
                    regKey.Close();
                    regKey = null; // no longer needed so free it.
                }
                else
                {
                    _exchangeServerPort = "2410";
                }
            }

            return _exchangeServerPort;
        }

        public string GetExchangeServerAddress()
        {
            if (_exchangeServerAddress.Length == 0)
            {
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (regKey != null)
                {
                    _exchangeServerMachineName = regKey.GetValue("RemotingMachineName", "127.0.0.1").ToString();
                    regKey.Close();
                }
                else
                {
                    _exchangeServerMachineName = "127.0.0.1";
                }

                _exchangeServerAddress = $"tcp://{_exchangeServerMachineName}:{GetExchangeServerPort()}/PellaLorExServer";
            }

            return _exchangeServerAddress;
        }

        /// <summary>
        /// Produces a fresh identifier in angle brackets with a local part and a domain. The local
        /// part is SEM- followed by a 36-character hyphenated GUID, so every call gives a different
        /// ID.
        /// </summary>
        public string CreateMessageID()
        {
            return "<SEM-" + Guid.NewGuid().ToString("D") + "@PELLALOR.COM>";
        }

        public bool ComCredentialsChanged
        {
            get
            {
                // If the key is missing the state stays UNKNOWN, so the getter returns false and
                // tries the registry again on the next read.
                if (_comCredentialsChanged == TriState.UNKNOWN)
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                    if (regKey != null)
                    {
                        _comCredentialsChanged = Convert.ToBoolean(regKey.GetValue("COMCredentialsChanged", false)) ? TriState.TRUE : TriState.FALSE;
                        regKey.Close();
                        regKey = null; // no longer needed so free it
                    }
                }

                return (_comCredentialsChanged == TriState.TRUE);
            }
            set
            {
                // Registry write errors are swallowed. The cached state is updated regardless, so
                // reads in this process see the new value even when it was not persisted.
                try
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT, true);
                    if (regKey != null)
                    {
                        regKey.SetValue("COMCredentialsChanged", value);
                        regKey.Close();
                        regKey = null; // no longer needed so free it
                    }
                }
                catch { }

                _comCredentialsChanged = value ? TriState.TRUE : TriState.FALSE;
            }
        }
        
        /// <summary>
        /// Refreshes from the registry on the first call and on every 100th after that. The first
        /// call finds 0, reads, resets to 0 and increments to 1. Calls 2 through 100 use the cache,
        /// and the 101st finds 100, reads again and restarts the count at 1.
        /// </summary>
        public bool WriteHeaders
        {
            get
            {
                if ((_callCount % 100 == 0) || (_callCount == 0))
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                    if (regKey != null)
                    {
                        _writeHeaders = Convert.ToBoolean(regKey.GetValue("WriteHeaders", DEFAULT_WRITEHEADERS));
                        regKey.Close();
                        regKey = null; // no longer needed so free it
                    }

                    _callCount = 0;
                }
                _callCount++;

                return _writeHeaders;
            }
        }

        /// <summary>
        /// Does not advance _callCount, so it refreshes only while the counter advanced by
        /// WriteHeaders is 0 or a multiple of 100; otherwise it returns the cached flag. It reads
        /// the SinkLog subkey of the shared settings root.
        /// </summary>
        public bool DoSinkLogging
        {
            get
            {
                if ((_callCount % 100 == 0) || (_callCount == 0))
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_SETTINGS_ROOT + "SinkLog");
                    if (regKey != null)
                    {
                        _doSinkLogging = Convert.ToBoolean(regKey.GetValue("DoSinkLogging", DEFAULT_DOSINKLOGGING));
                        regKey.Close();
                        regKey = null; // no longer needed so free it
                    }
                    else
                    {
                        _doSinkLogging = false; // if it registry value isn't there, disable logging!!
                    }
                }

                return _doSinkLogging;
            }
        }

        /// <summary>
        /// Uses the same refresh rule as DoSinkLogging and reads LogMailformedMessages from the
        /// SinkLog subkey; a missing subkey gives false.
        /// </summary>
        public bool WriteMailformedMessages
        {
            get
            {
                if ((_callCount % 100 == 0) || (_callCount == 0))
                {
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_SETTINGS_ROOT + "SinkLog");
                    if (regKey != null)
                    {
                        _writeMalformedMessages = Convert.ToBoolean(regKey.GetValue("LogMailformedMessages", DEFAULT_WRITEMAILFORMEDMESSAGES));
                        regKey.Close();
                        regKey = null; // no longer needed so free it
                    }
                    else
                    {
                        _writeMalformedMessages = false; // if it registry value isn't there, disable logging!!
                    }
                }

                return _writeMalformedMessages;
            }
        }

        /// <summary>
        /// With monitoring off it is always true. With monitoring on it is true only while fewer
        /// than 10 consecutive call failures are counted: 9 gives true and 10 gives false.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return !_doServiceMonitoring || (_serviceCallFailures < 10);
            }
        }
        
        /// <summary>
        /// Runs the delegate on a new thread. When async is true it returns null at once, without
        /// waiting or looking at the result. When async is false it waits up to
        /// _callAndWaitSleepTime milliseconds and returns the delegate's value, or null for a void
        /// target. While any handler is restarting, nothing is invoked and null is returned.
        /// </summary>
        public object CallAndWait(bool async, bool isVoid, Delegate d, params object[] args)
        {
            try
            {
                if (!_isRestartingService)
                {
                    // TargetInfo carries the delegate in and brings the result or exception back,
                    // because the thread entry point takes no arguments and returns nothing.
                    TargetInfo ti = new TargetInfo(isVoid, d, args);
                        
                    // Create a thread and represent the Delegate 'target' for the thread's Start method.
                    // When the thread executes, it will call CallService.
                    Thread t = new Thread(new ThreadStart(ti.CallService));
                    t.Start(); // start the worker thread
                    Thread.Sleep(0); // yield to the opperating system to process the thread
                        
                    // After starting the thread, test if the Async call is to be submitted.
                    if (!async)
                    {
                        // If NOT, block the call for the time specified in the '_callAndWaitSleepTime' variable
                        // Otherwise, when time specified elapses, Kill the thread before returning.
                        if (!t.Join(_callAndWaitSleepTime))
                        {
                            // The worker is aborted so a hung call does not keep running. The
                            // timeout then counts as a service failure through the
                            // PellaLorUnresponsiveException handler below.
                            t.Abort();
                            throw new PellaLorUnresponsiveException();
                        }
                        else
                        {
                            // When done, test if the thread t threw an exception, if so rethrow when here.
                            if (ti.Ex != null)
                            {
                                // DynamicInvoke wraps exceptions from the target in
                                // TargetInvocationException, so rethrowing here sends them into
                                // the failure counting below. Because Join has returned, Ex and
                                // Retval are complete to read.
                                throw ti.Ex;
                            }
                            else
                            {
                                // Otherwise, everything was okay so simply return the method that
                                // was invoked using the Delegate 'target' variable.
                                _serviceCallFailures = 0;
                                return ti.Retval;
                            }
                        }
                    }
                }   
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                if (_doServiceMonitoring && !_isRestartingService)
                {
                    // Interlocked keeps concurrent failures from losing counts. A success clears
                    // the count, so only an unbroken run triggers a restart, and only on the
                    // failure that brings the count to exactly 10. RestartService then resets the
                    // count to 0. No counting happens while monitoring is off or a restart is
                    // under way.
                    if (Interlocked.Increment(ref _serviceCallFailures) == 10)
                    {
                        RestartService();
                    }
                }
                // The caller still receives the failure after it has been counted.
                throw e;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Socket failures reaching this point are counted toward the same threshold of 10
                // and rethrown.
                if (_doServiceMonitoring && !_isRestartingService)
                {
                    if (Interlocked.Increment(ref _serviceCallFailures) == 10)
                    {
                        RestartService();
                    }
                }
                throw e;
            }
            catch (PellaLorUnresponsiveException e)
            {
                // Timeouts raised above are counted in the same way and rethrown to the caller.
                if (_doServiceMonitoring && !_isRestartingService)
                {
                    if (Interlocked.Increment(ref _serviceCallFailures) == 10)
                    {
                        RestartService();
                    }
                }
                throw e;
            }
            catch (Exception e)
            {
                // Any other exception is rethrown without being counted.
                throw e;
            }

            // Reached when async is true or a restart is in progress.
            return null;
        }

        /// <summary>
        /// Restart the sink service process as well as the information store
        /// </summary>
        public void RestartExchangeInformationStore()
        {
            // Runs under the writer lock, so concurrent failure paths on this handler cannot start
            // the sequence twice. All errors, including those from extraction and the event log,
            // are swallowed, and the lock is released in finally.
            try
            {
                SyncObject.AcquireWriterLock();
                
                bool comDisabled = false;
                bool autoRecovery = false;
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (regKey != null)
                {
                    comDisabled = Convert.ToBoolean(regKey.GetValue("COMDisabled", false));
                    // The variable holds the inverse of the AutoRecovery value. The restart
                    // therefore proceeds only when AutoRecovery is true or missing and COMDisabled
                    // is false or missing.
                    autoRecovery = !Convert.ToBoolean(regKey.GetValue("AutoRecovery", true));

                    regKey.Close();

                    regKey = null; // no longer needed so free it
                }
                                                
                // Do not restart the Exchange Information Store if the Sink is disabled
                if (!comDisabled && !autoRecovery)
                {
                    // Starts as true, so a failure to query the service does not block the
                    // restart.
                    bool isSinkServiceRunning = true;
                    try
                    {
                        using (ServiceController sc = new ServiceController("PellaLor"))
                        {
                            if (sc != null)
                            {
                                // True only in a settled state, Stopped or Running; a pending
                                // start, stop or pause leaves it false and skips the restart.
                                isSinkServiceRunning = ((sc.Status == ServiceControllerStatus.Stopped) || (sc.Status == ServiceControllerStatus.Running));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Unlike in RestartService, the restarting flag is tested only here, after the
                    // registry and service checks.
                    if (isSinkServiceRunning && !_isRestartingService)
                    {
                        // Before entering into the restart process, flag the process as restarting to avoid a potentional restart loop.
                        _isRestartingService = true;

                        // The helper executable, its config file and two DLLs are written side by
                        // side into the folder named by the TEMP environment variable.
                        string tmp_sfOOPEngine_exe = String.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_sfOOPEngine_config = String.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_SFProcessDLL = String.Format(@"{0}\SFProcess.dll", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_COMClusterDLL = String.Format(@"{0}\Microsoft.COM.Cluster.dll", System.Environment.GetEnvironmentVariable("TEMP"));

                        bool extracted = false;
                        // The executable and config are the same for both architectures; only the
                        // two DLLs come from the x64 or x86 resources. The && chain stops at the
                        // first failed extraction, and no process is started unless all four
                        // succeed.
                        if (Is64Bit)
                        {
                            extracted = (PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe", @tmp_sfOOPEngine_exe)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config", @tmp_sfOOPEngine_config)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.SFProcess.dll", @tmp_SFProcessDLL)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.Microsoft.COM.Cluster.dll", @tmp_COMClusterDLL));
                        }
                        else
                        {
                            extracted = (PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe", @tmp_sfOOPEngine_exe)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config", @tmp_sfOOPEngine_config)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.SFProcess.dll", @tmp_SFProcessDLL)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.Microsoft.COM.Cluster.dll", @tmp_COMClusterDLL));
                        }

                        if (extracted)
                        {
                            // The count in the message is the current run of consecutive failures.
                            System.Diagnostics.EventLog.WriteEntry("PellaLor", String.Format("PellaLor Exchange Module unresponsive {0} times - initiating automatic restart of Exchange Information Store.\n\n", _serviceCallFailures), System.Diagnostics.EventLogEntryType.Warning);
                            try
                            {
                                Process sfOOPProcess = new Process();

                                sfOOPProcess.EnableRaisingEvents = false;
                                sfOOPProcess.StartInfo.FileName = @tmp_sfOOPEngine_exe;
                                sfOOPProcess.StartInfo.Arguments = "/r /exchange"; // restart the service and the information store
                                // Started without waiting for it to exit, so the method returns
                                // and clears the restarting flag while the helper may still be
                                // running.
                                sfOOPProcess.Start();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.EventLog.WriteEntry("PellaLor", String.Format("Restart of Exchange Information Store failed :: {0}\n\n", ex.Message), System.Diagnostics.EventLogEntryType.Warning);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }

            // Reset the restarting flag.
            _isRestartingService = false;
        }

        /// <summary>
        /// Restart the sink service process
        /// </summary>
        public void RestartService()
        {
            // Follows the same sequence as RestartExchangeInformationStore, but is gated only on
            // COMDisabled and the restarting flag, and starts the helper with /r alone. The event
            // log entry is written before the flag is set. Afterwards the failure count is reset
            // to 0 whether or not anything was started, so IsEnabled reports true again and a
            // later run of 10 failures can trigger another restart.
            try
            {
                SyncObject.AcquireWriterLock();

                bool comDisabled = false;
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
                if (regKey != null)
                {
                    comDisabled = Convert.ToBoolean(regKey.GetValue("COMDisabled", false));

                    regKey.Close();

                    regKey = null; // no longer needed so free it
                }
                
                // Do not restart the service if the Sink is disabled
                if (!comDisabled && !_isRestartingService)
                {
                    bool isSinkServiceRunning = true;
                    try
                    {
                        using (ServiceController sc = new ServiceController("PellaLor"))
                        {
                            if (sc != null)
                            {
                                // As in the store restart, a pending service state skips the
                                // restart, while a failed status query lets it proceed.
                                isSinkServiceRunning = ((sc.Status == ServiceControllerStatus.Stopped) || (sc.Status == ServiceControllerStatus.Running));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (isSinkServiceRunning)
                    {
                        System.Diagnostics.EventLog.WriteEntry("PellaLor", String.Format("PellaLor Exchange Module unresponsive {0} times - initiating automatic restart.\n\n", _serviceCallFailures), System.Diagnostics.EventLogEntryType.Warning);

                        // Before entering into the restart process, flag the process as restarting to avoid a potentional restart loop.
                        _isRestartingService = true;

                        string tmp_sfOOPEngine_exe = String.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_sfOOPEngine_config = String.Format(@"{0}\SEMRestart-CF35351B-C70A-4a8c-B8F2-BBB28D46D66C.exe.config", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_SFProcessDLL = String.Format(@"{0}\SFProcess.dll", System.Environment.GetEnvironmentVariable("TEMP"));
                        string tmp_COMClusterDLL = String.Format(@"{0}\Microsoft.COM.Cluster.dll", System.Environment.GetEnvironmentVariable("TEMP"));

                        bool extracted = false;
                        // Resource selection and the all-or-nothing extraction match
                        // RestartExchangeInformationStore.
                        if (Is64Bit)
                        {
                            extracted = (PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe", @tmp_sfOOPEngine_exe)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config", @tmp_sfOOPEngine_config)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.SFProcess.dll", @tmp_SFProcessDLL)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x64.Microsoft.COM.Cluster.dll", @tmp_COMClusterDLL));
                        }
                        else
                        {
                            extracted = (PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe", @tmp_sfOOPEngine_exe)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.sfOOPEngine.exe.config", @tmp_sfOOPEngine_config)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.SFProcess.dll", @tmp_SFProcessDLL)
                                        && PellaLor.Enterprise.Resources.ResourceExtractor.ExtractAssemblyResource("PellaLor.Enterprise.Exchange.Resource.x86.Microsoft.COM.Cluster.dll", @tmp_COMClusterDLL));
                        }

                        if (extracted)
                        {
                            try
                            {
                                Process sfOOPProcess = new Process();

                                sfOOPProcess.EnableRaisingEvents = false;
                                sfOOPProcess.StartInfo.FileName = @tmp_sfOOPEngine_exe;
                                sfOOPProcess.StartInfo.Arguments = "/r"; // restart the service
                                // Launch errors are ignored here, whereas the store restart writes
                                // them to the event log.
                                sfOOPProcess.Start();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }

            // Reset the failed call count.
            _serviceCallFailures = 0;

            // Reset the restarting flag.
            _isRestartingService = false;
        }

        /// <summary>
        /// Generates a temporary file name in the work directory.
        /// </summary>
        public string GenerateFilename()
        {
            // Combines the work directory with a fresh GUID, giving a new .tmp name on each call.
            // Resolving the directory may create it as a side effect.
            return $"{GetExchangeTemporaryDirectory()}\\{Guid.NewGuid().ToString("D")}.tmp";
        }

        /// <summary>
        /// Save a stream to a file.
        /// </summary>
        /// <param name="record">Message record to be saved</param>
        /// <param name="filename">Location to store the message</param>
        public bool SaveMessage(ref ADODB.Record record, ref string filename)
        {
            // Forwards with debug set to false.
            return SaveMessage(ref record, ref filename, false);
        }

        /// <summary>
        /// Save a stream to a file.
        /// </summary>
        /// <param name="record">Message record to be saved</param>
        /// <param name="filename">Location to store the message</param>
        public bool SaveMessage(ref ADODB.Record record, ref string filename, bool debug)
        {
            // Opens a read-only ADO stream on the record's content and delegates to the stream
            // overload. Any failure gives false, and the stream is closed in every case. Unlike
            // the CDO overload, a failure here is neither counted nor logged, but a success still
            // clears the shared error count.
            bool retval = true;

            ADODB.Stream stream = null;
            try
            {
                stream = new ADODB.StreamClass();
                ((ADODB._Stream)stream).Open(record, ADODB.ConnectModeEnum.adModeRead, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");

                retval = SaveMessage(ref stream, ref filename, debug);
            }
            catch (System.Exception)
            {
                retval = false;
            }
            finally
            {
                ADOHelper.CloseStream(ref stream);
            }

            if (retval)
            {
                // succeeded so reset error counter
                _smtpExtractErrorCount = 0;
            }

            return retval;
        }

        /// <summary>
        /// Save a stream to a file.
        /// </summary>
        /// <param name="pMessage">Message record to be saved</param>
        /// <param name="filename">Location to store the message</param>
        public bool SaveMessage(ref CDO.IMessage pMessage, ref string filename)
        {
            // Forwards with debug set to false.
            return SaveMessage(ref pMessage, ref filename, false);
        }

        /// <summary>
        /// Save a stream to a file.
        /// </summary>
        /// <param name="pMessage">Message record to be saved</param>
        /// <param name="filename">Location to store the message</param>
        public bool SaveMessage(ref CDO.IMessage pMessage, ref string filename, bool debug)
        {
            // Takes the message's stream from CDO and delegates to the stream overload. Only
            // exceptions increment the error count; a false result from the stream overload does
            // not.
            bool retval = true;

            ADODB.Stream stream = null;
            try
            {
                stream = pMessage.GetStream();

                retval = SaveMessage(ref stream, ref filename, debug);
            }
            catch (System.Exception e)
            {
                _smtpExtractErrorCount++;
                // Throttles event log entries. Failures 1 through 10 are logged, then only every
                // tenth: 11 to 19 are silent, and 20, 30 and so on are logged.
                if ((_smtpExtractErrorCount < 10) || (_smtpExtractErrorCount % 10 == 0))
                {
                    System.Diagnostics.EventLog.WriteEntry("PellaLor", "PellaLor Exchange Module failure in extracting RFC822 body.\n\n" + e.Message + "\n\n" + e.StackTrace, System.Diagnostics.EventLogEntryType.Error);
                }

                retval = false;
            }
            finally
            {
                ADOHelper.CloseStream(ref stream);
            }

            if (retval)
            {
                // succeeded so reset error counter
                _smtpExtractErrorCount = 0;
            }

            return retval;
        }

        /// <summary>
        /// Save a stream to a file.
        /// </summary>
        /// <param name="stream">Message stream to be saved</param>
        /// <param name="filename">Location to store the message</param>
        public bool SaveMessage(ref ADODB.Stream stream, ref string filename, bool debug)
        {
            // Delegates to MessageFileStore and discards the byte count. The stream type is binary
            // when SinkInterfaceVersion selected the new interface and text otherwise; the last
            // argument is the inverse of debug.
            long totalBytesWritten = 0;
            return PellaLor.Enterprise.Tools.IO.MessageFileStore.SaveMessage(ref stream, 
                                                                            filename, 
                                                                            out totalBytesWritten, 
                                                                            _useNewSaveToFileInterface ? StreamTypeEnum.adTypeBinary : StreamTypeEnum.adTypeText, 
                                                                            !debug);
        }

        /// <summary>
        /// Copies the raw content of a message record into a new record under destinationPath,
        /// named with a GUID and .EML, inside an ExOLEDB transaction. After the copy it carries
        /// over the value the source holds under proptag x10090102 when present, sets the message
        /// class and the read flag, saves the fields and commits. The caller's record is closed on
        /// every path, so it must not be used afterwards. Any failure rolls back, ignoring rollback
        /// errors, and returns false.
        /// </summary>
        public bool CopyMessage(ref ADODB.Record record, string destinationPath, bool markAsRead)
        {
            bool retval = true;

            ADODB.Connection conn = new ADODB.ConnectionClass();
            conn.Provider = "ExOLEDB.DataSource";

            ADODB.Record destRecord = null;
            ADODB.Stream readStream = null;
            ADODB.Stream writeStream = null;
            try
            {
                readStream = new ADODB.StreamClass();
                ((ADODB._Stream)readStream).Open(record, ADODB.ConnectModeEnum.adModeRead, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
                ((ADODB._Stream)readStream).Position = 0;
                ((ADODB._Stream)readStream).Type = ADODB.StreamTypeEnum.adTypeBinary;

                // The -1 is ADO's unspecified connect option. Starting the transaction right after
                // opening makes the new record and its field updates one unit that the catch block
                // can roll back.
                conn.Open(destinationPath, "", "", -1);
                conn.BeginTrans();
                
                destRecord = new ADODB.RecordClass();
                destRecord.Open(destinationPath + @"/" + Guid.NewGuid().ToString("D") + ".EML", conn, ADODB.ConnectModeEnum.adModeReadWrite, ADODB.RecordCreateOptionsEnum.adCreateNonCollection, ADODB.RecordOpenOptionsEnum.adOpenRecordUnspecified, "", "");
                    
                writeStream = new ADODB.StreamClass();
                ((ADODB._Stream)writeStream).Open(destRecord, ADODB.ConnectModeEnum.adModeWrite, ADODB.StreamOpenOptionsEnum.adOpenStreamFromRecord, "", "");
                ((ADODB._Stream)writeStream).Position = 0;
                ((ADODB._Stream)writeStream).Type = ADODB.StreamTypeEnum.adTypeBinary;
     
                ((ADODB._Stream)writeStream).Write(((ADODB._Stream)readStream).Read(-1));
                // The source content was read in full, since Read with -1 reads all bytes, and
                // written in one call. The write stream is closed before the destination record's
                // fields are changed.
                ADOHelper.CloseStream(ref writeStream);

                object linkObject = record.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value; // look for original parent Folder
                if (linkObject != null)
                {
                    destRecord.Fields["http://schemas.microsoft.com/mapi/proptag/x10090102"].Value = linkObject; // restore original parent Folder
                }

                destRecord.Fields["http://schemas.microsoft.com/exchange/outlookmessageclass"].Value = "IPM.NOTE"; // set the message class            
                destRecord.Fields["urn:schemas:httpmail:read"].Value = markAsRead; // set the read flag
                
                // Field changes are saved with Update first; then the record and streams are
                // closed, and only after that is the transaction committed.
                destRecord.Fields.Update();
                ADOHelper.CloseRecord(ref destRecord);
                ADOHelper.CloseStream(ref readStream);
                ADOHelper.CloseRecord(ref record);

                conn.CommitTrans();
                ADOHelper.CloseConnection(ref conn);
            }
            catch (System.Exception)
            {
                // Should undo the transaction at this point
                if (conn != null)
                {
                    try
                    {
                        conn.RollbackTrans();
                    }
                    catch {}
                }

                retval = false;
            }
            finally
            {
                // Closes each object again on either path; after a success these are the same
                // objects already closed above.
                ADOHelper.CloseStream(ref readStream);
                ADOHelper.CloseStream(ref writeStream);
                ADOHelper.CloseRecord(ref destRecord);
                ADOHelper.CloseRecord(ref record);
                ADOHelper.CloseConnection(ref conn);
            }

            return retval;
        }

        /// <summary>
        /// Appends one NAME=... :: VALUE=... line per field, writing [NULL] for null values and
        /// skipping null field entries. It runs under _writeLock, shared with LogToFile, and
        /// swallows any error, so a failure part-way keeps the lines already written, which are
        /// flushed in finally.
        /// </summary>
        public void DumpFields(ADODB.Fields fields, string filename)
        {
            lock (_writeLock)
            {
                System.IO.StreamWriter writer = null;
                try
                {
                    writer = new System.IO.StreamWriter(filename, true);
                    object value = null;
                    foreach (ADODB.Field field in fields)
                    {
                        if (field == null)
                            continue;
                        
                        value = field.Value;
                        writer.WriteLine("NAME=" + field.Name + " :: VALUE=" + ((value == null) ? "[NULL]" : Convert.ToString(value)));
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // Close stream
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                        writer = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Appends to one file per day in the sink log folder, named from today's date in yyyyMMdd
        /// form, which relies on the trailing backslash from GetExchangeLogDirectory. If the
        /// installation key is missing the folder is empty, and the bare name is used relative to
        /// the current directory. It does not check DoSinkLogging.
        /// </summary>
        public void LogToDirectory(string message)
        {
            LogToFile(GetExchangeLogDirectory() + DateTime.Today.ToString("yyyyMMdd") + ".log", message);
        }

        /// <summary>
        /// Appends the message as one line, creating the file if needed. Errors, such as a missing
        /// folder, are swallowed.
        /// </summary>
        public void LogToFile(string filename, string message)
        {
            lock (_writeLock)
            {
                System.IO.StreamWriter writer = null;
                try
                {
                    writer = new System.IO.StreamWriter(filename, true);
                    writer.WriteLine(message);
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // Close stream
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                        writer = null;
                    }
                }
            }
        }

        //
        // Class to hold the delegate target and its arguments.  This class is used to pass variables to and from thread.
        //
        public class TargetInfo
        {
            /// <summary>
            /// Target, Args and IsVoid are set on the calling thread before the worker starts.
            /// Retval and Ex are written only by the worker and read by CallAndWait after Join.
            /// </summary>
            public readonly Delegate Target;
            public readonly object[] Args;
            public readonly bool IsVoid;
            public object Retval;
            public Exception Ex;

            public TargetInfo(bool isVoid, Delegate d, object[] args)
            {
               Target = d;
               Args = args;
               IsVoid = isVoid;
               Retval = null;
               Ex = null;
            }

            /// <summary>
            /// Runs on the worker thread and captures every exception in Ex instead of letting it
            /// escape the thread. DynamicInvoke wraps the target's exceptions in
            /// TargetInvocationException, which is the type CallAndWait counts as a service
            /// failure.
            /// </summary>
            public void CallService()
            {
               try
               {
                   // Test if target method called is void, if so invoke
                   if (IsVoid)
                   {
                       // Whatever a void target returns is discarded, so Retval stays null.
                       Target.DynamicInvoke(Args);
                   }
                   else
                   {
                       // Else, call the target method and grab the return value
                       Retval = Target.DynamicInvoke(Args);
                   }
               }
               catch (Exception e)
               {
                    // Finally if an exception was thrown by the invokation, grab the exception
                    Ex = e;
               }
           }
        }
        
        /// <summary>
        /// Thrown by CallAndWait when the worker does not finish in time; it counts toward the
        /// restart threshold just like an invocation failure.
        /// </summary>
        public class PellaLorUnresponsiveException : ApplicationException
        {
            /// <summary>
            /// Supplies the default timeout message.
            /// </summary>
            public PellaLorUnresponsiveException()
                : this("Service did not respond in a timely fashion")
            {
            }

            public PellaLorUnresponsiveException(string message)
                : base(message)
            {
            }

            public PellaLorUnresponsiveException(string message, Exception cause)
                : base(message, cause)
            {
            }
        }
    }
}
