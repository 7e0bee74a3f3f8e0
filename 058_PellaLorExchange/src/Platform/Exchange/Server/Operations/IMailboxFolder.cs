/*
 * Defines the folder abstraction shared by the mailbox back ends, plus the enum of well-known
 * folders, numbered from 0. A folder is itself a disposable mailbox item with an ID. It can add
 * mails and subfolders, pick mails for a rescan, delete by age, count its mail items, list item
 * primitives and empty itself.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;

using PellaLor.Exchange.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    internal enum MailboxFolderTypeEnum 
    {
        Inbox = 0,
        JunkMailFolder = 1,
        DeletedItems = 2,

        MailboxRoot = 3
    }

    internal interface IMailboxFolder : IMailboxItem
    {
        String DisplayName { get; }
        String ParentFolderID { get; }

        void AddMail(IMail mail, Boolean markAsRead, Boolean setBypassSCL, Int32 junkEmailMoveStamp, Boolean junkEmailMoveStampDefined);
        IMailboxFolder AddFolder(String folderName);
        IMailboxFolder GetSubFolder(String folderName);

        /// <summary>
        /// Two separate limits, maxMailCount and maxRescanCount, bound the selection; the returned
        /// list and its mails are disposable.
        /// </summary>
        AutoDisposableList<IMailboxMail> GetMailsForRescan(Boolean onlyUnread, Int32 maxMailCount, Int32 maxRescanCount, Boolean isPublicFolder, Boolean onlyExternalEmails);
        void DeleteMailsOlderThanDays(Int32 days);       

        UInt32 MailItemCount { get; }
        MailItemPrimitiveList GetMailItemPrimitives();
        void EmptyFolder();
    }
}
