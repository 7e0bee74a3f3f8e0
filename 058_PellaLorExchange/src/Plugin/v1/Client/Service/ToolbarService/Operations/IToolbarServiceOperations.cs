/*
 * Declares disposable toolbar-side lookups that turn client identifiers into mailbox mails. The
 * identifiers can be OWA folder and message or conversation IDs, or Outlook entry IDs with a
 * separate array of public-folder entry IDs. They can also be Outlook toolbar mail-action records
 * together with a folder type and a deep-search flag. The interface also yields the user's primary
 * folder, and lists come back as AutoDisposableList of disposable mails.
 */
using System;
using System.Collections.Generic;

using PellaLor.Common;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Core;
using PellaLor.Common.Net.Distributed;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Datatypes.Collections;

using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.UserDirectory;

using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;

using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations
{
    internal interface IToolbarServiceOperations : IDisposable
    {
        AutoDisposableList<IMailboxMail> GetMessagesFromOWAIDs(String folderID, String[] msgIDs, Boolean isConversationId);
        AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(String[] entryIDs, String[] publicFolderEntryIDs);
        AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(List<UserOutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType, Boolean searchDeep);

        IMailboxFolder GetPrimaryFolderForUser();
    }
}
