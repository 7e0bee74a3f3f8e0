using System;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.Platform;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Core.Update
{
	/// <summary>
	/// Publicly not in use.<BR/>
	/// Base class for product update 
	/// </summary>
	[global::System.Runtime.InteropServices.ComVisible(false)]
	public class AntivirusDefinitionProductUpdateSetting: IDisposable
	{
		#region members

		protected TaskItem _taskItem;

		/// <summary>
		/// Holds the value that indicates if definition update has been stopped not because of Disposal
		/// </summary>
		protected bool _stopUpdateTimer;

		private readonly object SyncObject = new object();
		protected bool _firstCall = true;
		#endregion

		#region constructor,destructor,disposer
		/// <summary>
		/// Constructor for product upodate setting
		/// </summary>
		internal AntivirusDefinitionProductUpdateSetting()
		{
			// Both event names must be published before they can be subscribed to on the next two
			// lines.
			SolutionEventPool.Current.Publish(new object[] { "FENVONIXUPDATESTARTTIMER", "FENVONIXUPDATESTOPTIMER" });
			SolutionEventPool.Current.Subscribe("FENVONIXUPDATESTARTTIMER", OnStartUpdateTimerFired, true);
			SolutionEventPool.Current.Subscribe("FENVONIXUPDATESTOPTIMER", OnStopUpdateTimerFired, true);
		}

		private void OnStartUpdateTimerFired(object sender, EventArgs e)
		{
			//  reset timer flag
			if (_stopUpdateTimer)
			{
				// we are coming backfrom disabled state
				// let it run asSoon As possible
				_firstCall = true;
				// Coming back from the stopped state, any pending task is removed so the restart
				// below is scheduled one minute out instead of after a random wait.
				Stop();
			}
			_stopUpdateTimer = false;
			Configuration.AntivirusUpdateEnabled = true;

			//  don't start a new update cycle if another one is already running
			//  (this prevents multiple update cycles if starting update timer is hectically
			//  enabled/disabled dduring update cycle time)
			if (_taskItem == null)
			{
				// Start is skipped while a task is still pending, so toggling the timer on and off
				// during a cycle never queues a second update cycle.
				Start();
			}
		}

		private void OnStopUpdateTimerFired(object sender, EventArgs e)
		{
			_stopUpdateTimer = true;
			Configuration.AntivirusUpdateEnabled = false;

			// The flag set above also keeps a Start call that is already in flight from scheduling
			// a new task.
			Stop();
		}

		/// <summary>
		/// This function is called to start update activity
		/// when solution event fired for STARTTIMER
		/// </summary>
		public virtual void Start()
		{
			// Any pending task is removed first, so there is at most one scheduled task per
			// instance.
			Stop();

			lock (SyncObject)
			{
				// Nothing is scheduled after a stop request or during shutdown; _taskItem then
				// stays null.
				if (!_stopUpdateTimer && !Configuration.ShutdownFlag)
				{
					_taskItem = new TaskItem(GetNextCheckTime(), OnUpdate);
					TaskTimer.Current.AddTaskItem(_taskItem);
					// Only the first schedule after construction or re-enabling uses the short
					// delay.
					_firstCall = false;
				}
			}
		}

        /// <summary>
        /// To overload
        /// </summary>
        /// <returns></returns>
        protected virtual DateTime GetNextCheckTime()
		{
			if (!_firstCall)
			{
                // Later checks land 10 to 30 minutes from now, for example 10:00 UTC plus 17 gives
                // 10:17.
                return DateTime.UtcNow.AddMinutes(GlobalRandomNumber.Next(10, 30));
			}
            return DateTime.UtcNow.AddMinutes(1);
		}

		/// <summary>
		/// Stops the antivirus definition updates
		/// </summary>
		public void Stop()
		{
			lock (SyncObject)
			{
				// During shutdown the timer is left alone and the pending task is not removed.
				if (!Configuration.ShutdownFlag)
				{
					if (_taskItem != null)
					{
						TaskTimer.Current.RemoveTaskItem(ref _taskItem, true);
					}
				}
			}
		}
		#endregion

		#region action
		/// <summary>This function is called by the scheduled event. 
		/// It init the product update.</summary>
		/// <remarks>We need only to implement the OnUpdate method.</remarks>
		protected void OnUpdate()
		{
			lock (SyncObject)
			{
				if (_taskItem != null)
				{
					// The fired task is released under the lock before the update runs, so Start
					// at the end does not try to remove it again.
					_taskItem.Dispose();
					_taskItem = null;
				}
			}

			UpdateDefinitionFiles(false);

			// Start runs even when the update fails, so the check repeats at the next random
			// interval.
			Start();
		}

		internal bool UpdateDefinitionFiles(bool silent)
		{
			if (!silent)
			{
				LogActivity(ActivityTypeEnum.Startup, ActivityStatusEnum.ProcessStarted,
							"Malware definition update initiated");
			}

			bool uiInformedProblem = false;
			try
			{

				if (!PrepareDefinitionUpdate(Configuration.AntivirusDefinitionPath))
				{
					throw new Exception("Failed to prepare definitions for update");
				}

				if (!UpdateEngine())
				{
					throw new Exception("Failed to update Antivirus Core definitions");
				}
				EngineUpdated();
				return true;
			}
			catch (Exception ex)
			{
				// Any failure from preparing or updating turns into a false return and selects the
				// error message in the finally block.
				uiInformedProblem = true;
				if (!silent)
				{
					LogException(ex, ExceptionLevelEnum.Error);
				}
				return false;
			}
			finally
			{
				if (!silent)
				{
					if (!uiInformedProblem)
					{
						LogActivity(ActivityTypeEnum.Shutdown, ActivityStatusEnum.ProcessStarted,
							"Malware definition update ended");
					}
					else
					{
						LogActivity(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error,
							"Malware definition update ended with errors");
					}
				}
			}
		}

		/// <summary>
		/// Updates the Antivirus Core engine
		/// </summary>
		/// <returns></returns>
		public virtual bool UpdateEngine()
		{
			PellaLor.Common.Core.Antivirus.IAntivirus av = null;
			try
			{

				av = PellaLor.Common.Core.Antivirus.AntivirusCore.Current;
				if (av != null)
				{
					// The instance is disposed in the finally block after every call, so each
					// update works on a freshly fetched instance.
					return av.UpdateDefinitions(true);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (av != null)
				{
					av.Dispose();
					av = null;
				}
			}
			// A null instance or an exception thrown by the update is reported as failure.
			return false;
		}

		/// <summary>
		/// To override for engine updated notification
		/// </summary>
		protected virtual void EngineUpdated()
		{}

		/// <summary>
		/// Ensures that the definition directory exists
		/// </summary>
		/// <returns></returns>
		public bool PrepareDefinitionUpdate(string definitionPath)
		{
            if (DirectoryHelper.DirectoryEnsureExists(definitionPath))
            {
                return true;
            }

			return false;
		}
		#endregion

		#region log
		/// <summary>
		/// Logs error if error logging is enabled
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="exceptionLevel"></param>
		protected virtual void LogException(Exception ex, ExceptionLevelEnum exceptionLevel)
		{
			if (ExceptionLog.Enabled)
			{
				ExceptionLog.Publish(ex, exceptionLevel);
			}
		}

		/// <summary>
		/// Logs activity if activity logging is enabled
		/// </summary>
		protected virtual void LogActivity(ActivityTypeEnum activityType, ActivityStatusEnum activityStatus, string message)
		{
			if (ActivityLog.Enabled)
			{
				ActivityLog.LogActivityEvent(activityType, activityStatus, message);
			}
		}
		#endregion

		#region Dispose
		/// <seealso cref="System.IDisposable.Dispose"/>
		public void Dispose()
		{
			this.Stop();
			SolutionEventPool.Current.Unsubscribe("FENVONIXUPDATESTARTTIMER", OnStartUpdateTimerFired);
			SolutionEventPool.Current.Unsubscribe("FENVONIXUPDATESTOPTIMER", OnStopUpdateTimerFired);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
