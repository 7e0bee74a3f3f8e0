/*
 * Declares the mail server callback surface: timers, SMTP checks and processing, sink and rescan
 * processing, client messages and read marks, folder creation, and the notification, activity and
 * exception logs.
 */
using PellaLor.Enterprise;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.MailServer
{
	/// <summary>
	/// Summary for IExchangeServer.
	/// </summary>
	public interface IExchangeServer
	{
		// Timer callback
		void ProcessTimer(string timerUri);
		int DoSMTPCheck(string[] toAddrs,string fromAddrs);
		string ProcessSMTPMessage(string messageID, string filename, string fromAddr, string[] toAddrs);
		string[] DoSinkProcessing(string messageUri, string messageID);

		string[] ProcessSinkMessage2(
			string uniqueUserID,
			string messageUri,
			string messageID,
			string filename,
            bool isInternalEmail);

		// Rescan
		void ProcessMessage(string messageUri, string messageID);

		void ProcessClientMessage(string messageUri);

		void MarkAsRead(
			string messageUri,
			bool isRead);

		void CreatePellaLorFolder(string path);

		void WriteNotificationMessage(string message);
        /// <summary>
        /// Both enums are [Flags], so one call can carry combined bits, e.g. adStartup | adShutdown
        /// = 2 | 4 = 6.
        /// </summary>
        void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);
		/// <summary>
		/// pLogLevel is a plain int, and the EXCEPTION_LOG_LEVEL values 0 to 4, cast to int, fit
		/// it.
		/// </summary>
		void WriteExceptionLogMessage(string message, int pLogLevel);

		void RegisterDLLs();
	}
}
