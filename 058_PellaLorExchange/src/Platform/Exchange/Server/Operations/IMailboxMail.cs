/*
 * Describes one mail in a mailbox. It can be moved to another folder or another mailbox, have its
 * MIME content replaced, be deleted, and expose its sender, subject, read state and whether it is
 * internal.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Common.Net.Mail;



using PellaLor.Exchange.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    internal interface IMailboxMail : IMailboxToolbarCommandItem
    {
        String ParentFolderID { get; }

        void MoveToFolder(IMailboxFolder folder, bool updateItemIdAfterMove);
        IMailboxMail MoveToOtherMailbox(IMailboxFolder folder);
        void SetMimeContent(IMail mail);
        void Delete();

        void SetBypassSCL(int junkEmailMoveStamp, bool junkEmailMoveStampDefined);

        String Sender { get; }
        Boolean IsRead { get; set; }
        String Subject { get; }
        Boolean IsInternalEmail { get; }
    }
}
