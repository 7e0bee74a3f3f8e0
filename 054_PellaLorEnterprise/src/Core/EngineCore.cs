using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PellaLor.Enterprise.Core
{
	/// <summary>E the engine
	/// This class is responsible for holding the core engine. The core engine is a 
	/// singleton object. This class takes care of closing the engine down when no 
	/// users are using it anymore.
	/// </summary>
	public class EngineCore : IDisposable
	{
		#region Fields

		/// <summary>Hold the singleton instance of this class.</summary>
		private static EngineCore _instance = null;

		/// <summary>Standard tricks in programming to make sure that a method or a 
        /// property is realy the only one that uses the internal _instance instance.
		/// </summary>
		private static readonly Object StaticSyncObject = new Object();

		/// <summary>Serializes engine updates.</summary>
		private readonly Object SyncObject = new Object();

		/// <summary>When true the pattern engine is initialized.</summary>
		private bool _initialized = false;

		/// <summary>When true all resources in the class is diposed.</summary>
		private bool _disposed = false;

		/// <summary>
		/// Keeps track of how many instances exists of this class in the system.
		/// When all instances are removed from the system the pattern engine is
		/// closed down to save resources.
		/// </summary>
		private long _referenceCounter = 0;

		#endregion Fields

		#region Engine Land

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_Initialize", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineInitialize(string inFileNamePtr, uint inFileNameSize);

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_Shutdown", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineShutdown();

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_GetVersion", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineGetVersion(StringBuilder outVersionPtr, ref uint inOutVersionSizeRef, StringBuilder outBuildPtr, ref uint inOutBuildSizeRef);

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_Update", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineUpdate(string inFileNamePtr, uint inFileNameSize);

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_GetSessionInformation", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineGetSessionInformation(ref uint outCurrentSessionCountRef, ref uint outTotalSessionCountRef);

		[DllImport("sfsg.dll", EntryPoint="SFSG_Engine_GetHeapInformation", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Unicode)]
		private static extern uint CoreEngineGetHeapInformation(ref uint outEntriesUsedRef, ref uint outBytesUsedRef, ref uint outEntriesFreeRef, ref uint outBytesFreeRef);

		#endregion Engine Land

		#region Properties

		/// <summary>Gets an instance of the core engine.</summary>
		public static EngineCore Current
		{
			get
			{
				// Use the shared secret object so that a thread doesnt enter this 
				// code block before another thread has fully completed all operations
				// in the code block.
				//
				lock (StaticSyncObject)
				{
					// The instance is created and initialized under StaticSyncObject, so only one
					// thread starts the native engine. Each successful call adds one reference,
					// and each caller must call Dispose once to release it.
					if (_instance == null)
						_instance = new EngineCore();

					// ... did no initialization exist already?
					//
					if ((_instance != null) && (!_instance._initialized) && (!_instance.Initialize()))
						_instance = null;

					if (_instance != null)
						System.Threading.Interlocked.Increment(ref _instance._referenceCounter);

					return _instance;
				}
			}
		}

		#endregion Properties

		#region Constructor / Destructor

		/// <summary>Cntr</summary>
		private EngineCore()
		{
		}
	
		/// <summary>Destructor</summary>
		~EngineCore()
		{
			// Clean up resources
			//
			this.Dispose();
		}

		#endregion Constructor / Destructor

		#region Private Methods

		/// <summary>Initializes the core engine.</summary>
		private bool Initialize()
		{
			// The size passed is a character count, not bytes: "SFSE.dll" gives 8.
			const string filename = "SFSE.dll";

			var ok = false;

			try
			{
				uint filenameSize = Convert.ToUInt32(filename.Length);
				// Zero means success. Exceptions, such as a DllNotFoundException when sfsg.dll
				// cannot load, are swallowed and reported as false.
				_initialized = ok = (EngineCore.CoreEngineInitialize(filename, filenameSize) == 0);
			}
			catch (Exception)
			{
				// ... error trapped
				//
			}

			return ok;
		}

		/// <summary>Shuts down the core engine.</summary>
		private bool Shutdown()
		{
			var ok = false;

			try
			{
				if (_initialized)
				{
					// ... shutdown the engine
					//
					if ((ok = (EngineCore.CoreEngineShutdown() == 0)))
						_initialized = false;
				}
			}
			catch (Exception)
			{
				// ... error trapped
				//
			}
			
			return ok;
		}

		#endregion Privates Methods

		#region Public Methods
		
		/// <summary>Get status information about the heap used by the engine.</summary>
		public bool GetHeapInformation(ref uint outEntriesUsedRef, ref uint outBytesUsedRef, ref uint outEntriesFreeRef, ref uint outBytesFreeRef)
		{
			// Outputs are zeroed first, so a caller sees zeros on failure. An exception is mapped
			// to result 1, giving false.
			var result = outEntriesUsedRef = outBytesUsedRef = outEntriesFreeRef = outBytesFreeRef = 0;

			try
			{
				result = EngineCore.CoreEngineGetHeapInformation(ref outEntriesUsedRef, ref outBytesUsedRef, ref outEntriesFreeRef, ref outBytesFreeRef);
			}
			catch (Exception)
			{
				result = 1;
			}

			return (result == 0);
		}
		
		/// <summary>Get status information about the sessions used by the engine.</summary>
		public bool GetSessionInformation(ref uint outCurrentSessionCountRef, ref uint outTotalSessionCountRef)
		{
			var result = outCurrentSessionCountRef = outTotalSessionCountRef = 0;

			try
			{
				result = EngineCore.CoreEngineGetSessionInformation(ref outCurrentSessionCountRef, ref outTotalSessionCountRef);
			}
			catch (Exception)
			{
				result = 1;
			}

			return (result == 0);
		}

		/// <summary>Gets the versione informations.</summary>
		public bool GetVersion(out string version, out string build)
		{
			const int defaultLength = 32;
			var ok = false;
			version = build = null;

			try
			{
				// ... make default length of 32 used
				//
				var versionSb = new StringBuilder(defaultLength);
				var buildSb = new StringBuilder(defaultLength);
				uint versionSize = defaultLength;
				uint buildSize = defaultLength;

				var result = EngineCore.CoreEngineGetVersion(versionSb, ref versionSize, buildSb, ref buildSize);

				// Result 3 means the buffers were too small. The engine has written the needed
				// lengths into versionSize and buildSize, so capacity is grown and the call is
				// repeated once.
				if (result == 3)	// SFSG_RESULT_MORE_DATA
				{
					// ... make reserved the needed space in the stringbuilder
					//
					versionSb.Length = 0;
					versionSb.EnsureCapacity(Convert.ToInt32(versionSize));
					buildSb.Length = 0;
					buildSb.EnsureCapacity(Convert.ToInt32(buildSize));
					
					result = EngineCore.CoreEngineGetVersion(versionSb, ref versionSize, buildSb, ref buildSize);
				}

				if ((ok = (result == 0)))
				{
					// ... make the building
					//
					versionSb.Length = Convert.ToInt32(versionSize);
					buildSb.Length = Convert.ToInt32(buildSize);
					version = versionSb.ToString().TrimEnd('\0');
					build = buildSb.ToString().TrimEnd('\0');
				}
			}
			catch (Exception)
			{
				// ... error trapped
				//
				ok = false;
			}

			return ok;
		}

		/// <summary>Updates the pattern engine.</summary>
		public bool Update(string filename)
		{
			var ok = false;

			try
			{
				// Like Initialize, this passes the length in characters. A null filename throws
				// here, and the method returns false.
				uint filenameSize = Convert.ToUInt32(filename.Length);
				// SyncObject serializes updates on this instance, so two updates never reach the
				// engine at once.
				lock (SyncObject)
				{
					ok = (EngineCore.CoreEngineUpdate(filename, filenameSize) == 0);
				}
			}
			catch (Exception)
			{
				// ... error trapped
				//
			}
			
			return ok;
		}		

		#endregion Public Methods

		#region IDisposable Members

		/// <summary>IDisposable implementation.</summary>
		public void Dispose()
		{
			if (!this._disposed)
      		{
				Dispose(true);
			}
		}

		/// <summary>IDisposable implementation that performs the I/O only once.</summary>
		private void Dispose(bool disposing)
		{
			lock (StaticSyncObject)
			{
				// Only the release that takes the counter to zero shuts the engine down and clears
				// _instance, so the next Current builds a fresh engine. A counter already at zero
				// skips the decrement entirely.
				if (disposing && (!_disposed) && (_referenceCounter != 0) &&
					(System.Threading.Interlocked.Decrement(ref _referenceCounter) == 0))
				{
					if (_initialized)
						Shutdown();

					// Set global object instance to null. Since this class is only created
					// from instance property noone but this class can set this instance.
					//
					_instance = null;

					GC.SuppressFinalize(this);

					this._disposed = true;
				}
			}
		}

		#endregion IDisposable Members
	}
}
