/*
 * Exposes two native language queries from sfsg.dll through one shared, reference-counted
 * instance. Current creates the instance under a static lock on first use, takes a SessionHandler
 * reference at that point, and calls AddReference on later accesses. Both queries treat status 4
 * as a successful end of records with lcid 0. GetLanguageRelevance can also export the session's
 * last trace. DisposeReference releases the SessionHandler and clears the shared instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

using PellaLor.Common.Core;

namespace PellaLor.Common.Core
{
	[ComVisible(false)]
	public sealed class LanguageCore : ReferenceCounter {

		#region private fields
		const String TRACE_HEADER = "Language";
		
		private static readonly Object SyncObject = new Object();
		
		static LanguageCore _instance;
		/// <summary>
		/// Reference taken from SessionHandler.Current when the instance is created; it is used for
		/// trace logging and disposed in DisposeReference.
		/// </summary>
		SessionHandler _sessionHandler;
		
		bool _disposed;
		#endregion

		#region DllImports
		[DllImport("sfsg.dll", EntryPoint = "SFSG_Language_GetSupportedLanguages",
				CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreGetSupportedLanguages(
				uint inRecord,
				ref uint outLCIDRef );

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Language_GetLanguageRelevance",
				CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreGetLanguageRelevance(
				uint inHandle,
				uint inRecord,
				ref uint outLCIDRef,
				ref uint outRelevanceRef );
		#endregion


		#region constructor
		private LanguageCore() {
		}

		~LanguageCore() {
			Dispose( false );
		}
		#endregion

		#region public Current
		public static LanguageCore Current {
			get {
				lock (SyncObject) {
				try {
					if (null == _instance) {
						_instance = new LanguageCore();
						_instance._sessionHandler = SessionHandler.Current;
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
		}
		#endregion

		#region public GetLanguageRelevance
		/// <summary>
		/// messageID is used only to label the exported trace; after the native call, whatever its
		/// outcome, the trace is logged when record is 0 and tracing is enabled.
		/// </summary>
		public bool GetLanguageRelevance(uint handle, string messageID, uint record, out uint lcid, out uint relevance) {
			bool retval;
			uint coreRetval = 0;

			relevance = lcid = 0;
			try {
				coreRetval = CoreGetLanguageRelevance( handle, record, ref lcid, ref relevance );
				
				if (0 == coreRetval) {
					retval = true;
				} else if ( 4 == coreRetval ) {
					// Status 4 still counts as success; lcid is reset to 0, while relevance keeps
					// whatever the native call left in it.
					lcid = 0;
					retval = true;
				} else {
					retval = false;
				}
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}

				retval = false;
			} finally {
				//export last SFSE trace

				if ( 0 == record ) {
					if ( _sessionHandler.DoLogTrace ) {
						_sessionHandler.LogLastTrace( handle, messageID, TRACE_HEADER );
					}
				}
			}

			return retval;
		}
		#endregion

		#region public GetSupportedLanguages
		/// <summary>
		/// A caller can step record through 0, 1, 2 and so on; a true result with lcid 0 marks the
		/// end of the list, and false marks an error.
		/// </summary>
		public bool GetSupportedLanguages(uint record, out uint lcid) {
			bool retval = false;
			uint coreRetval = 0;
			lcid = 0;

			try {
				coreRetval = CoreGetSupportedLanguages( record, ref lcid );
				if (0 == coreRetval) {
					retval = true;
				} else if ( 4 == coreRetval ) {	//reached the end of list
					lcid = 0;
					retval = true;
				} else {
					retval = false;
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

		/// <summary>
		/// Guarded by _disposed so the SessionHandler is released only once; clearing _instance
		/// makes the next Current create a new instance.
		/// </summary>
		protected override void DisposeReference(bool disposing) {
			lock (SyncObject) {
				if (false == _disposed) {
					_disposed = true;

					if (null != _sessionHandler) {
						_sessionHandler.Dispose();
						_sessionHandler = null;
					}

					_instance = null;

					GC.SuppressFinalize( this );
				}
			}
		}
	}
}
