namespace PellaLor.Enterprise.Plugin.v1.Client.Service.MicrosoftUpdateMonitor
{
	/// <summary>
	/// The names the Exchange administration's older diagnostics page gives the texts of <see cref="WindowsUpdateMonitorServiceTextResource"/>
	/// it reads as lists.
	/// </summary>
	public enum WindowsUpdateMonitorServiceMultipleEntryTextResourceEntries
	{
		WindowsUpdateEntryHeader = WindowsUpdateMonitorServiceTextResource.TextIDUpdateEntryCaptions
	}
}
