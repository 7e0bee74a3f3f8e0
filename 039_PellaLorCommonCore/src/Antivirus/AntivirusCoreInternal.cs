/*
 * Wraps the native engine library through P/Invoke. It owns one engine handle, creates and
 * releases scanner handles, scans memory blocks, reports version data and downloads new
 * definitions. The constructor creates the engine and starts the definition update setting
 * producer, and throws if no handle comes back; DisposeReference stops the producer and destroys
 * the handle once. Callers get a scanner from GetScanHandle, pass it to Scan for each block and
 * return it with ReleaseHandle. The reported definition date is a locally stored timestamp that is
 * renewed whenever an update changes the engine's version data.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using PellaLor.Common.Core.Update;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Update;
using PellaLor.Common.Update.Communication;
using PellaLor.Common.Platform;
using PellaLor.Common.Threading;

using System.Globalization;

namespace PellaLor.Common.Core.Antivirus
{
    /// <summary>
    /// Exposes the functionality of antivirus core
    /// </summary>
    [ComVisible(false)]
    internal class AntivirusCoreInternal : ReferenceCounter,
                                           IAntivirusRefCounted, IAntivirusCoreDefinitionDateHandler
    {
        /// <summary>
        /// Receives all exception and activity reports; the public constructor uses
        /// AntivirusCoreLogger, while the internal one accepts any IAntivirusCoreLogger.
        /// </summary>
        private readonly IAntivirusCoreLogger _logger;

        /// <summary>
        /// Static, so engine information reads and definition updates are serialised across all
        /// instances, not only within this one.
        /// </summary>
        private static readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

        /// <summary>
        /// Cache filled by the private GetEngineInformation; once all three fields are set, the
        /// public overload returns them without calling the engine.
        /// </summary>
        private DateTime _definitionDate = DateTime.MinValue;
        private string _engineVersion;
        private string _definitionVersion;
        /// <summary>
        /// Zero means no engine; IsEngineCreated tests it, and DisposeReference resets it after
        /// destroying the engine.
        /// </summary>
        private IntPtr _engineHandle = IntPtr.Zero;
        private bool _disposed;
        /// <summary>
        /// Started by CreateUpdateSettingsAndRunUpdate after the engine exists, and disposed in
        /// DisposeReference.
        /// </summary>
        protected AntivirusDefinitionProductUpdateSetting _updateSettings;

        #region Interop

        /// <summary>
        /// Sequential layout with one-byte bools and int-sized enums; field order and sizes define
        /// what the native scanner settings receive.
        /// </summary>
        [ComVisible(false)]
        [StructLayout(LayoutKind.Sequential)]
        private struct AVDE_Settings_t
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool detect_spyware;
            [MarshalAs(UnmanagedType.I1)]
            public bool detect_viruses;
            public AntivirusCore.AVE_Scan_type_t scan_type;
            public AntivirusCore.AVE_Heu_level_t heu_level;
        }

        /// <summary>
        /// Filled by AVDE_get_info: two pointers to native UTF-16 strings, read with PtrToStringUni
        /// and not freed here, and the definition date as seconds after 1 January 1970.
        /// </summary>
        [ComVisible(false)]
        [StructLayout(LayoutKind.Sequential)]
        private struct AVE_Engine_info_t
        {
            public IntPtr pEngine_version;
            public IntPtr pEngine_def_version;
            public int engine_def_date;
        }

        /// <summary>
        /// Marshalled by hand in UpdateDefinitionsGetEngineInformation; its LPWStr fields become
        /// native string copies that Marshal.DestroyStructure has to free.
        /// </summary>
        [ComVisible(false)]
        [StructLayout(LayoutKind.Sequential)]
        private struct AVE_Update_Settings_t
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string update_url;
            [MarshalAs(UnmanagedType.I1)]
            public bool use_proxy;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string proxy_host;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 proxy_port;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string proxy_user;	
            [MarshalAs(UnmanagedType.LPWStr)]
            public string proxy_password;
            [MarshalAs(UnmanagedType.I1)]
            public bool is_automatic;
        }

        /// <summary>
        /// Returns the engine handle, or IntPtr.Zero when the engine cannot be created; every other
        /// call takes this handle or a scanner handle made from it.
        /// </summary>
        [DllImport("AVEngine.dll", EntryPoint="AVDE_create", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern IntPtr AVDE_create([In] [MarshalAs(UnmanagedType.LPWStr)]string defs_path, 
                                                   [In] [MarshalAs(UnmanagedType.LPWStr)] string q_path);

        [DllImport("AVEngine.dll", EntryPoint="AVDE_destroy", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_destroy([In] IntPtr engine_handle);

        [DllImport("AVEngine.dll", EntryPoint="AVDE_create_scanner", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern IntPtr AVDE_create_scanner([In] IntPtr engine_handle, [In] ref AVDE_Settings_t settings);
        
        [DllImport("AVEngine.dll", EntryPoint="AVDE_destroy_scanner", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_destroy_scanner([In] IntPtr engine_handle, [In] IntPtr scanner_handle);

        /// <summary>
        /// data_size tells the engine how many bytes to use, and infection_count is written back by
        /// the engine.
        /// </summary>
        [DllImport("AVEngine.dll", EntryPoint="AVDE_scan_memory_block", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_scan_memory_block([In] IntPtr scanner_handle, 
                                                                                                                        [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] data,
                                                                                                                        [In] UInt32	data_size,	
                                                                                                                        ref UInt32 infection_count);

        /// <summary>
        /// infection_index runs from zero up to the count returned by the memory block scan on the
        /// same scanner handle.
        /// </summary>
        [DllImport("AVEngine.dll", EntryPoint="AVDE_get_memory_scan_result", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_get_memory_scan_result([In] IntPtr scanner_handle, 
                                                                       [In] UInt32	infection_index, 
                                                                       [Out] out IntPtr infection_name);

        [DllImport("AVEngine.dll", EntryPoint="AVDE_get_info", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_get_info([In] IntPtr engine_handle, 
                                                                                                                 ref AVE_Engine_info_t info);

        /// <summary>
        /// Takes an unmanaged pointer rather than the struct, so the caller allocates, fills and
        /// frees the settings block.
        /// </summary>
        [DllImport("AVEngine.dll", EntryPoint="AVDE_update", SetLastError=false, CharSet=CharSet.Unicode, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern AntivirusCore.AVE_Engine_error_t AVDE_update([In] IntPtr engine_handle, [In] IntPtr ptrUpdate_settings);

        #endregion

        /// <summary>
        /// True from a successful AVDE_create until DisposeReference destroys the engine.
        /// </summary>
        private bool IsEngineCreated { get { return _engineHandle != IntPtr.Zero; } }

        public AntivirusCoreInternal()
            :
            this(new AntivirusCoreLogger())
        {
        }

        /// <summary>
        /// Creation failure throws; the update producer is started only when a non-zero handle was
        /// returned.
        /// </summary>
        internal AntivirusCoreInternal(IAntivirusCoreLogger logger)
        {
            _logger = logger;
            string updateDefsPath = Configuration.AntivirusDefinitionPath;
            string path = EnvironmentEx.GetPlatformTemporaryDirectory();

            // The platform temporary directory is passed as the q_path argument.
            _engineHandle = AVDE_create(updateDefsPath, path);

            if (IsEngineCreated)
            {
                // Get version and definition information
                _logger.LogActivity(Diagnostics.ActivityTypeEnum.Unspecified, ActivityStatusEnum.Success, "Engine handle acquired successfully");

                // Create the update setting producer and start it
                CreateUpdateSettingsAndRunUpdate();
            }
            else
            {
                // The message records both paths and whether they exist, e.g. ` ; defPath="D"
                // fileCount=12 ; qPath="T" exists`, so a failed start can be diagnosed from the
                // log.
                StringBuilder messageBuilder = new StringBuilder(256);
                messageBuilder.Append("Could not create Antivirus engine handle");

                // Append information about the updateDefsPath        
                messageBuilder.AppendFormat(" ; defPath=\"{0}\"", updateDefsPath);
                if (Directory.Exists(updateDefsPath))
                {
                    messageBuilder.AppendFormat(" fileCount={0}", Directory.GetFiles(updateDefsPath).Length);
                }
                else
                {
                    messageBuilder.Append(" does not exists");
                }

                // Append information about the path        
                messageBuilder.AppendFormat(" ; qPath=\"{0}\" {1}", path, Directory.Exists(path) ? "exists" : "does not exist");

                // Thrown out of the constructor; AntivirusCoreFactory does not catch it on the
                // in-process path, so GetAntivirusCoreInstance logs it and returns null.
                throw new AntivirusCoreException(messageBuilder.ToString());
            }
        }

        /// <summary>
        /// Gets a scanner object handle that can be used to scan an infected file or as a parameter in further calls
        /// </summary>
        /// <param name="detectSpyware">True if the scan handle should be able to detect spyware</param>
        /// <param name="detectViruses">True if the scan handle should be able to detect virusses</param>
        /// <param name="scanType">Type of scan on which the scan handle should be based</param>
        /// <param name="heuristicLevel">Heuristic level of which the scan handle should be based</param>
        /// <param name="scannerHandle">The scan handle created</param>
        /// <returns>True if scan handle got created ok</returns>
        public bool GetScanHandle(bool detectSpyware,
                                               bool detectViruses,
                                               AntivirusCore.AVE_Scan_type_t scanType,
                                               AntivirusCore.AVE_Heu_level_t heuristicLevel,
                                               out IntPtr scannerHandle)
        {
            try
            {
                // Every failure, including the exception thrown below for a zero handle, lands in
                // this method's catch, is logged and becomes false with a zero handle.
                AVDE_Settings_t avde_Settings = new AVDE_Settings_t();
                avde_Settings.detect_spyware = detectSpyware;
                avde_Settings.detect_viruses = detectViruses;
                avde_Settings.scan_type = scanType;
                avde_Settings.heu_level = heuristicLevel;
                scannerHandle = AVDE_create_scanner(this._engineHandle, ref avde_Settings);

                if (scannerHandle != IntPtr.Zero)
                {
                    return true;
                }
                else
                {
                    throw new AntivirusCoreException("Failed to create Antivirus scanner handle");
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(new AntivirusCoreException("AntivirusCode :: GetScanHandle)", ex), 
                                     ExceptionLevelEnum.Friendly);
                scannerHandle = IntPtr.Zero;
                return false;
            }
        }

        /// <summary>
        /// Releases a scanner handle created by <see cref="GetScanHandle"/>
        /// </summary>
        /// <param name="scannerHandle">The scanner handle to release</param>
        /// <returns>True if the scanner handle was released ok</returns>
        public bool ReleaseHandle(IntPtr scannerHandle)
        {
            AntivirusCore.AVE_Engine_error_t error = AntivirusCore.AVE_Engine_error_t.AVE_failed;
            try
            {
                // Any non-success code or exception is logged and turned into false; this method
                // never throws.
                error = AVDE_destroy_scanner(this._engineHandle, scannerHandle);
                if (error == AntivirusCore.AVE_Engine_error_t.AVE_success)
                {
                    return true;
                }
                else
                {
                    throw new AntivirusCoreException("Failed to destroy scanner handle");
                }
            }
            catch (Exception ex)
            {
                // The logged code still reads AVE_failed when the native call threw before
                // returning a value.
                _logger.LogException(new AntivirusCoreException("AntivirusCore :: ReleaseHandle :: errorCode==" + error.ToString(), ex), 
                                     ExceptionLevelEnum.Friendly);
                return false;
            }
        }

        /// <summary>
        /// Prepares the antivirus engine for scanning
        /// </summary>
        public void PrepareScan()
        {
            // Not needed for now (different implementation may need this)
        }

        /// <summary>
        /// This method signals the antivirus engine that no more scans are requested
        /// </summary>
        public void FinishScan()
        {
            // Not needed for now (different implementation may need this)
        }

        /// <summary>
        /// Check for virus in a block of memory
        /// </summary>
        /// <param name="buffer">Memory block to be scanned</param>
        /// <param name="length">Number of bytes to scan</param>
        /// <param name="scannerHandle">The scanner handle to use for scanning</param>
        /// <param name="infectionInfo">Information given by the antivirus engine about the infection</param>
        /// <returns>
        /// true if there were no problems; false if there were problems during the scan.
        /// If false is returned then the virus status of the memory block will be unknown.
        /// </returns>
        public bool Scan(byte[] buffer, UInt32 length, IntPtr scannerHandle, out string infectionInfo)
        {
            AntivirusCore.AVE_Engine_error_t error = AntivirusCore.AVE_Engine_error_t.AVE_failed;
            try
            {
                UInt32 infectionCount = 0;
                // The engine receives length as data_size, so the caller decides how many bytes of
                // buffer are scanned.
                error = AVDE_scan_memory_block(scannerHandle, buffer, length, ref infectionCount);
                if (error == AntivirusCore.AVE_Engine_error_t.AVE_success)
                {
                    // A clean block still returns true, with infectionInfo null rather than an
                    // empty string.
                    if (infectionCount == 0)
                    {
                        infectionInfo = null;
                    }   
                    else
                    {
                        // The capacity allows 32 characters per name; names are joined with
                        // commas, so two infections named A and B give "A,B".
                        StringBuilder sb = new StringBuilder(32*(int) infectionCount);
                        for (UInt32 i = 0; i < infectionCount; i++)
                        {
                            IntPtr infectionPtr;
                            error = AVDE_get_memory_scan_result(scannerHandle, i, out infectionPtr);
                            if (error == AntivirusCore.AVE_Engine_error_t.AVE_success)
                            {
                                if (sb.Length != 0)
                                {
                                    sb.Append(',');
                                }
                                // Each name pointer is read as a UTF-16 string right away, before
                                // the next native call on the scanner.
                                sb.Append(Marshal.PtrToStringUni (infectionPtr));
                            }
                            else
                            {
                                // One unreadable name fails the whole scan: the catch below sets
                                // infectionInfo to null and returns false, even though the block
                                // was scanned.
                                throw new AntivirusCoreException("Failed to acquire infection name of index " + i);
                            }
                        }
                        infectionInfo = sb.ToString();
                    }
                    
                    return true;
                    
                }
                else
                {
                    throw new AntivirusCoreException("Failed to scan memory block");
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(new AntivirusCoreException("AntivirusCore :: Scan :: errorCode==" + error.ToString(), ex), 
                                     ExceptionLevelEnum.Friendly);
                infectionInfo = null;
                return false;
            }
        }

        /// <summary>
        /// The method will return information concerning the antivirus engine
        /// </summary>
        /// <param name="engineVersion">The engineVersion.</param>
        /// <param name="definitionVersion">The defenitionVersion.</param>
        /// <param name="definitionDate">The defenitionDate.</param>
        /// <returns>True if engine information is retrived ok</returns>
        public bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate)
        {
            // Fast path with no lock and no native call; it is skipped until a successful engine
            // query has filled all three cached fields.
            if (!string.IsNullOrEmpty(_engineVersion) && !string.IsNullOrEmpty(_definitionVersion) && _definitionDate != DateTime.MinValue)
            {
                engineVersion = _engineVersion;
                definitionVersion = _definitionVersion;
                definitionDate = _definitionDate;
                return true;
            }

            DateTime engineDefinitionDate;
            // The engine's own definition date is dropped here; only the stored local date reaches
            // the caller.
            return GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate, out engineDefinitionDate);
        }

        private bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate, out DateTime engineDefinitionDate)
        {
            AntivirusCore.AVE_Engine_error_t error = AntivirusCore.AVE_Engine_error_t.AVE_failed;
            try
            {
                // Taken inside the try so the finally always releases it;
                // UpdateDefinitionsGetEngineInformation calls this method while its thread already
                // holds the same writer lock.
                SyncObject.AcquireWriterLock();

                AVE_Engine_info_t info = new AVE_Engine_info_t();
                error = AVDE_get_info(this._engineHandle, ref info);

                if (error == AntivirusCore.AVE_Engine_error_t.AVE_success)
                {
                    _engineVersion = engineVersion = Marshal.PtrToStringUni(info.pEngine_version);
                    _definitionVersion = definitionVersion = Marshal.PtrToStringUni(info.pEngine_def_version);

                    // engine_def_date counts seconds after 1 January 1970, so 86400 gives 2
                    // January 1970.
                    engineDefinitionDate = new DateTime(1970, 1, 1).AddSeconds(info.engine_def_date);

                    // The reported date is not the engine's: if none is stored yet, the current
                    // time is stored and used, so the first successful query dates the definitions
                    // to that moment.
                    DateTime storedDefinitionDate = GetAntivirusDefinitionDate();
                    if(storedDefinitionDate == DateTime.MinValue)
                    {
                        _definitionDate = definitionDate = DateTime.Now;
                        SetAntivirusDefinitionDate(definitionDate);
                    }
                    else
                    {
                        _definitionDate = definitionDate = storedDefinitionDate;
                    }
                    
                    return true;
                }
                else
                {
                    throw new AntivirusCoreException("Failed to get engine information");
                }

            }
            catch (Exception ex)
            {
                // All outputs are reset on failure, while the cached fields keep their earlier
                // values.
                engineVersion         =  string.Empty;
                definitionVersion     =  string.Empty;
                definitionDate        =  DateTime.MinValue;
                engineDefinitionDate  =  DateTime.MinValue;
                _logger.LogException(new AntivirusCoreException("AntivirusCore :: GetEngineInformation :: errorCode==" + error, ex), 
                                     ExceptionLevelEnum.Friendly);
                return false;
            }
            finally
            {
                SyncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The stored definition date is read and written in this class only through this virtual
        /// pair, so an override redirects both GetEngineInformation and the update path.
        /// </summary>
        public virtual void SetAntivirusDefinitionDate(DateTime definitionDate)
        {
            Configuration.AntivirusDefinitionDate = definitionDate;
        }

        public virtual DateTime GetAntivirusDefinitionDate()
        {
            return Configuration.AntivirusDefinitionDate;
        }

        /// <summary>
        /// Update antivirus definitions
        /// </summary>
        /// <param name="automaticUpdate">True if the update is automatic (used for statistics)</param>
        /// <returns>True if definitions are updated ok</returns>
        public bool UpdateDefinitions(bool automaticUpdate)
        {
            string engineVersion;
            string definitionVersion;
            DateTime definitionDate;
            return UpdateDefinitionsGetEngineInformation(automaticUpdate, out engineVersion, out definitionVersion, out definitionDate);
        }

        /// <summary>
        /// Update antivirus definitions
        /// </summary>
        /// <param name="automaticUpdate">True if the update is automatic (used for statistics)</param>
        /// <param name="engineVersion">The version of the engine that is in use</param>
        /// <param name="definitionVersion">The version of the definitions</param>
        /// <param name="definitionDate">The date of the definitions</param>
        /// <returns>True if definitions are updated ok</returns>
        public bool UpdateDefinitionsGetEngineInformation(bool automaticUpdate, out string engineVersion, out string definitionVersion, out DateTime definitionDate)
        {
            AntivirusCore.AVE_Engine_error_t error = AntivirusCore.AVE_Engine_error_t.AVE_failed;
            string url = null;
            try
            {
                // A failing URL lookup ends the update at once, with null versions rather than the
                // empty strings GetEngineInformation gives on failure.
                url = GetUpdateUrl();
            }
            catch (Exception ex)
            {
                _logger.LogException(new AntivirusCoreException("AntivirusCore :: UpdateDefinitions :: Failed to retrieve update url", ex), ExceptionLevelEnum.Friendly);
                engineVersion     =  null;
                definitionVersion =  null;
                definitionDate    =  DateTime.MinValue;
                return false;
            }

            // Get an update on the oldest information we can hold
            string oldEngineVersion;
            string oldDefinitionVersion;
            DateTime oldDefinitionDate;
            DateTime oldEngineDefinitionDate;
            // The result is ignored: on failure the old values are empty strings and MinValue, so
            // any later successful update counts as a change.
            GetEngineInformation(out oldEngineVersion, out oldDefinitionVersion, out oldDefinitionDate, out oldEngineDefinitionDate);

            // Try updating three times with a delay between
            int tryCount = 3;
            // Up to three attempts with 5000 ms pauses between them, so a run that always fails
            // takes at least ten seconds; the finally releases the writer lock before each pause.
            while (true)
            {
                try
                {
                    SyncObject.AcquireWriterLock();
                    AVE_Update_Settings_t update_Settings = new AVE_Update_Settings_t();
                    update_Settings.update_url = url;
                    update_Settings.use_proxy = false;
                    update_Settings.proxy_host = null;
                    update_Settings.proxy_user = null;
                    update_Settings.proxy_password = null;
                    update_Settings.proxy_port = 0;
                    update_Settings.is_automatic = automaticUpdate;
                
                    // Native memory holds the marshalled struct; the inner finally frees both the
                    // string copies and the block itself, even if AVDE_update throws.
                    IntPtr ptrUpdateSettings = Marshal.AllocHGlobal(Marshal.SizeOf(update_Settings));
                    // false because the block is freshly allocated and holds no earlier structure
                    // that would need freeing.
                    Marshal.StructureToPtr(update_Settings, ptrUpdateSettings, false);
                
                    try
                    {
                        error = AVDE_update(_engineHandle, ptrUpdateSettings);
                    }
                    finally
                    {
                        Marshal.DestroyStructure(ptrUpdateSettings, typeof(AVE_Update_Settings_t));
                        Marshal.FreeHGlobal(ptrUpdateSettings);
                    }
                    if (error == AntivirusCore.AVE_Engine_error_t.AVE_success)
                    {
                        // Get and store the version and definition of the applied definitions
                        string newEngineVersion;
                        string newDefinitionVersion;
                        DateTime newDefinitionDate;
                        DateTime newEngineDefinitionDate;
                        if (GetEngineInformation(out newEngineVersion, out newDefinitionVersion, out newDefinitionDate, out newEngineDefinitionDate))
                        {
                            // A change in engine version, definition version or engine definition
                            // date moves the stored date to now; an update that changes nothing
                            // keeps the stored date that GetEngineInformation returned.
                            if ((newEngineVersion != oldEngineVersion) || (newDefinitionVersion != oldDefinitionVersion) || (newEngineDefinitionDate != oldEngineDefinitionDate))
                            {
                                newDefinitionDate = DateTime.Now;
                                SetAntivirusDefinitionDate(newDefinitionDate);
                                _definitionDate = newDefinitionDate;
                                _logger.LogActivity(ActivityTypeEnum.Unspecified, 
                                                    ActivityStatusEnum.Success, 
                                                    "New malware definitions applied: engineVersion=" + newEngineVersion + " ; definitionVersion=" + newDefinitionVersion);
                            }
                            engineVersion      =  newEngineVersion;
                            definitionVersion  =  newDefinitionVersion;
                            definitionDate     =  newDefinitionDate;
                            return true;
                        }
                        else
                        {
                            // Thrown into the catch below, so a failed re-read also uses up one
                            // attempt.
                            throw new AntivirusCoreException("Failed to get new engine information");
                        }
                    }
                    else
                    {
                        throw new AntivirusCoreException("Failed to update definitions");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(new AntivirusCoreException("AntivirusCore :: UpdateDefinitions :: errorCode==" + error, ex), ExceptionLevelEnum.Friendly);
                }
                finally
                {
                    SyncObject.ReleaseWriterLock();
                }

                --tryCount;
                if (tryCount > 0)
                {
                    // Sleep a while before trying again
                    Thread.Sleep(5000);
                }
                else
                {
                    break;
                }
            }
            // Reached only after all three attempts have failed.
            engineVersion     =  null;
            definitionVersion =  null;
            definitionDate    =  DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Update antivirus engine
        /// </summary>
        /// <param name="newEnginePath">Path to folder containing new engine if relevant</param>
        /// <returns>True if definitions are updated ok</returns>
        public bool UpdateEngine(string newEnginePath)
        {
            return false;
        }

        /// <summary>
        /// Asks the update service where the definitions are. It sends a version 4 request carrying
        /// the configured antivirus version and downloads the first file listed in the parsed
        /// reply. That file's text becomes the base URL with a trailing slash added, so a body
        /// ending in "defs" becomes "defs/". Any exception, failed download or empty file list
        /// falls back to the fixed default address below.
        /// </summary>
        public static string GetUpdateUrl()
        {
            ProductUpdateResponseParser productUpdateResponseParser = null;
            HttpClient httpClient = null;
            try
            {
                ProductUpdateRequestBuilderV4 productUpdateRequestBuilder = (ProductUpdateRequestBuilderV4)ProductUpdateRequestBuilderProvider.Create(4);
                productUpdateRequestBuilder.ProductName = "UPDATEVFSWDEFSURL";
                productUpdateRequestBuilder.LastSeenNumber = Conversion.ConvertVersionNumberToLong(Configuration.AntivirusVersion);
                productUpdateRequestBuilder.IsAutoUpdate = true;
                productUpdateRequestBuilder.UpdateKey = string.Empty;

                string request = productUpdateRequestBuilder.BuildUpdateRequestUrl();
                httpClient = new HttpClient();

                string response;
                // DownloadString reports success through its return value; a false result goes
                // straight to the default address.
                if (httpClient.DownloadString(request, out response) == true)
                {
                    productUpdateResponseParser = ProductUpdateResponseParserProvider.Create(4, 3, response);
                    if (productUpdateResponseParser.FileList.Length > 0)
                    {
                        request = productUpdateResponseParser.BuildFileDownloadUri(productUpdateResponseParser.FileList[0]);

                        // The downloaded text overwrites request, so from here on it holds the
                        // returned URL rather than the download address.
                        if (httpClient.DownloadString(request, out request) == true)
                        {
                            if (request.EndsWith("/", false, CultureInfo.InvariantCulture) == false)
                            {
                                request += "/";
                            }

                            return  request;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }

            return "http://download.vendor.example/Update/VFSWDefsV3/";
        }

        /// <summary>
        /// Virtual and called from the constructor once the engine handle exists, so an override
        /// runs before any derived constructor body.
        /// </summary>
        protected virtual void CreateUpdateSettingsAndRunUpdate()
        {
            _updateSettings = new AntivirusDefinitionProductUpdateSetting();
            _updateSettings.Start();
        }

        /// <summary>
        /// Runs once per instance under the shared writer lock. The update producer is stopped
        /// before the engine handle is destroyed. Destroy errors are logged only when
        /// Configuration.ShutdownFlag is not set.
        /// </summary>
        protected override void DisposeReference(bool disposing)
        {
            AntivirusCore.AVE_Engine_error_t error;
            using (ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                if (!_disposed)
                {
                    _disposed = true;

                    // Stop and release the update setting producer, if it has been created
                    if (_updateSettings != null)
                    {
                        _updateSettings.Dispose();
                        _updateSettings = null;
                    }

                    // Release the antivirus engine, if it has been created
                    if (IsEngineCreated)
                    {
                        error = AVDE_destroy(this._engineHandle);
                        if ((error != AntivirusCore.AVE_Engine_error_t.AVE_success) && (!Configuration.ShutdownFlag))
                        {
                            _logger.LogException("Failed to destroy Antivirus engine handle :: " + error, ExceptionLevelEnum.Friendly);
                        }
                        // Cleared even when AVDE_destroy reports an error, so this instance never
                        // passes the handle to it twice.
                        this._engineHandle = IntPtr.Zero;
                    }

                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
