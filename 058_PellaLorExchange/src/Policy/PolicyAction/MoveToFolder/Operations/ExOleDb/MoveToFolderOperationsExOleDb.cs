/*
 * Carries out the move-to-folder policy action for one recipient through the ExOleDb mailbox
 * interaction, which the factory selects for Exchange 2000 and 2003 servers. Each public folder
 * operation first takes the target folder type, name and mark-as-read flag from the settings that
 * match the recipient's user type. It then resolves the folder in the redelegate user's mailbox,
 * which is the recipient's own when no redelegate user is given, and disposes the folder in a
 * finally block. The resolved folder path and the junk-email move stamp are cached in the
 * redelegate user's extended properties, and stamps are also shared across instances through the
 * factory's static map. MoveToExchangeFolder either fills in delivery fields on the transaction,
 * adds the mail to another mailbox, or moves an already stored item, and its return value tells
 * the caller whether the mail left the recipient's mailbox.
 */
using System;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.ExOleDb;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations.ExOleDb
{
    /// <summary>
    /// An instance keeps one interaction object, opened in the constructor, for all its operations
    /// and releases it only in Dispose.
    /// </summary>
    internal sealed class MoveToFolderOperationsExOleDb : ExDisposable, IMoveToFolderOperations
    {
        private IExchangeUser _user;
        private ExchangeServerInstance _exchangeServer;
        private MoveToFolderPolicyActionSettings _settings;
        private IExOleDbInteraction _interactionObject;
        /// <summary>
        /// Mailbox that holds the move-to folder; never null after construction when a user is
        /// passed, because the constructor falls back to _user.
        /// </summary>
        private IExchangeUser _redelegateUser = null;
        /// <summary>
        /// True only when a distinct redelegate user was passed; it decides whether mail is kept in
        /// the recipient's mailbox or handed to another one, and whether RetentionDelete runs at
        /// all.
        /// </summary>
        private readonly bool _toBeRedelegated = false;

        private MoveToFolderOperationsExOleDb()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveToFolderOperationsExOleDb"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        internal MoveToFolderOperationsExOleDb(IExchangeUser user, ExchangeServerInstance exchangeServer, MoveToFolderPolicyActionSettings settings, IExchangeUser redelegateUser)
        {
            _user = user;
            _exchangeServer = exchangeServer;
            _settings = settings;
            // With no redelegate user the recipient's own mailbox is used, so later code reads
            // _redelegateUser without null checks.
            if (redelegateUser == null)
            {
                _toBeRedelegated = false;
                _redelegateUser = _user;
            }
            else
            {
                _toBeRedelegated = true;
                _redelegateUser = redelegateUser;
            }
            // The interaction is opened on the redelegate mailbox, not on the recipient's; the as
            // cast leaves the field null if the server returns a different interaction kind.
            _interactionObject = _exchangeServer.GetMailboxInteraction(_redelegateUser) as IExOleDbInteraction;
        }


        /// <summary>
        /// Read from the redelegate user on every access, so the cached folder path and stamp state
        /// live on that user object and outlast this instance.
        /// </summary>
        private ExchangeUserExtendedPropertiesExOleDb ExtendedProperties
        {
            get
            {
                return _redelegateUser.ExtendedProperties as ExchangeUserExtendedPropertiesExOleDb;
            }
        }


        public bool ToBeRedelegated
        {
            get
            {
                return _toBeRedelegated;
            }
        }


        /// <summary>
        /// Looks the folder up without creating it and throws when it cannot be found, so a missing
        /// folder is reported as an error rather than as a zero count.
        /// </summary>
        public uint MoveToExchangeFolderMailItemCount
        {
            get
            {
                ExOleDbMailboxFolder folder = null;
                try
                {
                    bool markAsRead;
                    FolderTypeEnum moveToFolderType;
                    string moveToFolderName;
                    GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

                    folder = GetMoveToFolder(moveToFolderType, moveToFolderName, false) as ExOleDbMailboxFolder;
                    if (folder != null)
                    {
                        return folder.MailItemCount;
                    }
                    else
                    {
                        throw new Exception("Failed to retrieve move to folder for user \"" + _user.Username + "\"");
                    }
                }
                finally
                {
                    if (folder != null)
                    {
                        folder.Dispose();
                        folder = null;
                    }
                }
            }
        }


        /// <summary>
        /// Same lookup as MoveToExchangeFolderMailItemCount: no folder creation, an exception when
        /// the folder is missing, and the folder disposed on every path.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
        {
            ExOleDbMailboxFolder folder = null;
            try
            {
                bool markAsRead;
                FolderTypeEnum moveToFolderType;
                string moveToFolderName;
                GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

                folder = GetMoveToFolder(moveToFolderType, moveToFolderName, false) as ExOleDbMailboxFolder;
                if (folder != null)
                {
                    return folder.GetMailItemPrimitives();
                }
                else
                {
                    throw new Exception("Failed to retrieve move to folder for user \"" + _user.Username + "\"");
                }
            }
            finally
            {
                if (folder != null)
                {
                    folder.Dispose();
                    folder = null;
                }
            }
        }


        /// <summary>
        /// Returns null when the interaction finds no mail for the identity; the mailbox item is
        /// disposed on every path, after its MIME content has been obtained.
        /// </summary>
        public Common.Plugin.v1.IPluginMail GetMail(string identity)
        {
            ExOleDbMailboxMail mailItem = null;
            try
            {
                mailItem = _interactionObject.GetMail(identity);
                if (mailItem != null)
                {
                    return mailItem.GetMimeContent();
                }
            }
            finally
            {
                if (mailItem != null)
                {
                    mailItem.Dispose();
                    mailItem = null;
                }
            }
            return null;
        }


        /// <summary>
        /// Copies the needed parts into plain strings before the finally block disposes the mail; a
        /// body string stays null when the mail lacks that part, while the headers are always read.
        /// </summary>
        public MailItemPrimitiveContent GetMailContent(string identity)
        {
            Common.Plugin.v1.IPluginMail mail = null;
            try
            {
                mail = GetMail(identity);
                if (mail != null)
                {
                    string htmlPartString = null;
                    string textPartString = null;
                    string allHeadersString = null;
                    if (mail.HasHtmlBody) { htmlPartString = mail.HtmlBody; }
                    if (mail.HasTextBody) { textPartString = mail.TextBody;  }
                    allHeadersString = mail.AllHeaders.GetAsText();
                    return new MailItemPrimitiveContent(htmlPartString, textPartString, allHeadersString);
                }
            }
            finally
            {
                if (mail != null)
                {
                    mail.Dispose();
                    mail = null;
                }
            }
            return null;
        }


        /// <summary>
        /// Settings are chosen by the recipient's type (_user), with the mailbox settings used for
        /// every type other than public folder and mail-enabled contact; only MoveToExchangeFolder
        /// uses markAsRead.
        /// </summary>
        private void GetMoveToSettings(out bool markAsRead, out FolderTypeEnum moveToFolderType, out string moveToFolderName)
        {
            if (_user.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
            {
                moveToFolderType = _settings.PublicFolderMoveToFolderType;
                moveToFolderName = _settings.PublicFolderMoveToFolderName;
                markAsRead = _settings.PublicFolderMarkAsRead;
            }
            else if (_user.UserType == Common.UserDirectory.UserTypeEnum.MailEnabledContact)
            {
                moveToFolderType = _settings.ContactMoveToFolderType;
                moveToFolderName = _settings.ContactMoveToFolderName;
                markAsRead = _settings.ContactMarkAsRead;
            }
            else
            {
                moveToFolderType = _settings.MailboxMoveToFolderType;
                moveToFolderName = _settings.MailboxMoveToFolderName;
                markAsRead = _settings.MailboxMarkAsRead;
            }
        }


        /// <summary>
        /// Returns the folder or null; null means no branch matched or the interaction found
        /// nothing, which callers either turn into an exception or skip. Callers dispose the
        /// returned folder.
        /// </summary>
        private IMailboxFolder GetMoveToFolder(FolderTypeEnum moveToFolderType, string moveToFolderName, Boolean createIfDontExist)
        {
            IMailboxFolder moveToFolder = null;
            try
            {
                ExchangeUserExtendedPropertiesExOleDb extendedProperties = ExtendedProperties;

                // A path cached by an earlier lookup bypasses the settings entirely, so a
                // different folder type or name has no effect for this user while the path is
                // cached; createIfDontExist still applies to it.
                String moveToFolderPath = extendedProperties.MoveToFolderPath;
                if (!String.IsNullOrEmpty(moveToFolderPath))
                {
                    return _interactionObject.GetFolder(moveToFolderPath, createIfDontExist, false);
                }
                
                // This test uses the redelegate user's type: a public-folder target ignores
                // moveToFolderType and always uses the named item path inside that public folder.
                if (_redelegateUser.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
                {
                    String publicFolderItemsPath = ExOleDbPathHelper.FormatPublicFolderItemPath(_redelegateUser, moveToFolderName);
                    moveToFolder = _interactionObject.GetFolder(publicFolderItemsPath, createIfDontExist, false);
                }
                else if (moveToFolderType == FolderTypeEnum.PellaLorFolder)
                {
                    // Unlike the Custom branch, this path is built by the path helper from the
                    // server version, the mailbox and the name, rather than nested under Inbox.
                    string moveToFolderFullPath = ExOleDbPathHelper.FormatItemPath(_exchangeServer.ExchangeVersion, _redelegateUser, moveToFolderName);
                    moveToFolder = _interactionObject.GetFolder(moveToFolderFullPath, createIfDontExist, false);
                }
                else if (moveToFolderType == FolderTypeEnum.Custom)
                {
                    // Custom folders live under Inbox: the Inbox is opened only to read its full
                    // path and then disposed, and the child is opened by appending "/" and the
                    // name, so an Inbox path ".../Inbox" with name "Quarantine" gives
                    // ".../Inbox/Quarantine".
                    moveToFolder = _interactionObject.GetFolder(MailboxFolderTypeEnum.Inbox, false);
                    if (moveToFolder != null)
                    {
                        string moveToFolderFullPath = (moveToFolder as ExOleDbMailboxFolder).FullPath + "/" + moveToFolderName;
                        moveToFolder.Dispose();
                        moveToFolder = _interactionObject.GetFolder(moveToFolderFullPath, createIfDontExist, false);
                    }
                }
                // little hack for Exchange 2003 support
                else if (moveToFolderType == FolderTypeEnum.JunkEmail)
                {
                    // This branch tests the moveToFolderType argument, so it follows the
                    // setting chosen for the recipient's own user type.
                    moveToFolder = _interactionObject.GetFolder(MailboxFolderTypeEnum.JunkMailFolder, false);
                }
                
                // Caching the full path sends later lookups for this redelegate user straight to
                // the cached-path branch above.
                if (moveToFolder != null)
                {
                    extendedProperties.MoveToFolderPath = (moveToFolder as ExOleDbMailboxFolder).FullPath;
                    return moveToFolder;
                }
            }
            catch (Exception)
            {
                // Disposes a folder that was already obtained before rethrowing, since the caller
                // receives no reference to it.
                if (moveToFolder != null)
                {
                    moveToFolder.Dispose();
                    moveToFolder = null;
                }
                throw;
            }
            // Reached when no branch matched the folder type or the lookup returned null.
            return null;
        }

        
        /// <summary>
        /// Unlike the other folder operations, this one creates the folder when it is missing;
        /// failing to obtain it throws, and success returns _toBeRedelegated.
        /// </summary>
        public bool MoveToExchangeFolder(ExchangeMailTransaction transaction)
        {
            ExOleDbMailboxFolder moveToFolder = null;
            try
            {
                bool markAsRead;
                FolderTypeEnum moveToFolderType;
                string moveToFolderName;
                GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

                moveToFolder = GetMoveToFolder(moveToFolderType, moveToFolderName, true) as ExOleDbMailboxFolder;
                if (moveToFolder != null)
                {
                    // int.MinValue with the defined flag false stands for no stamp; both values
                    // are always passed together, to the transaction, to AddMail or to
                    // SetBypassSCL.
                    int junkEmailMoveStamp = int.MinValue;
                    bool junkEmailMoveStampDefined = false;
                    ExchangeUserExtendedPropertiesExOleDb extendedProperties = ExtendedProperties;

                    // Stamps are fetched only when AddJunkEmailMoveStamp is configured, and never
                    // when the target mailbox is a public folder.
                    if (ExchangeConfiguration.AddJunkEmailMoveStamp && _redelegateUser.UserType != Common.UserDirectory.UserTypeEnum.PublicFolder)
                    {
                        // The state on the user acts as a retry counter: ValueExists reuses the
                        // cached stamp, Unknown and FirstRetrievalFailed query the mailbox, and
                        // after SecondRetrievalFailed the mailbox is no longer queried.
                        if (extendedProperties.JunkEmailMoveStampDefined == JunkEmailMoveStampStateEnum.ValueExists)
                        {
                            junkEmailMoveStamp = extendedProperties.JunkEmailMoveStamp;
                            junkEmailMoveStampDefined = true;
                        }
                        else if (extendedProperties.JunkEmailMoveStampDefined != JunkEmailMoveStampStateEnum.SecondRetrievalFailed)
                        {
                            // A successful query is cached both on the user and in the factory's
                            // static map under the user's UniqueID, so other instances can reuse
                            // it even when their own query fails.
                            if (_interactionObject.GetJunkEmailMoveStamp(out junkEmailMoveStamp))
                            {
                                extendedProperties.JunkEmailMoveStamp = junkEmailMoveStamp;
                                extendedProperties.JunkEmailMoveStampDefined = JunkEmailMoveStampStateEnum.ValueExists;
                                MoveToFolderOperationsFactory.JunkEmailMoveStampMap.Add(_redelegateUser.UniqueID, junkEmailMoveStamp);
                                junkEmailMoveStampDefined = true;
                            }
                            else
                            {
                                // Each failure moves the state one step, Unknown to
                                // FirstRetrievalFailed and then to SecondRetrievalFailed, and
                                // falls back to any stamp another instance stored in the shared
                                // map; for example, two failed calls with an empty map leave the
                                // stamp undefined and stop further queries.
                                switch (extendedProperties.JunkEmailMoveStampDefined)
                                {
                                    case JunkEmailMoveStampStateEnum.Unknown:
                                        extendedProperties.JunkEmailMoveStampDefined = JunkEmailMoveStampStateEnum.FirstRetrievalFailed;
                                        junkEmailMoveStampDefined = MoveToFolderOperationsFactory.JunkEmailMoveStampMap.TryGetValue(_redelegateUser.UniqueID, out junkEmailMoveStamp);
                                        break;
                                    case JunkEmailMoveStampStateEnum.FirstRetrievalFailed:
                                        extendedProperties.JunkEmailMoveStampDefined = JunkEmailMoveStampStateEnum.SecondRetrievalFailed;
                                        junkEmailMoveStampDefined = MoveToFolderOperationsFactory.JunkEmailMoveStampMap.TryGetValue(_redelegateUser.UniqueID, out junkEmailMoveStamp);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Once two retrievals have failed, only the shared map is checked.
                            junkEmailMoveStampDefined = MoveToFolderOperationsFactory.JunkEmailMoveStampMap.TryGetValue(_redelegateUser.UniqueID, out junkEmailMoveStamp);
                        }
                    }

                    // New mail not yet stored in Exchange is either routed through the transaction
                    // or written straight into the other mailbox; a stored item is handled only
                    // when its ParentFolderID differs case-insensitively from the target path, so
                    // mail already in the folder is left unchanged.
                    if (!transaction.IsMailExistingExchangeItem)
                    {
                        if (!_toBeRedelegated)
                        {
                            // In the recipient's own mailbox the write happens later: the
                            // transaction gets an .eml path inside the folder plus the stamp, and
                            // MarkAsRead is set only when requested, otherwise keeping its current
                            // value.
                            transaction.MoveMailToPath = ExOleDbPathHelper.CreateEmlPath(moveToFolder.FullPath);
                            if (markAsRead)
                            {
                                transaction.MarkAsRead = (markAsRead) ? TriState.True : TriState.False;
                            }
                            transaction.JunkEmailMoveStamp = junkEmailMoveStamp;
                            transaction.JunkEmailMoveStampDefined = junkEmailMoveStampDefined;
                        }
                        else
                        {
                            // A redelegated new mail is added to the other mailbox's folder right
                            // away, and always as read, whatever the markAsRead setting.
                            moveToFolder.AddMail(
                                transaction.Mail,
                                true /*isRead*/,
                                ExchangeConfiguration.AddSCLHeader,
                                junkEmailMoveStamp,
                                junkEmailMoveStampDefined
                                );
                        }
                    }
                    else if (!Common.Functions.StringCompareIgnoreCase(transaction.MailboxMail.ParentFolderID, moveToFolder.FullPath))
                    {
                        // mail has changed folder since initial processing of user mailbox

                        // set changed headers if mail was modified
                        if (transaction.Mail.Modified)
                        {
                            // Changes made during processing are written back before the move: the
                            // whole MIME content when the body changed, otherwise only the
                            // modified headers.
                            if (transaction.Mail.HasBodyBeenModified)
                            {
                                transaction.MailboxMail.SetMimeContent(transaction.Mail);
                            }
                            else
                            {
                                (transaction.MailboxMail as ExOleDbMailboxMail).SetHeaders<MailHeaderItem>(transaction.Mail.AllHeaders.GetModifiedHeaders());
                            }
                        }

                        // mark as read if so desired
                        if (markAsRead)
                        {
                            transaction.MailboxMail.IsRead = true;
                        }
                        // Within the same mailbox a move is enough; the deleted-item recovery flag
                        // is passed as true.
                        if (!_toBeRedelegated)
                        {
                            // move mail item to folder within users exchange mailbox
                            transaction.MailboxMail.MoveToFolder(moveToFolder, true /*allowToRecoverDeletedItem*/);

                            // apply junk mail move stamp if need be
                            if (ExchangeConfiguration.AddSCLHeader)
                            {
                                // The stamp gathered above is applied to the moved item only when
                                // AddSCLHeader is configured.
                                transaction.MailboxMail.SetBypassSCL(junkEmailMoveStamp, junkEmailMoveStampDefined);
                            }
                        }
                        else
                        {
                            // move mail item to other mailbox
                            IMailboxMail otherMailboxMail = transaction.MailboxMail.MoveToOtherMailbox(moveToFolder);

                            // apply junk mail move stamp if need be
                            if (otherMailboxMail != null)
                            {
                                // The item returned by MoveToOtherMailbox gets the stamp and is
                                // disposed here; the original is deleted from the recipient's
                                // mailbox afterwards whether or not an item was returned.
                                if (ExchangeConfiguration.AddSCLHeader)
                                {
                                    otherMailboxMail.SetBypassSCL(junkEmailMoveStamp, junkEmailMoveStampDefined);
                                }
                                otherMailboxMail.Dispose();
                                otherMailboxMail = null;
                            }

                            // remove mail item from original mailbox
                            transaction.MailboxMail.Delete();
                        }
                    }

                    // True tells the caller the mail was sent to another mailbox instead of being
                    // kept in the recipient's.
                    return _toBeRedelegated;
                }
                else
                {
                    throw new Exception("Failed to retrieve move to folder for user \"" + _user.Username + "\"");
                }
            }
            finally
            {
                if (moveToFolder != null)
                {
                    moveToFolder.Dispose();
                    moveToFolder = null;
                }
            }
        }


        /// <summary>
        /// Does nothing for a redelegated instance; otherwise deletes mails older than
        /// retentionDays from the existing folder, and does nothing when no folder is found.
        /// </summary>
        public void RetentionDelete(int retentionDays)
        {
            if (!_toBeRedelegated)
            {
                IMailboxFolder moveToFolder = null;
                try
                {
                    bool markAsRead;
                    FolderTypeEnum moveToFolderType;
                    string moveToFolderName;
                    GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

                    moveToFolder = GetMoveToFolder(moveToFolderType, moveToFolderName, false);
                    if (moveToFolder != null)
                    {
                        moveToFolder.DeleteMailsOlderThanDays(retentionDays);
                    }
                }
                finally
                {
                    if (moveToFolder != null)
                    {
                        moveToFolder.Dispose();
                        moveToFolder = null;
                    }
                }
            }
        }


        /// <summary>
        /// Clears the folder without creating it; unlike RetentionDelete it also runs for a
        /// redelegated instance, on the other mailbox's folder.
        /// </summary>
        public void EmptyMoveToFolder()
        {
            IMailboxFolder moveToFolder = null;
            try
            {
                bool markAsRead;
                FolderTypeEnum moveToFolderType;
                string moveToFolderName;
                GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

                moveToFolder = GetMoveToFolder(moveToFolderType, moveToFolderName, false);
                if (moveToFolder != null)
                {
                    moveToFolder.EmptyFolder();
                }
            }
            finally
            {
                if (moveToFolder != null)
                {
                    moveToFolder.Dispose();
                    moveToFolder = null;
                }
            }
        }


        /// <summary>
        /// Passes the identifiers straight to the interaction opened on the redelegate mailbox.
        /// </summary>
        public void DeleteEmails(String[] identifiers)
        {
            _interactionObject.DeleteMails(identifiers);
        }


        /// <summary>
        /// The destination is resolved only when at least one mail is found and otherwise stays
        /// null; neither the returned list nor the destination folder is disposed here.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForUnblock(string[] msgIDs, out IMailboxFolder destinationFolder)
        {
            destinationFolder = null;
            AutoDisposableList<IMailboxMail> mailList = _interactionObject.GetMails(msgIDs);
            if (mailList != null && mailList.Count > 0)
            {
                // The destination follows the recipient's own type and entry: a public folder's
                // base item path, built with an empty name, or the Inbox.
                if (_user.UserType == Common.UserDirectory.UserTypeEnum.PublicFolder)
                {
                    string publicFolderItemsPath = ExOleDbPathHelper.FormatPublicFolderItemPath(_user, string.Empty);
                    destinationFolder = _interactionObject.GetFolder(publicFolderItemsPath, false, false);
                }
                else
                {
                    destinationFolder = _interactionObject.GetFolder(MailboxFolderTypeEnum.Inbox, true);
                }
                // A found mail without a destination is an error, so mails are never returned
                // without a folder to put them in.
                if (destinationFolder == null)
                {
                    throw new Exception("MoveToFolder :: GetMailsForUnblock :: Unable to retrieve primary folder for user \"" + _user.Username + "\"");
                }
            }
            return mailList;
        }


        /// <summary>
        /// Only the interaction object opened in the constructor is disposed; the user, server and
        /// settings references are just dropped, whatever the disposing flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _user = null;
            _exchangeServer = null;
            _settings = null;
            _redelegateUser = null;
            if (_interactionObject != null)
            {
                _interactionObject.Dispose();
                _interactionObject = null;
            }
        }
    }
}
