namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// The texts of <see cref="WindowsUpdateMonitorServiceTextResource"/> that the monitor's administration and dialog
	/// show, by the IDs the dialog asks for.
	/// </summary>
	internal enum TextID
	{
		ModuleName = 0,
		ModuleDescription = 1,
		MicrosoftUpdates = 2,
		WindowsUpdatesHeaders_0 = WindowsUpdateMonitorServiceTextResource.TextIDUpdateEntryCaptions,
		MonitoringEnabled = 4,
		CheckTimes = 5,
		Description = 6,
		CheckNow = 7,
		CheckStarted = 8,
		EnableMicrosoftUpdates = 9,
		NoWindowsUpdates = WindowsUpdateMonitorServiceTextResource.TextIDNoUpdateEntriesPresent
	}
}
