/*
 * Wraps the native sfsg.dll community functions in a reference-counted singleton. The first read
 * of Current builds the instance and loads server, refresh and timeout settings from the registry.
 * It then passes the server group to the native library and takes the shared SessionHandler, and
 * every read of Current adds one reference. Classify, Report and Revoke call their native function
 * with the configured timeout, treat a zero status as success, and log the last trace for the
 * handle under the Community header. Each reference from Current is released by one Dispose, and
 * the last release disposes the session handler and clears the singleton.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Wrapper class that handles the access for the core side of the module.
	/// Implements the Singleton and IDisposable pattern.
	/// </summary>
	public class CommunityCore : IDisposable
	{
		#region Constants

		/// <summary>
		/// Registry path under HKEY_LOCAL_MACHINE that LoadSettings reads.
		/// </summary>
		private const string SW_REGISTRY_ROOT		= @"Software\PellaLor\Community";

		private const uint SEM_PRODUCT_ID			= 3;
		private const string TRACE_HEADER			= "Community";

		#endregion

		#region Singleton pattern

		/// <summary>
		/// Null until the first successful read of Current, and null again after the last reference
		/// is disposed.
		/// </summary>
		private static CommunityCore		 _instance;
		#endregion

		#region DLL Imports

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_SetCommunityServerGroup", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreSetCommunityServerGroup(string inServerGroupPtr, uint inServerGroupSize, uint inDiscoveryInterfalSec);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_GetProbability", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreGetProbability(uint inHandle, uint inTimeoutMsec, ref uint outSpamProbabilityRef);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_SetCommunityCredentials", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreSetCommunityCredentials(uint inHandle, uint inProduct, uint inAccount, string inSecretPwd, uint inSecretSize);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_CommunityReport", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreReport(uint inHandle, uint inTimeoutMsec, bool inAllowArchival);

		[DllImport("sfsg.dll", EntryPoint = "SFSG_Spam_CommunityRevoke", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern uint CoreRevoke(uint inHandle, uint inTimeoutMsec, bool inAllowArchival);

		#endregion

		#region Members

		/// <summary>
		/// Native call timeout in milliseconds; with _refresh and _server, LoadSettings overwrites
		/// these initial values.
		/// </summary>
		private uint				_timeout = 5000;
		private uint				_refresh = 3600;
		private string				_server = "servers.backend.pellalor.example";
		
		private SessionHandler		_sessionHandler;

		private bool				_disposed;
		/// <summary>
		/// Number of references handed out by Current and not yet released by Dispose.
		/// </summary>
		private long				_referenceCounter;
		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// Default (private) constructor
		/// </summary>
		private CommunityCore()
		{
			this.LoadSettings();
		}

		/// <summary>
		/// Default destructor
		/// </summary>
		~CommunityCore()
		{
			this.Dispose();
		}

		private void LoadSettings()
		{
			lock(typeof(CommunityCore))
			{
				// A missing key falls back to the same defaults as the field initializers, and a
				// missing single value uses its own default.
				Microsoft.Win32.RegistryKey	settings = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CommunityCore.SW_REGISTRY_ROOT);

				if (settings != null)
				{
					_refresh		= Convert.ToUInt32(settings.GetValue("Refresh",			3600));
					_server			= Convert.ToString(settings.GetValue("Server",			"servers.backend.pellalor.example"));
					_timeout		= Convert.ToUInt32(settings.GetValue("Timeout",			5000));

					settings.Close();
					settings = null;
				}
				else
				{
					_refresh		= 3600;
					_server			= "servers.backend.pellalor.example";
					_timeout		= 5000;
				}
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Returns the current instance of CommunityCore
		/// </summary>
		public static CommunityCore Current
		{
			get
			{
				lock(typeof(CommunityCore))
				{
				try
				{
					if (_instance == null)
					{			
						// The constructor loads settings first because the native server group
						// call below uses _server and _refresh.
						_instance = new CommunityCore();

						// Initialize community DLL
						if (CoreSetCommunityServerGroup(_instance._server, Convert.ToUInt32(_instance._server.Length), _instance._refresh) != 0)
						{
							throw new Exception("Could not initialize Community Module");
						}

						_instance._sessionHandler = SessionHandler.Current;
					}

					// This runs on every read, the first included, so each read needs a matching
					// Dispose.
					System.Threading.Interlocked.Increment(ref _instance._referenceCounter);
				}
				catch(Exception)
				{
					// On any failure the partly built instance is dropped and Current returns null
					// instead of throwing.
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

		#region Public methods

		public bool Classify(uint handle, string messageID, out uint score)
		{
			bool result			= false;
			score				= 0;

			try
			{
				// A zero native status means success; on a nonzero status or an exception, false
				// is returned and score stays 0.
				result			= (CoreGetProbability(handle, _timeout, ref score) == 0);
			}
			catch(Exception)
			{
			}
			finally
			{
				// This runs whether or not the native call succeeded, and messageID is used only
				// for this trace.
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			return result;
		}

		public bool SetCommunityCredentials(uint handle, uint accountID, string secretPwd)
		{
			bool result			= false;

			try
			{
				// The secret size is its length in UTF-16 characters, matching the Unicode
				// marshalling.
				result			= (CoreSetCommunityCredentials(handle, SEM_PRODUCT_ID, accountID, secretPwd, Convert.ToUInt32(secretPwd.Length)) == 0);
			}
			catch(Exception)
			{
			}

			return result;
		}

		public bool Report(uint handle, string messageID)
		{
			bool result = false;

			try
			{
				// Archival is always disallowed here, as in Revoke.
				result		= (CoreReport(handle, _timeout, false) == 0);
			}
			catch(Exception)
			{
			}
			finally
			{
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			return result;
		}

		public bool Revoke(uint handle, string messageID)
		{
			bool result = false;

			try
			{
				result		= (CoreRevoke(handle, _timeout, false) == 0);
			}
			catch(Exception)
			{
			}
			finally
			{
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			return result;
		}

		/// <summary>
		/// This class uses our Singleton pattern. CommunityCore may be instantiated multiple times per
		/// session, but this _should_ not run us into any issues.
		/// when CommunityCore's .Dispose() is called via the using-statement, we decrement our reference
		/// counter (managed by Current). if it's reached zero, there were no additional instances and we
		/// go on to actually clean up.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			lock(typeof(CommunityCore))
			{
				if (!_disposed)
				{
					if (disposing)
					{
						// If there are no outstanding references, the call does nothing.
						if (_referenceCounter != 0)
						{
							// Only the release that brings the count to zero disposes the shared
							// session handler and clears _instance, so the next Current read
							// builds and initializes a new instance.
							if (System.Threading.Interlocked.Decrement(ref _referenceCounter) == 0)
							{
								_sessionHandler.Dispose();

								_instance = null;
								GC.SuppressFinalize(this);

								_disposed = true;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
