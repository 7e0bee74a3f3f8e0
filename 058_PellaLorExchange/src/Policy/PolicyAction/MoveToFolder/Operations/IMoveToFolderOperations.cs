/*
 * Declares disposable operations for the move-to-folder policy action. It moves a transaction's
 * mail into an Exchange folder and deletes mail past a retention age. It then lists, reads,
 * deletes or empties the folder's contents by identity. GetMailsForUnblock returns the matching
 * mails and hands back the destination folder through an out parameter.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Datatypes.Collections;

using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Processing.Transaction;

using PellaLor.Common.Plugin.v1;

using PellaLor.Exchange.Platform.Exchange.Server.Operations;


namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations
{
    internal interface IMoveToFolderOperations : IDisposable
    {
        Boolean MoveToExchangeFolder(PellaLor.Exchange.Processing.ExchangeMailTransaction transaction);
        void RetentionDelete(Int32 retentionDays);
        
        Boolean ToBeRedelegated { get; }
        UInt32 MoveToExchangeFolderMailItemCount { get;}
        MailItemPrimitiveList GetMailItemPrimitives();
        MailItemPrimitiveContent GetMailContent(String identity);
        IPluginMail GetMail(String identity);
        
        void EmptyMoveToFolder();
        void DeleteEmails(String[] identifiers);

        AutoDisposableList<IMailboxMail> GetMailsForUnblock(String[] msgIDs, out IMailboxFolder destinationFolder);
    }
}
