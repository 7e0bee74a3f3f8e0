/*
 * Wraps the native community spam functions of sfsg.dll in one shared, reference-counted object
 * that classifies, reports and revokes messages by session handle. The first read of Current loads
 * the discovery interval, server group name and round-trip timeout from the LocalMachine registry,
 * or uses built-in defaults. It then registers the server group with the native library and takes
 * one SessionHandler reference; later reads only add a reference. Each public operation turns the
 * native return code into a bool and swallows exceptions, and every one except setting credentials
 * then writes the session trace through the shared SessionHandler. Every Current read must be
 * matched by one Dispose, and the last one releases the SessionHandler and clears the singleton so
 * the next read builds a fresh instance.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Encapsulates the SFSG_CommunityClassify function.
	/// </summary>
	public class CommunityCore : IDisposable
	{
		#region " Public API "

		/// <summary>
		/// Registry root of the community settings.
		/// </summary>
		private const string SW_REGISTRY_ROOT = "Software\\PellaLor\\Community";

		/// <summary>
		/// Trace header.
		/// </summary>
		private const string TRACE_HEADER = "Community";

		/// <summary>
		/// Product ID.
		/// </summary>
		private const uint SEM_PRODUCT_ID = 3;

		/// <summary>
		/// Sets the community server group information used.
		/// </summary>
		/// <param name="inServerGroupPtr">The server group to use for discover.</param>
		/// <param name="inServerGroupSize">The length of the group in characters (Not including null character).</param>
		/// <param name="inDiscoveryInterfalSec">The periodic discovery interval in seconds. A server in the group may stop responding due to failure or network related problems, or a server may be added to the group that could be contacted through the discovery</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Spam_SetCommunityServerGroup", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreSetCommunityServerGroup(
			[In] [MarshalAs(UnmanagedType.LPWStr)] string inServerGroupPtr,
			[In] [MarshalAs(UnmanagedType.U4)] uint inServerGroupSize,
			[In] [MarshalAs(UnmanagedType.U4)] uint inDiscoveryInterfalSec
			);

		/// <summary>
		/// Gets the spam probability of a given session.
		/// </summary>
		/// <param name="inHandle">Lookup handle to message to be spam-classified. The handle must address a valid outbound message body, i.e. the HandleType must be one of SHT_INBOUND_BODY, SHT_OUTBOUND_BODY or SHT_OUTBOUND_MESSAGE. The handle must be one of those created with the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <param name="inTimeoutMsec">Communication timeout [ms] for datagram roundtrips. Between 100ms and 5s are suggested values. A timeout value of zero results in immediate failure.</param>
		/// <param name="outSpamProbabilityRef">Receives the calculated spam probability. Range is 0-100. If the function fails for any reason outSpamProbability will be zero.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Spam_GetProbability", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreGetProbability(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inTimeoutMsec,
			[In, Out] [MarshalAs(UnmanagedType.U4)] ref uint outSpamProbabilityRef
			);

		/// <summary>
		/// Sets the community credentials.
		/// </summary>
		/// <param name="inHandle">Message handle.</param>
		/// <param name="inProduct">Product ID.</param>
		/// <param name="inAccount">Account ID.</param>
		/// <param name="inSecretPwd">Secret password.</param>
		/// <param name="inSecretSize">Length of the secret password.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Spam_SetCommunityCredentials", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreSetCommunityCredentials(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inProduct,
			[In] [MarshalAs(UnmanagedType.U4)] uint inAccount,
			[In] [MarshalAs(UnmanagedType.LPWStr)] string inSecretPwd,
			[In] [MarshalAs(UnmanagedType.U4)] uint inSecretSize
			);

		/// <summary>
		/// Reports SPAM.
		/// </summary>
		/// <param name="inHandle">Lookup handle to message to be spam-reported. The handle must address a valid outbound message body, i.e. the HandleType must be one of SHT_INBOUND_BODY, SHT_OUTBOUND_BODY or SHT_OUTBOUND_MESSAGE. The handle must be one of those created with the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <param name="inTimeoutMsec">Communication timeout [ms] for datagram roundtrips. Between 100ms and 5s are suggested values. A timeout value of zero results in immediate failure.</param>
		/// <param name="inAllowArchival">Allow message archival. Archiving is only performed if archival is allowed and a post-handler has been registered. Setting AllowArchival to True does not guarantee archiving since it may be enforced by the spam-server.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Spam_CommunityReport", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreReport(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inTimeoutMsec,
			[In] [MarshalAs(UnmanagedType.Bool)] bool inAllowArchival
			);

		/// <summary>
		/// Revokes a SPAM report.
		/// </summary>
		/// <param name="inHandle">Lookup handle to message to be spam-revoked. The handle must address a valid outbound message body, i.e. the HandleType must be one of SHT_INBOUND_BODY, SHT_OUTBOUND_BODY or SHT_OUTBOUND_MESSAGE. The handle must be one of those created with the Session() functions. Passing an invalid handle results in immediate failure.</param>
		/// <param name="inTimeoutMsec">Communication timeout [ms] for datagram roundtrips. Between 100ms and 5s are suggested values. A timeout value of zero results in immediate failure.</param>
		/// <param name="inAllowArchival">Allow message archival. Archiving is only performed if archival is allowed and a post-handler has been registered. Setting AllowArchival to True does not guarantee archiving since it may be enforced by the spam-server.</param>
		/// <returns>S_OK if succeeded, otherwise one of the negative HRESULT values.</returns>
		[DllImport("sfsg.dll", EntryPoint="SFSG_Spam_CommunityRevoke", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
		private static extern uint CoreRevoke(
			[In] [MarshalAs(UnmanagedType.U4)] uint inHandle,
			[In] [MarshalAs(UnmanagedType.U4)] uint inTimeoutMsec,
			[In] [MarshalAs(UnmanagedType.Bool)] bool inAllowArchival
			);

		/// <summary>
		/// Singleton instance
		/// </summary>
		private static CommunityCore _instance = null;

		/// <summary>
		/// Session handler instance.
		/// </summary>
		private SessionHandler _sessionHandler = null;

		/// <summary>
		/// Whether component has been disposed.
		/// </summary>
		private bool _disposed = false;

		/// <summary>
		/// Reference counter
		/// </summary>
		private long _referenceCounter = 0;

		/// <summary>
		/// Communication timeout [ms] for datagram roundtrips.
		/// </summary>
		private uint _timeout = 5*1000;

		/// <summary>
		/// Periodic discovery interval in seconds. A server in the group may stop responding due to failure or network related problems, or a server may be added to the group that could be contacted through the discovery.
		/// </summary>
		private uint _refresh = 3600;

		/// <summary>
		/// Community Spam Server
		/// </summary>
		private string	_server = "servers.community.example";

		/// <summary>
		/// Constructor
		/// Does not acturally initialize the core (Current property does).
		/// </summary>
		private CommunityCore() 
		{
			// Load settings
			LoadSettings();
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~CommunityCore()
		{
			Dispose(); 
		}

		/// <summary>
		/// Loads component settings from the registry.
		/// </summary>
		private void LoadSettings()
		{
			// Locals
			RegistryKey key = null;

			// Lock object access
			lock(typeof(CommunityCore))
			{
				// Get CORE settings
				key = Registry.LocalMachine.OpenSubKey(SW_REGISTRY_ROOT);
				// When the key exists but a named value is missing, GetValue returns that value's
				// built-in default; the else branch applies the same defaults when the whole key
				// is missing.
				if(key != null)
				{
					// Convert.ToUInt32 throws on a value it can't convert, such as a negative
					// DWORD or a non-numeric string. Because this runs from the constructor inside
					// Current's try block, such a value makes Current return null.
					_refresh = Convert.ToUInt32(key.GetValue("Refresh", 3600));
					// Server group name passed to the native library as is; Current sends its
					// character count alongside it.
					_server = Convert.ToString(key.GetValue("Server", "servers.community.example"));
					// Round-trip timeout in milliseconds used by Classify, Report and Revoke; the
					// default 5*1000 is 5000 ms.
					_timeout = Convert.ToUInt32(key.GetValue("Timeout", 5*1000));
					// The key is closed as soon as the values are read, so the registry handle
					// isn't held for the life of the singleton.
					key.Close();
					key = null;
				}
				else
				{
					// Same values as the field initializers, so a missing key and a fresh object
					// agree.
					_refresh = 3600;
					_server = "servers.community.example";
					_timeout = 5*1000;
				}
			}
		}

		/// <summary>
		/// Gets the current CommunityCore instance if any was initialized.
		/// </summary>
		public static CommunityCore Current
		{
			// The getter both creates and counts: every non-null result adds one reference that
			// the caller must give back with Dispose.
			get
			{
				// Takes the CommunityCore type lock, the same one Dispose and LoadSettings take,
				// so creation, counting and teardown never interleave. Monitor locks are
				// re-entrant, so LoadSettings taking it again from the constructor on this thread
				// doesn't block.
				lock(typeof(CommunityCore))
				{
				// Initialize
				try
				{
					// Check instance
					if(_instance == null)
					{
						// Create instance
						_instance = new CommunityCore();
						// Registers the server group once per instance. It passes the name length
						// without the terminator (a 20-character name passes 20) and the discovery
						// interval in seconds (3600 by default, one hour). Any result other than
						// SFSG_GENERIC_SUCCESS aborts creation.
						if(CoreSetCommunityServerGroup(_instance._server, Convert.ToUInt32(_instance._server.Length), _instance._refresh) != (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS)
						{
							// Thrown only to reach the catch below, which discards the half-built
							// instance so that Current returns null.
							throw new Exception("Could not initialize Community Module");
						}	// if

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
					// Clearing the field means the next Current read retries the whole
					// initialization, including the registry load and server group registration.
					_instance = null;
				}	// catch

				// Return instance
				return _instance;
				}	// lock
			}	// get
		}	// Current

		/// <summary>
		/// Get spam probability for the given communication handle.
		/// </summary>
		/// <param name="handle">Message handle.</param>
		/// <param name="messageID">Message ID.</param>
		/// <param name="score">Resultant spam probability in the interval 0 .. 100.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool Classify(uint handle, string messageID, out uint score)
		{
			// Stays false unless the native call returns SFSG_GENERIC_SUCCESS.
			bool result = false;
			// Starts at 0 so the out value is defined even when the native call throws before
			// writing it.
			score = 0;

			// An exception from the call, such as sfsg.dll failing to load, is swallowed and
			// reported as false.
			try
			{
				// score is passed by reference so the native function writes the 0-100 probability
				// straight into the out parameter; the timeout is the registry-loaded _timeout.
				result = (CoreGetProbability(handle, _timeout, ref score) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
			}
			finally
			{
				// Log last trace
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			// By this point the finally block has logged the trace, whether the call succeeded or
			// not.
			return result;
		}

		/// <summary>
		/// Sets spam community credentials to the given communication handle.
		/// </summary>
		/// <param name="handle">Message handle.</param>
		/// <param name="accountID">Account ID.</param>
		/// <param name="secretPwd">Secret password.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool SetCommunityCredentials(uint handle, uint accountID, string secretPwd)
		{
			// Unlike Classify, Report and Revoke, this method writes no trace to the log.
			bool result = false;

			// Exceptions map to false, including the NullReferenceException raised below when
			// secretPwd is null.
			try
			{
				// SEM_PRODUCT_ID (3) is sent as the product for every account, and the password
				// length is sent as its character count, e.g. 12 for a 12-character secret.
				result = (CoreSetCommunityCredentials(handle, SEM_PRODUCT_ID, accountID, secretPwd, Convert.ToUInt32(secretPwd.Length)) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
			}

			// True only when the native call returned SFSG_GENERIC_SUCCESS.
			return result;
		}

		/// <summary>
		/// Reports SPAM for the given communication handle.
		/// </summary>
		/// <param name="handle">Message handle.</param>
		/// <param name="messageID">Message ID.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool Report(uint handle, string messageID)
		{
			// Stays false unless the report is accepted with SFSG_GENERIC_SUCCESS.
			bool result = false;

			// A failed or throwing call still reaches the finally block, so its trace is logged.
			try
			{
				// Archival is always passed as false, so callers can't request archival through
				// this method.
				result = (CoreReport(handle, _timeout, false) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
			}
			finally
			{
				// Log last trace
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			// False covers both a non-success code and an exception.
			return result;
		}

		/// <summary>
		/// Revokes SPAM report for the given communication handle.
		/// </summary>
		/// <param name="handle">Message handle.</param>
		/// <param name="messageID">Message ID.</param>
		/// <returns>True if succeeded, otherwise false.</returns>
		public bool Revoke(uint handle, string messageID)
		{
			// Stays false unless the revoke returns SFSG_GENERIC_SUCCESS.
			bool result = false;

			// As in Report, the trace is written in the finally block for every outcome.
			try
			{
				// Uses the same timeout as Report and also passes false for archival.
				result = (CoreRevoke(handle, _timeout, false) == (uint) CoreReturnCodesEnum.SFSG_GENERIC_SUCCESS);
			}
			catch (Exception)
			{
			}
			finally
			{
				// Log last trace
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			// False covers both a non-success code and an exception.
			return result;
		}

		/// <summary>Disposes all resources allocated by this component.</summary>
		public void Dispose()
		{
			// Each call gives back one reference from Current; only the call that brings the count
			// to zero tears the instance down.
			Dispose(true);
		}

		/// <summary>Internal method to dispose of component resources.</summary>
		/// <param name="disposing">Specifies whether to also dispose of managed resources.</param>
		private void Dispose(bool disposing)
		{
			// Lock object access
			lock(typeof(CommunityCore))
			{
				// Only perform cleanup if not already disposed and disposing is true.
				// (If disposing is false then it is because the finalizer called this method, we do not manipuilate managed objects from there.)
				if(_disposed == false) 
				{
					// When the count is already zero nothing happens, so extra Dispose calls past
					// the last reference are ignored.
					if(disposing == true) 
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
				}	// if
			}	// lock
		}	// Dispose

		#endregion
	} // CommunityCore
} // PellaLor.Enterprise.Core
