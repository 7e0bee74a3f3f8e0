/*
 * Declares the Exchange-facing server contract: timer callbacks by URI, SMTP checks on addresses,
 * message processing keyed by message URI and ID, read-state and folder changes, and writers for
 * the notification, activity and exception logs.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using PellaLor.Enterprise.Data;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.Tools;
using PellaLor.Enterprise.UserDirectory;


namespace PellaLor.Enterprise.MailServer
{
    /// <summary>
    /// Description of IExcahngeServer interface.
    /// </summary>
    public interface IExchangeServer
    {
        void ProcessTimer(string timerUri);

        int DoSMTPCheck(string[] toAddrs, string fromAddrs);

        string ProcessSMTPMessage(string messageID, string filename, string fromAddr, string[] toAddrs);

        string[] DoSinkProcessing(string messageUri, string messageID);

        string[] ProcessSinkMessage2(string uniqueUserID, string messageUri, string messageID, string filename,bool isInternalEmail);

        void ProcessMessage(string messageUri, string messageID);

        void ProcessClientMessage(string messageUri);

        void MarkAsRead(string messageUri, bool isRead);

        void CreatePellaLorFolder(string path);

        void WriteNotificationMessage(string message);
        /// <summary>
        /// Both enums are flags, so their bits combine; for example adMessageProcessed |
        /// adMessageDeleted is 8 | 8192 = 8200.
        /// </summary>
        void WriteActivityLogMessage(ACTIVITY_TYPE activity, STATUS_TYPE status, string message);
        /// <summary>
        /// pLogLevel is an int, so EXCEPTION_LOG_LEVEL values, from Any 0 to Fatal 4, must be cast
        /// when passed.
        /// </summary>
        void WriteExceptionLogMessage(string message, int pLogLevel);

        void RegisterDLLs();
    }
}
