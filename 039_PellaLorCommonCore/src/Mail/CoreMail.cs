using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.Serialization;

using PellaLor.Common.Datatypes;
using PellaLor.Common.IO.Serialization;

using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;

using PellaLor.Common.Core;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Core.Mail {
	/// <summary>
	/// Mail that creates its CoreSessionManager lazily. Copies made by the IMail constructor or by
	/// Clone share that manager, and each copy adds its own reference to it.
	/// </summary>
	[Serializable, ComVisible(false)]
	public class CoreMail : PellaLor.Common.Plugin.v1.PluginMail,
							ICoreMail
	{
		CoreSessionManager _coreSession;

		protected CoreMail()
		{
		}

		/// <summary>
		/// Constructs a new CoreMail instance.
		/// </summary>
		/// <param name="rootEntity">The specified entity will become the Root-Entity of the new instance.</param>
		public CoreMail(Entity rootEntity) : base (rootEntity)
		{
		}

		/// <summary>
		/// Constructs a new CoreMail instance from an .eml stream.
		/// </summary>
		/// <param name="eml">.eml stream.</param>
		public CoreMail(byte[] eml) : base (eml)
		{
		}
		
		/// <summary>
		/// Constructs a new CoreMail instance from an .eml stream.
		/// </summary>
		/// <param name="stream">stream.</param>
		public CoreMail(System.IO.Stream stream) : base (stream)
		{
		}

		/// <summary>
		/// Constructs a new CoreMail instance from an .eml stream.
		/// </summary>
		/// <param name="eml">.eml stream.</param>
		public CoreMail(IASCIIStringBuffer eml) : base (eml) {
		}

		/// <summary>
		/// Constructs a clone of the specified IMail-instance.
		/// </summary>
		/// <param name="mail">IMail object that is to be cloned.</param>
		public CoreMail(IMail mail) : base (mail) {
			// The source's session is shared, not copied. AddReference balances the Dispose this
			// instance makes in DisposeReference.
			CoreMail source = mail as CoreMail;
			if (null != source && null != source._coreSession) {
				_coreSession = source._coreSession;
				_coreSession.AddReference();
			}
		}


		#region ISerializable Members

		protected CoreMail(SerializationInfo info, StreamingContext context) : base( info, context )
		{
		}
		#endregion

		#region ICoreSession

		/// <summary>
		/// This never creates a session manager. It stays false until both the account ID and the
		/// password are set.
		/// </summary>
		public bool IsScanningEngineInitialized {
			get {
				return (null != _coreSession && _coreSession.IsScanningEngineInitialized );
			}
		}

		/// <summary>
		/// The manager is created on first use from this mail's Eml and takes its own reference to
		/// that buffer.
		/// </summary>
		void EnsureCoreSessionManager() {
			if (null == _coreSession) {
				_coreSession = new CoreSessionManager( this.Eml );
			}
		}

		/// <summary>
		/// Reading this creates the native session if none exists yet, because it goes through
		/// ScanningEngineHandle.
		/// </summary>
		public bool ScanningEngineHandleValid {
			get {
				EnsureCoreSessionManager();

				return _coreSession.ScanningEngineHandleValid;
			}
		}


		public ulong ScanningEngineAccountID {
			get {
				EnsureCoreSessionManager();

				return _coreSession.ScanningEngineAccountID;
			}
			set {
				EnsureCoreSessionManager();

				_coreSession.ScanningEngineAccountID = value;
			}
		}

		public string ScanningEngineSecretPassword {
			get {
				EnsureCoreSessionManager();

				return _coreSession.ScanningEngineSecretPassword;
			}

			set {
				EnsureCoreSessionManager();

				_coreSession.ScanningEngineSecretPassword = value;
			}
		}

		public uint ScanningEngineHandle {
			get {
				EnsureCoreSessionManager();

				return _coreSession.ScanningEngineHandle;
			}
		}

		/// <summary>
		/// Only this mail's reference is dropped, so shared copies keep the session. The next
		/// session property access builds a new manager, without the account ID and password set
		/// earlier.
		/// </summary>
		public void ReleaseScanningEngineContext() {
			if (null != _coreSession) {
				_coreSession.Dispose();
				_coreSession = null;
			}
		}

		public void ReleaseScanningEngineHandle() {
			ReleaseScanningEngineContext();
		}

		//This function is called when the final instance released in Dispose. Implements IDisposable member.
		protected override void DisposeReference( bool dispose ) {

			if (null != _coreSession) {
				_coreSession.Dispose();
				_coreSession = null;
			}

			base.DisposeReference( dispose );
		}

		#endregion //ICoreSession

		#region ICloneable
		/// <summary>
		/// Clones the actual IMail instance.
		/// </summary>
		public override IMail Clone() {
			// The protected constructor creates no session. CloneInternal then shares the existing
			// one.
			CoreMail result = new CoreMail();
			CloneInternal( result );
			return result;
		}

		/// <summary>
		/// Clones all private members of the actual IMail instance to the specified IMail instance.
		/// </summary>
		protected override void CloneInternal(IMail clone) {
			base.CloneInternal( clone );

			if (null != _coreSession) {
				// The clone must be a CoreMail. Its reference is taken before assignment so its
				// later Dispose stays balanced.
				_coreSession.AddReference();
				(clone as CoreMail)._coreSession = _coreSession;
			}
		}
		#endregion ICloneable
	}
}
