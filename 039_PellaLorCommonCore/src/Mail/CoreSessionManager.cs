using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Core.Mail {

	/// <summary>
	/// This object manages the lifecycle of the corresponding Scanning Eninge Session.
	/// The resources assisiated with the Session are released when CoreSessionManager object goes out of scope.
	/// This has an implication of caching the enumerated Session handle for better performance of subsequential
	/// Session based interface methods.
	/// </summary>
	[ComVisible(false)]
	internal sealed class CoreSessionManager : ReferenceCounter, ICoreSession {
		#region fields
		/// <summary>
		/// Zero means no handle, and SessionHandler.HandleValid rejects it.
		/// </summary>
		const uint	 _INVALID_HANDLE = 0;
		const ulong  _INVALID_ACCOUNTID = 0;
		const string _INVALID_SECRETPASSWORD = null;
		
		uint	_handle;				//the Scanning Engine Session handle allocated or temporary assigned
		SessionHandler _sessionHandler;

		ulong	_accountID;
		string	_secretPassword;

		IASCIIStringBuffer _eml;
		
		/// <summary>
		/// Undefined means no creation has been tried yet. True means _handle owns a native
		/// session. False means creation failed; later reads return 0 without retrying.
		/// </summary>
		TriState _handleValid = TriState.Unknown;
		#endregion


		CoreSessionManager() {
		}
		
		#region constructors & destructor
		internal CoreSessionManager(IASCIIStringBuffer eml) {
			_eml = eml;
			_eml.AddReference();

			_sessionHandler = SessionHandler.Current;
		}
		#endregion

		/// <summary>
		/// The handle is released before the SessionHandler reference is dropped, because the
		/// release goes through that handler.
		/// </summary>
		protected override void DisposeReference(bool disposing) {

			if (null != _eml) {
				_eml.Dispose();
				_eml = null;
			}
			
			//release Session handle
			ReleaseScanningEngineHandle();

			//release the session handler
			if (null != _sessionHandler) {
				_sessionHandler.Dispose();
				_sessionHandler = null;
			}
		}

		#region ICoreSession

		public bool IsScanningEngineInitialized {
			get {
				return (_accountID != _INVALID_ACCOUNTID && _secretPassword != _INVALID_SECRETPASSWORD);
			}
		}

		public bool ScanningEngineHandleValid {
			get {
				return _sessionHandler.HandleValid( ScanningEngineHandle );
			}
		}

		public ulong ScanningEngineAccountID {
			get {
				return _accountID;
			}
			set {
				_accountID = value;
			}
		}

		public string ScanningEngineSecretPassword {
			get {
				return _secretPassword;
			}
			set {
				_secretPassword = value;
			}
		}

		/// <summary>
		/// The first read creates the session from the mail buffer, and later reads return the
		/// cached handle.
		/// </summary>
		public uint ScanningEngineHandle {
			get {
				switch (_handleValid) {
					case TriState.Unknown:

						IASCIIStringBuffer eml = _eml;

						if ( _sessionHandler.CreateFromMemory( eml.InternalBuffer, Convert.ToUInt32( eml.Length ), out _handle ) ) {
							_handleValid = TriState.True;
						} else {
							_handleValid = TriState.False;
							_handle = _INVALID_HANDLE;
						}

						break;
				}

				return _handle;
			}
		}

		public void ReleaseScanningEngineContext() {
			ReleaseScanningEngineHandle();
		}

		/// <summary>
		/// Only a handle that was actually created is destroyed. The state then returns to
		/// Undefined, so the next ScanningEngineHandle read creates a fresh session.
		/// </summary>
		public void ReleaseScanningEngineHandle() {
			switch (_handleValid) {
				case TriState.True:

					_sessionHandler.ReleaseHandle( _handle );
					_handle = _INVALID_HANDLE;
					_handleValid = TriState.Unknown;
					break;
			}
		}

		#endregion ICoreSession
	}
}
