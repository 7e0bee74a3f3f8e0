using System;
using System.Collections.Specialized;

using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.Filters;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Web.SEMConnect;


namespace PellaLor.Enterprise.MailServer
{
    /// process action enumeration
    [FlagsAttribute]
    public enum POSTPROCESSING_ACTION : uint
    {
        /// <summary>
        /// Zero means no action and cannot be tested as a flag; the other values are powers of two
        /// and can be combined.
        /// </summary>
        adUndefined = 0,
        adDelete = 2,
        adMoveToSPAMfolder = 4,
        /// <summary>
        /// The message is moved to a designated folder which is exclusively available for the administrator
        /// </summary>
        adMoveToAdminFolder = 8,
        // move emails to external folder (outside exchange)
        adMoveToJunkMail = 16,
        // messages move to store out side of inbox e.g PST file
        adMoveToDedicatedMailbox = 32,

        adPrefixSubject = 64,
        // Note : Don't chage enum value of already defined services.
        adMarkAsRead = 1024, //0x400
        // The name the user group configuration copies settings by: an action with any bit set is one.
        POSTPROCESSING_ENABLED = adUndefined,
        // The names the Exchange connector gives the actions.
        DELETE = adDelete,
        DELETE_MESSAGE = adDelete,
        MOVE_TO_PELLALOR_MAIL_FOLDER = adMoveToSPAMfolder,
        DISPATCH_TO_USER = adMoveToAdminFolder,
        USE_PROBABLE_SPAM_FOLDER = adMoveToJunkMail,
        REDIRECT_MESSAGE = adMoveToDedicatedMailbox,
        CLOSE_CONNECTION_DATA = adPrefixSubject,
        MARK_AS_READ = adMarkAsRead,
        MARK_MESSAGE = adMarkAsRead
    }

    /// <summary>
    /// Description of the IMailMessage interface, used in IMailServer for processing the emails
    /// </summary>
    public interface IMailMessage : IDisposable
    {
        // **********************************************
        // Properties
        // **********************************************

        /// <summary>
        /// Check if the email is  impacting both the User inbox and
        ///  Global SEM DB
        /// </summary>
        bool IsInternalEmail { get; }

        long Size { get; }

        string SenderEmail { get; }

        StringCollection SenderEmailCollection { get; }

        string[] Headers { get; }

        string MessageBody { get; }

        string[] ToEmail { get; }
        string[] BccEmail { get; }
        string[] CcEmail { get; }
        string MessageID { get; }

        /// <summary>
        /// The property is spelled "Orginal"; the name must stay as it is, because callers bind to
        /// it.
        /// </summary>
        string OrginalMessage { get; set; }

        string[] Attachments { get; }
        // **********************************************
        // Methods
        // **********************************************

        bool IsSpecifiedOriginalMessage { get; }

        string SMTPProcessed { get; }

        bool IsNDR { get; }

        void SetHeader(string headerName, string headerValue);

        void SetHeader(string headerName, string headerValue, bool writeEmlHeader);

        void SetHeaders(IHeader[] headers);

        void WriteHeaders();
        IUser Owner { get; }

        IUserGroupConfiguration UserGroupConfiguration { get; }

        string[] ClientMessages { get; }

        string Subject { get; set; }
        string BlockedByFilterGUID { get; set; }
        string BlockedByFilterName { get; set; }
        // plain text body of message
        string BodyPlainText { get; set; }

        bool IsDeleted { get; }
        bool IsBlocked { get; }

        bool DeleteMessage();

        bool BlockMessage();

        bool UnblockMessage();

        /// <summary>
        /// One overload copies to another user's mailbox and the other to a folder path; both can
        /// mark the copy as read.
        /// </summary>
        bool CopyMessage(IUser destinationOwner, bool markAsRead);

        // Method to copy mail to Specified External folder
        bool CopyMessage(string destinationPath, bool markAsRead);

        IMessageInfo MessageInfo { get; }

        string MailType { get; }

        /// <summary>
        /// This count can be set, so a rescan can update it on the message.
        /// </summary>
        int RescanCount { get; set; }

    }
}
