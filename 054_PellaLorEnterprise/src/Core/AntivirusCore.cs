/*
 * Wraps a native antivirus engine as one process-wide, reference-counted object. Current creates
 * the instance on first use, or after the last release, and adds one reference per call. Each
 * matching Dispose call removes one. When the count reaches zero, the update engine is stopped and
 * the native engine handle is destroyed. Construction creates the work folder, opens the engine on
 * the definitions folder, copies engine and definition versions into Configuration and then starts
 * the updater. A scan runs as Scan, then GetScanResult for each infection, then ReleaseHandle for
 * the per-scan scanner handle. Failures inside these methods are published and reported as false.
 */
#region Using directives

using System;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.IO;
using System.Threading;

using Microsoft.Win32;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Core.Data;
using PellaLor.Enterprise.Core.Update;

#endregion

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Antivirus core manages the scanner handle and can release the scanner properly
	/// </summary>
	public class AntivirusCore : IDisposable
	{
		#region Constants

		#endregion

		#region Member Variables

		/// <summary>
		/// Shared instance; Current replaces it with a new one once the previous one has been
		/// disposed.
		/// </summary>
		private static AntivirusCore _instance = null;
		/// <summary>
		/// Guards creation in Current and the decrement-and-release step in Dispose, so the two
		/// cannot interleave.
		/// </summary>
		private static object SyncObject = new object();

		private IntPtr _engineHandle = IntPtr.Zero;	// Contain the handle for the AVDataEngine instance

		/// <summary>
		/// Set when the reference count reaches zero; Current then builds a fresh instance instead
		/// of reusing this one.
		/// </summary>
		bool _disposed = false;
		/// <summary>
		/// Number of Current calls not yet matched by a Dispose call; for example, two Current
		/// calls and one Dispose leave 1, and the engine stays open.
		/// </summary>
		long _referenceCounter = 0;

		/// <summary>
		/// Started at the end of construction and stopped when the last reference is released.
		/// </summary>
		FenvonixUpdate	_updateEngine;

		#endregion

		#region Inner classes

		#endregion

		#region Constructors and Destructors
		private AntivirusCore()
		{
			// Definitions are read from db\AVDefinitions under the installation folder, the
			// quarantine path comes from the TEMP environment variable, and scratch files go to
			// the work folder from AVTempPath.
			string defPath = Path.Combine(Configuration.InstallationPath, "db\\AVDefinitions");
			string qPath = System.Environment.GetEnvironmentVariable("TEMP");
			string tempPath = AVTempPath;
			
			// Creating the work folder is best effort; any error is ignored here and shows up
			// later as a missing tmpPath in the failure message if the engine cannot start.
			try 
			{
				DirectoryInfo di = new DirectoryInfo(tempPath);
				if (!di.Exists)
					di.Create();
			}
			catch 
			{
				// this is only a work around and should not be handled by the administrator
			}

			_engineHandle = AVDE_create(defPath, qPath, tempPath);
			// A zero handle means the native engine could not start. The exception text records
			// each path and whether it exists, plus the definition file count, and it propagates
			// to Current, which publishes it.
			if (_engineHandle == IntPtr.Zero) 
			{
				StringBuilder sb = new StringBuilder(256);
				sb.Append("Could not create Antivirus engine handle");
				sb.AppendFormat(" ; defPath=\"{0}\"", defPath);
				if (Directory.Exists(defPath))
					sb.AppendFormat(" fileCount={0}", Directory.GetFiles(defPath).Length);
				else
					sb.Append(" does not exist");

				sb.AppendFormat(" ; qPath=\"{0}\" {1}", qPath, Directory.Exists(qPath) ? "exist" : "does not exist");
				sb.AppendFormat(" ; tmpPath=\"{0}\" {1}", tempPath, Directory.Exists(tempPath) ? "exist" : "does not exist"); 
				throw new Exception(sb.ToString());
			}

			//Get VIRUSfighter informations
			if (Configuration.VIRUSfighterFenvonixUseState != 0)
			{
				string engineVersion;
				string signatureVersion;
				DateTime signatureTime;
				// Engine details are only queried when the Fenvonix use state is non-zero. On
				// success, the definitions text is the signature version followed by the
				// definition time in yyyy-MM-dd HH:mm inside parentheses. The outbound check is
				// cleared on every branch.
				if( GetEngineInformation(out engineVersion, out signatureVersion, out signatureTime ))
				{
					Configuration.VIRUSfighterInstalled = true;
					Configuration.VIRUSfighterDefinitions = signatureVersion + " (" + signatureTime.ToString ( "yyyy-MM-dd HH:mm" )  + ")";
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
			else
			{
				Configuration.VIRUSfighterInstalled = false;
				Configuration.VIRUSfighterDefinitions = "";
				Configuration.VIRUSfighterVersion = "";
				Configuration.VIRUSfighterOutboundCheck = false;
			}

			// create the update engine and start it
			_updateEngine = new FenvonixUpdate();
			// Started only after the engine handle exists, so an engine failure above leaves no
			// updater running.
			_updateEngine.Start();
		}

		/// <summary>
		/// Dispose(false) releases nothing, because release only happens on the disposing path; the
		/// native engine is destroyed only through explicit Dispose calls.
		/// </summary>
		~AntivirusCore()
		{
			Dispose(false);
		}
		#endregion

		#region Properties & Indexers

		/// <summary>
		/// True only when the legacy native call returns 0; any exception, such as the library or
		/// entry point being absent, yields false. Each buffer holds 32 characters, and its
		/// capacity is passed as the in/out size.
		/// </summary>
		public static bool HasLegacyVIRUSfighter
		{
			get 
			{
				try 
				{
					StringBuilder engineVersionSB = new StringBuilder(32);
					StringBuilder definitionVersionSB = new StringBuilder(32);
					UInt32 engineVersionLengthUint = (uint)engineVersionSB.Capacity;
					UInt32 definitionVersionLengthUint = (uint)definitionVersionSB.Capacity;
					UInt32 retVal = LegacyVIRUSfighterGetDefinitions( definitionVersionSB, ref definitionVersionLengthUint, engineVersionSB,  ref engineVersionLengthUint );
					if( retVal == 0 )
						return true;
				}
				catch ( Exception ) 
				{
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the shared instance and counts one reference per read, so every read must be
		/// paired with one Dispose. If construction throws, the error is published, any stored
		/// instance is disposed and cleared, and null is returned.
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
					{
						_instance = new AntivirusCore();
					}

					Interlocked.Increment(ref _instance._referenceCounter);
				}
				catch (Exception e)
				{
					// Show Error Form Fatal error : could not release
					ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.Important);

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

		#region Scanner methods
		/// <summary>
		/// Scans the given memory block with the Antivirus engine
		/// Use this one if you want to directly update the statistics from inside here!
		/// </summary>
		/// <param name="buffer">memory block</param>
		/// <param name="length">length</param>
		/// <param name="detectSpyware">detect spyware flag</param>
		/// <param name="detectViruses">detect viruses flag</param>
		/// <param name="scanType">scan type VIRUSfighter normal, quick or full</param>
		/// <param name="heuristicLevel">VIRUSfighter heuristic engine level</param>
		/// <param name="scannerHandle">scanner handle back in here which is used to about infection informations</param>
		/// <param name="infectionCount">counter for the infections</param>
		/// <returns>true on success no matter if something was detected</returns>
		public bool Scan(byte[] buffer, uint length, bool detectSpyware, bool detectViruses,
			AVE_Scan_type_t scanType, AVE_Heu_level_t heuristicLevel, out IntPtr scannerHandle, out uint infectionCount)
		{

			bool retVal = true;
			scannerHandle = IntPtr.Zero;
			infectionCount = 0;
			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			try
			{
				AVDE_Settings_t settings = new AVDE_Settings_t();
				settings.detect_spyware = detectSpyware;
				settings.detect_viruses = detectViruses;
				settings.scan_type = scanType;
				settings.heu_level = heuristicLevel;
				// A new scanner is created for every call with these settings. The handle is
				// passed out as soon as it exists, even if the scan then fails, so the caller
				// releases it with ReleaseHandle whenever it is non-zero.
				scannerHandle = AVDE_create_scanner(_engineHandle, ref settings);
				if (IntPtr.Zero == scannerHandle)
				{
					throw new Exception("Could not create Antivirus scanner handle");
				}

				// The engine writes the number of infections found into infectionCount; a clean
				// block still returns true, with the count left at 0.
				error = AVDE_scan_memory_block(scannerHandle,buffer,length,ref infectionCount);
				retVal = (error == AVE_Engine_error_t.AVE_success);
				if (retVal == false)
				{
					throw new Exception("Failed to scan memory block");
				}
			}
			catch (Exception e)
			{
				// and log this
				NameValueCollection extraInfo = new NameValueCollection();
				// error still holds AVE_failed when the failure happened before the scan call, for
				// example on a zero scanner handle.
				extraInfo.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.Important, extraInfo);
				retVal = false;
			}
 
			return retVal;
		}

		/// <summary>
		/// Destroys a scanner returned by Scan against the same engine handle; publishes the error
		/// code and returns false when the engine does not report success.
		/// </summary>
		public bool ReleaseHandle(IntPtr scannerHandle)
		{
			bool retVal = true;
			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			try
			{
				// release scanner handle
				error = AVDE_destroy_scanner(_engineHandle, scannerHandle);
				retVal = error == AVE_Engine_error_t.AVE_success;
				if (retVal == false)
				{
					throw new Exception("Failed to destroy scanner handle");
				}
			} 
			catch (Exception e)
			{
				// and log this
				NameValueCollection extraInfo = new NameValueCollection();
				extraInfo.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.Important, extraInfo);
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Reads the name of one infection from a scanner that Scan used. The engine returns a
		/// pointer to a UTF-16 string, which is copied into a managed string; infectionName stays
		/// empty when the call fails.
		/// </summary>
		public bool GetScanResult(IntPtr scannerHandle, uint infectionIndex, out string infectionName)
		{
			bool retVal = true;

			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			infectionName = String.Empty;
			try
			{
				StringBuilder virusName = new StringBuilder();
				IntPtr tmpBuffer;
				error = AVDE_get_memory_scan_result(scannerHandle, infectionIndex, out tmpBuffer);
				retVal = (error == AVE_Engine_error_t.AVE_success);
				if (retVal == false)
				{
					throw new Exception("Failed to get scan result");
				}

				infectionName = Marshal.PtrToStringUni(tmpBuffer);

			}
			catch (Exception e)
			{
				// and log this
				NameValueCollection extraInfo = new NameValueCollection();
				extraInfo.Add("errorCode",error.ToString());
				ExceptionManager.Publish(e,EXCEPTION_LOG_LEVEL.Important,extraInfo);
				retVal = false;
			}

			return retVal;
		}
		#endregion

		#region Virus definition methods
		/// <summary>
		/// Work folder under the installation path; the constructor uses it both to create the
		/// folder and to open the engine.
		/// </summary>
		static private string AVTempPath
		{
			get
			{
				return Path.Combine(Configuration.InstallationPath,"Work\\AVTemp");
			}
		}

		/// <summary>
		/// Queries the engine for its version strings and definition time. On failure, every output
		/// keeps its default: empty strings and DateTime.MinValue.
		/// </summary>
		public bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate)
		{
			bool retVal = true;

			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;
			engineVersion = String.Empty;
			definitionVersion = String.Empty;
			definitionDate = DateTime.MinValue;

			try
			{
				AVE_Engine_info_t info = new AVE_Engine_info_t();
				error = AVDE_get_info(_engineHandle, ref info);
				retVal = (error == AVE_Engine_error_t.AVE_success);
				if (retVal)
				{
					StringBuilder versionStringBuffer = new StringBuilder();
					engineVersion = Marshal.PtrToStringUni(info.pEngine_version);
					definitionVersion = Marshal.PtrToStringUni(info.pEngine_def_version);
					// engine_def_date counts seconds from the 1970 start date, so a value of 86400
					// adds exactly one day to it. The result has unspecified kind, and no time
					// zone conversion takes place.
					definitionDate = new DateTime(1970,1,1).AddSeconds(info.engine_def_date);
				}
				else
				{
					throw new Exception("Failed to get engine information");
				}

			}
			catch (Exception e)
			{
				// and log this
				NameValueCollection extraInfo = new NameValueCollection();
				extraInfo.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.Important, extraInfo);
				retVal = false;
			}

			return retVal;
		}

		/// <summary>
		/// Update the virus definitions from the given path
		/// </summary>
		/// <param name="newDefinitionPath">full path for update source folder</param>
		/// <returns>true on success - false otherweise</returns>
		public bool UpdateDefinitions(string newDefinitionPath)
		{
			bool retVal = true;

			AVE_Engine_error_t error = AVE_Engine_error_t.AVE_failed;

			try
			{
				// The engine loads definitions from the given folder. The Configuration fields are
				// then refreshed from the engine as in the constructor, but without checking the
				// use state first.
				error = AVDE_update(_engineHandle, newDefinitionPath);
				retVal = (error == AVE_Engine_error_t.AVE_success);
				if (retVal == false)
				{
					throw new Exception("Failed to update definitions");
				}
				
				// Update information 
				string engineVersion;
				string signatureVersion;
				DateTime signatureTime;
				if (GetEngineInformation(out engineVersion, out signatureVersion, out signatureTime))
				{
					Configuration.VIRUSfighterInstalled = true;
					Configuration.VIRUSfighterDefinitions = signatureVersion + " (" + signatureTime.ToString ( "yyyy-MM-dd HH:mm" )  + ")";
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
				// and log this
				NameValueCollection extraInfo = new NameValueCollection();
				extraInfo.Add("errorCode", error.ToString());
				ExceptionManager.Publish(e, EXCEPTION_LOG_LEVEL.Important, extraInfo);
				retVal = false;
			}
			
			return retVal;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases one reference taken through Current; the engine is torn down only when this was
		/// the last one.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		void Dispose(bool disposing)
		{
			lock (SyncObject)
			{
				// Does nothing on the finalizer path, for an instance already released, or when no
				// reference is outstanding, so extra Dispose calls cannot drive the counter below
				// zero.
				if (disposing && _disposed == false && _referenceCounter != 0)
				{
					if (Interlocked.Decrement(ref _referenceCounter) == 0)
					{
						// Marked before teardown, so the next Current call, which waits on the
						// same lock, builds a new instance.
						_disposed = true;

						// Release the updater
						if (_updateEngine != null)
						{
							_updateEngine.Stop();
							_updateEngine = null;
						}

						// Release the scanner
						AVE_Engine_error_t error = AVDE_destroy(_engineHandle);
					}
				}
			}
		}
		#endregion

		#region External methods

		#region AVEngine general methods

		/// <summary>
		/// Entry points of AVEngine.dll. Strings are passed as UTF-16 where CharSet.Unicode is set,
		/// and each error enum is returned as its underlying integer.
		/// </summary>
		[DllImport("AVEngine.dll")]
		[SuppressUnmanagedCodeSecurity()]
		private static extern IntPtr AVDE_create_scanner(IntPtr engine_handle,ref AVDE_Settings_t settings);

		[DllImport("AVEngine.dll")]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_destroy_scanner(IntPtr engine_handle,IntPtr scanner_handle);

		[DllImport("AVEngine.dll", CharSet=CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurity()]
		private static extern IntPtr AVDE_create(string defs_path, string q_path, string temp_path);

		[DllImport("AVEngine.dll")]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_destroy(IntPtr engine_handle);

		[DllImport("AVEngine.dll" ,EntryPoint="AVDE_scan_memory_block")]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_scan_memory_block(IntPtr scanner_handle, byte[] data, UInt32 data_size, ref UInt32 infection_count);

		[DllImport("AVEngine.dll", CharSet=CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_get_memory_scan_result(IntPtr scanner_handle,  UInt32 infection_index, out IntPtr pInfection_name);

		[DllImport("AVEngine.dll",CharSet=CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_update(IntPtr engine_handle, string update_path);

		[DllImport("AVEngine.dll",CharSet=CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurity()]
		private static extern AVE_Engine_error_t AVDE_get_info(IntPtr engine_handle, ref AVE_Engine_info_t info);
		
		#endregion AVEngine general methods

		/// <summary>
		/// Legacy library call using stdcall; HasLegacyVIRUSfighter treats only a return value of 0
		/// as present.
		/// </summary>
		[DllImport("sfsg.dll",EntryPoint="SFSG_Virus_GetDefinitions",CallingConvention=CallingConvention.StdCall,CharSet=CharSet.Unicode)]
		private static extern UInt32 LegacyVIRUSfighterGetDefinitions(StringBuilder outEngineVersionPtr, ref uint inOutEngineVersionSizePtr, StringBuilder outDefinitionsPtr, ref uint inOutDefinitionsSizeRef);

		#region structs and enums

		/// <summary>
		/// Marshalled in field order, with each flag sent as a single byte because of the I1
		/// marshalling.
		/// </summary>
		private struct AVDE_Settings_t
		{
			[MarshalAs(UnmanagedType.I1)]
			public bool detect_spyware;
			[MarshalAs(UnmanagedType.I1)]
			public bool detect_viruses;
			public AVE_Scan_type_t scan_type;
			public AVE_Heu_level_t heu_level;
		};

		/*
		 VIRUSfighter engine error typedef
	 */
		private enum AVE_Engine_error_t
		{
			AVE_success = 0,
			/* No error */
			AVE_bad_param = 1,
			/* Wrong parameter */
			AVE_not_connected = 2,
			/* The virus engine is not connected to an infectino database */
			AVE_failed = 3			/* Unknown error */
		};

		/*
		 VIRUSfighter scan type modes:
		    AVE_Scan_type_normal - scans only for virus in the Word or Excell Macros.
		    AVE_Scan_type_quick - like precious scan type plus Windows PE executables scanning.
		    AVE_Scan_type_full - scan all the characteristics of the system. 
	 */
		public enum AVE_Scan_type_t
		{
			AVE_Scan_type_normal = 0x00000000,
			/* Default */
			AVE_Scan_type_quick = 0x00000001,
			AVE_Scan_type_full = 0x00000002
		};

		/*
		 VIRUSfighter heuristic engine level
		   AVE_heu_off - no heuristic scanning will be performed.
		   AVE_heu_noraml - normal heuristic mode
		   AVE_heu_high - high heuristic mode 
	 */
		public enum AVE_Heu_level_t
		{
			/// <summary>
			/// Values reach the engine as written here: normal is 0, off is 1 and high is 2.
			/// </summary>
			AVE_Heu_normal = 0x00000000,
			AVE_Heu_off = 0x00000001,
			AVE_Heu_high = 0x00000002
		};

		/*
		 VIRUSfighter engine information
		   pEngine_version
		   pEngine_def_version
		   engine_def_data - UCT - the number of seconds since January 1, 1970
	 */
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		public struct AVE_Engine_info_t
		{
			/// <summary>
			/// Both pointers refer to UTF-16 strings, which GetEngineInformation copies with
			/// Marshal.PtrToStringUni.
			/// </summary>
			public IntPtr pEngine_version;
			public IntPtr pEngine_def_version;
			public Int32 engine_def_date;
		};

		#endregion structs and enums

		#endregion
	}
}
