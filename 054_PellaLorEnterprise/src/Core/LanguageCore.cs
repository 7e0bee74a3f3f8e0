/*
 * Gives the process one reference-counted object that asks a native library for the language
 * identifier and relevance of a record under a handle. Current creates the instance with the
 * current SessionHandler on first use and counts a reference per call. Dispose releases one, and
 * the last release disposes the session handler and clears the instance, so the next Current
 * starts over. Every lookup, successful or not, ends with a trace logged through the session
 * handler.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using PellaLor.Enterprise;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Core.Data;
using PellaLor.Enterprise.ResourceStrings;

namespace PellaLor.Enterprise.Core
{
	/// <summary>
	/// Summary description for LanguageCore.
	/// </summary>
	public class LanguageCore : IDisposable
	{
		#region Constants
		private const string TRACE_HEADER = "Language";
		#endregion Constants

		#region Member variables

		static LanguageCore _instance;
		SessionHandler _sessionHandler;
		/// <summary>
		/// Current calls not yet matched by a Dispose call.
		/// </summary>
		long _referenceCounter;
		bool _disposed = false;

		private readonly Object	SyncObject  = new Object();
		#endregion Member variables

		#region Constructors & Destructors
		
		private LanguageCore()
		{
			LoadSettings();
		}

		~LanguageCore()
		{
			Dispose();
		}

		#endregion Constructors & Destructors
		
		#region External method imports

		[DllImport("sfsg.dll",EntryPoint="SFSG_Language_GetLanguageRelevance",CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern UInt32 CoreGetLanguageRelevance(UInt32 inHandle, UInt32 inRecord, ref UInt32 outLCIDRef, ref UInt32 outRelevanceRef);
		
		#endregion External method imports

		#region Properties
	
		public static LanguageCore Current
		{
			get
			{
				// Creation and release both lock on typeof(AntivirusCore), so they cannot
				// interleave with each other.
				lock (typeof(AntivirusCore))
				{
				try
				{
					if (_instance == null)
					{
						_instance = new LanguageCore();
						_instance._sessionHandler = SessionHandler.Current;
					}

					Interlocked.Increment(ref _instance._referenceCounter);
				}
				catch (Exception )
				{
					// On any error, the instance is disposed and cleared, and null is returned.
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
		#endregion Properties

		#region Helper functions

		private void LoadSettings()
		{
		}

		/// <summary>
		/// Returns true for native result 0, and for result 4, where lcid is forced to 0. Any other
		/// result or an exception gives false. messageID is used only for the trace entry.
		/// </summary>
		public bool GetLanguageRelevance(uint handle, string messageID, uint record, out uint lcid, out uint relevance)
		{
			bool retVal = false;
			relevance = lcid = 0;
			try
			{
				UInt32 error = CoreGetLanguageRelevance(handle, record, ref lcid, ref relevance);
				if (error == 0)
				{
					retVal = true;
				}
				else if (error == 4)
				{
					// no mention of language found - return english as default
					lcid = 0;	// 0 == english
					retVal = true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs even when the native call throws, so each lookup leaves a trace.
				_sessionHandler.LogLastTrace(handle, messageID, TRACE_HEADER);
			}

			return retVal;
		}
		#endregion Helper functions

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		void Dispose (bool disposing)
		{
			lock (typeof(AntivirusCore))
			{
				if (disposing && _disposed == false && _referenceCounter != 0)
				{
					if (Interlocked.Decrement(ref _referenceCounter) == 0)
					{
						// After this, the next Current call creates a new instance with a fresh
						// SessionHandler.
						_sessionHandler.Dispose();
						_instance = null;

						GC.SuppressFinalize (this);
						_disposed = true;
					}
				}
			}
		}

		#endregion
	}
}
