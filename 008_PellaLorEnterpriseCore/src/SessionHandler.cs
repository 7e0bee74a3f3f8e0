/*
 * Creates and destroys native message sessions and copies a session's trace records into the core
 * log. The singleton takes an EngineCore reference when it is built, so the engine stays loaded
 * while anyone holds the handler. It reads the trace-logging switch from CoreLogManager at
 * construction and again on every OnUpdateSettings event. CommunityCore and LanguageCore call
 * LogLastTrace after each native operation, and it does nothing unless logging is enabled.
 * References are counted per Current read, and the last Dispose releases the engine reference and
 * clears the singleton.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;

using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Encapulates the SFSG_Session_*() functions.
	/// </summary>
	public class SessionHandler : IDisposable
	{
		#region " Public API "

		/// <summary>
		/// Registry root of the core log settings.
		/// </summary>
		private const string SW_REGISTRY_ROOT = "Software\\PellaLor\\Settings\\CoreLog";

		/// <summary>
		/// Creates a new communication session from a message located in a memory buffer.
		/// </summary>
		/// <param name="inBufferPtr">Address of message buffer.</param>
		/// <param name="inBufferSize">Size of message buffer (Number of bytes in the message buffer).</param>
		/// <param name="outHandleRef">Receives the handle of the newly created session on success.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Session_CreateFromMemory", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreCreateFromMemory(
			byte[] inBufferPtr,
			uint inBufferSize,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outHandleRef
			);

		/// <summary>
		/// Destroys a communication session.
		/// </summary>
		/// <param name="inHandle">Handle to the session. The session handle must be created with one of the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Session_Destroy", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreSessionDestroy(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle
			);

		/// <summary>
		/// Returns the most recently logged trace.
		/// </summary>
		/// <param name="inHandle">Handle to the session. The session handle must be created with one of the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <param name="inRecord">Retrieval record number, i.e. the record index. Defined as the N'th last logged record. Value must be zero or larger.</param>
		/// <param name="outIndentationRef">Receives the indentation of the trace record, i.e. the level in the message hiearchy, starting at 0 being a top level message. The purpose of the level is for tools presenting the results to create a tree-like structure, indenting each record.</param>
		/// <param name="outRecordPtr">This is the buffer to which the trace record will be written. Zero terminated.</param>
		/// <param name="inOutRecordSizeRef">At input contains the length of the buffer addressed by OutRecordPtr. At output holds the number of characters written to the buffer, including the null character.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Session_GetLastTrace", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreSessionGetLastTrace(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inRecord,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outIndentationRef,
			[Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder outRecordPtr,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint inOutRecordSizeRef
			);

		/// <summary>
		/// Whether to log Core Engine traces.
		/// </summary>
		private bool _doLogTrace = false;

		/// <summary>
		/// Singleton instance.
		/// </summary>
		private static SessionHandler _instance = null;

		/// <summary>
		/// Whether component has been disposed.
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Reference counter
		/// </summary>
		private long _referenceCounter = 0;

		/// <summary>
		/// Session handle synchronizer.
		/// </summary>
		private readonly object SyncObject = new Object();

		/// <summary>
		/// Engine Core handle. Memory
		/// </summary>
		private EngineCore _engine = null;

		/// <summary>
		/// Constructor
		/// Does not acturally initialize the core (Current property does).
		/// </summary>
		private SessionHandler() 
		{
			// Instantiate engine handle ensuring it does not fail since the
			// underlying buffers are not allocated if so.
			_engine = EngineCore.Current;

			// Load settings
			LoadSettings();

			// Register settings event handler
			CoreLogManager.Current.OnUpdateSettings += new CoreLogManager.UpdateSettingsHandler(OnUpdateSettings);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~SessionHandler()
		{
			// Routes the finalizer through the same reference-counted Dispose path as an explicit
			// call.
			Dispose(); 
		}

		/// <summary>
		/// Loads component settings from the core log manager.
		/// </summary>
		private void LoadSettings()
		{
			// Locals
			DataSet newSettings = CoreLogManager.Current.GetSettings();

			// Load settings
			LoadSettings(newSettings);
		}

		/// <summary>
		/// Loads component setting from a dataset.
		/// </summary>
		/// <param name="newSettings">The modified settings.</param>
		private void LoadSettings(DataSet newSettings)
		{
			// Check new settings
			if(newSettings == null || newSettings.Tables.Count == 0 || newSettings.Tables[0].Rows.Count == 0) return;

			// Locals
			DataRow row;

			// Lock object access
			lock(SyncObject)
			{
				// Process fields
				row = newSettings.Tables[0].Rows[0];
				// Only the first row of the first table is read, and its enablestatus column
				// switches trace logging on or off. A value Convert.ToBoolean can't convert throws
				// to the caller: the constructor, or whoever raised OnUpdateSettings.
				_doLogTrace = Convert.ToBoolean(row["enablestatus"]);
			}	// lock
		}	// LoadSettings

		/// <summary>
		/// Handles updated settings from the core log manager.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="newSettings">The modified settings.</param>
		private void OnUpdateSettings(object sender, DataSet newSettings)
		{
			// Load settings
			LoadSettings(newSettings);
		}

		/// <summary>
		/// Get the session handler instance.
		/// </summary>
		public static SessionHandler Current
		{
			// Each read adds a reference that must be matched by one Dispose.
			get
			{
				// Locks on the SessionHandler type, the same lock Dispose takes, so creation and
				// the final teardown can't overlap.
				lock(typeof(SessionHandler))
				{
				// Ensure creation of static instance
				if(_instance == null)
				{
					// There is no try block here, so an exception from the constructor, such as a
					// failed settings load, propagates to the caller of Current.
					_instance = new SessionHandler();
				}	// if
				
				// Increment reference counter (only if instance created)
				if(_instance != null)
				{
					// One reference is added for every read that returns an instance.
					System.Threading.Interlocked.Increment(ref _instance._referenceCounter);
				}	// if

				// Return instance
				return _instance;
				}	// lock
			}	// get
		}	// get Current

		/// <summary>
		/// Create session handle.
		/// </summary>
		/// <param name="content">The content to create a session handle for.</param>
		/// <param name="handle">The resultant session handle.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool CreateFromMemory(byte[] content, out uint handle)
		{
			// Stays false unless the native call returns SFSG_GENERIC_SUCCESS.
			bool result = false;
			// handle stays 0 unless the session is created.
			handle = 0;

			// Create session.
			try
			{
				// The size is in bytes, taken from the array length; a null array throws here and
				// the method returns false.
				uint size = Convert.ToUInt32(content.Length);
				// The native function receives the whole array and writes the new session's handle
				// through the ref parameter.
				result = (CoreCreateFromMemory(content, size, ref handle) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch(Exception)
			{
			}

			// On success the caller owns the handle and passes it to Release when done.
			return result;
		}

		/// <summary>
		/// Release session handle.
		/// </summary>
		/// <param name="handle">Session handle.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool Release(uint handle)
		{
			// Stays false unless the destroy call succeeds.
			bool result = false;

			// Release current session.
			try
			{
				// After a successful destroy the handle no longer names a session and must not be
				// passed to the other cores.
				result = (CoreSessionDestroy(handle) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch(Exception)
			{
			}

			// False also covers exceptions from the native call.
			return result;
		}

		/// <summary>
		/// Writes the last session trace to the log file.
		/// </summary>
		/// <param name="handle">Session handle.</param>
		/// <param name="messageID">Message ID.</param>
		/// <param name="header">Trace component.</param>
		internal void LogLastTrace(uint handle, string messageID, string header)
		{
			// With trace logging off, the method returns without calling the native library at
			// all.
			if(_doLogTrace)
			{
				// Every exception, including one from CoreLogManager, is swallowed, so logging
				// never fails the operation that called it.
				try
				{
					// Record 0 is the most recently logged trace, and each success moves one
					// further back. Any code other than success or buffer-too-small, such as the
					// record-not-valid returned past the last one, ends the loop.
					uint record = 0;

					uint indentation = 0;
					// Starts with room for 512 characters and grows when the native side reports a
					// larger record.
					StringBuilder recordBuffer = new StringBuilder(512);
					// Carries the buffer capacity into the call and the characters written,
					// counting the terminator, back out.
					uint recordSize;

					// All records are collected here and written with one LogMessage call at the
					// end.
					StringBuilder outputBuffer = new StringBuilder(8*1024);
					// Every line starts with a yyyyMMdd HH:mm:ss timestamp, the component header,
					// the handle and the message ID, separated by tabs.
					string prefix = (DateTime.Now).ToString("yyyyMMdd HH:mm:ss") + "\t" + header + "\t" + Convert.ToString(handle) + "\t" + messageID;

					// Go through trace records
					while(true)
					{
						// Resize trace recrord buffer
						recordBuffer.Length = 0;
						// Reset before every call so it always holds the current capacity. After a
						// buffer-too-small result the same record is asked for again, because
						// record is left unchanged, with the capacity now grown.
						recordSize = Convert.ToUInt32(recordBuffer.Capacity);

						// Retrieve trace record
						uint result = CoreSessionGetLastTrace(handle, record, ref indentation, recordBuffer, ref recordSize);

						// Check error code
						if(result == (uint) CoreReturnCodesEnum.SFSG_GENERIC_BUFFER_TOO_SMALL)
						{
							// Ensure buffer
							recordBuffer.EnsureCapacity(Convert.ToInt32(recordSize));
						}	// if
						else if(result == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)
						{
							// Append to buffer
							if(recordSize != 0)
							{
								// recordSize includes the terminating null, so the builder is cut
								// to that many characters before it is copied.
								recordBuffer.Length = (int) recordSize;
								// The same prefix is repeated on every record line, so each line
								// can be read on its own.
								outputBuffer.Append(prefix);
								// Indentation plus one tabs separate the prefix from the record: a
								// top-level record (indentation 0) gets one tab, one nested two
								// levels deep gets three.
								outputBuffer.Append(new String('\t', Convert.ToInt32(indentation)+1));
								// Records are appended newest first, in the order they were
								// fetched.
								outputBuffer.Append(recordBuffer.ToString());
								// One line per record.
								outputBuffer.Append(System.Environment.NewLine);
							}	// if

							// Jump to next record
							record++;
						}	// else if
						else
						{
							// Terminate
							break;
						}	// else
					}	// while

					// Flush output buffer
					CoreLogManager.LogMessage(ref outputBuffer);
				} // try 
				catch (Exception) 
				{
				}	// catch
			}	// if
		}	// LogLastTrace

		/// <summary>Disposes all resources allocated by this component.</summary>
		public void Dispose()
		{
			// Releases one reference; the last one also disposes the EngineCore reference taken in
			// the constructor.
			Dispose(true);
		}

		/// <summary>Internal method to dispose of component resources.</summary>
		/// <param name="disposing">Specifies whether to also dispose of managed resources.</param>
		private void Dispose(bool disposing)
		{
			// Lock object access
			lock(typeof(SessionHandler))
			{
				// Only perform cleanup if not already disposed and disposing is true.
				// (If disposing is false then it is because the finalizer called this method, we do not manipulate managed objects from there.)
				if(disposing && !_disposed) 
				{
					// Only perform cleanup if reference counter is not zero
					if(_referenceCounter > 0)
					{
						// Decrement reference counter
						if(System.Threading.Interlocked.Decrement(ref _referenceCounter) == 0)
						{
							// Dispose engine
							if(_engine != null) _engine.Dispose();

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
	}	// SessionHandler
}	// PellaLor.Enterprise.Core
