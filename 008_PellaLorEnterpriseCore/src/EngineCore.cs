/*
 * Manages the lifetime of the native scanning engine: the first successful read of Current loads
 * SFSE.dll through SFSG_Engine_Initialize, and the last matching Dispose calls
 * SFSG_Engine_Shutdown. Current creates the singleton under a static lock, retries initialization
 * on every read until it succeeds, and counts one reference for each non-null result. The heap,
 * session-count and version queries zero their outputs, call the native function and map its
 * return code to a bool, swallowing exceptions; GetVersion grows its buffers once when told they
 * are too small. Update runs the native engine replacement under the instance lock. SessionHandler
 * holds one of these references for as long as it lives.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Encapsulates the SFSE_Engine() functions.
	/// </summary>
	public class EngineCore : IDisposable
	{
		#region " Public API "

		/// <summary>
		/// Initializes the SFSE CORE System.
		/// </summary>
		/// <param name="inFileNamePtr">Path to SFSE.dll.</param>
		/// <param name="inFileNameSize">Number of characters in file name (Not including null character).</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_Initialize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineInitialize(
			[In] [MarshalAs(UnmanagedType.LPWStr)] string inFileNamePtr,
			[In] [MarshalAs(UnmanagedType.U4)] uint inFileNameSize
			);

		/// <summary>
		/// Shuts down the SFSE Core System.
		/// </summary>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_Shutdown", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineShutdown();

		/// <summary>
		/// Gets the version of the currently loaded SFSE Core System.
		/// </summary>
		/// <param name="outVersionPtr">Receives the zero terminated version string of the form major.minor.type.service, e.g. 3.5.x.0 .</param>
		/// <param name="inOutVersionSizeRef">At input contains the length of the buffer addressed by OutVersionPtr. At output holds the number of characters written to the version buffer, including the null character.</param>
		/// <param name="outBuildPtr">Receives the zero terminated build string of the form YY.MM.DD, e.g. 06.09.01 .</param>
		/// <param name="inOutBuildSizeRef">At input contains the length of the buffer addressed by OutBuildPtr. At output holds the number of characters written to the build buffer, including the null character.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetVersion", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineGetVersion(
			[Out] StringBuilder outVersionPtr,
			[In, Out] ref uint inOutVersionSizeRef,
			[Out] StringBuilder outBuildPtr,
			[In, Out] ref uint inOutBuildSizeRef
			);

		/// <summary>
		/// Updates the engine, i.e. replaces of the spam/virus/language engine DLL files.
		/// </summary>
		/// <param name="inFileNamePtr">Path to SFSE.dll.</param>
		/// <param name="inFileNameSize">Number of characters in file name (Not including null character).</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_Update", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineUpdate(
			[In] [MarshalAs(UnmanagedType.LPWStr)] string inFileNamePtr,
			[In] [MarshalAs(UnmanagedType.U4)] uint inFileNameSize
			);

		/// <summary>
		/// Gets the current and total number of session being handled since engine initialization.
		/// </summary>
		/// <param name="outCurrentSessionCountRef">Holds the number of session being handled currently.</param>
		/// <param name="outTotalSessionCountRef">Holds the total number of session being handled since engine initialization.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetSessionInformation", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineGetSessionInformation(
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outCurrentSessionCountRef,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outTotalSessionCountRef
			);

		/// <summary>
		/// Gets heap information for the current state of the internal heap.
		/// </summary>
		/// <param name="outEntriesUsedRef">Holds the number of used entries.</param>
		/// <param name="outBytesUsedRef">Holds the number of bytes in the used entries.</param>
		/// <param name="outEntriesFreeRef">Holds the number of free entries.</param>
		/// <param name="outBytesFreeRef">Holds the number of bytes in the free entries.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
        [DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetHeapInformation", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreEngineGetHeapInformation(
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outEntriesUsedRef,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outBytesUsedRef,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outEntriesFreeRef,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outBytesFreeRef
			);
		#endregion

		#region " Component Handling "

		/// <summary>
		/// Singleton instance.
		/// </summary>
		private static EngineCore _instance = null;

		/// <summary>
		/// Singleton synchronization object.
		/// </summary>
		private static readonly object StaticSyncObject = new Object();

		/// <summary>
		/// Has the SFSE.dll been initialized?
		/// </summary>
		private bool _initialized = false;

		/// <summary>
		/// Has the component been disposed?
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Synchronization object synchronizing 
		/// 1. Engine use
		/// 2. Heap information retrieval
		/// 3. Session information retrieval
		/// </summary>
		private readonly object SyncObject = new Object();

		/// <summary>
		/// Reference counter
		/// </summary>
		private long _referenceCounter = 0;

		/// <summary>
		/// Constructor
		/// Does not acturally initialize SFSE DLL, which is handled by the Current property.
		/// </summary>
		private EngineCore()
		{
		}


		/// <summary>
		/// Destructor.
		/// </summary>
		~EngineCore() 
		{
            Dispose();
		}

		/// <summary>
		/// Gets the Singleton instance..
		/// </summary>
		public static EngineCore Current
		{
			// Every non-null return adds a reference that must be released with exactly one
			// Dispose call.
			get
			{
				// Lock singleton instance access
				lock(StaticSyncObject)
				{
					// Ensure instance created
					if(_instance == null)
					{
						// The constructor does no native work, so creating the object can't fail;
						// loading happens in Initialize, which runs next whenever _initialized is
						// false.
						_instance = new EngineCore();
					}	// if

					// Ensure component initialized and if not try to do so
					if(_instance != null && !_instance._initialized && !_instance.Initialize())
					{
						// Discard instance
						_instance = null;
					}	// if

					// Increment reference counter
					if(_instance != null)
					{
						// Counted only after initialization has succeeded, so a null result never
						// leaves a reference behind and a failed load is retried on the next read.
						System.Threading.Interlocked.Increment(ref _instance._referenceCounter);
					}	

					// Return instance
					return _instance;
				} // lock
			}	// get
		}	// Current

		/// <summary>
		/// Initializes the component.
		/// </summary>
		/// <returns>True if the component was initialized successfully; otherwise, false.</returns>
		private bool Initialize()
		{
			// Presume failure
			bool retCode = false;
			
			// Any exception, such as sfsg.dll failing to load, leaves _initialized false and
			// returns false, so Current discards the instance.
			try
			{
                // Get module path
                string sDLLFilePath = "SFSE.dll";
                // Character count without the terminator: "SFSE.dll" passes 8.
                uint nFilePathLen = Convert.ToUInt32(sDLLFilePath.Length);

				// Initialize SFSE CORE
				_initialized =  (retCode = (CoreEngineInitialize(sDLLFilePath, nFilePathLen) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS));
			}
			catch(Exception) 
			{
			}	// catch
			
			// Return result
			return retCode;
		}	// Initialize

		/// <summary>
		/// Shuts down the component.
		/// </summary>
		/// <returns>True if the shutdown was successful, false otherwise.</returns>
		private bool Shutdown()
		{
			// Presume failure
			bool retCode = false;
			
			// Shutdown is tried only when the engine is initialized; an uninitialized engine
			// returns false without a native call.
			try
			{
				// Check if initialized
				if(_initialized)
				{
					// Shutdown
					if((retCode = (CoreEngineShutdown() == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)))
					{
						// Cleared only when the native shutdown reports success; if it fails, the
						// object still reports the engine as loaded.
						_initialized = false;
					}
				}	// if
			}
			catch(Exception) 
			{
			}	// catch
			
			// Return result
			return retCode;
		}	// Shutdown

		/// <summary>
		/// Gets heap information for the current state of the internal heap.
		/// </summary>
		/// <param name="outEntriesUsedRef">Holds the number of used entries.</param>
		/// <param name="outBytesUsedRef">Holds the number of bytes in the used entries.</param>
		/// <param name="outEntriesFreeRef">Holds the number of free entries.</param>
		/// <param name="outBytesFreeRef">Holds the number of bytes in the free entries.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool GetHeapInformation(ref uint outEntriesUsedRef, ref uint outBytesUsedRef, ref uint outEntriesFreeRef, ref uint outBytesFreeRef)
		{
			// Stays false unless the native heap query returns SFSG_GENERIC_SUCCESS.
			bool result = false;
			// All four outputs are zeroed first, so a caller that ignores the result reads zeros
			// rather than its own earlier values if the call throws.
			outEntriesUsedRef = outBytesUsedRef = outEntriesFreeRef = outBytesFreeRef = 0;

			// Exceptions, such as a missing sfsg.dll, are turned into false below.
			try
			{
				// The four ref parameters are written in place by the native call: used entries,
				// used bytes, free entries, free bytes.
				result = (CoreEngineGetHeapInformation(ref outEntriesUsedRef, ref outBytesUsedRef, ref outEntriesFreeRef, ref outBytesFreeRef) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
				// On an exception the outputs keep whatever they held at that point, normally the
				// zeros set above.
				result = false;
			}
			
			// True only on SFSG_GENERIC_SUCCESS.
			return result;
		}

		/// <summary>
		/// Gets the current and total number of session being handled since engine initialization.
		/// </summary>
		/// <param name="outCurrentSessionCountRef">Holds the number of session being handled currently.</param>
		/// <param name="outTotalSessionCountRef">Holds the total number of session being handled since engine initialization.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool GetSessionInformation(ref uint outCurrentSessionCountRef, ref uint outTotalSessionCountRef)
		{
			// Stays false unless the native call returns SFSG_GENERIC_SUCCESS.
			bool result = false;
			// Both counts are zeroed first so they are defined if the call throws.
			outCurrentSessionCountRef = outTotalSessionCountRef = 0;

			// Exceptions are turned into false below.
			try
			{
				// The native side writes the current and the total session count through the ref
				// parameters.
				result = (CoreEngineGetSessionInformation(ref outCurrentSessionCountRef, ref outTotalSessionCountRef) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
				// The counts keep the zeros set above unless the call wrote them before throwing.
				result = false;
			}

			// True only on SFSG_GENERIC_SUCCESS.
			return result;
		}

		/// <summary>
		/// Gets the version of the currently loaded SFSG Core System.
		/// </summary>
		/// <param name="version">Receives the zero terminated version string of the form major.minor.x.service, e.g. 5.0.14.0 .</param>
		/// <param name="build">Receives the build YYMMDD date, e.g. 060118.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool GetVersion(out string version, out string build)
		{
			// Stays false unless the last native call returns SFSG_GENERIC_SUCCESS.
			bool result = false;
			// Both strings stay null unless that call succeeds.
			version = build = null;
			
			// Exceptions, including an oversized size that Convert.ToInt32 can't handle, map to
			// false.
			try
			{
				// Create string builder wrappers
				StringBuilder versionSb = new StringBuilder(32);
				// Both buffers start with room for 32 characters; longer results go through the
				// single retry below.
				StringBuilder buildSb = new StringBuilder(32);

				// Call version function
				uint versionSize = 32;
				// The sizes go in as buffer capacities and come back as the number of characters
				// written, counting the terminating null.
				uint buildSize = 32;
                // First attempt with the default capacities.
                uint funcResult = (CoreEngineGetVersion(versionSb, ref versionSize, buildSb, ref buildSize));

				// Allocate buffers of correct size
				if(funcResult == (uint) CoreReturnCodesEnum.SFSG_GENERIC_BUFFER_TOO_SMALL)
				{
					// On SFSG_GENERIC_BUFFER_TOO_SMALL the sizes now hold what the native side
					// needs. The builders are emptied and grown to those sizes, e.g. a reported 40
					// grows the version buffer from 32 to at least 40.
					versionSb.Length = 0;
					versionSb.EnsureCapacity(Convert.ToInt32(versionSize));

					// The build buffer is resized the same way, independently of the version
					// buffer.
					buildSb.Length = 0;
					buildSb.EnsureCapacity(Convert.ToInt32(buildSize));

					// Only one retry is made; if this second call fails for any reason, the method
					// returns false.
					funcResult = (CoreEngineGetVersion(versionSb, ref versionSize, buildSb, ref buildSize));
				}	// if

				// Retrieve version and build
				if((result = (funcResult == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)))
				{
					// The returned sizes count the terminating null, so a 7-character version
					// comes back as 8. Setting the lengths to them and trimming '\0' next leaves
					// just the text.
					versionSb.Length = (int) versionSize;
					buildSb.Length = (int) buildSize;
					// TrimEnd also drops any extra nulls left in the buffer.
					version = versionSb.ToString().TrimEnd('\0');
					build = buildSb.ToString().TrimEnd('\0');
				}	// if
			}
			catch (Exception)
			{
				// Any exception leaves both strings null and returns false.
				result = false;
			}
			
			// True only when version and build were both filled.
			return result;
		}

		/// <summary>
		/// Updates the engine, i.e. replaces of the spam/virus/language engine DLL files.
		/// </summary>
		/// <param name="filename">File path to the SFSE.dll.</param>
		/// <returns>True if the update was successful, false otherwise.</returns>
		public bool Update(string filename)
		{
			// Stays false unless the native update returns SFSG_GENERIC_SUCCESS.
			bool result = false;

			// A null filename throws before the lock is taken, and the method returns false
			// without touching the engine.
			try
			{
				// The length is in characters without the terminator, as the native function
				// expects. The SyncObject lock that follows keeps two Update calls on this
				// instance from replacing the engine files at the same time.
				uint size = Convert.ToUInt32(filename.Length);

				// Lock engine usage
				lock(SyncObject)
				{
					// Update 
					result = (CoreEngineUpdate(filename, size) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
				} // lock
			}
			catch (Exception)
			{
			}
		
			// True only when the native update reported success.
			return result;
		}

		/// <summary>Disposes all resources allocated by this component.</summary>
		public void Dispose() 
		{
			// Check 
			if (_disposed == false)
			{
				// Skips the locked path once disposed. Dispose(bool) checks the flag again under
				// the lock, because another thread may finish disposal between the two checks.
				Dispose(true);
			}
		}

		/// <summary>Internal method to dispose of component resources.</summary>
		/// <param name="disposing">Specifies whether to also dispose of managed resources.</param>
		private void Dispose(bool disposing) 
		{
			// Lock object access
			lock(StaticSyncObject)
			{
				// Only perform cleanup if not already disposed and disposing is true.
				// (If disposing is false then it is because the finalizer called this method, we do not manipuilate managed objects from there.)
				if(disposing == true && _disposed == false) 
				{
					// Only perform cleanup if reference counter is not zero
					if(_referenceCounter > 0)
					{
						// Decrement reference counter
						if(System.Threading.Interlocked.Decrement(ref _referenceCounter) == 0)
						{
							// Shut down component
							if(_initialized) Shutdown();

							// Initiate static state.
							_instance = null;

							// Suppress finalizer to prevent cleanup to take place for this object twice.
							GC.SuppressFinalize(this);

							// Mark as disposed
							_disposed = true;
						}	// if
					}	// if
				}	// if
			}	// lock
		}	// Dispose

		#endregion
	} // EngineCore
} // PellaLor.Enterprise.Core
