using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Interop.Win32;

namespace PellaLor.Common.Platform.Process.Win32
{
	/// <summary>
	/// Provides methods for locating and killing processes
	/// </summary>
	public static class CFindKillProcess
	{
		private static class EnumProcNative
		{

			/// <summary>
			/// Enumerates all processes in the current system
			/// </summary>
			/// <param name="processIds">Array of identifiers of processing</param>
			/// <param name="arraySizeBytes">Size of the array</param>
			/// <param name="bytesCopied">Bytes copied</param>
			/// <returns>Non-zero if successful -- zero otherwise (Use GetLastError() for extended error information)</returns>
			[DllImport( "Psapi.dll", SetLastError = true )]
			internal static extern Int32 EnumProcesses( [In, Out, MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 0 )] UInt32[] processIds, UInt32 arraySizeBytes, [MarshalAs( UnmanagedType.U4 )] out UInt32 bytesCopied );

			#region OpenProcess and access right enumeration
			/// <summary>
			/// Access rights that can be requested on a call to <see cref="EnumProcNative.OpenProcess"/> Win32 API function
			/// </summary>
			[Flags]
			internal enum ProcessAccessFlags : Int32
			{
				All = 0x001F0FFF,
				Terminate = 0x00000001,
				CreateThread = 0x00000002,
				VMOperation = 0x00000008,
				VMRead = 0x00000010,
				VMWrite = 0x00000020,
				DupHandle = 0x00000040,
				SetInformation = 0x00000200,
				QueryInformation = 0x00000400,
				Synchronize = 0x00100000
			}

			/// <summary>
			/// Opens a process
			/// </summary>
			/// <param name="dwDesiredAccess">Desired access rights to that process. Usually combination of 
			/// <list type="">
			/// <see cref="ProcessAccessFlags.QueryInformation"/>
			/// <see cref="ProcessAccessFlags.VMRead"/>
			/// </list>
			/// </param>
			/// <param name="bInheritHandle"><see langword="True"/> if inheritance from the handle is desired, otherwise <see langword="false"/></param>
			/// <param name="dwProcessId">Identifier of the process</param>
			/// <returns>Returns a handle to the process</returns>
			[DllImport( "kernel32.dll" )]
			internal static extern IntPtr OpenProcess( ProcessAccessFlags dwDesiredAccess, [MarshalAs( UnmanagedType.Bool )] Boolean bInheritHandle, [MarshalAs( UnmanagedType.U4 )] UInt32 dwProcessId );

			#endregion

			/// <summary>
			/// Enumerates all modules in given process
			/// </summary>
			/// <param name="hProcess">Handle to process</param>
			[DllImport( "Psapi.dll", SetLastError = true )]
			internal static extern Int32 EnumProcessModules(
				IntPtr hProcess, [In, Out, MarshalAs( UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 0 )] IntPtr[] lphModule, UInt32 cb, [MarshalAs( UnmanagedType.U4 )] out UInt32 lpcbNeeded );

			#region EnumWindows family functions

			/// <summary>
			/// Delegated type for "EnumWindowsProc"
			/// </summary>
			/// <param name="hwnd">Handle to enumerated window</param>
			/// <param name="lParam">Caller defined value</param>
			/// <returns>>To continue enumeration, the callback function must return <see langword="true"/>; to stop enumeration, it must return <see langword="false"/>.</returns>
			internal delegate Boolean EnumWindowsProc( IntPtr hwnd, Int32 lParam );

			/// <summary>
			/// Enumerates every window
			/// </summary>
			/// <param name="lpEnumFunc">Callback function invoked for every window</param>
			/// <param name="lParam">Caller defined value passed to callback function</param>
			/// <returns>If the function succeeds, the return value is <see langword="true"/>.</returns>
			[DllImport( "user32.dll" )]
			internal static extern Int32 EnumWindows( EnumWindowsProc lpEnumFunc, Int32 lParam );

			#endregion

			#region Process/Executable/Window properties

			/// <summary>
			/// Gets a windows long value
			/// </summary>
			/// <param name="hWnd">Handle to window</param>
			/// <param name="nIndex">Offset in a window long.</param>
			/// <returns>If the function succeeds, the return value is the requested 32-bit value.</returns>
			[DllImport( "user32.dll", EntryPoint = "GetWindowLongW", CharSet = CharSet.Unicode, SetLastError = true )]
			internal static extern Int32 GetWindowLong( IntPtr hWnd, Int32 nIndex );

			/// <summary>
			/// Gets thread's and process' identifier for requested window
			/// </summary>
			/// <param name="hWnd">Handle to window</param>
			/// <param name="lpdwProcessId">Receives the identifier of the process that created the window</param>
			/// <returns>The return value is the identifier of the thread that created the window.</returns>
			[DllImport( "user32.dll", SetLastError = true )]
			internal static extern UInt32 GetWindowThreadProcessId( IntPtr hWnd, out UInt32 lpdwProcessId );

