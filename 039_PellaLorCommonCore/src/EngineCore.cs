/*
 * Wraps the native engine exported by sfsg.dll as one shared, reference-counted instance. Current
 * creates the instance on first use and calls AddReference on it on later accesses. It then runs
 * Initialize while _initialized is false. If initialization fails or throws, the instance is
 * disposed and null is returned, so callers must check for null. The query and update methods each
 * call one native entry point, report success only for status 0, and log exceptions instead of
 * rethrowing them. DisposeReference shuts the native engine down and clears the shared instance so
 * a later Current starts over.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Core
{
	[ComVisible(false)]
	public sealed class EngineCore : ReferenceCounter {
		#region private fields
		/// <summary>
		/// The shared instance handed out by Current; it is read and written only under
		/// StaticSyncObject and reset to null by DisposeReference.
		/// </summary>
		private static EngineCore _instance = null;
		private bool _initialized;
		private bool _disposed;
		/// <summary>
		/// Per-instance lock that serializes Update calls with each other and with
		/// DisposeReference.
		/// </summary>
		private readonly Object SyncObject;
		/// <summary>
		/// Guards _instance; DisposeReference takes it before SyncObject, so new code that needs
		/// both locks must take them in that order.
		/// </summary>
		private static readonly Object StaticSyncObject = new Object();
		#endregion

		#region DllImports
		[DllImport( "sfsg.dll", EntryPoint = "SFSG_Engine_Initialize", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention=CallingConvention.StdCall )]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineInitialize( String inFileNamePtr, uint inFileNameSize );

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_Shutdown", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineShutdown();

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetVersion", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineGetVersion(
						StringBuilder outVersionPtr,
						ref uint inOutVersionSizeRef,
						StringBuilder outBuildPtr,
						ref uint inOutBuildSizeRef
		);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_Update", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineUpdate(
						String inFileNamePtr,
						uint inFileNameSize
		);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetSessionInformation", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineGetSessionInformation(
						ref uint outCurrentSessionCountRef,
						ref uint outTotalSessionCountRef
		);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Engine_GetHeapInformation", CharSet=CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurityAttribute]
		static extern uint CoreEngineGetHeapInformation(
						ref uint outEntriesUsedRef,
						ref uint outBytesUsedRef,
						ref uint outEntriesFreeRef,
						ref uint outBytesFreeRef
		);
		#endregion


		private EngineCore() {
			SyncObject = new Object();
		}

		~EngineCore() {
			Dispose(false);
		}

		public static EngineCore Current {
			get {
				EngineCore retval = null;

				lock (EngineCore.StaticSyncObject) {
					try	{
						if (null == _instance) {
							_instance = new EngineCore();
						} else {
							_instance.AddReference();
						}

						// An existing instance whose _initialized is false is also initialized
						// again here; on failure the instance is disposed and dropped, so this
						// access returns null.
						if (null != _instance && !_instance._initialized && !_instance.Initialize()) {
							_instance.Dispose();
							_instance = null;
						}
					}
					catch (System.Exception ex) {
						if (ExceptionLog.Enabled) {
							ExceptionLog.Publish(ex);
						}
						
						// An exception from construction, AddReference or Initialize discards any
						// instance, so the caller again receives null.
						if (null != _instance) {
							_instance.Dispose();
							_instance = null;
						}
					}

					retval = _instance;
				}

				return retval;
			}
		}

		private bool Initialize() {
			bool retval = false;
			uint coreRetval = 0;

			try	{
				// The module name is passed with its character count and no terminator, so
				// "SFSE.dll" gives 8.
				uint fileNameLength = Convert.ToUInt32( "SFSE.dll".Length );

				coreRetval = CoreEngineInitialize( "SFSE.dll", fileNameLength );
				// _initialized is set only from a zero native status; any other status leaves it
				// false, so the next Current access retries.
				_initialized = retval = (0 == coreRetval);
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}
				retval = false;
			}

			return retval;
		}

		private void Shutdown() {
			uint coreRetval = 0;

			try {
				// Exceptions are logged and swallowed, so DisposeReference always goes on to clear
				// the instance.
				coreRetval = CoreEngineShutdown();

				// Only set _initialized to false when Shutdown is successful
				if (0 == coreRetval) {
					_initialized = false;
				}
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}
			}
		}

		public bool GetHeapInformation(
				ref uint outEntriesUsedRef,
				ref uint outBytesUsedRef,
				ref uint outEntriesFreeRef,
				ref uint outBytesFreeRef
		) {
			bool retval = false;
			uint coreRetval = 0;

			// Outputs are zeroed first, so a throw before the native call writes them leaves the
			// caller with 0 values.
			outEntriesUsedRef = outBytesUsedRef = outEntriesFreeRef = outBytesFreeRef = 0;

			try	{
				coreRetval = CoreEngineGetHeapInformation(
						ref outEntriesUsedRef,
						ref outBytesUsedRef,
						ref outEntriesFreeRef,
						ref outBytesFreeRef
				);

				retval = (0 == coreRetval);
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}
				retval = false;
			}
			return retval;
		}

		public bool GetSessionInformation( out uint outCurrentSessionCountRef, out uint outTotalSessionCountRef ) {
			bool retval = false;
			uint coreRetval = 0;

			outTotalSessionCountRef = outCurrentSessionCountRef = 0;

			try	{
				coreRetval = CoreEngineGetSessionInformation(
						ref outCurrentSessionCountRef,
						ref outTotalSessionCountRef				
				);

				retval = (0 == coreRetval);
			}
			catch (System.Exception ex) {
				if (ExceptionLog.Enabled) {
					ExceptionLog.Publish(ex);
				}
				retval = false;
			}
			return retval;
		}

		public bool GetVersion( out String version, out String build ) {
			bool retval = false;
			uint coreRetval = 0;
			version = build = null;

			StringBuilder versionSBTmp = null;
			StringBuilder buildSBTmp = null;
			uint versionSizeTmp = 0;
			uint buildSizeTmp = 0;

			try	{
				// Both buffers start at 32 characters, and the size arguments pass that capacity
				// in to the native call.
				versionSBTmp = new StringBuilder( 32 );
				buildSBTmp = new StringBuilder( 32 );

				versionSizeTmp = 32;
				buildSizeTmp = 32;

				coreRetval = CoreEngineGetVersion(
						versionSBTmp,
						ref versionSizeTmp,
						buildSBTmp,
						ref buildSizeTmp
				);

				// Status 3 is treated as a request for more room: the sizes the engine wrote back
				// become the new capacities and the call is retried once; a second non-zero status
				// yields false.
				if (3 == coreRetval) {
					versionSBTmp.Length = 0;
					versionSBTmp.EnsureCapacity( Convert.ToInt32( versionSizeTmp ) );

					buildSBTmp.Length = 0;
					buildSBTmp.EnsureCapacity( Convert.ToInt32( buildSizeTmp ) );

					coreRetval = CoreEngineGetVersion(
							versionSBTmp,
							ref versionSizeTmp,
							buildSBTmp,
							ref buildSizeTmp
					);
				}

				retval = (0 == coreRetval);

				if (retval) {
					// These two statements cut the buffers to the sizes reported by the engine...
					versionSBTmp.Length = Convert.ToInt32( versionSizeTmp );
					buildSBTmp.Length = Convert.ToInt32( buildSizeTmp );

					// Trailing NUL characters are trimmed, so a reported size of 6 that counts the
					// terminator of "1.2.3" still yields "1.2.3".
					version = versionSBTmp.ToString().TrimEnd('\0');
					build = buildSBTmp.ToString().TrimEnd('\0');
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

		public bool Update( String filename ) {
			bool retval = false;
			uint coreRetval = 0;
			try	{
				// A null filename throws here and ends in the catch, so the method returns false.
				uint filenameLengthTmp = Convert.ToUInt32( filename.Length );	// Exclude the NULL character...
				
				// Held across the native call so an update cannot overlap another update or the
				// native shutdown in DisposeReference.
				lock (SyncObject) {
					coreRetval = CoreEngineUpdate(
							filename,
							filenameLengthTmp
					);
					retval = (0 == coreRetval);

					if (false == retval && true == ExceptionLog.Enabled) {
						ExceptionLog.Publish("Failed to update Scanning Engine :: error code = " + CoreReturnCodesEnum.TranslateErrorCode(coreRetval), ExceptionLevelEnum.Important);
					}
					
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
		/// The _disposed flag turns repeated calls into no-ops, so the native shutdown runs only
		/// once; clearing _instance lets a later Current build a fresh engine.
		/// </summary>
		protected override void DisposeReference( bool disposing ) {
			lock (EngineCore.StaticSyncObject) {
				lock (SyncObject) {
					if (false == _disposed) {
						_disposed = true;

						Shutdown();

						_instance = null;

						GC.SuppressFinalize( this );
					}
				}
			}
		}
	}
}
