/*
 * Hands out one shared, reference-counted antivirus engine object to callers on any thread.
 * Current asks GetAntivirusCoreInstance, which holds a static writer lock while it does one of two
 * things. It builds a fresh instance through a factory when none exists or the last one's count
 * has dropped to zero; otherwise it adds a reference to the existing one. Each caller must dispose
 * what it receives, which gives its reference back. GlobalGetAntivirusEngineInformation takes a
 * reference, reads version data and disposes it again, and the nested enums hold the integer codes
 * used by the interop layer.
 */
using System;
using System.Runtime.InteropServices;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Threading;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Platform;
using PellaLor.Common.Core.Antivirus.COM;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Singleton that provides access to the antivirus engine
	/// </summary>
	[ComVisible(false)]
	public class AntivirusCore : ReferenceCounter
	{
		/// <summary>
		/// The shared engine object; replaced when it is null or its count has dropped to zero, and
		/// set to null when creation fails or this class is disposed.
		/// </summary>
		private static IAntivirusRefCounted _instance = null;
		/// <summary>
		/// Serialises creation, reference adding and disposal of _instance; every access in this
		/// class takes the writer side.
		/// </summary>
		private static readonly IReaderWriterLock SyncObject = new MonitorReaderWriterLock();

		public const string COM_CLASS_ID     =  "12E27B42-17C9-43B9-B143-1AD721DE8CC7";
		public const string COM_INTERFACE_ID =  "34ECA3E7-D116-4F25-B67D-03AC27DA3FC6";
		public const string COM_EVENTS_ID    =  "899F0E3E-8ED7-48AC-9495-D5EB1840C5FC";
		public const string COM_SERVER_EXE   =  "SFAntivirusSrv.exe";
		public const bool   IsUsingProxy     = false;

		private bool _disposed = false;

		/// <summary>
		/// Read by AntivirusCoreFactory: when true, the engine is always reached through the COM
		/// client, whatever the out-of-process setting says.
		/// </summary>
		public static bool IsUsingCOMServer
		{
			get
			{
				// When accessed by a 64 bit process the antivirus will be a COM server
				// because the antivirus engine is only a 32 bit .dll
				// This server provides COM access to the 32 bit engine.
				// Elsewhere than on Windows there is no COM, and the engine library is loaded in
				// process.
				return EnvironmentEx.Is64BitMode && Environment.OSVersion.Platform == PlatformID.Win32NT;
			}
		}

		/// <summary>
		/// Error codes returned by the antivirus engine.
		/// </summary>
		[ComVisible(false)]
		public enum AVE_Engine_error_t : int
		{
			/// <summary>
			/// These integer values come back from the native calls and are compared directly, so
			/// they must keep the engine's numbering.
			/// </summary>
			AVE_success			=   0,
			AVE_bad_param		=   1,
			AVE_not_connected	=   2,
			AVE_failed			=   3,
			AVE_bad_defs		=   4
		}

		/// <summary>
		/// Scan types supported by the antivirus engine.
		/// </summary>
		[ComVisible(false)]
		public enum AVE_Scan_type_t : int
		{
			/// <summary>
			/// Sent to the engine as an int field of the scanner settings structure, so the values
			/// must match its numbering.
			/// </summary>
			AVE_Scan_type_normal	    =   0,
			AVE_Scan_type_quick			=   1,
			AVE_Scan_type_full			=   2
		}

		/// <summary>
		/// Heuristic levels supported by the antivirus engine.
		/// </summary>
		[ComVisible(false)]
		public enum AVE_Heu_level_t : int
		{
			AVE_Heu_normal		= 0,
			AVE_Heu_off			= 1,
			AVE_Heu_high		= 2
		}

		/// <summary>
		/// Convenience method for accessing antivirus engine version information
		/// </summary>
		/// <param name="virusEngineVersion">The version of the antivirus engine</param>
		/// <param name="virusDefinitionVersion">The version of the antivirus definitions (promotion number)</param>
		/// <param name="virusDefinitionDate">The date of the antivirus definitions (promotions)</param>
		/// <remarks>
		/// Will set <paramref>virusEngineVersion</paramref>, <paramref>virusDefinitionVersion</paramref> 
		/// and <paramref>virusDefinitionDate</paramref> to empty strings and <see cref="DateTime">.MinValue</see>
		/// if antivirus could not be accessed or version information could not be retrieved
		/// </remarks>
		public static void GlobalGetAntivirusEngineInformation(out string virusEngineVersion, out string virusDefinitionVersion, out DateTime virusDefinitionDate)
		{
			// These defaults are what callers get when Current returns null, which happens
			// whenever creating the shared instance failed.
			virusEngineVersion    = String.Empty;
			virusDefinitionVersion= String.Empty;
			virusDefinitionDate   = DateTime.MinValue;

			IAntivirus antivirus = null;
			try
			{
				// Current adds a reference or creates the instance, so the finally block must
				// dispose it to give that reference back.
				antivirus = Current;
				if(  (antivirus != null) 
                  && (!antivirus.GetEngineInformation(out virusEngineVersion, out virusDefinitionVersion, out virusDefinitionDate)) )
				{
                    // Engine version information could not be retrieved
                    virusEngineVersion          = String.Empty;
                    virusDefinitionVersion      = String.Empty;
                    virusDefinitionDate         = DateTime.MinValue;
                }
			}
			finally
			{
				if(antivirus != null)
				{
					antivirus.Dispose();
					antivirus = null;
				}
			}
		}

		/// <summary>
		/// Gets the singletons <see cref="IAntivirus"/> interface (for thread-access). 
		/// The caller needs to dispose this interface when finished with it
		/// </summary>
		public static IAntivirus Current
		{
			get
			{
				// The default factory needs no context, so object and null serve as the context
				// type and value.
				return AntivirusCore.GetAntivirusCoreInstance<AntivirusCoreFactory<object>, object>(null);
			}
		}

		/// <summary>
		/// This method is for testing purpose only. This is why it's declared 'internal'
		/// and accessed by the Core.Antivirus.Test subsystem
		/// </summary>
		internal static IAntivirus GetAntivirusCoreInstance<TANTIVIRUSFACTORY, TCONTEXT> (TCONTEXT context)
			where TANTIVIRUSFACTORY: IAntivirusCoreFactory<TCONTEXT>, new()
		{
            SyncObject.AcquireWriterLock();
			try
			{
                // An instance whose last reference was released has shut its engine down, so a
                // new one is created in its place.
                if(_instance == null || _instance.ReferenceCount == 0)
                {
                    // A new instance gets no AddReference call here; whatever count the created
                    // object starts with stands for this caller.
                    TANTIVIRUSFACTORY factory = new TANTIVIRUSFACTORY();
                    _instance = factory.Create(context);
				}
				else
				{
					_instance.AddReference();
				}
			}
			catch(Exception ex)
			{
				// Any failure, including an engine that could not be created or an AddReference
				// that throws, is logged and leaves _instance null, so callers receive null
				// instead of an exception.
				if(ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Friendly);
				}
				if(_instance != null)
				{
					_instance.Dispose();
					_instance = null;
				}
			}
			finally
			{
				SyncObject.ReleaseWriterLock();
			}
			return _instance;
		}

		/// <summary>
		/// Disposing any AntivirusCore disposes the shared static _instance under the same lock, so
		/// the next Current call builds a new one.
		/// </summary>
		protected override void DisposeReference(bool disposing)
		{
			using(ReaderWriterLockManager manager = new ReaderWriterLockManager(SyncObject, ReaderWriterLockTypeEnum.WriterLock))
			{
				if(! _disposed)
				{
					_disposed = true;
					if (_instance != null)
					{
						_instance.Dispose();
						_instance = null;
					}
				}
			}
		}
	}
}
