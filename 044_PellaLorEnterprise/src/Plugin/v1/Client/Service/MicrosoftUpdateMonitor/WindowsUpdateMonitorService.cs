using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Reflection;
using PellaLor.Common.Threading;
using PellaLor.Common.Web.Controls;
using PellaLor.Enterprise.Platform.MicrosoftUpdate;
using PellaLor.Enterprise.Platform.MicrosoftUpdate.Process;

namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// The Microsoft Update monitor: a plug-in service that asks the Windows Update Agent helper process
	/// (PellaLor.Enterprise.WUA.Process.exe, through <see cref="WUAProcessCommandExecutor"/>) for the missing Windows
	/// updates at the check hours of its settings, or when asked to (CheckNow), and keeps them in the
	/// <see cref="WindowsUpdateEntryCache"/> that the notification manager and the administration read
	/// (GetWindowsUpdates); EnableMicrosoftUpdate has the helper turn Microsoft Update on. It runs while the installation's
	/// MicrosoftUpdateMonitorEnabled is Enabled alone (the WindowsUpdateEnableStateModifier tool sets UserDisabled and
	/// restarts the service).
	/// </summary>
	public sealed class WindowsUpdateMonitorService : PluginService
	{
		private const String SW_MODULE_GUID = "{9B5994B5-E561-4740-A738-B9E69D5DD23B}";

		private WindowsUpdateMonitorServiceSettings _settings = new WindowsUpdateMonitorServiceSettings();

		private TaskItem _checkTaskItem;

		/// <summary>
		/// One helper process at a time.
		/// </summary>
		private readonly object _checkSyncObject = new object();

		public WindowsUpdateMonitorService() : base(new WindowsUpdateMonitorServiceInformationProvider(SW_MODULE_GUID)) { }

		public override Guid ModuleGUID
		{
			get { return new Guid(SW_MODULE_GUID); }
		}

		public override Guid UpdateModuleGUID
		{
			get { return Guid.Empty; }
		}

		public override bool PluginAllowed
		{
			get { return EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled == EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.Enabled; }
		}

		public override bool CanStart
		{
			get { return EnterpriseConfiguration.MicrosoftUpdateMonitorEnabled == EnterpriseConfiguration.MicrosoftUpdateMonitorEnabledEnum.Enabled; }
		}

		public override String GetModuleDescription(Int32 languageID)
		{
			return InformationProvider.GetPluginServiceDescription(languageID);
		}

		public override String GetModuleFullName(Int32 languageID)
		{
			return InformationProvider.GetPluginServiceTitle(languageID);
		}

		public override IPluginServiceSettings CreateDefaultSettings()
		{
			return new WindowsUpdateMonitorServiceSettings();
		}

		protected override void LoadSettingsCallback(IPluginServiceSettings settings)
		{
			WindowsUpdateMonitorServiceSettings monitorSettings = settings as WindowsUpdateMonitorServiceSettings;
			if (monitorSettings != null)
			{
				_settings = monitorSettings;
				// New check hours take effect at once.
				if (IsStarted) ScheduleCheck();
			}
		}

		protected override void StartPluginServiceCallback()
		{
			ScheduleCheck();
		}

		protected override void StopPluginServiceCallback()
		{
			StopScheduledCheck();
		}

		/// <summary>
		/// Starts a check in the background; the administration reads its result with GetWindowsUpdates.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.FromGUI)]
		public void CheckNow()
		{
			AsynchroniousInvoke.FireAndForget(CheckWindowsUpdates);
		}

		/// <summary>
		/// The updates of the last check; an empty list when there was none (or the monitoring is off).
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.FromGUI)]
		public WindowsUpdateEntryList GetWindowsUpdates()
		{
			WindowsUpdateEntryList entryList;
			if (ObjectContainer.ResolveSingleton<WindowsUpdateEntryCache>(true).TryGet(out entryList))
			{
				return entryList;
			}
			return new WindowsUpdateEntryList(0);
		}

		/// <summary>
		/// Has the helper turn Microsoft Update on, and keeps what it then reports in the settings.
		/// </summary>
		[PluginMethodInvokeType(PluginInvokeTypeEnum.FromGUI)]
		public void EnableMicrosoftUpdate()
		{
			lock (_checkSyncObject)
			{
				WUAProcessCommandResult results;
				if (WUAProcessCommandExecutor.ExecuteCommands(
						WUAProcessCommandExecutor.SetIsMicrosoftUpdateEnabled(true).Chain(WUAProcessCommandExecutor.GetIsMicrosoftUpdateEnabled()),
						out results))
				{
					WUAProcessBinaryCommandResult enabled = results.Next() as WUAProcessBinaryCommandResult;
					if (enabled != null)
					{
						SetMicrosoftUpdateServiceEnabled(enabled.Result ? TriState.True : TriState.False);
					}
				}
			}
		}

		/// <summary>
		/// Asks the helper for the missing updates, whether Microsoft Update is supported and whether it is on; the list
		/// goes to the cache, the state of Microsoft Update to the settings. A helper that fails or answers with an error
		/// leaves both as they were.
		/// </summary>
		internal void CheckWindowsUpdates()
		{
			try
			{
				lock (_checkSyncObject)
				{
					WUAProcessCommandResult results;
					if (WUAProcessCommandExecutor.ExecuteCommands(
							WUAProcessCommandExecutor.GetUpdateList(Configuration.DefaultLanguageID)
								.Chain(WUAProcessCommandExecutor.IsMicrosoftUpdateSupported())
								.Chain(WUAProcessCommandExecutor.GetIsMicrosoftUpdateEnabled()),
							out results))
					{
						WUAProcessGetUpdateListCommandResult updateList = results as WUAProcessGetUpdateListCommandResult;
						WUAProcessBinaryCommandResult supported = results.Next() as WUAProcessBinaryCommandResult;
						WUAProcessBinaryCommandResult enabled = supported == null ? null : supported.Next() as WUAProcessBinaryCommandResult;
						if (enabled != null)
						{
							SetMicrosoftUpdateServiceEnabled(!supported.Result ? TriState.Unknown : enabled.Result ? TriState.True : TriState.False);
						}
						if (updateList != null && updateList.UpdateList != null)
						{
							ObjectContainer.ResolveSingleton<WindowsUpdateEntryCache>(true).Set(updateList.UpdateList);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (ExceptionLog.Enabled && !Configuration.ShutdownFlag) ExceptionLog.Publish(ex, ExceptionLevelEnum.Error);
			}
		}

		private void SetMicrosoftUpdateServiceEnabled(TriState state)
		{
			WindowsUpdateMonitorServiceSettings settings = (WindowsUpdateMonitorServiceSettings)_settings.Clone();
			settings.MicrosoftUpdateServiceEnabled = state;
			SetSettings(settings);
		}

		/// <summary>
		/// Schedules the next check at the first check hour to come, while the monitoring is on.
		/// </summary>
		private void ScheduleCheck()
		{
			StopScheduledCheck();
			WindowsUpdateMonitorServiceSettings settings = _settings;
			if (settings.MonitoringEnabled && !Configuration.ShutdownFlag)
			{
				DateTime checkTime = TimeSelectionControl.CalculateFirstTimeout(settings.UpdateTime, TimeSelectionControl.ViewTypeEnum.WeekView);
				if (checkTime != DateTime.MaxValue)
				{
					_checkTaskItem = new TaskItem(checkTime, OnScheduledCheck);
					TaskTimer.Current.AddTaskItem(_checkTaskItem);
				}
			}
		}

		private void StopScheduledCheck()
		{
			if (_checkTaskItem != null)
			{
				TaskTimer.Current.RemoveTaskItem(ref _checkTaskItem, true);
			}
		}

		private void OnScheduledCheck()
		{
			if (IsStarted && !Configuration.ShutdownFlag)
			{
				CheckWindowsUpdates();
				ScheduleCheck();
			}
		}
	}
}
