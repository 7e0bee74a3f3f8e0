using System;
using System.Collections.Generic;

namespace PellaLor.SMTP.Plugin.v1.Client.Service.NotificationManager
{
	/// <summary>
	/// The other half of the notification manager: the callbacks of its scheduled tasks, each of which the task timer
	/// calls with the usergroups whose notification is due.
	/// </summary>
	public sealed partial class NotificationManagerService
	{
		private delegate void DailyStatistics(List<Guid> usergroupList);
		private delegate void WeeklyStatistics(List<Guid> usergroupList);
		private delegate void MonthlyStatistics(List<Guid> usergroupList);
		private delegate void UpdateAvailableCheck(List<Guid> usergroupList);
		private delegate void ImportantInformationCheck(List<Guid> usergroupList);
		private delegate void LatestNewsCheck(List<Guid> usergroupList);
	}
}
