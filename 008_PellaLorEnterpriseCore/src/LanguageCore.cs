/*
 * Reads, one record at a time, which languages the native library found in a session and how
 * relevant each one is. Current lazily creates one shared instance that takes one SessionHandler
 * reference, and it counts a reference for each read. Dispose gives one back, and the last release
 * disposes the SessionHandler and clears the singleton. GetLanguageRelevance calls the native
 * function for a zero-based record, treats an out-of-range record as a successful end marker with
 * lcid 0, and always writes the session trace afterwards.
 */
using System;
using System.Runtime.InteropServices;

using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Encapsulates the SFSG_Language_* API functions..
	/// </summary>
	public class LanguageCore : IDisposable
	{
		#region " Public API "

		/// <summary>
		/// Retrieves the record-th language relevance.
		/// </summary>
		/// <param name="inHandle">Handle to the session. The session handle must be created with one of the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <param name="inRecord">The record of the languages relevance to retrieve. A zero based index. Passing a record number larger than the number of languages with relevance results in immediate failure.</param>
		/// <param name="outLCIDRef">The LCID value of the record-th language relevance is stored in the buffer pointed to by outLCIDRef. If the the function fails, the buffer is set to zero.</param>
		/// <param name="outRelevanceRef">The relevance value of the record-th language relevance is stored in the buffer pointed to by outRelevanceRef. If the the function fails, the buffer is set to zero.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Language_GetLanguageRelevance", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreGetLanguageRelevance(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inRecord,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outLCIDRef,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outRelevanceRef
			);

		/// <summary>
		/// Singleton instance
		/// </summary>
		private static LanguageCore _instance = null;

		/// <summary>
		/// Session handler instance.
		/// </summary>
		private SessionHandler _sessionHandler = null;

		/// <summary>
		/// Reference counter
		/// </summary>
		private long _referenceCounter = 0;

		/// <summary>
		/// Whether component has been disposed.
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Synchronization object
		/// </summary>
		private readonly object SyncObject = new Object();

		/// <summary>
		/// Constructor
		/// Does not acturally initialize the core (Current property does).
		/// </summary>
		private LanguageCore() 
		{
			// Load settings
			LoadSettings();
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~LanguageCore()
		{
			Dispose(); 
		}

		/// <summary>
		/// Loads component settings.
		/// </summary>
		private void LoadSettings()
		{
		}

		/// <summary>
		/// Gets the current LanguageCore instance if any was initialized.
		/// </summary>
		public static LanguageCore Current
		{
			// Each read adds a reference that must be matched by one Dispose.
			get
			{
				// Locks on the AntivirusCore type, the same lock this class's Dispose takes, so
				// creating and tearing down the LanguageCore singleton can't interleave.
				lock(typeof(AntivirusCore))
				{
				// Initialize
				try
				{
					// Check instance
					if(_instance == null)
					{
						// Create instance
						_instance = new LanguageCore();

						// Instantiate session handler
						_instance._sessionHandler = SessionHandler.Current;
					}	// if

					// Increment reference counter
					System.Threading.Interlocked.Increment(ref _instance._referenceCounter);
				}	// try
				catch(Exception) 
				{
					// Discard instance
					if(_instance != null) _instance.Dispose();
					// A failure in the constructor or in SessionHandler.Current makes Current
					// return null; the next read starts again from scratch.
					_instance = null;
				}	// catch

				// Return instance
				return _instance;
				}	// lock
			}	// get
		}	// Current

		/// <summary>
		/// Retrieves the language relevance of the specified message.
		/// </summary>
		/// <param name="handle">Outbound message handle.</param>
		/// <param name="messageID">Message ID.</param>
		/// <param name="record">Requested record number.</param>
		/// <param name="lcid">LCID of the language</param>
		/// <param name="relevance">Relevance of the language (0-100)</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool GetLanguageRelevance(uint handle, string messageID, uint record, out uint lcid, out uint relevance)
		{
			// Stays false unless the native code is success or record-not-valid.
			bool result = false;
			// Both outputs start at zero so they are defined if the native call throws.
			lcid = relevance = 0;

			try
			{
				// record is zero-based: 0 asks for the first language entry, 1 for the second.
				uint error = CoreGetLanguageRelevance(handle, record, ref lcid, ref relevance);
				if(error == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)
				{
					// On success lcid and relevance hold the record's values, with relevance
					// between 0 and 100.
					result = true;
				}	// if
				else if(error == (uint) CoreReturnCodesEnum.SFSG_GENERIC_RECORD_NOT_VALID)
				{
					// A record past the last language still counts as success, but with lcid
					// forced to 0. Callers walking records 0, 1, 2 and so on can stop at the first
					// zero lcid.
					lcid = 0;
					result = true;
				}	// else if
			}
			catch (Exception)
			{
			}
			finally
			{
				// Log last trace
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			// Any other native code or an exception returns false; the finally block has logged
			// the trace in every case.
			return result;
		}

		/// <summary>Disposes all resources allocated by this component.</summary>
		public void Dispose()
		{
			// Check 
			if (_disposed == false)
			{
				// Once disposed, later calls return at once; otherwise one reference is released.
				Dispose(true);
			}
		}

		/// <summary>Internal method to dispose of component resources.</summary>
		/// <param name="disposing">Specifies whether to also dispose of managed resources.</param>
		private void Dispose(bool disposing)
		{
			// Lock object access
			lock(typeof(AntivirusCore))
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
							// Dispose unmanaged resources
							_sessionHandler.Dispose();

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

		/// <summary>
		/// Trace header.
		/// </summary>
		private const string TRACE_HEADER = "Language";

		#endregion
	} // LanguageCore
} // PellaLor.Enterprise.Core
