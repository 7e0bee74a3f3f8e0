/*
 * Declares the ExOLEDB-based mailbox operations alongside IMailboxInteraction. They read the
 * junk-email move stamp, find folders by type or by full path, and fetch or delete mails by full
 * path or from Outlook toolbar mail-action records. Unlike the EWS interface, it returns the
 * concrete ExOleDbMailboxFolder and ExOleDbMailboxMail types and addresses items by path rather
 * than by ID.
 */
using System;
using System.Data.OleDb;
using ADODB;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Distributed;

using PellaLor.Exchange.UserDirectory;


namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
    internal interface IExOleDbInteraction : IMailboxInteraction
    {
        Boolean GetJunkEmailMoveStamp(out Int32 junkEmailMoveStamp);

        ExOleDbMailboxFolder GetFolder(MailboxFolderTypeEnum type, Boolean entryIdRequired);
        ExOleDbMailboxFolder GetFolder(String fullpath, Boolean createIfNotExist, Boolean entryIdRequired);

        AutoDisposableList<IMailboxMail> GetMailsFromIDs(System.Collections.Generic.List<PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType);
        /// <summary>
        /// Same lookup as the overload above, with an explicit searchDeep flag; both take the
        /// folder type that the mails are looked up in.
        /// </summary>
        AutoDisposableList<IMailboxMail> GetMailsFromIDs(System.Collections.Generic.List<PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType, Boolean searchDeep);

        AutoDisposableList<IMailboxMail> GetMails(String[] fullpaths);

        ExOleDbMailboxMail GetMail(String fullpath, String messageID, Boolean searchForMail);
        ExOleDbMailboxMail GetMail(String fullpath);

        Boolean DeleteMails(String[] fullpaths);
    }
}
