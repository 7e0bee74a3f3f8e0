using System;
using System.Collections.Generic;

using PellaLor.Common.Datatypes.Collections;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;
using PellaLor.Exchange.UserDirectory;

using IMailboxMail = PellaLor.Exchange.Platform.Exchange.Server.Operations.IMailboxMail;
using IMailboxFolder = PellaLor.Exchange.Platform.Exchange.Server.Operations.IMailboxFolder;
using PellaLor.Common.Plugin.v1.UserDirectory;
using System.Xml.Serialization;

using OutlookToolbarMailActionInformation = PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Outlook.v4.UserOutlookToolbarMailActionInformation;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.Operations.ExOleDb
{
    /// <summary>
    /// Implementation of the toolbar operations (exoledb version). 
    /// </summary>
    internal sealed class ToolbarOperationsExOleDb : IToolbarServiceOperations
    {

        #region Variables

        /// <summary>
        /// Holds the user.
        /// </summary>
        private IExchangeUser _user = null;

        /// <summary>
        /// Holds the exoledb interaction object(es).
        /// </summary>
        private IExOleDbInteraction _interaction = null;

        #endregion


        #region .ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarOperationsExOleDb"/> class.
        /// </summary>
        private ToolbarOperationsExOleDb()
        {
            // Disable empty constructor
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarOperationsExOleDb"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="interaction">The exoledb interaction object.</param>
        internal ToolbarOperationsExOleDb(IExchangeUser user, IExOleDbInteraction interaction)
        {
            this._user = user;
            this._interaction = interaction;
        }

        #endregion


        #region GetMessagesFromOWAIDs

        /// <summary>
        /// Gets the messages (using message ids).
        /// </summary>
        /// <param name="folderID">The folder ID.</param>
        /// <param name="msgIDs">The MSG ids.</param>
        /// <param name="isConversationId">True if msgIDs are actually conversationIds.</param>
        /// <returns>The messages.</returns>
        public AutoDisposableList<IMailboxMail> GetMessagesFromOWAIDs(string folderID, string[] msgIDs, bool isConversationId)
        {
            AutoDisposableList<IMailboxMail> result;
            IMailboxMail tmpMail;
            // A null id array throws here; an empty one yields an empty list.
            int msgIDsLength = msgIDs.Length;
            // The capacity is the number of requested ids, so the list never grows; ids that
            // resolve to no mail leave it shorter than the input.
            result = new AutoDisposableList<IMailboxMail>(msgIDsLength);
            // The folder id and the conversation flag are not used, so each entry is looked up as
            // a single message id.
            for (int i = 0; i != msgIDsLength; i++)
            {
                tmpMail = this._interaction.GetMail(msgIDs[i]);
                if (tmpMail != null)
                {
                    // The list takes the found mails, so disposing it also releases them; the
                    // caller owns the result.
                    result.Add(tmpMail);
                }
            }
            return result;
        }

        #endregion

        #region GetMessagesFromOutlookEntryIDs

        /// <summary>
        /// The store of Exchange 2000/2003 finds the toolbar's mails by search key and message ID (below), not by entry
        /// IDs alone.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(string[] entryIDs, string[] publicFolderEntryIDs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the messages (using entryids).
        /// </summary>
        /// <param name="mailInformationList">The mail information list.</param>
        /// <param name="folderType">The folder type.</param>
        /// <param name="searchDeep">True to search deep.</param>
        /// <returns>The messages.</returns>
        public AutoDisposableList<IMailboxMail> GetMessagesFromOutlookEntryIDs(List<OutlookToolbarMailActionInformation> mailInformationList, MailboxFolderTypeEnum folderType, bool searchDeep)
        {
            // Lookup, deep search and folder type handling are left entirely to the interaction
            // object.
            return this._interaction.GetMailsFromIDs(mailInformationList, folderType, searchDeep);
        }

        #endregion

        #region GetPrimaryFolderForUser

        /// <summary>
        /// Gets the primary folder for the user. This depends on the type of user.
        /// </summary>
        public IMailboxFolder GetPrimaryFolderForUser()
        {
            IMailboxFolder result;
            // Global public folder users have no inbox of their own, so their primary folder is
            // the root of their public folder path.
            if (this._user.UserType == PellaLor.Common.UserDirectory.UserTypeEnum.GlobalPublicFolder)
            {
                string folderPath;
                // An empty item path yields the path of the folder itself rather than of an item
                // inside it.
                folderPath = ExOleDbPathHelper.FormatPublicFolderItemPath(this._user, string.Empty);
                result = this._interaction.GetFolder(folderPath, false, false);
            }
            else
            {
                // Every other user type gets the mailbox inbox.
                result = this._interaction.GetFolder(MailboxFolderTypeEnum.Inbox, true);
            }
            return result;
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        ///  Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if (this._interaction != null)
            {
                // This class owns the interaction object passed to the constructor and disposes
                // it, so it must not be shared with a longer-lived owner.
                this._interaction.Dispose();
                this._interaction = null;
            }
            this._user = null;
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
