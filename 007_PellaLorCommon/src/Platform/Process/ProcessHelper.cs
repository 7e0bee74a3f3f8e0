using System;
using System.Diagnostics;
using PellaLor.Common.Platform.Process.Win32;

namespace PellaLor.Common.Platform.Process
{
	public static class ProcessHelper
	{
		/// <summary>
		/// Waits the for process exit.
		/// </summary>
		/// <param name="process">The process.</param>
		public static void WaitForProcessExit( System.Diagnostics.Process process )
		{
			WaitForProcessExit( process, null );
		}

		/// <summary>
		/// Polls every 100 ms; a non-null delegate returning true ends waiting while the process
		/// still runs.
		/// </summary>
		public static void WaitForProcessExit( System.Diagnostics.Process process, Func<Boolean> shouldStopMonitoringDelegate )
		{
			Boolean keepMonitoring = true;
			while( keepMonitoring )
			{
				keepMonitoring = !process.WaitForExit( 100 );
				if( null != shouldStopMonitoringDelegate )
				{
					if( keepMonitoring )
					{
						if( shouldStopMonitoringDelegate() )
						{
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts a program and does not wait for it (the Exchange edition's uninstall of an older installation).
		/// </summary>
		public static int LaunchProcess( string path, string args )
		{
			return LaunchProcess( path, args, false );
		}

		public static int LaunchProcess( string path, string args, Boolean waitForExit )
		{
			return LaunchProcess( path, args, waitForExit, ProcessWindowStyle.Minimized );
		}

		public static Int32 LaunchProcess( String path, String args, bool waitForExit, ProcessWindowStyle windowStyle )
		{
			return LaunchProcess( path, args, waitForExit, windowStyle, null );
		}

		public static Int32 LaunchProcess( String path, String args, bool waitForExit, ProcessWindowStyle windowStyle, Func<Boolean> shouldStopMonitoringForExitDelegate )
		{
			Int32 exitCode = 0;
			using( System.Diagnostics.Process process = new System.Diagnostics.Process() )
			{
				ProcessStartInfo startInfo = new ProcessStartInfo();
				// A Windows path (e.g. %systemroot%\system32\CMD.exe) names the same file under Mono, whose process
				// start does not map backslashes as its file access does (MONO_IOMAP).
				startInfo.FileName = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
				startInfo.Arguments = args;
				startInfo.CreateNoWindow = true;
				startInfo.UseShellExecute = false;
				startInfo.WindowStyle = windowStyle;
				process.EnableRaisingEvents = false;
				process.StartInfo = startInfo;
				process.Start();
				if( waitForExit )
				{
					WaitForProcessExit( process, shouldStopMonitoringForExitDelegate );
					// The delegate is queried again, so if it now reports stop, the exit code
					// stays 0 even if the process has exited.
					if( null == shouldStopMonitoringForExitDelegate || ( !shouldStopMonitoringForExitDelegate() ) )
					{
						exitCode = process.ExitCode;
					}
				}
				startInfo = null;
			}
			return exitCode;
		}

		/// <summary>
		/// Opens the address in the user's default browser (through the desktop's opener of addresses).
		/// Returns false when no browser could be started.
		/// </summary>
		public static Boolean LaunchBrowser( string url )
		{
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo( url );
				startInfo.UseShellExecute = true;
				// Mono on Linux opens no address through the shell: the desktop's opener of addresses is run for it
				if( Environment.OSVersion.Platform == PlatformID.Unix )
				{
					startInfo = new ProcessStartInfo( "xdg-open", "\"" + url + "\"" );
					startInfo.UseShellExecute = false;
				}
				using( System.Diagnostics.Process.Start( startInfo ) )
				{
				}
				return true;
			}
			catch( Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only when the id can no longer be resolved after the kill attempt.
		/// </summary>
		public static Boolean KillProcess( int processID )
		{
			using( var killer = new ProcessHelperNative() )
			{
				killer.KillProcess( processID );
			}

			{
				System.Diagnostics.Process someProcess = null;
				try
				{
					// If this throws an exception, the process has ben killed
					someProcess = System.Diagnostics.Process.GetProcessById( processID );
					// If this doesn't throw exception the process hasn't been killed properly
					return false;
				}
				catch
				{
					// The process has been killed
					return true;
				}
				finally
				{
					if( null != someProcess )
					{
						someProcess.Dispose();
						someProcess = null;
					}
				}
			}
		}

		public static Boolean KillProcess( String processName )
		{
			int attempts = 60;

			ProcessHelperNative helper = null;

			try
			{
				helper = new ProcessHelperNative();

				// Repeats while a process of that name is found and killed, up to 60 times one
				// second apart, since several instances may run.
				// Only a process that was found and killed counts; a name that no process has fails.
				bool killed = false;
				while( helper.KillProcess( processName ) && ( 0 != ( --attempts ) ) )
				{
					killed = true;
					System.Threading.Thread.Sleep( 1000 );
				}

				return ( killed && !helper.ProcessExist( processName ) );
			}
			catch( Exception ) { }
			finally
			{
				if( null != helper )
				{
					helper.Dispose();
					helper = null;
				}
			}

			return false;
		}

		public static Boolean WaitForProcessExit( int processID, Boolean forceExit )
		{
			Int32 watchdog = 60;
			if( 0 < processID )
			{
				ProcessHelperNative helper = null;

				try
				{
					// First wait until the process is done by itself
					while( ( 0 != ( --watchdog ) ) && ( null != System.Diagnostics.Process.GetProcessById( processID ) ) )
					{
						System.Threading.Thread.Sleep( 1000 );
					}

					// After up to 59 seconds of waiting, kill attempts follow until one succeeds,
					// also capped at 59.
					if( forceExit )
					{
						helper = new ProcessHelperNative();
						watchdog = 60;
						// Now the process should be finished. Just wait until the process exits and then kill it if necessary
						while( !helper.KillProcess( processID ) && ( 0 != ( --watchdog ) ) )
						{
							System.Threading.Thread.Sleep( 1000 );
						}
					}
				}
				catch( ArgumentException )
				{
					// If this method is called with an already finished process, an ArgumentException is thrown
					return true;
				}
				catch( Exception )
				{
					// any unexpected kind of exception 
					// -> sleep for 60 seconds if someone wants to correct it.
					System.Threading.Thread.Sleep( 60000 );
					// Every exit path returns true, so the result does not say whether the process
					// actually ended.
					return true;
				}
				finally
				{
					if( null != helper )
					{
						helper.Dispose();
						helper = null;
					}
				}
			}
			return true;
		}

		public static Boolean SelfDelete( string fullpath )
		{
			ProcessHelperNative helper = null;

			try
			{
				helper = new ProcessHelperNative();
				return helper.SelfDelete( fullpath );
			}
			catch
			{
			}
			finally
			{
				if( null != helper )
				{
					helper.Dispose();
					helper = null;
				}
			}
			return false;
		}
	}
}
