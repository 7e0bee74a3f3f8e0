namespace PellaLor.Common.Core.Antivirus.COM {
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Runtime.InteropServices.Expando;
    using PellaLor.Common.Datatypes;
    using PellaLor.Common.Core.Update;
    using PellaLor.Common.Diagnostics;
    using PellaLor.Common.Platform;
    using PellaLor.Common.Platform.Process;
    using PellaLor.Common.Threading;
    /// <summary>
    /// AntivirusCOMClient.
    /// 
    /// The API to the antivirus for the caller is a little different from previous versions.
    /// Anyway, when an antivirus update is reported via the event, just recreate the scanner 
    /// handles as you won't know when it is started using them.
    /// </summary>
    [ComVisible(false)]
    internal sealed class AntivirusCOMClient : ReferenceCounter, IAntivirusRefCounted, IAntivirusCOMEvents {
        /// <summary>
        /// The unique server name for the common antivirus COM interface
        /// </summary>
        private const string SERVER_NAME = "localhost";
        // The number of consecutive errors that can occur from the antivirus
        // in a row, is the number of silent calls that can follow after a 
        // successful call. 
        private const uint MAX_SUCCESSIVE_ERROR_COUNTS = 10;
        #region private member variables

        /// <summary>
        /// The COM object to the update server
        /// </summary>
        private IAntivirusCOM _comObj;
        private AntivirusDefinitionProductUpdateSetting _updateSettings;
        /// <summary>
        /// The logger.
        /// </summary>
        private readonly IAntivirusCoreLogger _logger;
        private IConnectionPoint _icp;
        /// <summary>
        /// Countains the number of consecutive errors while there is no success.
        /// </summary>
        private uint _successiveErrorCount;
        private Process _comServerProcess;
        private string _engineVersion;
        private string _definitionVersion;
        private int _eventAdviseCookie = int.MinValue;
        private MonitorReaderWriterLock SyncObject = new MonitorReaderWriterLock();
        private DateTime _definitionDate = DateTime.MinValue;
        #endregion
        #region Constructor

        /// <summary>
        /// Creates a new AntivirusCOMClient instance.
        /// </summary>
        public AntivirusCOMClient() {
            var eventPool = PellaLor.Common.Threading.SolutionEventPool.Current;
            eventPool.Publish("FENVONIXRECREATESCANNERHANDLES");
            _logger = new AntivirusCoreLogger();
            this.CreateCOMObject();
            if (_comObj == null) {
                throw new AntivirusCOMClientException();
            }
            _updateSettings = new AntivirusDefinitionProductUpdateSetting();
            _updateSettings.Start();
        }

        #endregion

        #region IAntivirus Members

        /// <summary>
        /// Prepares the antivirus to do a scan.
        /// </summary>
        public void PrepareScan() {
            // This could be in order to improve speed and avoid errors when scanning multiple things
            // at once. Now when the engine uses instances it is not needed. 
        }

        /// <summary>
        /// It is expected that calls are made first to the PrepareScan and then this, around each
        /// complete scan.
        /// </summary>
        public void FinishScan() {
            // This could be in oreder to improve speed and avoid errors when scanning multiple things
            // at once. Now when the engine uses instances it is not needed. 
        }

        /// <summary>
        /// Replaces the current engine being in use with the new engine on the specific path.
        /// </summary>
        /// <param name="newEnginePath">The full path to the new engine file to use.</param>
        /// <returns>True on success, and it means that all scanners should get recreated.</returns>
        public bool UpdateEngine(string newEnginePath) {
            // Update engine no longer supported
            return false;
        }

        /// <summary>
        /// Returns a scanner handle to scan data with.
        /// </summary>
        /// <param name="detectSpyware">True if detection of spyware is needed.</param>
        /// <param name="detectViruses">True if detection of viruses is needed.</param>
        /// <param name="scanType">The speed/level of checking for viruses.</param>
        /// <param name="heuristicLevel">The heuristic sensitivity level.</param>
        /// <param name="scannerHandle">On success this contains a handle to a scanner instance for use with other 
        /// calls. The handle must be released with ReleaseHandle calls when no longer needed.</param>
        /// <returns>True if the operation was successful and scannerHandle is valid.</returns>
        public bool GetScanHandle(bool detectSpyware, bool detectViruses, AntivirusCore.AVE_Scan_type_t scanType, AntivirusCore.AVE_Heu_level_t heuristicLevel, out IntPtr scannerHandle) {
            // Up to three attempts are made. Each failed attempt before the last rebuilds the
            // server connection and waits 100 ms before the next one.
            bool result;
            long mScanHandler;
            var retry = 3;
            do {
                if (_comObj != null) {
                    try {
                        result = _comObj.GetScanHandle(detectSpyware, detectViruses, (byte)scanType, (byte)heuristicLevel, out mScanHandler);
                        // When the call fails, the handle is zero rather than whatever value the
                        // server wrote.
                        scannerHandle = result ? new IntPtr(mScanHandler) : IntPtr.Zero;

                        // Any successful round trip clears the error streak, even when the server
                        // itself returns false.
                        _successiveErrorCount = 0;
                        return result;
                    } catch (InvalidCastException ice) {
                        _logger.LogException(ice, ExceptionLevelEnum.Critical);
                        // A failed cast is treated like a lost server, so the connection is
                        // rebuilt instead of the error being raised.
                        this.HandleMissingCOMServer();
                    } catch (COMException ce) {
                        unchecked {
                            switch (ce.ErrorCode) {
                                // These three HRESULTs are handled as a lost server connection, so
                                // each one leads to a rebuild rather than an exception.
                                case (int)0x800700A4:
                                case (int)0x800706BA:
                                case (int)0x800706BF:
                                    this.HandleMissingCOMServer();
                                    break;
                                default:
                                    // Other COM errors also rebuild the connection while attempts
                                    // remain. Only the last attempt rethrows to the caller.
                                    if (retry > 1) {
                                        this.HandleMissingCOMServer();
                                    } else {
                                        throw;
                                    }
                                    break;
                            }
                        }
                    }
                } else {
                    this.HandleMissingCOMServer();
                }

                if (retry > 1) {
                    // Wait before retrying.
                    Thread.Sleep(100);
                }
            } while (--retry > 0);

            scannerHandle = IntPtr.Zero;
            // Once the error limit is reached, HandleMissingCOMServer stops reconnecting and this
            // returns true with a zero handle. Callers then carry on as if the engine answered.
            return _successiveErrorCount == MAX_SUCCESSIVE_ERROR_COUNTS;
        }

        /// <summary>
        /// Releases a previously handle created with CreateScanner call.
        /// </summary>
        /// <param name="scannerHandle">The handle to release, must never be used again.</param>
        /// <returns>True if the operation was successful. False if the handle isn't found.</returns>
        public bool ReleaseHandle(IntPtr scannerHandle) {
            if (_comObj != null) {
                try {
                    // The pointer is widened to the 64-bit value the server took in GetScanHandle.
                    bool result = _comObj.ReleaseHandle(scannerHandle.ToInt64());
                    _successiveErrorCount = 0;
                    return result;
                } catch (InvalidCastException ice) {
                    _logger.LogException(ice, ExceptionLevelEnum.Critical);
                    this.HandleMissingCOMServer();
                } catch (COMException ce) {
                    unchecked {
                        switch (ce.ErrorCode) {
                            case (int)0x800700A4:
                            case (int)0x800706BA:
                            case (int)0x800706BF:
                                this.HandleMissingCOMServer();
                                break;
                            default:
                                // Unlike GetScanHandle, this makes a single attempt, and any
                                // unlisted COM error goes straight to the caller.
                                throw;
                        }
                    }
                }
            }
            // A null COM object also ends up here. It reports false until the error limit is
            // reached, then true.
            return _successiveErrorCount == MAX_SUCCESSIVE_ERROR_COUNTS;
        }

        /// <summary>
        /// Scans the block with an extremly simple antivirus that uses only the string matches from the definitions.
        /// </summary>
        /// <param name="buffer">The bytes to scan with the antivirus.</param>
        /// <param name="length">The length of bytes to scan</param>
        /// <param name="scannerHandle">A handle to a scanner instance previously created with CreateScanner.</param>
        /// <param name="infectionInfo">On successful detection infection info contains a name based
        /// on the following, prefixSufix-infectionName where 
        /// 'prefixSufix' tells the infection type, 
        /// 'infectionName' names the infection.
        /// For prefix/sufix table see the documentation.</param>
        /// <returns>True if an infection is found. 'infectionInfo' will contain the name.</returns>
        public bool Scan(byte[] buffer, uint length, IntPtr scannerHandle, out string infectionInfo) {
            var result = false;
            infectionInfo = null;
            var comObj = _comObj;
            if (comObj != null) {
                try {
                    // The length is passed through as given and is not checked against
                    // buffer.Length.
                    result = comObj.Scan(buffer, length, scannerHandle.ToInt64(), out infectionInfo);
                    _successiveErrorCount = 0;
                } catch (InvalidComObjectException icoe) {
                    // The object was released by a concurrent rebuild or dispose.
                    _logger.LogException(icoe, ExceptionLevelEnum.Critical);
                } catch (InvalidCastException ice) {
                    _logger.LogException(ice, ExceptionLevelEnum.Critical);
                    this.HandleMissingCOMServer();
                } catch (COMException ce) {
                    unchecked {
                        switch (ce.ErrorCode) {
                            case (int)0x800700A4:
                            case (int)0x800706BA:
                            case (int)0x800706BF:
                                this.HandleMissingCOMServer();
                                break;
                            // Unlisted errors are only logged here, never rethrown, so a scan
                            // failure returns false unless the error limit has been reached.
                            default:
                                if (ExceptionLog.Enabled) {
                                    ExceptionLog.Publish(ce, ExceptionLevelEnum.Critical);
                                }
                                break;
                        }
                    }
                }
            }
            // When the error limit is reached, every scan reports true with a null infectionInfo,
            // whatever the data holds.
            return result || _successiveErrorCount == MAX_SUCCESSIVE_ERROR_COUNTS;
        }

        /// <summary>
        /// Gets information about the current engine in use.
        /// </summary>
        /// <param name="engineVersion">The version of the engine.</param>
        /// <param name="definitionVersion">The version of the definitions.</param>
        /// <param name="definitionDate">The date of the definitions.</param>
        /// <returns></returns>
        public bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate) {
            // The cache is used only when all three values are set. A MinValue date counts as not
            // cached, so the server is asked again.
            if (!String.IsNullOrEmpty(_engineVersion) && !String.IsNullOrEmpty(_definitionVersion) && _definitionDate != DateTime.MinValue) {
                // We already have this information, use the cached value on subsequent calls for performance reasons.
                engineVersion = _engineVersion;
                definitionVersion = _definitionVersion;
                definitionDate = _definitionDate;
                return true;
            }
            if (_comObj != null) {
                try {
                    bool res = _comObj.GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate);
                    if (res) {
                        // The cache is written only on success, so a false result leaves earlier
                        // values in place.
                        _engineVersion = engineVersion;
                        _definitionVersion = definitionVersion;
                        _definitionDate = definitionDate;
                    }
                    _successiveErrorCount = 0;
                    return res;
                } catch (InvalidCastException ice) {
                    _logger.LogException(ice, ExceptionLevelEnum.Critical);
                    this.HandleMissingCOMServer();
                } catch (COMException ce) {
                    unchecked {
                        switch (ce.ErrorCode) {
                            case (int)0x800700A4:
                            case (int)0x800706BA:
                            case (int)0x800706BF:
                                this.HandleMissingCOMServer();
                                break;
                            default:
                                throw;
                        }
                    }
                }
            }
            engineVersion = null;
            definitionVersion = null;
            definitionDate = DateTime.MinValue;
            // The out values are cleared on every failure path before the error-limit result is
            // returned.
            return _successiveErrorCount == MAX_SUCCESSIVE_ERROR_COUNTS;
        }

        /// <summary>
        /// Updates definitions on disk. If an update is in progress this call will block until it either
        /// succeeds or fails.
        /// </summary>
        /// <param name="automaticUpdate">True if the update should not update product.</param>
        /// <returns>True on success. The product needs to be recreated to load new definitions.</returns>
        public bool UpdateDefinitions(bool automaticUpdate) {
            string engineVersion, definitionVersion;
            DateTime definitionDate;
            return this.UpdateDefinitionsGetEngineInformation(automaticUpdate,
                                                              out engineVersion,
                                                              out definitionVersion,
                                                              out definitionDate);
        }

        /// <summary>
        /// Updates definitions on disk and gets the engine information based on the result. If an update 
        /// is in progress this call will block until it either succeeds or fails.
        /// See notes for UpdateDefinitions, GetEngineInformation and CreateScanner.
        /// </summary>
        /// <param name="automaticUpdate">True if the update is running to update definitions regularly.</param>
        /// <param name="engineVersion">The version of the engine.</param>
        /// <param name="definitionVersion">The version of the definitions.</param>
        /// <param name="definitionDate">The date of the definitions.</param>
        /// <returns>True on success, the product needs to be recreated to load new definitions.</returns>
        public bool UpdateDefinitionsGetEngineInformation(bool automaticUpdate, out string engineVersion, out string definitionVersion, out DateTime definitionDate) {
            if (_comObj != null) {
                try {
                    bool res = _comObj.UpdateDefinitionsGetEngineInformation(
                        automaticUpdate, out engineVersion, out definitionVersion, out definitionDate);
                    // After an update, the cache is overwritten so that GetEngineInformation
                    // reports the new versions without calling the server.
                    if (res) {
                        _engineVersion = engineVersion;
                        _definitionVersion = definitionVersion;
                        _definitionDate = definitionDate;
                    }
                    _successiveErrorCount = 0;
                    return res;
                } catch (InvalidCastException ice) {
                    // The out parameters must be assigned before the catch can fall through to the
                    // shared return below.
                    engineVersion = null;
                    definitionVersion = null;
                    definitionDate = DateTime.MinValue;

                    _logger.LogException(ice, ExceptionLevelEnum.Critical);
                    this.HandleMissingCOMServer();
                } catch (COMException ce) {
                    unchecked {
                        engineVersion = null;
                        definitionVersion = null;
                        definitionDate = DateTime.MinValue;

                        switch (ce.ErrorCode) {
                            case (int)0x800700A4:
                            case (int)0x800706BA:
                            case (int)0x800706BF:
                                this.HandleMissingCOMServer();
                                break;
                            default:
                                throw;
                        }
                    }
                }
            }
            engineVersion = null;
            definitionVersion = null;
            definitionDate = DateTime.MinValue;

            // Reaching the error limit makes an update look successful even though no update ran.
            return _successiveErrorCount == MAX_SUCCESSIVE_ERROR_COUNTS;
        }

        #endregion

        #region ReferenceCounter Implementation

        /// <summary>
        /// DisposeReference.
        /// </summary>
        /// <param name="disposing">If true then called by Dispose.</param>
        protected override void DisposeReference(bool disposing) {
            // When called from the finalizer, the COM and process objects are left alone. Only an
            // explicit Dispose releases them.
            if (!disposing) return;

            if (_updateSettings != null) {
                _updateSettings.Dispose();
                _updateSettings = null;
            }

            // DisposeCOMObject runs before the lock is disposed. It does not take the lock itself.
            DisposeCOMObject();
            
            if (SyncObject != null) {
                SyncObject.Dispose();
                SyncObject = null;
            }
        }
        #endregion

        /// <summary>
        /// Disposes the COM object.
        /// </summary>
        private void DisposeCOMObject() {
            if (_comObj == null) return;

            int? serverProcessId = null;
            try {
                if (_comServerProcess != null) {
                    //be aware that reading HasExited may cause an exception
                    //in case the ComObject has already been shutdown.
                    if (!Configuration.ShutdownFlag && !_comServerProcess.HasExited) {
                        serverProcessId = _comServerProcess.Id;
                    }

                    // The Exited handler is unhooked before disposal so that shutting down the
                    // server does not trigger HandleMissingCOMServer and a reconnect.
                    _comServerProcess.EnableRaisingEvents = false;
                    _comServerProcess.Exited -= _comServerProcess_Exited;
                    _comServerProcess.Dispose();
                }
            } catch (Exception) {
                // Ignore if it doesn't go away , then it wasn't there in the first place
            } finally {
                _comServerProcess = null;
            }
            try {
                if (_icp != null) {
                    // The cookie is still int.MinValue if Advise never succeeded. Any error from
                    // that call is swallowed.
                    _icp.Unadvise(_eventAdviseCookie);
                }
            } catch (Exception) {
                // Ignore errors
            } finally {
                _icp = null;
                _eventAdviseCookie = int.MinValue;
            }
            try {
                _comObj.Dispose();
            } catch (Exception) {
                // We ignore exceptions to possibly already dead objects.
            } finally {
                // ReleaseComObject runs even if Dispose throws, so the RCW reference is always
                // dropped.
                Marshal.ReleaseComObject(_comObj);
                _comObj = null;
            }

            // The 500 ms wait lets the server exit on its own before it is killed to free its file
            // handles.
            if (serverProcessId.HasValue) {
                //release the com file handles by forcing the com server
                //server to exit.
                Thread.Sleep(500);
                ProcessHelper.KillProcess((int)serverProcessId);
            }
        }

        /// <summary>
        /// Handles the problem of a missing COM server.
        /// </summary>
        private void HandleMissingCOMServer() {
            // A zero timeout makes concurrent callers, including the process Exited event, skip
            // recovery while another thread is already rebuilding.
            if (!SyncObject.TryAcquireWriterLock(0)) {
                return;
            }
            try {
                DisposeCOMObject();
                // After MAX_SUCCESSIVE_ERROR_COUNTS (10) failed rebuilds in a row, the COM object
                // stays null and the module is disabled until a call succeeds. No call can succeed
                // while the object is null.
                if (_successiveErrorCount < MAX_SUCCESSIVE_ERROR_COUNTS) {
                    _successiveErrorCount++;
                    this.CreateCOMObject();
                } else {
                    _logger.LogException(
                        String.Concat("AntivirusCOMClient has experienced more than ",
                                      MAX_SUCCESSIVE_ERROR_COUNTS,
                                      " errors. Disabling AV module"),
                        ExceptionLevelEnum.Critical);
                }
                // The event fires even when the module is disabled, so holders of scanner handles
                // drop them. Those handles belong to a dead server.
                var eventPool = PellaLor.Common.Threading.SolutionEventPool.Current;
                eventPool.FireEvent("FENVONIXRECREATESCANNERHANDLES");
            } finally {
                SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Creates the COM object.
        /// </summary>
        private void CreateCOMObject() {
            // Any previous connection and process watch are torn down first, so a retry never
            // leaks the old server.
            DisposeCOMObject();
            try {
                var clientType = Type.GetTypeFromCLSID(
                    new Guid("12E27B42-17C9-43B9-B143-1AD721DE8CC7"), SERVER_NAME, true);
                _comObj = (IAntivirusCOM)Activator.CreateInstance(clientType);
                int pid;
                // The server reports its own PID in return. That PID is used to watch for a crash
                // and to kill it on dispose.
                _comObj.SetParentProcessID(EnvironmentEx.ProcessID, out pid);
                _comServerProcess = Process.GetProcessById(pid);
                if (_comServerProcess != null) {
                    _comServerProcess.EnableRaisingEvents = true;
                    _comServerProcess.Exited += _comServerProcess_Exited;
                }

                var cpc = (IConnectionPointContainer)_comObj;
                var ipc = typeof(IAntivirusCOMEvents).GUID;
                cpc.FindConnectionPoint(ref ipc, out _icp);
                // Advise registers this instance as the event sink, so the server can call back
                // into the logging and definition-date members.
                _icp.Advise(this, out _eventAdviseCookie);

            } catch (Exception ex) {
                // A partial setup is rolled back, leaving _comObj null. The constructor then
                // throws, and later calls go through the missing-server path.
                DisposeCOMObject();
                _logger.LogException(ex, ExceptionLevelEnum.Critical);
            }
        }

        /// <summary>
        /// Handle the COM process exited event.
        /// </summary>
        /// <param name="sender">The COM process.</param>
        /// <param name="e">The event arguments.</param>
        private void _comServerProcess_Exited(
            object sender, EventArgs e)
        {
            HandleMissingCOMServer();
        }

        #region IAntivirusCOMEvents Members

        /// <summary>
        /// Handles the set antivirus definition date.
        /// </summary>
        /// <param name="definitionDate">Antivirus definition date.</param>
        public void HandleSetAntivirusDefinitionDate(DateTime definitionDate) {
            Configuration.AntivirusDefinitionDate = definitionDate;
        }

        /// <summary>
        /// Handles the get antivirus definition date.
        /// </summary>
        /// <returns>The antivirus definition date.</returns>
        public DateTime HandleGetAntivirusDefinitionDate() {
            return Configuration.AntivirusDefinitionDate;
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The Exception instance.</param>
        /// <param name="exceptionLevel">Exception level.</param>
        public void LogException_1(Exception ex, uint exceptionLevel) {
            // The level is cast directly with no range check, so values outside the enum pass
            // through unchanged.
            _logger.LogException(ex, (ExceptionLevelEnum)exceptionLevel);
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exceptionLevel">Exception level.</param>
        public void LogException_2(string message, uint exceptionLevel) {
            _logger.LogException(message, (ExceptionLevelEnum)exceptionLevel);
        }

        #endregion
    }
}
