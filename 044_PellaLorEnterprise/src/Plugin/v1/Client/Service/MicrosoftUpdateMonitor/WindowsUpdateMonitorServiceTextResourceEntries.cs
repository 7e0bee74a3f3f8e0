namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// The names the Exchange administration's older diagnostics page gives the texts of <see cref="WindowsUpdateMonitorServiceTextResource"/>.
	/// </summary>
	public enum WindowsUpdateMonitorServiceTextResourceEntries
	{
		WindowsUpdateHeader = WindowsUpdateMonitorServiceTextResource.TextIDWindowsUpdate,
		Information_NoNewUpdates = WindowsUpdateMonitorServiceTextResource.TextIDNoUpdateEntriesPresent,
		Information_LastSynchronization = WindowsUpdateMonitorServiceTextResource.TextIDLastSynchronization
	}
}
