/*
 * Manages native scanning sessions created from in-memory message buffers, and can export a
 * session's trace records to CoreLog. Current hands out one shared, reference-counted instance.
 * Building it takes an EngineCore reference, an antivirus core reference when that engine is
 * configured, and the CoreLog trace setting, and it subscribes to later setting changes. Session
 * handles returned by CreateFromMemory are given back through ReleaseHandle. DisposeReference
 * releases the engine and antivirus references and clears the shared instance.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Resources;

using PellaLor.Common.Core;
using PellaLor.Common.Core.Antivirus;

namespace PellaLor.Common.Core
{
	[ComVisible(false)]
	public sealed class SessionHandler: ReferenceCounter {
		#region private fields
		//constants
		const String SW_REGISTRY_ROOT = "Software\\PellaLor\\Settings\\CoreLog";


        static SessionHandler _instance;
		/// <summary>
		/// Guards updates of _doLogTrace and the disposal sequence.
		/// </summary>
		readonly Object SyncObject;

		/// <summary>
		/// Kept only as IDisposable so it can be released in DisposeReference.
		/// </summary>
		System.IDisposable _avCore;

		bool _doLogTrace; //intermediate property in the case when CoreLog is not available
		EngineCore _engine;
		bool _disposed;

		#endregion

		#region DllImports
		[DllImport("sfsg.dll", EntryPoint = "SFSG_Session_CreateFromMemory",
				CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreCreateFromMemory(
							byte[] inBufferPtr, //const void * inBufferPtr,
							uint inBufferSize, //size_t inBufferSize,
							ref uint outHandleRef); //ISFSE_SESSION_HANDLE * outHandlePtr )

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Session_Destroy",
				CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreSessionDestroy(
									uint inHandle ); //ISFSE_SESSION_HANDLE inHandle )


		[DllImport("sfsg.dll", EntryPoint = "SFSG_Session_GetLastTrace",
				CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreSessionGetLastTrace(
									uint inHandle,			//ISFSE_SESSION_HANDLE inHandle,
									uint inRecord, //uint32_t inRecord,
									ref uint outIndentationRef,		//uint32_t * outIndentationPtr,
									StringBuilder outRecordPtr,	//wchar_t * outRecordPtr,
									ref uint inOutRecordSizeRef
									); //size_t * inOutRecordSizePtr )
		#endregion


		static SessionHandler() {
		}

		//constructor
		private SessionHandler() {
			SyncObject = new Object();

			// EngineCore.Current can return null; the reference is stored as it is, and
			// DisposeReference checks for null before releasing it.
			_engine = EngineCore.Current;
			if (Configuration.AntivirusEngineAvailable) {
				InitializeAntivirusEngine();
			}

			// A CoreLog that throws NotImplementedException just turns tracing off. Any other
			// exception leaves the constructor, so Current logs it and returns null because
			// _instance was never assigned.
			try {
				LoadSettings();
				CoreLog.Current.OnUpdateSettings += new CoreLog.UpdateSettingsHandler( OnUpdateSettings );
			}
			catch ( NotImplementedException ) {
				_doLogTrace = false;
			}
		}

		~SessionHandler() {
			Dispose( false );
		}



		private void InitializeAntivirusEngine() {
			if ( null == _avCore ) {
				_avCore = PellaLor.Common.Core.Antivirus.AntivirusCore.Current;
			}
		}



		private void LoadSettings()
		{
			// GetSettings is cast with as, so a result that is not CoreLogSettings arrives as null
			// and leaves _doLogTrace unchanged.
			LoadSettings( CoreLog.Current.GetSettings() as CoreLogSettings );
		}

		private void LoadSettings( CoreLogSettings settings )
		{
			if ( null != settings ) {
				lock ( SyncObject ) {
					_doLogTrace = settings.Enabled;
				}
			}
		}

		private void OnUpdateSettings( object sender, CoreLogSettings settings )
		{
			LoadSettings( settings );
		}

		#region public Create/Release methods
		public static SessionHandler Current {
			get {
				try {
					if (null == _instance) {
						_instance = new SessionHandler();
					} else {
						_instance.AddReference();
					}
				}				
				catch (System.Exception ex) {
					//catch construction error, which results in a not successfully created instance (not a new one)
					if (ExceptionLog.Enabled) {
						ExceptionLog.Publish(ex);
					}
					if (null != _instance) {
						_instance.Dispose(); //decrement add Reference, call Finalise is reference count is 0
						_instance = null;
					}
				}

				return _instance;
			}
		}

		//Scanning Engine's Session handle validation routine.
		public bool HandleValid(uint handle) {
			// Checks only for the reserved value 0; any non-zero handle counts as valid without
			// asking the engine.
			return (handle == 0) ? false : true;
		}

		public bool CreateFromMemory( byte[] content, out uint handle ) {
			return CreateFromMemory( content, Convert.ToUInt32( content.Length ), out handle );
		}

		/// <summary>
		/// inBufferSize lets callers pass a buffer larger than its content. handle is preset to 0,
		/// so a failed or throwing call leaves a handle that HandleValid rejects.
		/// </summary>
		public bool CreateFromMemory( byte[] content, uint inBufferSize, out uint handle ) {
			bool retval = false;
			uint coreRetval = 0;
			handle = 0;

			try {
					coreRetval = CoreCreateFromMemory(
						content,							// .eml contents in canonical form:
						inBufferSize,						// without the terminating null character
						ref handle );

					retval = (0 == coreRetval);

					if (false == retval && ExceptionLog.Enabled == true ) {
						ExceptionLog.Publish("CoreSession.CreateFromMemory failed :: coreRetval==" + CoreReturnCodesEnum.TranslateErrorCode(coreRetval), ExceptionLevelEnum.Error);
					}
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}

				retval = false;
			}

			return retval;
		}

		/// <summary>
		/// A non-zero status is translated, logged at Error level and reported as false; exceptions
		/// are logged and also give false.
		/// </summary>
		public bool ReleaseHandle(uint handle) {
			bool retval = false;
			uint coreRetval = 0;
			try {
				coreRetval = CoreSessionDestroy( handle );
				retval = (0 == coreRetval);

				if (false == retval && ExceptionLog.Enabled == true ) {
					ExceptionLog.Publish("CoreSession.ReleaseHandle failed :: coreRetval==" + CoreReturnCodesEnum.TranslateErrorCode(coreRetval), ExceptionLevelEnum.Error);
				}
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}
				retval = false;
			}
			return retval;
		}
		#endregion

		#region internal logging methods
		internal bool DoLogTrace {
			get {
				return _doLogTrace;
			}
		}

		/// <summary>
		/// Reads trace records 0, 1, 2 and so on from the session into one text block and hands it
		/// to CoreLog.LogMessage; any failure is logged and swallowed.
		/// </summary>
		internal void LogLastTrace( uint handle, string messageID, string header ) {

			if (_doLogTrace) {
				uint coreRetval = 0;

				try {
					    uint depth = 0;

					    uint indentation = 0;	//out ref uint
					    StringBuilder buffer = new StringBuilder( 512 );
					    uint bufferSize;
    					
					    StringBuilder traceLog = new StringBuilder( 1024 * 8 );
    					
					    while (true) {
						    buffer.Length = 0;
						    // Each pass passes the current capacity as the buffer size, so after
						    // EnsureCapacity a retry of the same record offers the larger size.
						    bufferSize = Convert.ToUInt32(buffer.Capacity);
	    							
						    coreRetval = CoreSessionGetLastTrace( handle, depth,
									    ref indentation,
									    buffer,
									    ref bufferSize );

						    // Status 3 grows the buffer to the size the engine reported and loops
						    // again without advancing depth; any other non-zero status stops the
						    // loop.
						    if ( 3 == coreRetval ) {
							    buffer.EnsureCapacity( Convert.ToInt32( bufferSize ) );
						    } else if ( 0 != coreRetval ) {
							    break;
						    } else {

							    if (0 != bufferSize) {
								    {
									    buffer.Length = Convert.ToInt32( bufferSize );
									    // Each record becomes one line prefixed by indentation
									    // tabs: indentation 2 and text "Scan" give two tabs, then
									    // "Scan", then a newline.
									    traceLog.Append( '\t', Convert.ToInt32( indentation ) );
									    traceLog.Append( buffer.ToString() );
									    traceLog.Append( Environment.NewLine );
								    }
							    }
							    ++depth;
						    }
					    }

					    CoreLog.LogMessage( messageID, header, handle, traceLog.ToString() );
				}
				catch (System.Exception ex) {
					if (ExceptionLog.Enabled) {
						ExceptionLog.Publish(ex);
					}
				}
			} // if (_doLogTrace)
		}
		#endregion

		/// <summary>
		/// _disposed guards against a second run; the antivirus and engine references are released
		/// once, and _instance is cleared so a later Current builds a new handler.
		/// </summary>
		protected override void DisposeReference(bool disposing) {
			lock (SyncObject) {
				if (false == _disposed) {
					_disposed = true;

					if (null != _avCore) {
						_avCore.Dispose();
						_avCore = null;
					}

					if (null != _engine) {
						_engine.Dispose();
						_engine = null;
					}

					_instance = null;

					GC.SuppressFinalize( this );
				}
			}
		}
	}
}
