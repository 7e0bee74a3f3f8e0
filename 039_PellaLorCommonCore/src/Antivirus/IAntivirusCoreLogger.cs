using System;
using System.Runtime.InteropServices;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.Core.Antivirus
{
	/// <summary>
	/// Publicly not in use.
	/// This interface is for logging activities and expceptions in Antivirus Core
	/// </summary>
	[ComVisible(false)]
	internal interface IAntivirusCoreLogger
	{
		///<summary>
		/// Logs antivirus core exceptions in a platform specific way
		/// </summary>
		void LogException(Exception ex, ExceptionLevelEnum exceptionLevel);

		///<summary>
		/// Logs antivirus core exceptions in a platform specific way
		/// </summary>
		void LogException(string message, ExceptionLevelEnum exceptionLevel);

		///<summary>
		/// Logs antivirus core activities in a platform specific way
		/// </summary>
		void LogActivity(ActivityTypeEnum activityType, ActivityStatusEnum activityStatus, string message);
	}
}
