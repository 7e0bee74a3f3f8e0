/*
 * Wraps a native antivirus engine behind one shared, reference-counted instance. Current creates
 * the engine on first use from definition, quarantine and temp paths, writes the engine and
 * definition versions into Configuration, and starts an update worker. Each access to Current
 * raises a counter that Dispose lowers, and only the final Dispose stops the updater and destroys
 * the native engine. A scan creates a native scanner handle, reads each infection name by index
 * through GetScanResult, and then frees the handle with ReleaseHandle. Failures are published
 * through ExceptionManager with the native error code and returned as false instead of thrown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Core.Update;
using System.Collections.Specialized;


namespace PellaLor.Enterprise.Core
{
    /// <summary>
    /// Every reference obtained from Current must be disposed exactly once, because the native
    /// engine lives until the shared counter returns to zero.
    /// </summary>
    public class AntivirusCore : IDisposable
	{
        #region Inner types
		// enums.h - enum AVE_Scan_type
	    public enum AVE_Scan_type_t
		{
		    /// <summary>
		    /// The native side receives these values as their positions (normal 0, quick 1, full
		    /// 2), so reordering members changes what the engine is asked to do.
		    /// </summary>
		    AVE_Scan_type_normal, 	// normal scan - scan all external files & email databases
		    AVE_Scan_type_quick, 	// quick scan - don't scan external files & email databases
		    AVE_Scan_type_full		// full scan - scan all files & email databases
		}
		
		// enums.h - enum AVE_Heu_level
	    public enum AVE_Heu_level_t
		{
	        /// <summary>
	        /// Positions are normal 0, off 1, high 2, so the default value 0 means normal
	        /// heuristics, not disabled.
	        /// </summary>
	        AVE_Heu_normal,			// normal scan
		    AVE_Heu_off,			// disable heuristic scanner
		    AVE_Heu_high			// high level of heuristic scanner
		}


		// AVE_Engine_info_t - in engine.h
		public struct AVE_Engine_info_t
		{
			/// <summary>
			/// These pointers refer to engine-side strings and are copied with PtrToStringUni in
			/// GetEngineInformation; engine_def_date is read there as seconds added to 1970-01-01.
			/// </summary>
			public IntPtr pEngine_version;		// unicode string
			public IntPtr pEngine_def_version;	// unicode string
			public int engine_def_date;
		}
	

        // AVDE_Settings_t - in engine.h
        [StructLayout(LayoutKind.Sequential)]
	    private struct AVDE_Settings_t 
		{
			/// <summary>
			/// I1 marshals each bool as one byte; the default four-byte BOOL would shift scan_type
			/// and heu_level away from where the engine expects them.
			/// </summary>
			[MarshalAs(UnmanagedType.I1)]
	        public bool detect_spyware; 
       
			[MarshalAs(UnmanagedType.I1)]
	        public bool detect_viruses; 
         
	        public AVE_Scan_type_t scan_type;
         
	        public AVE_Heu_level_t heu_level;
		}


        // AVE_error_t - in error.h
        private enum AVE_Engine_error_t
	    {
	        /// <summary>
	        /// Return codes are compared by position, and only AVE_success (0) is treated as
	        /// success by the methods below.
	        /// </summary>
	        AVE_success,	// success (command is performed successfully)
	        AVE_bad_param,	// bad parameter (NULL)
	        AVE_not_connected,	// AV engine is not connected 
	        AVE_failed		// command failed
	    }
        #endregion

        #region Class members
		// engine API
	    [DllImport("AVEngine.dll", EntryPoint = "AVDE_create_scanner"), SuppressUnmanagedCodeSecurity]
	    private static extern IntPtr AVDE_create_scanner(IntPtr engine_handle, ref AVDE_Settings_t settings);

	    /// <summary>
	    /// A scanner is destroyed through the engine handle that created it, so ReleaseHandle
	    /// passes _engineHandle alongside the scanner handle.
	    /// </summary>
	    [DllImport("AVEngine.dll", EntryPoint = "AVDE_destroy_scanner"), SuppressUnmanagedCodeSecurity]
	    private static extern AVE_Engine_error_t AVDE_destroy_scanner(IntPtr engine_handle, IntPtr scanner_handle);

        /// <summary>
        /// The three paths are marshalled as UTF-16 strings.
        /// </summary>
        [DllImport("AVEngine.dll", EntryPoint = "AVDE_create", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
	    private static extern IntPtr AVDE_create(string defs_path, string q_path, string temp_path);

	    [DllImport("AVEngine.dll", EntryPoint = "AVDE_destroy"), SuppressUnmanagedCodeSecurity]
	    private static extern AVE_Engine_error_t AVDE_destroy(IntPtr engine_handle);

	    /// <summary>
	    /// data_size is passed separately from the array, so a caller can scan a prefix of a larger
	    /// buffer; the engine writes the number of hits into infection_count.
	    /// </summary>
	    [DllImport( "AVEngine.dll", EntryPoint = "AVDE_scan_memory_block"), SuppressUnmanagedCodeSecurity]
	    private static extern AVE_Engine_error_t AVDE_scan_memory_block(IntPtr scanner_handle, byte[] data, uint data_size, ref uint infection_count);
		
	    /// <summary>
	    /// The returned pointer addresses an engine-side string that GetScanResult copies into a
	    /// managed string.
	    /// </summary>
	    [DllImport("AVEngine.dll", EntryPoint = "AVDE_get_memory_scan_result", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
	    private static extern AVE_Engine_error_t AVDE_get_memory_scan_result(IntPtr scanner_handle, uint infection_index, out IntPtr pInfection_name); 
		
		[DllImport("AVEngine.dll", EntryPoint = "AVDE_update", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
        private static extern AVE_Engine_error_t AVDE_update(IntPtr engine_handle, string update_path);
		
		[DllImport("AVEngine.dll", EntryPoint = "AVDE_get_info", CharSet = CharSet.Unicode), SuppressUnmanagedCodeSecurity]
	    private static extern AVE_Engine_error_t AVDE_get_info(IntPtr engine_handle, ref AVE_Engine_info_t info);
		
		// legacy VIRUSfighter
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Virus_GetDefinitions", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern uint LegacyVIRUSfighterGetDefinitions(StringBuilder outEngineVersionPtr, ref uint inOutEngineVersionSizePtr, StringBuilder outDefinitionsPtr, ref uint inOutDefinitionsSizeRef);

		/// <summary>
		/// _instance is the one shared engine wrapper; SyncObject serialises its creation in
		/// Current and its teardown in Dispose(bool).
		/// </summary>
		private static AntivirusCore _instance = null;
		private static object SyncObject = new object();
	    private bool _disposed = false;
	    private IntPtr _engineHandle = IntPtr.Zero;
	    /// <summary>
	    /// Counts Current accesses not yet matched by Dispose; the native engine is destroyed only
	    /// when this drops from 1 to 0.
	    /// </summary>
	    private long _referenceCounter = 0;
        /// <summary>
        /// Started at the end of the constructor and stopped by the last Dispose.
        /// </summary>
        private Core.Update.FenvonixUpdate _updateEngine = null;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Private so that the engine is only built through Current; any exception thrown here is
        /// caught there.
        /// </summary>
        private AntivirusCore()
	    {
            // internal path API
            string defPath = Path.Combine(Configuration.InstallationPath, @"db\AVDefinitions");
            string qPath = System.Environment.GetEnvironmentVariable("TEMP");     // path for quarantine files (folder of the user which is running the engine)
            string tmpPath = AVTempPath;

            // ensure that the temp path exist, otherwise AVDE_create will fail
            try
            {
                // Any failure to create the directory is swallowed here; AVDE_create then fails
                // and the message below shows whether tmpPath exists.
                DirectoryInfo tmpPathInfo = new DirectoryInfo(tmpPath);
                if (!tmpPathInfo.Exists)
                {
                    tmpPathInfo.Create();
                }
            }
            catch { }

            // internal path API
            _engineHandle = AVDE_create(defPath, qPath, tmpPath);

            // The message records each path and whether it exists, plus the file count of the
            // definitions folder, so a failed start can be diagnosed from the log alone.
            if (_engineHandle == IntPtr.Zero)
            {
                StringBuilder sb = new StringBuilder(256);

                sb.Append("Could not create Antivirus engine handle");
                sb.AppendFormat(" ; defPath=\"{0}\"", defPath);
                if (System.IO.Directory.Exists(defPath))
                    sb.AppendFormat(" fileCount={0}", System.IO.Directory.GetFiles(defPath).Length);
                else
                    sb.Append(" does not exist");

                sb.AppendFormat(" ; qPath=\"{0}\" {1}", qPath, System.IO.Directory.Exists(qPath) ? "exist" : "does not exist");
                sb.AppendFormat(" ; tmpPath=\"{0}\" {1}", tmpPath, System.IO.Directory.Exists(tmpPath) ? "exist" : "does not exist");
                
                throw new Exception(sb.ToString());
            }

            string engineVersion, definitionVersion;
            DateTime definitionDate;
            // The && short-circuits, so with a use state of 0 the engine is never queried and
            // Configuration is cleared; the outbound check is set false in both branches.
            if (Configuration.VIRUSfighterFenvonixUseState != 0 && GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate))
            {
                Configuration.VIRUSfighterInstalled = true;
                // Stored as "<definition version> (yyyy-MM-dd HH:mm)", the same format
                // UpdateDefinitions writes.
                Configuration.VIRUSfighterDefinitions = definitionVersion + " (" + definitionDate.ToString("yyyy-MM-dd HH:mm") + ")";
                Configuration.VIRUSfighterVersion = engineVersion;
                Configuration.VIRUSfighterOutboundCheck = false;
            }
            else
            {
                Configuration.VIRUSfighterInstalled = false;
                Configuration.VIRUSfighterDefinitions = "";
                Configuration.VIRUSfighterVersion = "";
                Configuration.VIRUSfighterOutboundCheck = false;
            }
            
            // The updater starts only after the engine handle exists; an earlier throw leaves no
            // worker running.
            _updateEngine = new FenvonixUpdate();

            _updateEngine.Start();
	    }	
		
		/// <summary>
		/// Dispose(false) returns at its first check, so finalisation frees nothing; only explicit
		/// Dispose calls release the native engine.
		/// </summary>
		~AntivirusCore()
		{
            Dispose(false);
  		}
		
		/// <summary>
		/// True only when the sfsg.dll call returns 0; any exception, such as DllNotFoundException
		/// when the library is absent, yields false. The 32-character buffers and their sizes are
		/// passed so the call has room to write both strings.
		/// </summary>
		public static bool HasLegacyVIRUSfighter
		{
			get
			{
				try
				{
					StringBuilder outDefinitionsBuf = new StringBuilder(32);
					StringBuilder outEngineVersionBuf = new StringBuilder(32);

					uint inOutDefinitionsSize = 32;
					uint inOutEngineVersionSize = 32;

					uint result = LegacyVIRUSfighterGetDefinitions(
						outEngineVersionBuf,
						ref inOutEngineVersionSize,
						outDefinitionsBuf,
						ref inOutDefinitionsSize);

					if (result == 0)
					{
						return true;
					}
                }
                catch (Exception)
                {
                }

                return false;
			}
		}
        #endregion

        #region Object access point

        /// <summary>
        /// Replaces a missing or disposed instance, then counts the access. For example, two
        /// callers make the counter 2; the first Dispose lowers it to 1 and the engine stays; the
        /// second lowers it to 0 and destroys it, and the next access builds a new engine. If
        /// construction fails the exception is logged and null is returned.
        /// </summary>
        public static AntivirusCore Current
        {
            get
            {
                lock (SyncObject)
                {
                try
                {
                    if (_instance == null || _instance._disposed)
                        _instance = new AntivirusCore();

                    Interlocked.Increment(ref _instance._referenceCounter);
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR);
                    // A failed constructor leaves _instance at its old value, so this only meets
                    // an earlier disposed instance, whose Dispose returns at once; clearing it
                    // makes the getter return null.
                    if (_instance != null)
                    {
                        _instance.Dispose();
                        _instance = null;
                    }
                }

                return _instance;
                }
            }
        }
        #endregion

        #region Common public methods
        /// <summary>
        /// Creates a fresh scanner with the given settings on every call. The scanner handle is
        /// handed out even when the scan itself fails, so callers should call ReleaseHandle
        /// whenever it is non-zero. On success, valid indices for GetScanResult run from 0 to
        /// infectionCount - 1; a count of 2 means indices 0 and 1.
        /// </summary>
        public bool Scan(byte[] buffer, uint length, bool detectSpyware, bool detectViruses, AVE_Scan_type_t scanType, AVE_Heu_level_t heuristicLevel, out IntPtr scannerHandle, out uint infectionCount)
	    {
	        bool result = true;
			scannerHandle = IntPtr.Zero;
			infectionCount = 0;
			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			
			try
			{
				AVDE_Settings_t data = new AVDE_Settings_t();
				data.detect_spyware = detectSpyware;
				data.detect_viruses = detectViruses;
				data.scan_type = scanType;
				data.heu_level = heuristicLevel;

                // If no scanner is created, error is still AVE_failed, which is the code logged.
                scannerHandle = AVDE_create_scanner(_engineHandle, ref data);
                if (scannerHandle == IntPtr.Zero)
                    throw new Exception("Could not create Antivirus scanner handle");
				
                error = AVDE_scan_memory_block(scannerHandle, buffer, length, ref infectionCount);
                result = (error == AVE_Engine_error_t.AVE_success);
				
				if (!result)
					throw new Exception("Failed to scan memory block");
			}
			
			catch (Exception e)
			{
				NameValueCollection extraData = new NameValueCollection();
				extraData.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR, extraData);
				result = false;
			}
	        
            return result;
	    }

	    /// <summary>
	    /// Returns true only if the engine reports success; a failure is logged with its error code
	    /// and returned as false.
	    /// </summary>
	    public bool ReleaseHandle(IntPtr scannerHandle)
	    {
	        bool result = true;
	        AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
            try
            {
                error = AVDE_destroy_scanner(this._engineHandle, scannerHandle);
                result = (error == AVE_Engine_error_t.AVE_success);

                if (!result)
                    throw new Exception("Failed to destroy scanner handle");
            }

            catch (Exception e)
            {
                NameValueCollection extraData = new NameValueCollection();
                extraData.Add("errorCode", error.ToString());
                ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR, extraData);
                result = false;
            }

            return result;
	    }
		
        /// <summary>
        /// infectionIndex must come from a Scan that succeeded on the same scanner handle; on
        /// failure infectionName stays empty.
        /// </summary>
        public bool GetScanResult(IntPtr scannerHandle, uint infectionIndex, out string infectionName)
		{
		    bool result = true;
			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
		
			infectionName = String.Empty;
		    try
		    {
			    StringBuilder sb = new StringBuilder();

			    IntPtr pInfection_name;
			    error = AVDE_get_memory_scan_result(scannerHandle, infectionIndex, out pInfection_name);
			    result = (error == AVE_Engine_error_t.AVE_success);
				
			    if (!result)
				    throw new Exception("Failed to get scan result");
					
				// Copies the engine string into managed memory, so the result stays valid after
				// the scanner is released.
				infectionName = Marshal.PtrToStringUni(pInfection_name);
		    }

		    catch (Exception e)
		    {
				NameValueCollection extraData = new NameValueCollection();
				extraData.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR, extraData);
			    result = false;
		    }
            return result;
		}

        /// <summary>
        /// On failure the outputs keep empty strings and DateTime.MinValue. The definition date is
        /// the raw seconds value added to 1970-01-01 00:00, so a value of 3600 gives 01:00 on that
        /// day.
        /// </summary>
        public bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate)
		{
		    bool result = true;
		    AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			engineVersion = String.Empty;
			definitionVersion = String.Empty;
			definitionDate = DateTime.MinValue;
			
		    try
		    {
			    AVE_Engine_info_t data = new AVE_Engine_info_t();
			    StringBuilder sb = new StringBuilder();
			    
			    error = AVDE_get_info(_engineHandle, ref data);
			    result = (error == AVE_Engine_error_t.AVE_success);
				
			    if (result)
			    {
				    engineVersion = Marshal.PtrToStringUni(data.pEngine_version);		// client version
                    definitionVersion = Marshal.PtrToStringUni(data.pEngine_def_version); // definition version
				    definitionDate = new DateTime(1970, 1, 1).AddSeconds(data.engine_def_date);
			    }
				
			    else
				    throw new Exception("Failed to get engine information");
		    }

		    catch (Exception e)
		    {
				NameValueCollection extraData = new NameValueCollection();
				extraData.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR, extraData);
			    result = false;
		    }
            return result;
		}

	    /// <summary>
	    /// After a successful update the engine is queried again and Configuration is rewritten in
	    /// the constructor's format; unlike the constructor, the use state is not checked here. If
	    /// AVDE_update fails, Configuration is left unchanged.
	    /// </summary>
	    public bool UpdateDefinitions(string newDefinitionPath)
	    {
			bool result = true;
			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
	    
			try
			{
				error = AVDE_update(_engineHandle, newDefinitionPath);
				result = error == AVE_Engine_error_t.AVE_success;
				
				if (!result)
					throw new Exception("Failed to update definitions");

				string engineVersion, definitionVersion;
				DateTime definitionDate;
				if (this.GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate))
                {
                    Configuration.VIRUSfighterInstalled = true;
                    Configuration.VIRUSfighterDefinitions = definitionVersion + " (" + definitionDate.ToString("yyyy-MM-dd HH:mm") + ")";
                    Configuration.VIRUSfighterVersion = engineVersion;
                    Configuration.VIRUSfighterOutboundCheck = false;
                }
                else
                {
                    Configuration.VIRUSfighterInstalled = false;
                    Configuration.VIRUSfighterDefinitions = "";
                    Configuration.VIRUSfighterVersion = "";
                    Configuration.VIRUSfighterOutboundCheck = false;
                }
			}
			
			catch (Exception e)
			{
				NameValueCollection extraData = new NameValueCollection();
				extraData.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.ERROR, extraData);
				result = false;
			}
            return result;
	    }
        #endregion

        #region Class helper methods
        /// <summary>
        /// The folder that the constructor creates if absent before passing it to AVDE_create.
        /// </summary>
        private static string AVTempPath
		{
			get { return Path.Combine(Configuration.InstallationPath, @"Work\AVTemp"); }
		}
        #endregion

        #region IDisposable Members

        /// <summary>
        /// SuppressFinalize runs on every call, even when the counter stays above zero.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The checks run in order: finalizer calls do nothing, an already disposed instance does
        /// nothing, a zero counter is not lowered below zero, and a decrement that leaves other
        /// holders stops here. Setting _disposed under the lock makes Current build a new instance
        /// instead of returning this one.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (SyncObject)
            {
                if (!disposing)
                    return;

                if (_disposed)
                    return;

                if (_referenceCounter == 0)
                    return;

                if (Interlocked.Decrement(ref _referenceCounter) != 0)
                    return;

                AVE_Engine_error_t error;

                _disposed = true;
                if (_updateEngine != null)
                {
                    _updateEngine.Stop();
                    _updateEngine = null;
                }
                
                // The native engine is destroyed last, after the update worker has been stopped.
                error = AVDE_destroy(_engineHandle);
            }
        }
        #endregion
	}
}