			/// <summary>
			/// Gets process' base name
			/// </summary>
			/// <param name="hProcess">Process handle of a <see cref="ProcessAccessFlags.QueryInformation"/> and <see cref="ProcessAccessFlags.VMRead"/>.</param>
			/// <param name="hModule">Handle to the module entry. If this parameter is <see langword="null"/>, then this function uses the executable file associated with the process.</param>
			/// <param name="lpBaseName">Receives the module base name</param>
			/// <param name="nSize">Maximum size, in TCHARs, of the lpBaseName buffer</param>
			/// <returns>If the function succeeds, the return value specifies the length of the string copied to the buffer.</returns>
			[DllImport( "Psapi.dll", EntryPoint = "GetModuleBaseNameW", CharSet = CharSet.Unicode )]
			internal static extern Int32 GetModuleBaseName( IntPtr hProcess, IntPtr hModule, [MarshalAs( UnmanagedType.LPWStr )] StringBuilder lpBaseName, Int32 nSize );

			#endregion

			/// <summary>
			/// Flags to be used with <see cref="EnumProcNative.SendMessageTimeout"/> method.
			/// </summary>
			[Flags]
			internal enum SendMessageTimeoutFlags : UInt32
			{
				/// <summary>
				/// The calling thread is not prevented from processing other requests while waiting for the function to return.
				/// </summary>
				SMTO_NORMAL = 0x0,
				/// <summary>
				/// Prevents the calling thread from processing any other requests until the function returns.
				/// </summary>
				SMTO_BLOCK = 0x1,
				/// <summary>
				/// The function returns without waiting for the time-out period to elapse if the receiving thread appears to not respond or "hangs".
				/// </summary>
				SMTO_ABORTIFHUNG = 0x2,
				/// <summary>
				/// While the calling thread is waiting, it should not be terminated because of a server ANR (Application not Responding)
				/// </summary>
				SMTO_NOTIMEOUTIFNOTHUNG = 0x8
			}

			/// <summary>
			/// Sends a message to a window. 
			/// </summary>
			/// <param name="hWnd">A handle to the window whose window procedure will receive the message.</param>
			/// <param name="Msg">The message to be sent.</param>
			/// <param name="wParam">Additional message-specific information.</param>
			/// <param name="lParam">Additional message-specific information.</param>
			/// <param name="fuFlags">Flag, see <see cref="SendMessageTimeoutFlags"/></param>
			/// <param name="uTimeout">The duration, in milliseconds.</param>
			/// <param name="lpdwResult">Receives the result of the message processing. The value of this parameter depends on the message sent.</param>
			[DllImport( "user32.dll", EntryPoint = "SendMessageTimeoutW", CharSet = CharSet.Unicode, SetLastError = true )]
			internal static extern Int32 SendMessageTimeout( IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam, SendMessageTimeoutFlags fuFlags, Int32 uTimeout, out UIntPtr lpdwResult );

			/// <param name="hWnd">A handle to the window whose window procedure is to receive the message.</param>
			/// <param name="Msg">The message to be posted.</param>
			/// <param name="wParam">Additional message-specific information.</param>
			/// <param name="lParam">Additional message-specific information.</param>
			[DllImport( "user32.dll", EntryPoint = "PostMessageW", CharSet = CharSet.Unicode, SetLastError = true )]
			internal static extern Int32 PostMessage( IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam );

			/// <param name="hHandle">Handle</param>
			/// <param name="dwMilliseconds">Time-out interval, in milliseconds</param>
			[DllImport( "kernel32.dll", SetLastError = true )]
			internal static extern Int32 WaitForSingleObject( IntPtr hHandle, UInt32 dwMilliseconds );

			/// <param name="hProcess">A handle to the process to be terminated.</param>
			/// <param name="uExitCode">The exit code to be used by the process and threads terminated as a result of this call.</param>
			[DllImport( "kernel32.dll", SetLastError = true )]
			internal static extern Int32 TerminateProcess( IntPtr hProcess, Int32 uExitCode );
		}

		public static UInt32 FindProcess( String modname )
		{
			return FindProcess( modname, 1 );
		}

