/*
 * Writes each activity to the current unit test's log as one tab-separated line: the current
 * timestamp, the activity name with "adLog" removed, the status name without its first two
 * characters, and the message. Dispose does nothing.
 */
using System;
using PellaLor.Enterprise.SystemDiagnostics;

namespace PellaLor.Enterprise.Diagnostics
{
	/// <summary>
	/// Summary description for ActivityLog.
	/// </summary>
	public class ActivityLog : IDisposable
	{
		public void Dispose()
		{
		}

		public static void LogActivityEvent( ACTIVITY_TYPE activity, STATUS_TYPE status, string message )
		{
			UnitTest.Current.LogActivity(FormatMessage(activity, status, message));
		}

		private static string FormatMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message)
		{
			return string.Concat(
                System.DateTime.Now.ToString("yyyyMMdd HH:mm:ss"), "\t"
				, Enum.GetName(typeof(ACTIVITY_TYPE), activity).Replace("adLog", string.Empty), "\t"
				, Enum.GetName(typeof(STATUS_TYPE), status).Remove(0, 2), "\t"
				, message);
		}
	}
}
