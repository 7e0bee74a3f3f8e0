/*
 * Declares the EWS-based mailbox operations on top of IMailboxInteraction. Folders can be looked
 * up by ID, by well-known type, or by parent ID and name. Other members read the junk-email move
 * stamp, convert OWA and Outlook entry IDs into EWS IDs, and fetch or delete mails. Fetches return
 * an AutoDisposableList of disposable mails, which the caller then holds.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;

using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS
{
    internal interface IEWSInteraction : IMailboxInteraction
    {
        IMailboxFolder GetFolder(String folderID);
        /// <summary>
        /// Reports success through the Boolean and hands back the folder and its full path through
        /// out parameters.
        /// </summary>
        Boolean GetPublicFolder(IExchangeUser user, out IMailboxFolder publicFolder, out String fullpath);
        IMailboxFolder GetFolder(MailboxFolderTypeEnum type);
        IMailboxFolder GetFolder(String parentFolderID, String folderName);

        Boolean GetJunkEmailMoveStamp(out Int32 junkEmailMoveStamp);
        String[] ConvertOWAidToEWSid(IExchangeUser user, String[] owaIDs);
        String[] ConvertOutlookEntryidToEWSid(IExchangeUser user, String[] hexEntryIDs, String[] hexPublicFolderEntryIDs);

        AutoDisposableList<IMailboxMail> GetMails(String[] msgIDs, bool includeMimeContent);
        AutoDisposableList<IMailboxMail> GetMailsFromConversationIDs(String[] conversationIDs, bool includeMimeContent);

        Boolean DeleteMails(String[] msgIDs);
    }
}