		/// <summary>
		/// Matches the first module's base name case-insensitively; with nonzero bAddExe "name"
		/// also matches "name.exe". Returns 0 when nothing matches.
		/// </summary>
		public static UInt32 FindProcess( String modname, Int32 bAddExe )
		{
			CProcessIterator processIterator = new CProcessIterator();

			for( UInt32 pid = processIterator.First(); 0 != pid; pid = processIterator.Next() )
			{
				// 260 is MAX_PATH; one extra slot leaves room for the terminator.
				StringBuilder sb = new StringBuilder( 260 + 1 );
				CProcessModuleIterator moduleIterator = new CProcessModuleIterator( pid );
				IntPtr hModule = moduleIterator.First();
				try
				{
					if( IntPtr.Zero != hModule )
					{
						// Processes that cannot be opened with query and read rights give no module
						// and are skipped.
						EnumProcNative.GetModuleBaseName( moduleIterator.GetProcessHandle(), hModule, sb, 260 );
						if( Functions.StringCompareIgnoreCase( modname, sb.ToString() ) )
						{
							return pid;
						}
						else if( ( 0 != bAddExe ) && Functions.StringCompareIgnoreCase( modname + ".exe", sb.ToString() ) )
						{
							return pid;
						}
					}
				}
				finally
				{
					if( IntPtr.Zero != moduleIterator.GetProcessHandle() )
					{
						Win32Kernel.CloseHandle( moduleIterator.GetProcessHandle() );
					}
				}
			}
			return 0;

		}

		#region CWindowIterator class

		/// <summary>
		/// Wraps around <see cref="EnumProcNative.EnumWindows"/> methods
		/// </summary>
		internal class CWindowIterator
		{
			protected IntPtr[] m_hwnds;
			protected UInt32 m_nAlloc;
			protected UInt32 m_count;
			protected UInt32 m_current;

			public CWindowIterator( UInt32 nAlloc )
			{
				m_current = 0;
				m_count = 0;
				m_hwnds = new IntPtr[nAlloc];
				m_nAlloc = nAlloc;
			}

			protected Boolean EnumProc( IntPtr hwnd, Int32 lp )
			{
				return OnEnumProc( hwnd );
			}

			protected virtual Boolean OnEnumProc( IntPtr hwnd )
			{
				// Windows beyond the allocated capacity are silently dropped, but enumeration
				// always continues.
				if( OnWindow( hwnd ) && ( m_count < m_nAlloc ) )
				{
					m_hwnds[m_count++] = hwnd;
				}

				return true;
			}

			protected virtual Boolean OnWindow( IntPtr hwnd )
			{
				return true;
			}

			/// <summary>
			/// Gets the next window handle of subset of windows
			/// </summary>
			public IntPtr Next()
			{
				if( ( null == m_hwnds ) || ( m_current >= m_count ) )
				{
					return IntPtr.Zero;
				}
				return m_hwnds[m_current++];
			}

			/// <summary>
			/// Gets the first window handle of subset of windows
			/// </summary>
			public IntPtr First()
			{
				// First re-runs the enumeration, so handles accumulate in m_hwnds if First is
				// called twice on one iterator.
				EnumProcNative.EnumWindows( new EnumProcNative.EnumWindowsProc( EnumProc ), 0 );
				m_current = 0;
				return Next();
			}
		}

		#endregion

		#region CMainWindowIterator class

		/// <summary>
		/// An iterator for all main windows of a specific process
		/// </summary>
		internal sealed class CMainWindowIterator : CWindowIterator
		{
			private readonly UInt32 m_pid;
			private readonly UInt32 m_bVisible;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="pid">Process identifer</param>
			public CMainWindowIterator( UInt32 pid )
				: this( pid, 1, 1024 )
			{
			}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="pid">Process identifier</param>
			/// <param name="bVis">Non-zero if process window is visible</param>
			/// <param name="nAlloc">Bytes allocated</param>
			public CMainWindowIterator( UInt32 pid, UInt32 bVis, UInt32 nAlloc )
				: base( nAlloc )
			{
				m_pid = pid;
				m_bVisible = bVis;
			}

			/// <summary>
			/// With visibility requested, only windows having WS_VISIBLE in their style and owned
			/// by m_pid are collected.
			/// </summary>
			protected override Boolean OnWindow( IntPtr hwnd )
			{
				// -16: GWL_STYLE, 0x10000000: WS_VISIBLE
				if( ( 0 == m_bVisible ) || ( 0 != ( EnumProcNative.GetWindowLong( hwnd, -16 ) & 0x10000000 ) ) )
				{
					UInt32 pid;
					EnumProcNative.GetWindowThreadProcessId( hwnd, out pid );
					if( pid == m_pid )
					{
						return true;
					}
				}
				return false;
			}
		}

		#endregion

		#region CProcessIterator class

		/// <summary>
		/// Wraps around <see cref="EnumProcNative.EnumProcesses"/> methods
		/// </summary>
		private sealed class CProcessIterator
		{
			public CProcessIterator()
			{
				m_pids = null;
			}

