/*
 * Stateless wrapper that forwards finding, killing and self-deleting of processes to
 * CFindKillProcess and SelfDelete.Perform; Dispose only suppresses finalization.
 */
using System;
using PellaLor.Common.Platform.Process.Win32;

namespace PellaLor.Common.Platform.Process
{
	public sealed class ProcessHelperNative : IDisposable
	{
		#region Constructors/Destructors

		public ProcessHelperNative()
		{
		}

		#endregion

		#region Public methods

		public bool ProcessExist( String processName )
		{
			UInt32 procId = CFindKillProcess.FindProcess( processName );
			return ( 0 != procId );
		}

		public bool KillProcess( String processName )
		{
			UInt32 procId = CFindKillProcess.FindProcess( processName );
			// Only the first process whose module name matches is killed; a zero id means no match
			// and skips the kill.
			return ( ( 0 != procId ) && CFindKillProcess.KillProcess( procId, true ) );
		}

		public bool KillProcess( Int32 processID )
		{
			// Convert.ToUInt32 throws OverflowException for a negative id.
			return KillProcess( Convert.ToUInt32( processID ) );
		}

		public bool KillProcess( UInt32 processID )
		{
			return CFindKillProcess.KillProcess( processID, true );
		}

		public Boolean SelfDelete( String filename )
		{
			return Win32.SelfDelete.Perform( filename );
		}

		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
			GC.SuppressFinalize( this );
		}

		#endregion
	}
}
