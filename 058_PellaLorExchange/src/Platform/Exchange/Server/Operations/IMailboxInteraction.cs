using System;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations
{
    /// <summary>
    /// Access to one mailbox, by Exchange Web Services (IEWSInteraction) or through the Exchange OLE DB provider
    /// (IExOleDbInteraction), as an Exchange server instance hands it out for a user; it is disposable, so callers must
    /// dispose it.
    /// </summary>
    internal interface IMailboxInteraction : IDisposable
    {
        /// <summary>
        /// Reads the stamp that Outlook's junk e-mail rule sets on the mails it moves; false when the mailbox has none.
        /// </summary>
        Boolean GetJunkEmailMoveStamp(out Int32 junkEmailMoveStamp);
    }
}