			/// <summary>
			/// Gets the first process identifier
			/// </summary>
			public UInt32 First()
			{
				m_current = uint.MaxValue;
				m_count = 0;

				UInt32 nAlloc = 0;
				do
				{
					nAlloc += 1024;
					m_pids = null;
					m_pids = new UInt32[nAlloc];
					UInt32 cb_needed;
					// The buffer grows by 1024 ids on each pass; a full buffer repeats the call
					// because more processes may exist.
					if( 1 == EnumProcNative.EnumProcesses( m_pids, nAlloc * sizeof( UInt32 ), out cb_needed ) )
					{
						m_count = cb_needed / sizeof( UInt32 );
						// Index 0 is skipped, so the first reported id is never returned.
						m_current = 1;
					}
				}
				while( nAlloc <= m_count );

				return Next();
			}

			/// <summary>
			/// Gets the next process identifier
			/// </summary>
			public UInt32 Next()
			{
				if( ( null == m_pids ) || ( m_current >= m_count ) )
				{
					return 0;
				}
				return m_pids[m_current++];
			}

			private UInt32[] m_pids;
			private UInt32 m_count;
			private UInt32 m_current;
		}

		#endregion

		#region CProcessModuleIterator class

		private sealed class CProcessModuleIterator
		{
			private readonly IntPtr m_hProcess;
			private IntPtr[] m_hModules;
			private UInt32 m_count;
			private UInt32 m_current;

			public CProcessModuleIterator( UInt32 pid )
			{
				m_hProcess = EnumProcNative.OpenProcess( EnumProcNative.ProcessAccessFlags.QueryInformation | EnumProcNative.ProcessAccessFlags.VMRead, false, pid );
			}

			public IntPtr First()
			{
				m_count = 0;
				m_current = uint.MaxValue;
				m_hModules = null;
				if( IntPtr.Zero != m_hProcess )
				{
					do
					{
						m_hModules = null;
						m_hModules = new IntPtr[1024];
						UInt32 cb_needed;
						if( 1 == EnumProcNative.EnumProcessModules( m_hProcess, m_hModules, 4096, out cb_needed ) )
						{
							// Module count is bytes needed divided by pointer size, so 8 bytes per
							// handle in 64-bit mode.
							m_count = (UInt32)( cb_needed / IntPtr.Size );
							m_current = 0;
						}
					}
					while( 1024 <= m_count );
				}
				return Next();
			}

			public IntPtr Next()
			{
				// Returns zero for an unopened process or when all modules are consumed.
				if( ( IntPtr.Zero == m_hProcess ) || ( m_current >= m_count ) )
				{
					return IntPtr.Zero;
				}
				return m_hModules[m_current++];
			}

			public IntPtr GetProcessHandle()
			{
				return m_hProcess;
			}
		}

		#endregion

		/// <summary>
		/// Kills a process specified by process identifier
		/// </summary>
		/// <param name="pid">Process identifier</param>
		/// <param name="bZap">Whether it is to be killed by all means</param>
		/// <returns>Non-zero if process killed otherwise zero</returns>
		public static Boolean KillProcess( UInt32 pid, Boolean bZap )
		{
			CMainWindowIterator windowIt = new CMainWindowIterator( pid );

			for( IntPtr hWnd = windowIt.First(); hWnd != IntPtr.Zero; hWnd = windowIt.Next() )
			{
				UIntPtr lres = new UIntPtr( 0 );

				EnumProcNative.SendMessageTimeout( hWnd, 0x0011, 0, 0, EnumProcNative.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG | EnumProcNative.SendMessageTimeoutFlags.SMTO_NOTIMEOUTIFNOTHUNG, 100, out lres );

				if( 0 == lres.ToUInt32() )
				{
					return false;
				}

				// 0x0112 is WM_SYSCOMMAND with 0xF060 (SC_CLOSE), posted without waiting so the window can close itself.
				EnumProcNative.PostMessage( hWnd, 0x0112, 0xF060, 0 );
			}

			// A process that cannot be opened, for example already gone, counts as killed.
			IntPtr hProcess = EnumProcNative.OpenProcess( EnumProcNative.ProcessAccessFlags.Terminate | EnumProcNative.ProcessAccessFlags.Synchronize, true, pid );
			if( IntPtr.Zero != hProcess )
			{
				try
				{
					// Waits up to 5 seconds; any result other than WAIT_OBJECT_0 (0) means the
					// process is still running.
					if( 0 != EnumProcNative.WaitForSingleObject( hProcess, 5000 ) )
					{
						if( bZap )
						{
							EnumProcNative.TerminateProcess( hProcess, 0 );
						}
						else
						{
							return false;
						}
					}
				}
				finally
				{
					// The handle is always closed, including when returning false.
					Win32Kernel.CloseHandle( hProcess );
				}
			}
			return true;
		}
	}
}
