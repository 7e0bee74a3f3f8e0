/*
 * Runs a helper executable from the installation's WUA folder, passing it this process's ID and a
 * serialized command chain, then parses the helper's standard output into a chain of results. The
 * static factory methods only forward to WUAProcessCommandRequest, so a caller builds requests
 * here and passes them to ExecuteCommands. Each run is registered with a lazily created singleton
 * manager. The manager starts one background watchdog thread per helper, and that thread waits up
 * to 20 minutes on an event before killing a helper that is still running. A timer check every 15
 * seconds disposes every monitor once the shutdown flag is raised, and ExecuteCommands always
 * tears down the monitor, the output reader and the process in its finally block.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Threading;
using PellaLor.Common.Platform;
using PellaLor.Common.Platform.Process;

namespace PellaLor.Enterprise.Platform.MicrosoftUpdate.Process
{
	static class WUAProcessCommandExecutor
	{
		internal static WUAProcessCommandRequest GetUpdateList()
		{
			return WUAProcessCommandRequest.GetUpdateList();
		}

		internal static WUAProcessCommandRequest GetUpdateList(
			int languageID
			)
		{
			return WUAProcessCommandRequest.GetUpdateList(languageID);
		}

		internal static WUAProcessCommandRequest IsMicrosoftUpdateSupported()
		{
			return (WUAProcessCommandRequest.IsMicrosoftUpdateSupported());
		}

		internal static WUAProcessCommandRequest GetIsMicrosoftUpdateEnabled()
		{
			return (WUAProcessCommandRequest.GetIsMicrosoftUpdateEnabled());
		}

		internal static WUAProcessCommandRequest SetIsMicrosoftUpdateEnabled(
			bool enabled
			)
		{
			return (WUAProcessCommandRequest.SetIsMicrosoftUpdateEnabled(enabled));
		}

		/// <summary>
		/// Returns true only when the output parsed into at least one result and the watchdog has
		/// not found the helper running past its limit. Any exception is logged when logging is
		/// enabled and yields false with null results. ParseResult reads until end of stream or a
		/// short line, so this call blocks until the helper closes its output or is killed.
		/// </summary>
		internal static bool ExecuteCommands(
			WUAProcessCommandRequest commands,
			out WUAProcessCommandResult results
			)
		{
			System.Diagnostics.Process process = null;
			StreamReader output = null;
			ProcessMonitorState processMonitorState = null;

			try
			{
				ProcessStartInfo start = new ProcessStartInfo();
				// The folder is joined apart: under Mono a backslash in the program's path is no separator, and the helper would
				// look for its assemblies in the installation's folder.
				start.FileName = Path.Combine(PellaLor.Common.Configuration.InstallationPath, "WUA", "PellaLor.Enterprise.WUA.Process.exe");
				start.UseShellExecute = false;
				start.CreateNoWindow = true;
				start.WindowStyle = ProcessWindowStyle.Minimized;
				start.RedirectStandardOutput = true;
				// The first token is this process's ID and the quoted command chain follows, for
				// example `1234 "<code>" "2057"` for a GetUpdateList request.
				start.Arguments = EnvironmentEx.ProcessID.ToString(CultureInfo.InvariantCulture) + " " + commands.ToProcessArgument();
				process = new System.Diagnostics.Process();
				process.EnableRaisingEvents = false;
				process.StartInfo = start;
				process.Start();
				// Monitoring is registered only after Start succeeds, so a failed start leaves no
				// monitor, and the monitor's stopwatch measures the running helper.
				processMonitorState = ProcessMonitorStateManager.Current.MonitorProcess(process);
				output = process.StandardOutput;
				results = WUAProcessCommandResult.ParseResult(output);
				// A missing monitor counts as not timed out; a helper killed by the watchdog makes
				// the call fail even if partial output parsed.
				return ((processMonitorState == null || !processMonitorState.HasExceededRunningTime) &&
						(results != null));
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled)
				{
					ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
				}
				results = null;
				return (false);
			}
			finally
			{
				if (processMonitorState != null)
				{
					// Disposing the state kills the helper if it has not exited, then wakes and
					// joins the watchdog thread, so this can block briefly.
					ProcessMonitorStateManager.Current.StopProcessMonitor(ref processMonitorState);
				}
				if (output != null)
				{
					output.Close();
					((IDisposable)output).Dispose();
					output = null;
				}
				if (process != null)
				{
					process.Dispose();
					process = null;
				}
			}
		}

		/// <summary>
		/// Lazily created singleton that holds the active monitor states in _stateList, guarded by
		/// locking that list, and drives the periodic shutdown check.
		/// </summary>
		sealed class ProcessMonitorStateManager : ISingleton
		{
			static readonly object SyncObject = new object();
			static volatile ProcessMonitorStateManager _instance;

			const int DEFAULT_SHUTDOWN_CHECK_INTERVAL_SECONDS = 15;

			TaskItem _shutdownCheckTaskItem;
			readonly List<ProcessMonitorState> _stateList = new List<ProcessMonitorState>(1);

			/// <summary>
			/// Registers itself with SingletonDisposer so Dispose stops the timer check and all
			/// monitors, then schedules the first check.
			/// </summary>
			private ProcessMonitorStateManager()
			{
				SingletonDisposer.Current.Register(this);
				StartShutdownCheck();
			}

			internal static ProcessMonitorStateManager Current
			{
				get
				{
					lock (SyncObject)
					{
						if (_instance == null)
						{
							_instance = new ProcessMonitorStateManager();
						}
						return (_instance);
					}
				}
			}

			/// <summary>
			/// Cancels any pending check first so at most one is queued, and schedules nothing once
			/// shutdown has begun.
			/// </summary>
			private void StartShutdownCheck()
			{
				StopShutdownCheck();

				if (!PellaLor.Common.Configuration.ShutdownFlag)
				{
					_shutdownCheckTaskItem = new TaskItem(
						DateTime.UtcNow.AddSeconds(DEFAULT_SHUTDOWN_CHECK_INTERVAL_SECONDS),
						OnShutdownCheck
						);
				}
			}

			/// <summary>
			/// During shutdown the pending item is not removed from TaskTimer and the field keeps
			/// its value.
			/// </summary>
			private void StopShutdownCheck()
			{
				if (_shutdownCheckTaskItem != null &&
					!PellaLor.Common.Configuration.ShutdownFlag)
				{
					TaskTimer.Current.RemoveTaskItem(
						ref _shutdownCheckTaskItem,
						true
						);
				}
			}

			/// <summary>
			/// Runs from TaskTimer: on shutdown it disposes every monitor, killing running helpers;
			/// otherwise it reschedules itself only while monitors remain. With an empty list no
			/// check is queued, and MonitorProcess schedules one again when the field is null.
			/// </summary>
			private void OnShutdownCheck()
			{
				StopShutdownCheck();

				if (PellaLor.Common.Configuration.ShutdownFlag)
				{
					StopAllProcessMonitoring();
				}
				else if (_stateList.Count != 0)
				{
					//
					// Task is repeatable.
					//
					StartShutdownCheck();
				}
			}

			/// <summary>
			/// The state is added and the check scheduled under the list lock, and the thread is
			/// started outside the lock. The thread is started only after the state is registered,
			/// so StopProcessMonitor can always find it in the list.
			/// </summary>
			internal ProcessMonitorState MonitorProcess(
				System.Diagnostics.Process process
				)
			{
				Thread monitorThread = new Thread(new ParameterizedThreadStart(ProcessMonitorState.MonitorProcess));
				// A background thread does not keep the application alive if it exits while a
				// helper runs.
				monitorThread.IsBackground = true;
				ProcessMonitorState monitorState;
				lock (_stateList)
				{
					monitorState = new ProcessMonitorState(
						process,
						monitorThread
						);
					_stateList.Add(monitorState);
					if (_shutdownCheckTaskItem == null)
					{
						StartShutdownCheck();
					}
				}
				monitorThread.Start(monitorState);

				return monitorState;
			}

			/// <summary>
			/// Errors during teardown are swallowed, and the caller's reference is always set to
			/// null, even on failure.
			/// </summary>
			internal void StopProcessMonitor(
				ref ProcessMonitorState processMonitorState
				)
			{
				try
				{
					if (processMonitorState != null)
					{
						processMonitorState.Dispose();
						lock (_stateList)
						{
							_stateList.Remove(processMonitorState);
							if (_stateList.Count == 0)
							{
								StopAllProcessMonitoring();
							}
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					processMonitorState = null;
				}
			}

			#region ISingleton Members

			public SingletonDisposeStrategyEnum DisposeStrategy
			{
				get
				{
					return (SingletonDisposeStrategyEnum.Default);
				}
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
			}

			void Dispose(bool disposing)
			{
				if (disposing)
				{
					StopShutdownCheck();
					StopAllProcessMonitoring();
				}
			}

			/// <summary>
			/// States are disposed but left in the list; a second Dispose of a state does nothing
			/// more because its fields are already null.
			/// </summary>
			void StopAllProcessMonitoring()
			{
				foreach (ProcessMonitorState processMonitorState in _stateList)
				{
					processMonitorState.Dispose();
				}
			}

			#endregion
		}

		/// <summary>
		/// Per-run watchdog: a stopwatch started at construction, the helper process, the monitor
		/// thread and the event that Dispose sets to wake that thread early.
		/// </summary>
		sealed class ProcessMonitorState : IDisposable
		{
			/// <summary>
			/// Serves both as the watchdog's wait timeout and as the stopwatch limit.
			/// </summary>
			const int MAXIMUM_RUNNING_TIME_MILLISECONDS = 1200000;  // = 20 min

			System.Diagnostics.Process _process;
			Stopwatch _stopWatch;
			bool _hasExceededRunningTime;
			Thread _monitorThread;
			ManualResetEvent _resetEvent = new ManualResetEvent(false);

			internal ProcessMonitorState(
				System.Diagnostics.Process process,
				Thread monitorThread
				)
			{
				_process = process;
				_hasExceededRunningTime = false;
				_monitorThread = monitorThread;
				_stopWatch = new Stopwatch();
				_stopWatch.Start();
			}

			/// <summary>
			/// Latches: once the stopwatch passes the limit while the helper is still running, for
			/// example at 1,200,001 ms, the value stays true. After the helper exits, or after
			/// Dispose clears _process, the last value is returned. Errors return false.
			/// </summary>
			internal bool HasExceededRunningTime
			{
				get
				{
					try
					{
						if (!_hasExceededRunningTime &&
							_process != null &&
							!_process.HasExited)
						{
							_hasExceededRunningTime = (
								_stopWatch.ElapsedMilliseconds > MAXIMUM_RUNNING_TIME_MILLISECONDS);
						}
						return (_hasExceededRunningTime);
					}
					catch (Exception)
					{
						return (false);
					}
				}
			}

			/// <summary>
			/// Errors are swallowed because the helper may exit between the HasExited check and the
			/// kill.
			/// </summary>
			private void StopProcess()
			{
				try
				{
					if (_process != null &&
						!_process.HasExited)
					{
						ProcessHelper.KillProcess(_process.Id);
					}
				}
				catch (Exception)
				{
				}
			}

			internal static void MonitorProcess(
				object argument
				)
			{
				MonitorProcess(argument as ProcessMonitorState);
			}

			static void MonitorProcess(
				ProcessMonitorState monitorState
				)
			{
				// WaitOne returns true when Dispose sets the event and false on timeout. On
				// timeout the thread closes the event itself and nulls it, so a later Dispose
				// skips Set and Join. The helper is killed only if it is still running and past
				// the limit.
				if (!monitorState._resetEvent.WaitOne(MAXIMUM_RUNNING_TIME_MILLISECONDS, true))
				{
					monitorState._resetEvent.Close();
					monitorState._resetEvent = null;
					//
					// Timed out, kill the process.
					//
					if (monitorState.HasExceededRunningTime)
					{
						monitorState.StopProcess();
					}
				}
			}

			#region IDisposable Members

			public void Dispose()
			{
				Dispose(true);
			}

			/// <summary>
			/// The helper is killed before the watchdog is woken. Join waits for the thread to
			/// return, and the event is closed only after that, so the thread never waits on a
			/// closed handle.
			/// </summary>
			void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (_stopWatch != null)
					{
						_stopWatch.Stop();
						_stopWatch = null;
					}
					if (_process != null &&
						!_process.HasExited)
					{
						StopProcess();
					}
					_process = null;
					if (_resetEvent != null)
					{
						if (_monitorThread != null &&
							_monitorThread.IsAlive)
						{
							_resetEvent.Set();
							_monitorThread.Join();
						}
						_resetEvent.Close();
						_resetEvent = null;
					}
					_monitorThread = null;
				}
			}

			#endregion
		}
	}
}
