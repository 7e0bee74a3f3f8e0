/*
 * Wraps a native antivirus engine, reached through a proxy library, as a single reference-counted
 * instance for the whole process. Current creates that instance under a writer lock. The
 * constructor initializes the proxy, creates the engine and starts the update settings; later
 * calls to Current only add a reference. Callers get a scanner handle, bracket their scans with
 * PrepareScan and FinishScan, call Scan and then GetScanResult for each infection, and hand the
 * handle back to ReleaseHandle. The facade methods log failures and return false instead of
 * throwing, and the update methods compare engine information before and after a native update to
 * tell whether anything changed.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security;
using System.Text;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Common.Update.Communication;
using PellaLor.Common.Core.Update;


namespace PellaLor.Common.Core
{
    /// <summary>
    /// Holds the single native engine for the process; teardown happens in DisposeReference, which
    /// also clears the shared instance so the next Current builds a fresh engine.
    /// </summary>
    public class AntivirusCore : ReferenceCounter
    {
        #region P/Invoke enum types
        /// <summary>
        /// Members take the implicit values 0, 1 and 2 in declaration order, and the native side
        /// receives those integers, so reordering them changes which level is requested.
        /// </summary>
        public enum AVE_Heu_level_t
        {
            AVE_Heu_normal,     // Normal detection  
	        AVE_Heu_off,        // No detection
            AVE_Heu_high,       // High detection
        }

        /// <summary>
        /// Passed to the native side as its implicit integer value (normal 0, quick 1, full 2), so
        /// keep the declaration order.
        /// </summary>
        public enum AVE_Scan_type_t
        {
            AVE_Scan_type_normal,
            AVE_Scan_type_quick,
            AVE_Scan_type_full,
        }

        /// <summary>
        /// Every facade method treats any value other than AVE_success as a failure and turns it
        /// into a logged exception.
        /// </summary>
        public enum AVE_Engine_error_t
        {
            AVE_success = 0,    // No error occurred, success.
            AVE_bad_param,      // A incorrect parameter is passed.
            AVE_not_connected,  // No connection to the virus scan engine.
            AVE_failed,         // General failure.
            AVE_bad_defs        // Can not use definitions file
        }
        #endregion P/Invoke enum types


        #region Private Static Fields
        /// <summary>
        /// Shared by all callers; it is set in Current and cleared both in DisposeReference and in
        /// Current's failure path.
        /// </summary>
        private static AntivirusCore _instance = null;
        /// <summary>
        /// Both Current and DisposeReference take this lock as a writer, so creating and tearing
        /// down the instance never overlap.
        /// </summary>
        private static readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();
        #endregion Private Static Fields

        #region Private Fields
        /// <summary>
        /// Guards DisposeReference so the engine and update settings are released at most once.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Created by CreateUpdateSettingsAndRunUpdate during construction and disposed and nulled
        /// in DisposeReference.
        /// </summary>
        protected AntivirusDefinitionProductUpdateSetting _updateSettings = null;
        /// <summary>
        /// True only after ProxyCreateEngine succeeded, so DisposeReference calls
        /// ProxyDestroyEngine only for an engine that actually exists.
        /// </summary>
        private bool _engineCreated = false;
        #endregion Private Fields


        #region Private Static P/Invoke methods (imports from dll)
        /// <summary>
        /// Receives Configuration.AssemblyPath from the constructor and must succeed before the
        /// engine can be created.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "Initialize", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool ProxyInitialize(string enginePath);

        /// <summary>
        /// The constructor passes a two-element array in a fixed order: the definition path first,
        /// then the quarantine path.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "CreateEngine", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool ProxyCreateEngine(string[] createEngineParameters);

        [DllImport("SFAntivirusProxy.dll", EntryPoint = "DestroyEngine", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyDestroyEngine();

	    /// <summary>
	    /// Returns IntPtr.Zero on failure; GetScanHandle relies on that to detect an error.
	    /// </summary>
	    [DllImport("SFAntivirusProxy.dll", EntryPoint = "CreateScannerHandle", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr ProxyCreateScannerHandle(
            [MarshalAs(UnmanagedType.Bool)] bool detectSpyware,
            [MarshalAs(UnmanagedType.Bool)] bool detectViruses,
            [In] AVE_Scan_type_t scanType,
            [In] AVE_Heu_level_t heuristicLevel
            );

        [DllImport("SFAntivirusProxy.dll", EntryPoint = "DestroyScannerHandle", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyDestroyScannerHandle(IntPtr scannerHandle);

        /// <summary>
        /// The native side writes the number of infections it found into infection_count.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "ScanMemoryBlock", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyScanMemoryBlock(
            IntPtr scanner_handle, 
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)] byte[] data, 
            uint data_size, 
            ref uint infection_count
            );

        /// <summary>
        /// Writes a pointer to a UTF-16 string that GetScanResult reads with
        /// Marshal.PtrToStringUni.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "GetScanResult", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyGetScanResult(
            IntPtr scanner_handle, 
            UInt32 infection_index, 
            out IntPtr infection_name
            );

        /// <summary>
        /// Imports the same GetEngineInfo entry point as ProxyGetEngineInfoX86, but with a 64-bit
        /// date argument; GetEngineInformation picks between the two using
        /// EnvironmentEx.Is64BitMode.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "GetEngineInfo", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyGetEngineInfoX64(
            StringBuilder engine_version,
            StringBuilder engine_def_version,
            ref Int64 engine_def_date
            );

        /// <summary>
        /// The 32-bit variant of GetEngineInfo; its date is widened to Int64 after the call.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "GetEngineInfo", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyGetEngineInfoX86(
            StringBuilder engine_version,
            StringBuilder engine_def_version,
            ref Int32 engine_def_date
            );

        /// <summary>
        /// The URL is marshaled as a wide string; UpdateDefinitions gets it from GetUpdateUrl.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "UpdateDefinitions", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyUpdateDefinitions([In, MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("SFAntivirusProxy.dll", EntryPoint = "UpdateEngine", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t ProxyUpdateEngine(string newEnginePath);

        /// <summary>
        /// Exposed only through PrepareScan and must be paired with ProxyReleaseSharedLock.
        /// </summary>
        [DllImport("SFAntivirusProxy.dll", EntryPoint = "AcquireSharedLock", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern void ProxyAcquireSharedLock();

        [DllImport("SFAntivirusProxy.dll", EntryPoint = "ReleaseSharedLock", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        private static extern void ProxyReleaseSharedLock();
        #endregion Private Static P/Invoke methods (imports from dll)

        #region Constructors
        /// <summary>
        /// Protected, so new instances come only from Current or from subclasses. Every failure
        /// throws, and Current catches the exception and returns null.
        /// </summary>
        protected AntivirusCore()
        {
            bool initiated = ProxyInitialize(Configuration.AssemblyPath);
            if (initiated)
            {
                string engineDefinitionPath = Configuration.AntivirusDefinitionPath;
                // The platform temporary directory is used as the engine's quarantine path.
                string engineQuarantinePath = EnvironmentEx.GetPlatformTemporaryDirectory();
                _engineCreated = ProxyCreateEngine(new string[] { engineDefinitionPath, engineQuarantinePath });
                if (!_engineCreated)
                {
                    // Builds a diagnostic message such as: Could not create Antivirus engine
                    // handle ; defPath="D" fileCount=3 ; qPath="Q" exists. It tells a missing
                    // definition folder apart from an empty one.
                    StringBuilder sb = new StringBuilder(256);
                    sb.Append(@"Could not create Antivirus engine handle");
                    sb.AppendFormat(@" ; defPath=""{0}""", engineDefinitionPath);
                    if (Directory.Exists(engineDefinitionPath))
                    {
                        sb.AppendFormat(@" fileCount={0}", Directory.GetFiles(engineDefinitionPath).Length);
                    }
                    else
                    {
                        sb.Append(@" does not exists");
                    }
                    sb.AppendFormat(@" ; qPath=""{0}"" {1}", engineQuarantinePath, Directory.Exists(engineQuarantinePath) ? "exists" : "does not exist");
                    throw new Exception(sb.ToString());
                }
                // LogActivity is empty in this class, so this message appears only when a subclass
                // overrides it.
                LogActivity(ActivityTypeEnum.Unspecified, ActivityStatusEnum.UpdateNeeded, "Engine handle acquired successfully");
                // Runs inside the constructor, so an override in a subclass executes before that
                // subclass's own constructor body has run.
                CreateUpdateSettingsAndRunUpdate();
            }
            else
            {
                throw new Exception("Failed to initialize engine".ToString());
            }
        }
        #endregion Constructors

        #region Public Static Properties
        /// <summary>
        /// The first access constructs the engine; each later access calls AddReference on the
        /// existing instance. If anything throws, the exception is published, any existing instance
        /// is disposed and cleared, and null is returned, so callers must check for null.
        /// </summary>
        public static AntivirusCore Current
        {
            get
            {
                try
                {
                    using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
                    {
                        if (_instance == null)
                        {
                            _instance = new AntivirusCore();
                        }
                        else
                        {
                            _instance.AddReference();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionLog.Enabled)
                    {
                        ExceptionLog.Publish(ex, ExceptionLevelEnum.HighLevel);
                    }
                    // When the constructor throws, _instance is still null and nothing is disposed
                    // here; this branch covers a failure on an instance that already existed. The
                    // writer lock has been released by this point, and DisposeReference takes it
                    // again.
                    if (_instance != null)
                    {
                        _instance.Dispose();
                        _instance = null;
                    }
                }
                return _instance;
            }
        }
        #endregion Public Static Properties

        #region Public Methods (faade-methods)
        /// <summary>
        /// A zero handle is turned into an exception so that one catch block handles every failure:
        /// it logs, sets the handle to IntPtr.Zero and returns false.
        /// </summary>
        public bool GetScanHandle(
            [In, MarshalAs(UnmanagedType.Bool)] bool detectSpyware,
            [In, MarshalAs(UnmanagedType.Bool)] bool detectViruses,
            [In] AVE_Scan_type_t scanType,
            [In] AVE_Heu_level_t heuristicLevel,
            out IntPtr scannerHandle)
        {
            try
            {
                scannerHandle = ProxyCreateScannerHandle(detectSpyware, detectViruses, scanType, heuristicLevel);
                if (scannerHandle != IntPtr.Zero)
                {
                    return true;
                }
                throw new Exception("Failed to create Antivirus scanner handle");
            }
            catch (Exception ex)
            {
                LogException(new Exception("AntivirusCode :: GetScanHandle)", ex), ExceptionLevelEnum.HighLevel);
                scannerHandle = IntPtr.Zero;
                return false;
            }
        }

        public bool ReleaseHandle(IntPtr scannerHandle)
        {
            // Starts as AVE_failed, so the log shows a failure code even when the P/Invoke call
            // itself throws before returning anything.
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            try
            {
                errorCode = ProxyDestroyScannerHandle(scannerHandle);
                if (errorCode == AVE_Engine_error_t.AVE_success)
                {
                    return true;
                }
                throw new Exception("Failed to destroy scanner handle");
            }
            catch (Exception ex)
            {
                LogException(new Exception("AntivirusCore :: ReleaseHandle :: errorCode==" + errorCode.ToString(), ex), ExceptionLevelEnum.HighLevel);
                return false;
            }
        }
        /// <summary>
        /// Nothing here pairs this call with FinishScan, so callers must call FinishScan after each
        /// PrepareScan, including when the scan fails.
        /// </summary>
        public void PrepareScan()
        {
            ProxyAcquireSharedLock();
        }
            
        /// <summary>
        /// Releases the native shared lock taken by PrepareScan.
        /// </summary>
        public void FinishScan()
        {
            ProxyReleaseSharedLock();
        }
        public bool Scan(
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)] byte[] buffer,
            uint length,
            IntPtr scannerHandle,
            out uint infectionCount)
            
        {
            // Reset first so the count stays 0 if the native call throws before writing it.
            infectionCount = 0;
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            try
            {
                // The native side scans length bytes of buffer with the given scanner handle and
                // reports how many infections it found.
                errorCode = ProxyScanMemoryBlock(scannerHandle, buffer, length, ref infectionCount);
                if (errorCode == AVE_Engine_error_t.AVE_success)
                {
                    return true;
                }
                throw new Exception("Failed to scan memory block");
            }
            catch (Exception ex)
            {
                LogException(new Exception("AntivirusCore :: Scan :: errorCode==" + errorCode.ToString(), ex), ExceptionLevelEnum.HighLevel);
                return false;
            }
        }

        /// <summary>
        /// On success the native name pointer is copied into a managed string. On any failure
        /// infectionName is string.Empty and false is returned.
        /// </summary>
        public bool GetScanResult(
            IntPtr scannerHandle,
            uint infectionIndex,
            out string infectionName)
        {
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            try
            {
                IntPtr infectionNamePtr;
                errorCode = ProxyGetScanResult(
                    scannerHandle,
                    infectionIndex,
                    out infectionNamePtr);
                if (errorCode == AVE_Engine_error_t.AVE_success)
                {
                    infectionName = Marshal.PtrToStringUni(infectionNamePtr);
                    return true;
                }
                throw new Exception("Failed to get scan result");
            }
            catch (Exception ex)
            {
                infectionName = string.Empty;
                LogException(new Exception("AntivirusCore :: GetScanResult :: errorCode==" + errorCode.ToString(), ex), ExceptionLevelEnum.HighLevel);
                return false;
            }
        }
        /// <summary>
        /// Reads the engine version, the definition version and the definition date into
        /// 128-character buffers. On failure it returns empty strings and DateTime.MinValue. The
        /// first successful read also stores the date in Configuration.AntivirusDefinitionDate if
        /// it is still unset.
        /// </summary>
        public bool GetEngineInformation(
            out string engineVersion, 
            out string definitionVersion, 
            out DateTime definitionDate
            )
        {
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            StringBuilder vendorEngineVersion = new StringBuilder(128);
            StringBuilder vendorDefinitionVersion = new StringBuilder(128);
            try
            {
                Int64 vendorDefinitionDate = 0;

                if (EnvironmentEx.Is64BitMode)
                {
                    errorCode = ProxyGetEngineInfoX64(
                       vendorEngineVersion,
                       vendorDefinitionVersion,
                       ref vendorDefinitionDate
                       );
                }
                else
                {
                    Int32 tmpVendorDefinitionDate = 0;
                    errorCode = ProxyGetEngineInfoX86(
                       vendorEngineVersion,
                       vendorDefinitionVersion,
                       ref tmpVendorDefinitionDate
                       );
                    // Widens the 32-bit date so both branches continue with the same Int64 value.
                    vendorDefinitionDate = tmpVendorDefinitionDate;
                }

                if (errorCode == AVE_Engine_error_t.AVE_success)
                {
                    engineVersion = vendorEngineVersion.ToString();
                    definitionVersion = vendorDefinitionVersion.ToString();
                    // Treats the native value as seconds since 1970-01-01; for example 86400
                    // becomes 1970-01-02 00:00:00.
                    definitionDate = new DateTime(1970, 1, 1).AddSeconds(vendorDefinitionDate);
                    // Only seeds the configured date while it is still DateTime.MinValue; later
                    // reads leave it alone, and UpdateDefinitions sets it when new definitions are
                    // applied.
                    if (Configuration.AntivirusDefinitionDate == DateTime.MinValue)
                    {
                        Configuration.AntivirusDefinitionDate = definitionDate;
                    }
                    return true;
                }
                throw new Exception("Failed to get engine information");
            }
            catch (Exception ex)
            {
                engineVersion = string.Empty;
                definitionVersion = string.Empty;
                definitionDate = DateTime.MinValue;
                LogException(new Exception("AntivirusCore :: GetEngineInformation :: errorCode==" + errorCode, ex), ExceptionLevelEnum.HighLevel);
                return false;
            }
        }
        /// <summary>
        /// Gets the update location first and returns false at once if that throws. It then records
        /// the current engine information, calls the native update up to three times with a
        /// five-second pause between attempts, and returns true as soon as an update succeeds and
        /// the information can be read again, whether or not anything changed.
        /// </summary>
        public bool UpdateDefinitions(bool automaticUpdate)
        {
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            string url = null;
            try
            {
                url = GetUpdateUrl();
            }
            catch (Exception ex)
            {
                LogException(new Exception("AntivirusCore :: UpdateDefinitions :: Failed to retrieve update url", ex), ExceptionLevelEnum.HighLevel);
                return false;
            }
            string engineVersion;
            string definitionVersion;
            DateTime definitionDate;
            // If this baseline read fails, its outputs are empty strings and DateTime.MinValue, so
            // any later successful read counts as a change.
            GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate);
            // Trace: attempt, count 2, sleep; attempt, count 1, sleep; attempt, count 0, break.
            // That is at most three attempts and ten seconds of waiting, with no sleep after the
            // last attempt.
            int attemptCount = 3;
            while (true)
            {
                try
                {
                    errorCode = ProxyUpdateDefinitions(url);
                    if (errorCode == AVE_Engine_error_t.AVE_success)
                    {
                        string newEngineVersion;
                        string newDefinitionVersion;
                        DateTime newDefinitionDate;
                        if(GetEngineInformation
                            (out newEngineVersion, out newDefinitionVersion, out newDefinitionDate))
                        {
                            if(newEngineVersion != engineVersion ||
                                newDefinitionVersion != definitionVersion ||
                                newDefinitionDate != definitionDate)
                            {
                                // Records the local time at which the change was seen, not the
                                // definition date reported by the engine.
                                Configuration.AntivirusDefinitionDate = DateTime.Now;
                                LogActivity(ActivityTypeEnum.Unspecified, ActivityStatusEnum.UpdateNeeded, "New malware definitions applied: engineVersion=" + newEngineVersion + " ; definitionVersion=" + newDefinitionVersion);
                            }
                            return true;
                        }
                        throw new Exception("Failed to get new engine information");
                    }
                    throw new Exception("Failed to update definitions");
                }
                catch (Exception ex)
                {
                    LogException(new Exception("AntivirusCore :: UpdateDefinitions :: errorCode==" + errorCode, ex), ExceptionLevelEnum.HighLevel);
                }
                attemptCount--;
                if (attemptCount == 0)
                    break;
                System.Threading.Thread.Sleep(5000);
            }
            return false;
        }
        /// <summary>
        /// Unlike UpdateDefinitions, this makes a single attempt with no retry and does not touch
        /// Configuration.AntivirusDefinitionDate. It returns true after a successful update that
        /// can be read back, even if nothing changed.
        /// </summary>
        public bool UpdateEngine(string newEnginePath)
        {
            AVE_Engine_error_t errorCode = AVE_Engine_error_t.AVE_failed;
            string engineVersion;
            string definitionVersion;
            DateTime definitionDate;
            GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate);
            try
            {
                errorCode = ProxyUpdateEngine(newEnginePath);
                if (errorCode == AVE_Engine_error_t.AVE_success)
                {
                    string newEngineVersion;
                    string newDefinitionVersion;
                    DateTime newDefinitionDate;
                    if (GetEngineInformation
                        (out newEngineVersion, out newDefinitionVersion, out newDefinitionDate))
                    {
                        if (newEngineVersion != engineVersion ||
                            newDefinitionVersion != definitionVersion ||
                            newDefinitionDate != definitionDate)
                        {
                            LogActivity(ActivityTypeEnum.Unspecified, ActivityStatusEnum.UpdateNeeded, "New mailware engine applied: engineVersion=" + newEngineVersion + " ; definitionVersion=" + newDefinitionVersion);
                        }
                        return true;
                    }
                    throw new Exception("Failed to get new engine information");
                }
                throw new Exception("Failed to Update Engine");
            }
            catch (Exception ex)
            {
                LogException(new Exception("AntivirusCore :: UpdateEngine :: errorCode==" + errorCode, ex), ExceptionLevelEnum.HighLevel);
            }
            return false;
        }

        #endregion Public Methods (faade-methods)

        #region Public Static Methods
        /// <summary>
        /// Works in two downloads. It builds a version 4 update request and downloads the response,
        /// parses it, then downloads the first listed file, whose UTF-8 body is the location to
        /// return. Any exception, failed download or empty file list falls through to the fixed
        /// fallback value. It is static, so UpdateDefinitions can call it without a live engine.
        /// </summary>
        public static string GetUpdateUrl()
        {
            MemoryStream responseBinaryBuffer = null;

            ProductUpdateResponseParser updateResponse = null;
            Net.Http.HttpClient httpClient = default(Net.Http.HttpClient);
            try
            {
                ProductUpdateRequestBuilderV4 productUpdateRequest =
                    (ProductUpdateRequestBuilderV4)ProductUpdateRequestBuilderProvider.Create(4);
                productUpdateRequest.ProductName = "UPDATEVFSWDEFSURL";
                // The configured antivirus version is converted to a long number for the request.
                productUpdateRequest.LastSeenNumber = Conversion.ConvertVersionNumberToLong(Configuration.AntivirusVersion);
                productUpdateRequest.IsAutoUpdate = true;
                productUpdateRequest.UpdateKey = string.Empty;

                string url = productUpdateRequest.BuildUpdateRequestUrl();

                responseBinaryBuffer = new MemoryStream(4096);
                httpClient = new Net.Http.HttpClient();

                if (httpClient.DownloadFile(url, responseBinaryBuffer))
                {
                    string urlResponseString = System.Text.Encoding.UTF8.GetString(responseBinaryBuffer.ToArray());
                    // Parses the first response with the parser the provider creates for arguments
                    // 4 and 3.
                    updateResponse = ProductUpdateResponseParserProvider.Create(
                        4,
                        3,
                        urlResponseString);
                    if (updateResponse.FileList.Length > 0)
                    {
                        url = updateResponse.BuildFileDownloadUri(updateResponse.FileList[0]);
                        // Clears the buffer before it is reused; otherwise the second download
                        // would be appended after the first response's bytes.
                        responseBinaryBuffer.SetLength(0);
                        if (httpClient.DownloadFile(url, responseBinaryBuffer))
                        {
                            url = System.Text.Encoding.UTF8.GetString(responseBinaryBuffer.ToArray());
                            // Normalizes the location so it always ends with a slash, the same as
                            // the fallback value.
                            if (!url.EndsWith(@"/"))
                            {
                                url += @"/";
                            }
                            return url;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every path, including the early return, so both the buffer and the HTTP
                // client are always disposed.
                if (responseBinaryBuffer != null)
                {
                    responseBinaryBuffer.Dispose();
                    responseBinaryBuffer = null;
                }

                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }

            // Returned whenever a step above fails or the file list is empty; exceptions were
            // swallowed, so this method never throws.
            return @"http://download.avdefs.example/Update/VFSWDefsV3/";
        }
        #endregion Public Static Methods

        #region Protected Methods
        /// <summary>
        /// Virtual, so a subclass can replace how update settings are created and started.
        /// </summary>
        protected virtual void CreateUpdateSettingsAndRunUpdate()
        {
            _updateSettings = new AntivirusDefinitionProductUpdateSetting();
            _updateSettings.Start();
        }

        /// <summary>
        /// Holds the writer lock so it cannot overlap creation in Current. The _disposed flag makes
        /// repeated calls no-ops. It clears the shared instance, disposes the update settings, and
        /// destroys the engine only if it was created. A failure to destroy the engine is logged
        /// unless Configuration.ShutdownFlag is set.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            using (ReaderWriterLockManager lockManager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _instance = null;
                    if (_updateSettings != null)
                    {
                        _updateSettings.Dispose();
                        _updateSettings = null;
                    }
                    // free active engines just prior to gc
                    if (_engineCreated)
                    {
                        // Failures during shutdown are not logged, but _engineCreated is cleared
                        // either way so no second destroy is attempted.
                        AVE_Engine_error_t errorCode = ProxyDestroyEngine();
                        if (errorCode != AVE_Engine_error_t.AVE_success && !Configuration.ShutdownFlag)
                        {
                            LogException(@"Failed to destroy Antivirus engine handle :: " + errorCode, ExceptionLevelEnum.HighLevel);
                        }
                        _engineCreated = false;
                    }
                    GC.SuppressFinalize(this);
                }
            }
        }
        #endregion Protected Methods

        #region Protected Virtual Methods
        /// <summary>
        /// Publishes only when ExceptionLog.Enabled is true; otherwise the exception is dropped.
        /// </summary>
        protected virtual void LogException(Exception ex, ExceptionLevelEnum exceptionLevel)
        {
            if (ExceptionLog.Enabled)
            {
                ExceptionLog.Publish(ex, exceptionLevel);
            }
        }

        /// <summary>
        /// Same as the exception overload, for a plain message.
        /// </summary>
        protected virtual void LogException(string message, ExceptionLevelEnum exceptionLevel)
        {
            if (ExceptionLog.Enabled)
            {
                ExceptionLog.Publish(message, exceptionLevel);
            }
        }

        /// <summary>
        /// Does nothing in this class; activity messages are recorded only if a subclass overrides
        /// it.
        /// </summary>
        protected virtual void LogActivity(ActivityTypeEnum activityType, ActivityStatusEnum activityStatus, string message)
        {
        }
        #endregion Protected Virtual Methods
    }
}
