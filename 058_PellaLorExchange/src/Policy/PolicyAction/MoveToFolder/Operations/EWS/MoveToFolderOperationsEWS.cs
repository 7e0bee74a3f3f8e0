/*
 * Moves mail into a configured destination folder of an Exchange mailbox or public folder over
 * EWS, and reads, counts, prunes, empties or unblocks what that folder holds. The constructor
 * binds one mail interaction object to either the delegate user or the original user, and every
 * folder and mail call goes through it. Each public operation first picks the folder type, name
 * and mark-as-read flag from the settings by the original user's type, then resolves the folder
 * with GetMoveToFolder. GetMoveToFolder finds, creates and caches the folder by its ID and parent
 * ID in the redelegate user's extended properties. Folder objects it returns are disposed by the
 * calling operation.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Platform.Exchange.Server.Operations.EWS;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations.EWS
{
    internal sealed class MoveToFolderOperationsEWS : ExDisposable, IMoveToFolderOperations
    {
        /// <summary>
        /// The original user whose mail is processed; its type picks the settings in
        /// GetMoveToSettings and its name appears in error messages.
        /// </summary>
        IExchangeUser _user;
        ExchangeServerInstance _exchangeServer;
        IEWSInteraction _redelegateInteractionObject;
        MoveToFolderPolicyActionSettings _settings;
        /// <summary>
        /// The user whose mailbox or public folder actually holds the move-to folder; the same
        /// object as _user when no delegate was given, so the extended properties and UserType
        /// checks always have a user to read.
        /// </summary>
        IExchangeUser _redelegateUser;
        /// <summary>
        /// Set once in the constructor: true only when a separate delegate user was passed in.
        /// </summary>
        readonly bool _toBeRedelegated;

        /// <summary>
        /// Private and empty, so instances can only be built through the constructor that takes the
        /// user, server, settings and delegate.
        /// </summary>
        private MoveToFolderOperationsEWS()
        {
        }

        internal MoveToFolderOperationsEWS(IExchangeUser user, ExchangeServerInstance exchangeServer, MoveToFolderPolicyActionSettings settings, IExchangeUser redelegateUser)
        {
            _user = user;
            _exchangeServer = exchangeServer;
            _settings = settings;

            // A null redelegateUser means no redelegation, and _redelegateUser falls back to the
            // original user so later code never has to test for null.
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
            // Either branch ends with an interaction object for the mailbox that owns the move-to
            // folder; the result of the "as" cast is null if the server hands back a non-EWS
            // interaction.
            if (_toBeRedelegated)
            {
                _redelegateInteractionObject = _exchangeServer.GetMailboxInteraction(_redelegateUser) as IEWSInteraction;
            }
            else
            {
                _redelegateInteractionObject = _exchangeServer.GetMailboxInteraction(user) as IEWSInteraction;
            }
        }

        /// <summary>
        /// Per-user cache of the move-to folder ID, its parent ID and the junk email move stamp,
        /// taken from the redelegate user so the cache follows the mailbox that holds the folder.
        /// </summary>
        ExchangeUserExtendedPropertiesEWS ExtendedProperties
        {
            get
            {
                return _redelegateUser.ExtendedProperties as ExchangeUserExtendedPropertiesEWS;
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
        /// Passes true to GetMoveToFolder, so reading the count creates the move-to folder if it
        /// does not exist yet; a null folder, as for a folder type that GetMoveToFolder does not
        /// handle, becomes an exception.
        /// </summary>
        public uint MoveToExchangeFolderMailItemCount
        {
            get
            {
                IMailboxFolder moveToFolder = null;
                try
                {
                    bool markAsRead;
                    FolderTypeEnum moveToFolderType;
                    string moveToFolderName;

                    GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);
                    moveToFolder = GetMoveToFolder(moveToFolderType, moveToFolderName, true);
                    if (moveToFolder != null)
                    {
                        return moveToFolder.MailItemCount;
                    }
                    else
                    {
                        throw new Exception("Failed to retrieve move-to-folder for user \"" + _user.Username + "\"");
                    }
                }
                finally
                {
                    // The folder is disposed in finally, so it is released even after the count
                    // has been returned or an exception thrown.
                    if (moveToFolder != null)
                    {
                        moveToFolder.Dispose();
                        moveToFolder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Looks the single identity up in the delegate-or-user mailbox and returns the MIME
        /// content of the first hit, or null when nothing is found; the list of mailbox items is
        /// disposed when the using block ends, and the caller disposes the returned mail.
        /// </summary>
        public IPluginMail GetMail(string identity)
        {
            using (AutoDisposableList<IMailboxMail> mailboxMails = _redelegateInteractionObject.GetMails(new string[] { identity }, true))
            {
                if (mailboxMails != null && mailboxMails.Count > 0)
                {
                    return mailboxMails[0].GetMimeContent();
                }
            }

            return null;
        }

        /// <summary>
        /// Reduces a mail to its HTML body, text body and full header text; a body stays null when
        /// the mail lacks it, and null is returned when GetMail finds no mail.
        /// </summary>
        public MailItemPrimitiveContent GetMailContent(string identity)
        {
            using (IPluginMail mail = GetMail(identity))
            {
                if (mail != null)
                {
                    string htmlBody = null;
                    string textBody = null;
                    string allHdr = null;
                    if (mail.HasHtmlBody)
                    {
                        htmlBody = mail.HtmlBody;
                    }
                    if (mail.HasTextBody)
                    {
                        textBody = mail.TextBody;
                    }
                    allHdr = mail.AllHeaders.GetAsText();

                    return new MailItemPrimitiveContent(htmlBody, textBody, allHdr);
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the count property, passes false so a missing folder is never created; if it is
        /// missing the method throws instead of returning an empty list.
        /// </summary>
        public MailItemPrimitiveList GetMailItemPrimitives()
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
                    return moveToFolder.GetMailItemPrimitives();
                }
                else
                {
                    throw new Exception("Failed to retrieve move-to-folder for user \"" + _user.Username + "\"");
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
        /// Returns the folder whose ID is cached in the extended properties only while it still
        /// sits under the cached parent and still has the expected display name. When the folder
        /// has moved, been renamed or can no longer be fetched, both cached IDs are cleared and
        /// null is returned, so the caller falls back to searching by name. With no cached ID
        /// nothing is looked up and null is returned.
        /// </summary>
        IMailboxFolder GetPredefinedMoveToFolder(string moveToFolderName)
        {
            IMailboxFolder moveToFolder = null;
            ExchangeUserExtendedPropertiesEWS userExtProps = ExtendedProperties;

            if (!string.IsNullOrEmpty(userExtProps.MoveToFolderID))
            {
                moveToFolder = _redelegateInteractionObject.GetFolder(userExtProps.MoveToFolderID);
                if (moveToFolder != null)
                {
                    // A folder whose ParentFolderID differs from the cached parent ID or whose
                    // DisplayName no longer matches counts as stale; it is disposed here so only a
                    // valid folder is ever returned.
                    if ((userExtProps.MoveToFolderParentID != moveToFolder.ParentFolderID) ||
                        (moveToFolder.DisplayName != moveToFolderName))
                    {
                        userExtProps.MoveToFolderID = null;
                        userExtProps.MoveToFolderParentID = null;

                        moveToFolder.Dispose();
                        moveToFolder = null;
                    }
                }
                else
                {
                    userExtProps.MoveToFolderID = null;
                    userExtProps.MoveToFolderParentID = null;
                }
            }

            return moveToFolder;
        }

        //Folder names can only be (moveToFolderType==Custom/PellaLorFolder), and not (moveToFolderType==InboxRule) -- since this concerns the moveto folder to move-mail-to
        IMailboxFolder GetMoveToFolder(FolderTypeEnum moveToFolderType, string moveToFolderName, bool createIfDontExist)
        {
            IMailboxFolder moveToFolder = null;
            IMailboxFolder parentFolder = null;
            // Two attempts in all. Example: first failure takes retryCount from 2 to 1 and sleeps;
            // a second failure takes it to 0 and rethrows, so the loop ends by return or by throw.
            int retryCount = 1 + 1;//1 retry

            do
            {
                try
                {
                    ExchangeUserExtendedPropertiesEWS userExtProps = ExtendedProperties;

                    // The branch is chosen by the redelegate user's type, while GetMoveToSettings
                    // chooses by the original user's type.
                    if (_redelegateUser.UserType == UserTypeEnum.Public)
                    {
                        moveToFolder = GetPredefinedMoveToFolder(moveToFolderName);
                        if (moveToFolder == null)
                        {
                            string fullpath;
                            // The public folder for the user becomes the parent, and fullpath is
                            // its path as used for the owner-rights calls below.
                            if (_redelegateInteractionObject.GetPublicFolder(_redelegateUser, out parentFolder, out fullpath) == true)
                            {
                                moveToFolder = parentFolder.GetSubFolder(moveToFolderName);
                                if (moveToFolder == null)
                                {
                                    if (createIfDontExist == true)
                                    {
                                        // Before a subfolder is added on Exchange 2007, 2010,
                                        // 2013, 2016 or 2019, owner rights on the public folder
                                        // path are granted through the version-specific server
                                        // class; a false result aborts with an exception. Any
                                        // other version goes straight to AddFolder.
                                        if (_exchangeServer.ExchangeVersion == ExchangeServerVersionEnum.Exchange2007)
                                        {
                                            if (((ExchangeServer2007Instance)_exchangeServer).AddPublicFolderOwnerRights(fullpath) == false)
                                            {
                                                throw new Exception("Failed to set Owner rights on Ex2007 public folder \"" + _redelegateUser.Name + "\" ; fullpath \"" + fullpath + "\"");
                                            }
                                        }
                                        else if (_exchangeServer.ExchangeVersion == ExchangeServerVersionEnum.Exchange2010)
                                        {
                                            if (((ExchangeServer2010Instance)_exchangeServer).AddPublicFolderOwnerRights(fullpath) == false)
                                            {
                                                throw new Exception("Failed to set Owner rights on Ex2010 public folder \"" + _redelegateUser.Name + "\" ; fullpath \"" + fullpath + "\"");
                                            }
                                        }
                                        else if (_exchangeServer.ExchangeVersion == ExchangeServerVersionEnum.Exchange2013)
                                        {
                                            if (((ExchangeServer2013Instance)_exchangeServer).AddPublicFolderOwnerRights(fullpath) == false)
                                            {
                                                throw new Exception("Failed to set Owner rights on Ex2013 public folder \"" + _redelegateUser.Name + "\" ; fullpath \"" + fullpath + "\"");
                                            }
                                        }
										 else if (_exchangeServer.ExchangeVersion == ExchangeServerVersionEnum.Exchange2016)
                                        {
                                            if (((ExchangeServer2016Instance)_exchangeServer).AddPublicFolderOwnerRights(fullpath) == false)
                                            {
                                                throw new Exception("Failed to set Owner rights on Ex2016 public folder \"" + _redelegateUser.Name + "\" ; fullpath \"" + fullpath + "\"");
                                            }
                                        }
                                        else if (_exchangeServer.ExchangeVersion == ExchangeServerVersionEnum.Exchange2019)
                                        {
                                            if (((ExchangeServer2019Instance)_exchangeServer).AddPublicFolderOwnerRights(fullpath) == false)
                                            {
                                                throw new Exception("Failed to set Owner rights on Ex2019 public folder \"" + _redelegateUser.Name + "\" ; fullpath \"" + fullpath + "\"");
                                            }
                                        }
                                        moveToFolder = parentFolder.AddFolder(moveToFolderName);
                                        if (moveToFolder == null)
                                        {
                                            throw new Exception("MovetoExchangeFolderEWS :: Failed to create subfolder \"" + moveToFolderName + "\" in public folder \"" + _redelegateUser.Username + "\"");
                                        }
                                    }
                                }
                                // Caching the folder and parent IDs lets the next call reuse the
                                // folder through GetPredefinedMoveToFolder; the parent ID stored
                                // here is what that method compares against ParentFolderID.
                                if (moveToFolder != null)
                                {
                                    userExtProps.MoveToFolderID = moveToFolder.ID;
                                    userExtProps.MoveToFolderParentID = parentFolder.ID;
                                }
                            }
                            else
                            {
                                throw new Exception("Failed to retrieve public folder \"" + _redelegateUser.Username + "\"");
                            }
                        }
                    }
                    else
                    {
                        if ((moveToFolderType == FolderTypeEnum.PellaLorFolder) || (moveToFolderType == FolderTypeEnum.Custom))
                        {
                            moveToFolder = GetPredefinedMoveToFolder(moveToFolderName);
                            if (moveToFolder == null)
                            {
                                // Both folder kinds start from the Inbox. A PellaLorFolder uses
                                // the Inbox's parent: the Inbox object is disposed and replaced by
                                // that parent, so finally releases only the folder still held.
                                parentFolder = _redelegateInteractionObject.GetFolder(MailboxFolderTypeEnum.Inbox);
                                if (parentFolder != null)
                                {
                                    // A PellaLorFolder is created beside the Inbox, under the
                                    // Inbox's parent. A Custom folder is created inside the Inbox.
                                    if (moveToFolderType == FolderTypeEnum.PellaLorFolder)
                                    {
                                        IMailboxFolder grandParentFolder = _redelegateInteractionObject.GetFolder(parentFolder.ParentFolderID);
                                        if (grandParentFolder != null)
                                        {
                                            parentFolder.Dispose();
                                            parentFolder = grandParentFolder;
                                        }
                                        else
                                        {
                                            throw new Exception("Failed to retrieve parent folder of inbox in mailbox \"" + _redelegateUser.Username + "\"");
                                        }
                                    }
                                    else
                                    {
                                        //NOOP
                                    }

                                    moveToFolder = parentFolder.GetSubFolder(moveToFolderName);
                                    // With createIfDontExist false a missing folder leaves
                                    // moveToFolder null and nothing is cached, so read-only
                                    // callers see no folder.
                                    if (moveToFolder == null)
                                    {
                                        if (createIfDontExist == true)
                                        {
                                            moveToFolder = parentFolder.AddFolder(moveToFolderName);
                                            if (moveToFolder == null)
                                            {
                                                throw new Exception("Failed to create subfolder \"" + moveToFolderName + "\" in mailbox of \"" + _user.Username + "\"");
                                            }
                                        }
                                    }
                                    if (moveToFolder != null)
                                    {
                                        userExtProps.MoveToFolderID = moveToFolder.ID;
                                        userExtProps.MoveToFolderParentID = parentFolder.ID;
                                    }
                                }
                            }
                        }
                        else if (moveToFolderType == FolderTypeEnum.JunkEmail)
                        {
                            // The junk folder is fetched fresh on each call and its ID is not
                            // stored in the extended properties.
                            moveToFolder = _redelegateInteractionObject.GetFolder(MailboxFolderTypeEnum.JunkMailFolder);
                        }
                    }

                    return moveToFolder;
                }
                catch (Exception)
                {
                    // A partly obtained folder is released before either retrying or rethrowing,
                    // so a failed attempt leaves no open folder behind.
                    if (moveToFolder != null)
                    {
                        moveToFolder.Dispose();
                        moveToFolder = null;
                    }
                    if (--retryCount <= 0)
                    {
                        throw;
                    }
                    else
                    {
                        // Waits a random short delay drawn by GlobalRandomNumber.Next(50, 150)
                        // before the single retry.
                        System.Threading.Thread.Sleep(GlobalRandomNumber.Next(50, 150));
                    }
                }
                finally
                {
                    // The parent folder is only needed to find or create the child and to read its
                    // ID, so it is disposed on every exit path, including the successful return.
                    if (parentFolder != null)
                    {
                        parentFolder.Dispose();
                        parentFolder = null;
                    }
                }
            } while (retryCount > 0);

            return null;
        }

        /// <summary>
        /// Public users get the public-folder settings, contacts the contact settings, and every
        /// other type, including unknown ones, the mailbox settings.
        /// </summary>
        void GetMoveToSettings(out bool markAsRead, out FolderTypeEnum moveToFolderType, out string moveToFolderName)
        {
            switch (_user.UserType)
            {
                case UserTypeEnum.Public:
                    moveToFolderType = _settings.PublicFolderMoveToFolderType;
                    moveToFolderName = _settings.PublicFolderMoveToFolderName;
                    markAsRead = _settings.PublicFolderMarkAsRead;
                    break;

                case UserTypeEnum.Contact:
                    moveToFolderType = _settings.ContactMoveToFolderType;
                    moveToFolderName = _settings.ContactMoveToFolderName;
                    markAsRead = _settings.ContactMarkAsRead;
                    break;

                default:
                    moveToFolderType = _settings.MailboxMoveToFolderType;
                    moveToFolderName = _settings.MailboxMoveToFolderName;
                    markAsRead = _settings.MailboxMarkAsRead;
                    break;
            }
        }

        /// <summary>
        /// Puts the transaction's mail into the move-to folder, creating the folder if needed, and
        /// returns whether the mail went to a delegate mailbox. New mail is added as a new item; an
        /// existing item already in the target folder is left untouched.
        /// </summary>
        public bool MoveToExchangeFolder(ExchangeMailTransaction transaction)
        {
            bool markAsRead;
            FolderTypeEnum moveToFolderType;
            string moveToFolderName;

            GetMoveToSettings(out markAsRead, out moveToFolderType, out moveToFolderName);

            using (IMailboxFolder moveToFolder = GetMoveToFolder(moveToFolderType, moveToFolderName, true))
            {
                if (moveToFolder != null)
                {
                    int jeStamp = int.MinValue;
                    bool jeStampDefined = false;
                    ExchangeUserExtendedPropertiesEWS userExtProps = ExtendedProperties;

                    // The junk email move stamp is looked up only when the configuration asks for
                    // it and the owning user is not a public folder. Sources, in order: the value
                    // cached in the extended properties, the value read from the mailbox, which is
                    // then cached in the properties and the factory map keyed by UniqueID, and
                    // last the factory map alone. If none yields a value, jeStamp stays
                    // int.MinValue and jeStampDefined false.
                    if (ExchangeConfiguration.AddJunkEmailMoveStamp == true && _redelegateUser.UserType != UserTypeEnum.Public)
                    {

                        if (userExtProps.JunkEmailMoveStampDefined == true)
                        {
                            jeStamp = userExtProps.JunkEmailMoveStamp;
                            jeStampDefined = true;
                        }
                        else if (_redelegateInteractionObject.GetJunkEmailMoveStamp(out jeStamp) == true)
                        {
                            userExtProps.JunkEmailMoveStamp = jeStamp;
                            userExtProps.JunkEmailMoveStampDefined = true;
                            MoveToFolderOperationsFactory.JunkEmailMoveStampMap.Add(_redelegateUser.UniqueID, jeStamp);
                            jeStampDefined = true;
                        }
                        else
                        {
                            if (MoveToFolderOperationsFactory.JunkEmailMoveStampMap.TryGetValue(_redelegateUser.UniqueID, out jeStamp) == true)
                            {
                                userExtProps.JunkEmailMoveStamp = jeStamp;
                                userExtProps.JunkEmailMoveStampDefined = true;
                                jeStampDefined = true;
                            }
                        }
                    }

                    // A mail that is not yet an Exchange item can only be added, with the
                    // mark-as-read flag, SCL header option and stamp passed along.
                    if (transaction.IsMailExistingExchangeItem == false)
                    {
                        moveToFolder.AddMail(transaction.Mail, markAsRead, ExchangeConfiguration.AddSCLHeader, jeStamp, jeStampDefined);
                    }
                    else
                    {
                        if (transaction.MailboxMail.ParentFolderID != moveToFolder.ID)
                        {
                            // Without redelegation the existing item is in the same mailbox, so
                            // its modified MIME content, read flag and SCL bypass are written onto
                            // it before it is moved. With redelegation the item sits in another
                            // mailbox, so a copy of the mail is added to the delegate's folder
                            // instead.
                            if (_toBeRedelegated == false)
                            {
                                if (transaction.Mail.Modified == true)
                                {
                                    transaction.MailboxMail.SetMimeContent(transaction.Mail);
                                }
                                if (markAsRead == true)
                                {
                                    transaction.MailboxMail.IsRead = true;
                                }
                                if (ExchangeConfiguration.AddSCLHeader == true)
                                {
                                    transaction.MailboxMail.SetBypassSCL(jeStamp, jeStampDefined);
                                }
                                transaction.MailboxMail.MoveToFolder(moveToFolder, true);
                            }
                            else
                            {
                                moveToFolder.AddMail(transaction.Mail, markAsRead, ExchangeConfiguration.AddSCLHeader, jeStamp, jeStampDefined);
                            }
                        }
                    }

                    // True tells the caller the mail went to a delegate mailbox rather than being
                    // moved within the user's own mailbox.
                    return _toBeRedelegated;
                }
                else
                {
                    throw new Exception("Failed to retrieve move-to-folder for user \"" + _user.Username + "\"");
                }
            }
        }

        /// <summary>
        /// Deletes mails older than retentionDays from the move-to folder, but only when no
        /// delegate mailbox is used; a folder that does not exist is neither created nor pruned.
        /// </summary>
        public void RetentionDelete(int retentionDays)
        {
            IMailboxFolder moveToFolder = null;
            try
            {
                if (_toBeRedelegated == false)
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
        /// Empties the move-to folder whether or not a delegate is used; a folder that does not
        /// exist is not created, so the call then does nothing.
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
        /// Deletes by identifier in the delegate-or-user mailbox; no move-to folder is resolved.
        /// </summary>
        public void DeleteEmails(string[] identifiers)
        {
            _redelegateInteractionObject.DeleteMails(identifiers);
        }

        /// <summary>
        /// Fetches the mails to unblock and the folder they go back to: the user's public folder
        /// for public users, otherwise the Inbox. destinationFolder stays null when no mails are
        /// found, and a missing folder then throws. The caller owns the returned list and folder.
        /// </summary>
        public AutoDisposableList<IMailboxMail> GetMailsForUnblock(string[] msgIDs, out IMailboxFolder destinationFolder)
        {
            destinationFolder = null;//Each user's mailbox's inbox
            AutoDisposableList<IMailboxMail> mailboxMails = _redelegateInteractionObject.GetMails(msgIDs, true);
            if (mailboxMails != null && mailboxMails.Count > 0)
            {
                if (_user.UserType == UserTypeEnum.Public)
                {
                    string fullPath;
                    // The public folder is looked up for the original user, not the delegate; its
                    // boolean result is not checked here, and a null folder is caught by the test
                    // below.
                    _redelegateInteractionObject.GetPublicFolder(_user, out destinationFolder, out fullPath);
                }
                else
                {
                    destinationFolder = _redelegateInteractionObject.GetFolder(MailboxFolderTypeEnum.Inbox);
                }
                if (destinationFolder == null)
                {
                    throw new Exception("MoveToFolder :: GetMailsForUnblock :: Unable to retrieve primary folder for user \"" + _user.Username + "\"");
                }
            }

            return mailboxMails;
        }

        /// <summary>
        /// Of the held references only the interaction object is disposed here; the server, users
        /// and settings are just cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_redelegateInteractionObject != null)
            {
                _redelegateInteractionObject.Dispose();
                _redelegateInteractionObject = null;
            }
            _exchangeServer = null;
            _user = null;
            _settings = null;
            _redelegateUser = null;
        }
    }
}
