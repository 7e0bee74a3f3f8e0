using System;

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Notifies the administrators of what the engine reports to them (licence counts, a blocked installation, a failed
	/// licence sign-in or download): the message is written to the activity log as a notification, where the
	/// administration reads it.
	/// </summary>
	public static class NotificationManager
	{
		public static void PublishMessage(string message)
		{
			ActivityLog.LogActivityEvent(ACTIVITY_TYPE.adNotificationEmail, STATUS_TYPE.adWarning, message);
		}
	}
}
