/*
 * Moves a recipient's incoming mail into a configured Exchange folder as a policy action,
 * optionally redirecting it to another user's mailbox, and offers web-service methods to list,
 * read, delete, empty and unblock that folder's mail. Settings arrive through
 * LoadSettingsCallback. On loads after the first, it compares old and new folder targets, clears
 * the stored folder location of affected users and rebuilds three cached redelegate users: one for
 * mailboxes and distribution lists, one for public folders and one for contacts.
 * ApplyActionCallback builds that cache lazily before the first mail, then gives each mail to an
 * IMoveToFolderOperations object from MoveToFolderOperationsFactory and disposes it afterward.
 * Deleted or missing redelegate targets are written back into settings with a folder fallback, and
 * a container-held retention checker keeps one reference per policy action, added on load and
 * removed on delete.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Datatypes.Collections;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Threading;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Net.Mail;
using PellaLor.Exchange.Platform.Exchange.Server.Operations;
using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Operations;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.UserDirectory;
using PellaLor.Exchange.UserDirectory.ExtendedProperties.EWS;

namespace PellaLor.Exchange.Policy.PolicyAction.MoveToFolder
{
    /// <summary>
    /// Each instance serves one policy, identified by PolicyGUID. Its settings and cached
    /// redelegate users are per instance, while the contact-filtering flag is static and shared by
    /// all instances.
    /// </summary>
    public sealed class MoveToFolderPolicyAction : PellaLor.Common.Policy.PolicyAction.PolicyAction 
    {
        /// <summary>
        /// Fixed index values named for the HTML body, plain body and header; being internal, other
        /// code in the assembly can use the same values.
        /// </summary>
        internal const int MAILCONTENT_HTMLBODY_INDEX = 0;
        internal const int MAILCONTENT_PLAINBODY_INDEX = 1;
        internal const int MAILCONTENT_HEADER_INDEX = 2;

        /// <summary>
        /// Returned unchanged by ActionOrder.
        /// </summary>
        private const int DEFAULT_ACTION_ORDER = 5999;
        /// <summary>
        /// Added to a mail only when the operations object reports it is to be redelegated. The
        /// value below is a format string whose {0} becomes the original recipient's primary SMTP
        /// address.
        /// </summary>
        private const string REDELEGATION_HEADER_NAME = "X-PellaLor-MoveToFolder";
        private const string REDELEGATION_HEADER_VALUE = "Original recipient: {0}";

        /// <summary>
        /// Returned by ModuleGUID and passed to PolicyActionException when applying the action
        /// fails.
        /// </summary>
        public static Guid MODULEGUID = new Guid("{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}");

        /// <summary>
        /// True from construction until the first non-null settings load. That first load only
        /// registers with the retention checker instead of diffing against the defaults.
        /// </summary>
        private bool _firstCall;
        /// <summary>
        /// Set at the start of InitializeRedelegateUsers. While it is false, ApplyActionCallback
        /// builds the cache from _settings before handling the first mail.
        /// </summary>
        private bool _redelegateUsersInitialized;
        /// <summary>
        /// Static, so one Exchange version check serves every instance; Unknown means not decided
        /// yet.
        /// </summary>
        private static TriState _supportFilteringOfContacts = TriState.Unknown;
        /// <summary>
        /// Starts as a fresh default object and is replaced by each non-null loaded settings
        /// object; UsersDeleteCallback edits it in place.
        /// </summary>
        private MoveToFolderPolicyActionSettings _settings;
        /// <summary>
        /// The three fields below hold cloned redelegate targets, one per recipient category; null
        /// means mail of that category is not redirected.
        /// </summary>
        private IExchangeUser _mailboxRedelegateUser;
        private IExchangeUser _publicFolderRedelegateUser;
        private IExchangeUser _contactRedelegateUser;

        /// <summary>
        /// The retention checker singleton is registered only outside the web application.
        /// DeletePolicyActionCallback, LoadSettingsCallback and InitializeRedelegateUsers resolve
        /// it from the container.
        /// </summary>
        static MoveToFolderPolicyAction()
        {
            if (Configuration.IsRunningAsWebApplication == false)
            {
                ObjectContainer.RegisterSingleton<MoveToFolderPolicyActionRetentionChecker>(new MoveToFolderPolicyActionRetentionChecker());
            }
        }

        public MoveToFolderPolicyAction()
        {
            _firstCall = true;
            _settings = new MoveToFolderPolicyActionSettings();
        }

        /// <summary>
        /// Removes this action's retention reference and drops the three cached redelegate users
        /// before the base deletion runs.
        /// </summary>
        protected override void DeletePolicyActionCallback()
        {
            ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().RemoveReference(this.PolicyGUID, this.PolicyActionType);
            _mailboxRedelegateUser = null;
            _publicFolderRedelegateUser = null;
            _contactRedelegateUser = null;
            base.DeletePolicyActionCallback();
        }

        /// <summary>
        /// Looks the user up by unique ID in the current enterprise user directory.
        /// InitializeRedelegateUsers treats a null result as a target that no longer exists.
        /// </summary>
        internal static IExchangeUser GetRedelegateUser(Guid uniqueUserID)
        {
            return ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current.GetUserFromUniqueID(uniqueUserID, true);
        }

        /// <summary>
        /// Picks the cached target for the recipient's category: public folders, contacts, or
        /// otherwise mailboxes and distribution lists. The comparison is by reference: only when
        /// the recipient is that exact cached object is null returned, so mail is not redirected to
        /// itself. Any other instance gets the cached user.
        /// </summary>
        private IExchangeUser GetRedelegateUser(IExchangeUser user)
        {
            if (user.UserType == UserTypeEnum.PublicFolder)
            {
                if (object.ReferenceEquals(_publicFolderRedelegateUser, user))
                {
                    return null;
                }
                return _publicFolderRedelegateUser;
            }

            if (user.UserType == UserTypeEnum.Contact)
            {
                if (object.ReferenceEquals(_contactRedelegateUser, user))
                {
                    return null;
                }
                return _contactRedelegateUser;
            }

            // Mailbox user or distribution list.
            if (object.ReferenceEquals(_mailboxRedelegateUser, user))
            {
                return null;
            }
            return _mailboxRedelegateUser;
        }

        /// <summary>
        /// Clears the stored move-to-folder location: a folder ID and parent ID for the EWS kind, a
        /// folder path for the ExOleDb kind. Null, or any other kind of extended properties, is
        /// left untouched.
        /// </summary>
        internal static void ResetMoveToFolder(IExchangeUserExtendedProperties extendedProperties)
        {
            if (extendedProperties != null)
            {
                if (extendedProperties is Exchange.UserDirectory.ExtendedProperties.EWS.ExchangeUserExtendedPropertiesEWS)
                {
                    ExchangeUserExtendedPropertiesEWS ewsExtendedProperties = (extendedProperties as ExchangeUserExtendedPropertiesEWS);
                    ewsExtendedProperties.MoveToFolderID = null;
                    ewsExtendedProperties.MoveToFolderParentID = null;
                }
                else if (extendedProperties is Exchange.UserDirectory.ExtendedProperties.ExOleDb.ExchangeUserExtendedPropertiesExOleDb)
                {
                    (extendedProperties as Exchange.UserDirectory.ExtendedProperties.ExOleDb.ExchangeUserExtendedPropertiesExOleDb).MoveToFolderPath = null;
                }
            }
        }

        /// <summary>
        /// Settings of another type become null through the as cast, and the overload ignores them.
        /// </summary>
        protected override void LoadSettingsCallback(ISettings settings)
        {
            this.LoadSettingsCallback(settings as MoveToFolderPolicyActionSettings);
        }

        private void LoadSettingsCallback(MoveToFolderPolicyActionSettings settings)
        {
            if (settings != null)
            {
                // The first load registers the settings with the retention checker but builds no
                // redelegate cache; ApplyActionCallback does that lazily.
                if (_firstCall)
                {
                    // Called when the plugin is initializing.
                    _firstCall = false;
                    ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().AddReference(this.PolicyGUID, this.PolicyActionType, settings);
                }
                else
                {
                    // Called when another module modifies and sets the settings.

                    bool mailboxMoveToFolderSettingsChanged = false;
                    bool publicFolderMoveToFolderSettingsChanged = false;
                    bool contactMoveToFolderSettingsChanged = false;
                    // Mailbox and public-folder targets count as changed when either the folder
                    // type or the folder name differs.
                    if ((_settings.MailboxMoveToFolderType != settings.MailboxMoveToFolderType) || (_settings.MailboxMoveToFolderName != settings.MailboxMoveToFolderName))
                    {
                        mailboxMoveToFolderSettingsChanged = true;
                    }
                    if ((_settings.PublicFolderMoveToFolderType != settings.PublicFolderMoveToFolderType) || (_settings.PublicFolderMoveToFolderName != settings.PublicFolderMoveToFolderName))
                    {
                        publicFolderMoveToFolderSettingsChanged = true;
                    }
                    // Contacts compare only the folder type, so a changed contact folder name on
                    // its own resets no users.
                    if (_settings.ContactMoveToFolderType != settings.ContactMoveToFolderType)
                    {
                        contactMoveToFolderSettingsChanged = true;
                    }

                    // Example: a new mailbox folder name, with public-folder and contact targets
                    // unchanged, resets only users that are neither public folders nor contacts.
                    if (mailboxMoveToFolderSettingsChanged || publicFolderMoveToFolderSettingsChanged || contactMoveToFolderSettingsChanged)
                    {
                        // If the policy is not found or is not a Policy, no stored folder
                        // locations are reset, but the redelegate cache is still rebuilt below.
                        PellaLor.Common.Policy.Policy thisPolicy = PolicyManager.Current.GetPolicy(this.PolicyGUID) as PellaLor.Common.Policy.Policy;
                        if (thisPolicy != null)
                        {
                            PluginUserList users = new PluginUserList();
                            foreach (IExchangeUser user in this.PluginHost.GetUserList(thisPolicy.UsergroupID))
                            {
                                // The list comes from the policy's user group, but only users
                                // assigned to this very policy are touched.
                                if (user.PolicyGUID == this.PolicyGUID)
                                {
                                    if ((publicFolderMoveToFolderSettingsChanged && (user.UserType == UserTypeEnum.PublicFolder)) ||
                                        (contactMoveToFolderSettingsChanged && (user.UserType == UserTypeEnum.Contact)) ||
                                        (mailboxMoveToFolderSettingsChanged && (user.UserType != UserTypeEnum.PublicFolder) && (user.UserType != UserTypeEnum.Contact)))
                                    {
                                        // Cleared locations are saved in one batch through
                                        // SetUserList after the loop, and only when at least one
                                        // user matched.
                                        ResetMoveToFolder(user.ExtendedProperties);
                                        users.Add(user);
                                    }
                                }
                            }

                            if (users.Count > 0)
                            {
                                ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>().Current.SetUserList(users);
                            }
                        }
                    }

                    // Works on the incoming settings, which may be edited and saved here, before
                    // they replace _settings below.
                    this.InitializeRedelegateUsers(settings);
                }

                // Assigned last, so the comparison above runs against the previous settings.
                _settings = settings;
            }
        }

        /// <summary>
        /// Rebuilds all three cached redelegate users from the given settings. Each category is
        /// first set to null, then filled with a clone of the directory user whose stored folder
        /// location is cleared, so that change touches the clone. A target ID that no longer
        /// resolves is set to Guid.Empty in the settings. If any ID was cleared, the edited
        /// settings go through base.SetSettings; otherwise they are only registered with the
        /// retention checker.
        /// </summary>
        private void InitializeRedelegateUsers(MoveToFolderPolicyActionSettings settings)
        {
            // Set before any lookup, so even if a lookup throws, ApplyActionCallback does not call
            // this again.
            _redelegateUsersInitialized = true;
            bool settingsChanged = false;

            // Mailboxes and distribution list.
            _mailboxRedelegateUser = null;
            // Guid.Empty means no redelegate target for mailboxes and distribution lists.
            if (settings.MailboxRedelegateToOtherUserUniqueID != Guid.Empty)
            {
                _mailboxRedelegateUser = GetRedelegateUser(settings.MailboxRedelegateToOtherUserUniqueID);
                if (_mailboxRedelegateUser == null)
                {
                    // User is no longer present.
                    settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
                    settingsChanged = true;
                }
                else
                {
                    _mailboxRedelegateUser = (_mailboxRedelegateUser.Clone() as IExchangeUser);
                    ResetMoveToFolder(_mailboxRedelegateUser.ExtendedProperties);
                }
            }

            // Public folders.
            _publicFolderRedelegateUser = null;
            if (settings.PublicFolderRedelegateToOtherUserUniqueID != Guid.Empty)
            {
                _publicFolderRedelegateUser = GetRedelegateUser(settings.PublicFolderRedelegateToOtherUserUniqueID);
                if (_publicFolderRedelegateUser == null)
                {
                    // User is no longer present.
                    settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
                    // With no redelegate user left, a JunkEmail target for public folders falls
                    // back to the "PellaLor" folder. The mailbox setting is not reset here.
                    if (settings.PublicFolderMoveToFolderType == FolderTypeEnum.JunkEmail)
                    {
                        settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                        settings.PublicFolderMoveToFolderName = "PellaLor";
                    }
                    settingsChanged = true;
                }
                else
                {
                    _publicFolderRedelegateUser = (_publicFolderRedelegateUser.Clone() as IExchangeUser);
                    ResetMoveToFolder(_publicFolderRedelegateUser.ExtendedProperties);
                }
            }

            // Contacts
            _contactRedelegateUser = null;
            if (settings.ContactRedelegateToOtherUserUniqueID != Guid.Empty)
            {
                _contactRedelegateUser = GetRedelegateUser(settings.ContactRedelegateToOtherUserUniqueID);
                if (_contactRedelegateUser == null)
                {
                    // User is no longer present.
                    settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
                    // Contacts follow the same fallback as public folders: a JunkEmail target with
                    // no redelegate user becomes the PellaLorFolder type with its default name.
                    if (settings.ContactMoveToFolderType == FolderTypeEnum.JunkEmail)
                    {
                        settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                        settings.ContactMoveToFolderName = "PellaLor";
                    }
                    settingsChanged = true;
                }
                else
                {
                    _contactRedelegateUser = (_contactRedelegateUser.Clone() as IExchangeUser);
                    ResetMoveToFolder(_contactRedelegateUser.ExtendedProperties);
                }
            }


            if (settingsChanged)
            {
                // Saves the cleared IDs and any folder fallback; on this branch the retention
                // checker is not called from here.
                base.SetSettings(settings);
            }
            else
            {
                ObjectContainer.ResolveSingleton<MoveToFolderPolicyActionRetentionChecker>().AddReference(this.PolicyGUID, this.PolicyActionType, settings);
            }
        }

        /// <summary>
        /// Decided once from the local Exchange server version: 2000 and 2003 give false, 2007 and
        /// 2010 give true. Any other version leaves the cache Unknown, so the version is read again
        /// on the next access and false is returned.
        /// </summary>
        private static bool SupportFilteringOfContacts
        {
            get
            {
                if (_supportFilteringOfContacts == TriState.Unknown)
                {
                    switch (ObjectContainer.ResolveSingleton<ServerDirectory>().LocalExchangeServer.ExchangeVersion)
                    {
                        case ExchangeServerVersionEnum.Exchange2000:
                        case ExchangeServerVersionEnum.Exchange2003:
                            _supportFilteringOfContacts = TriState.False;
                            break;

                        case ExchangeServerVersionEnum.Exchange2007:
                        case ExchangeServerVersionEnum.Exchange2010:
                            _supportFilteringOfContacts = TriState.True;
                            break;
                    }
                }
                return _supportFilteringOfContacts == TriState.True;
            }
        }

        /// <summary>
        /// Default settings, and every settings object passed through GetSettingsCallback, carry
        /// the current contact-filtering flag.
        /// </summary>
        protected override ISettings CreateDefaultSettings()
        {
            return new MoveToFolderPolicyActionSettings()
            {
                SupportFilteringOfContacts = SupportFilteringOfContacts
            };
        }

        /// <summary>
        /// The cast requires a MoveToFolderPolicyActionSettings. The flag is written onto the
        /// passed object itself, which is then returned.
        /// </summary>
        protected override ISettings GetSettingsCallback(ISettings settings)
        {
            ((MoveToFolderPolicyActionSettings)settings).SupportFilteringOfContacts = SupportFilteringOfContacts;
            return settings;
        }

        public override Guid UpdateModuleGUID
        {
            get
            {
                return PolicyActionCommonConfiguration.UPDATE_MODULE_GUID;
            }
        }

        public override int ActionOrder
        {
            get 
            {
                return DEFAULT_ACTION_ORDER;
            }
        }

        /// <summary>
        /// Reports enabled whatever the settings hold.
        /// </summary>
        public override bool Enabled
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Narrows the plugin user and transaction with as casts before the Exchange-specific
        /// overload runs.
        /// </summary>
        protected override PolicyActionApplyActionResultEnum ApplyActionCallback(IPluginUser user, IMailTransaction transaction)
        {
            return ApplyActionCallback(user as IExchangeUser, transaction as ExchangeMailTransaction);
        }

        /// <summary>
        /// Maps the recipient type and move outcome to a result. A successful move gives
        /// ApplyToMailbox. A failed move gives ApplyToUser for mailboxes, distribution lists and
        /// public folders, and NoApplyToUser for contacts. A contact without a redelegate user
        /// gives NoApply.
        /// </summary>
        private PolicyActionApplyActionResultEnum ApplyActionCallback(IExchangeUser user, ExchangeMailTransaction transaction)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            try
            {
                if (_redelegateUsersInitialized == false)
                {
                    InitializeRedelegateUsers(_settings);
                }

                // Null when the category has no target or when the recipient is the target object
                // itself.
                IExchangeUser redelegateUser = this.GetRedelegateUser(user);
                // Contacts continue only when a redelegate user exists; other types always
                // continue, with or without one.
                if ((user.UserType != UserTypeEnum.Contact) || (redelegateUser != null))
                {
                    // The last argument tells the operations whether the mail is already an item
                    // in Exchange.
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, redelegateUser, transaction.IsMailExistingExchangeItem);
                    if (moveToFolderOperations.ToBeRedelegated)
                    {
                        // Example: for a recipient whose primary SMTP address is A, the
                        // redelegation header is added with the value "Original recipient: A".
                        transaction.Mail.AllHeaders.Add(new MailHeaderItem(REDELEGATION_HEADER_NAME, string.Format(REDELEGATION_HEADER_VALUE, user.PrimarySMTPAddress)));
                    }

                    // A contact that is not to be redelegated is never moved; its moveResult is
                    // simply false.
                    bool moveResult = ((user.UserType != UserTypeEnum.Contact) || moveToFolderOperations.ToBeRedelegated) ? moveToFolderOperations.MoveToExchangeFolder(transaction) : false;
                    // Public folders and mailboxes share one mapping: moved gives ApplyToMailbox,
                    // not moved gives ApplyToUser.
                    if (user.UserType == UserTypeEnum.PublicFolder)
                    {
                        return moveResult ? PolicyActionApplyActionResultEnum.ApplyToMailbox : PolicyActionApplyActionResultEnum.ApplyToUser;
                    }
                    // For contacts, a failed or skipped move gives NoApplyToUser instead.
                    if (user.UserType == UserTypeEnum.Contact)
                    {
                        return moveResult ? PolicyActionApplyActionResultEnum.ApplyToMailbox : PolicyActionApplyActionResultEnum.NoApplyToUser;
                    }
                    return moveResult ? PolicyActionApplyActionResultEnum.ApplyToMailbox : PolicyActionApplyActionResultEnum.ApplyToUser;
                }
                // Reached only for a contact that has no redelegate user; no operations object is
                // created.
                return PolicyActionApplyActionResultEnum.NoApply;
            }
            catch (Exception e)
            {
                // Keeps the original exception as the inner exception and names the user in the
                // message.
                throw new PolicyActionException(this.ModuleGUID, "ApplyActionCallback :: MoveToExchangeFolder failed for user \"" + user.Username + "\"", e);
            }
            finally
            {
                // Runs on success and on failure, so the operations object is released even when
                // the move throws.
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
        }

        public override Type PluginAdmin
        {
            get 
            {
                return typeof(MoveToFolderPolicyActionAdmin);
            }
        }

        public override string GetModuleDescription(
            int languageID)
        {
            return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleDescription);
        }

        public override string GetModuleFullName(
            int languageID)
        {
            return MoveToFolderPolicyActionTextResource.GetText(languageID, MoveToFolderPolicyActionTextResource.TextIDModuleFullName);
        }

        public override Guid ModuleGUID
        {
            get
            {
                return MODULEGUID;
            }
        }

        public override bool NotifyOnDeletedUsers
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// For each deleted user that was a redelegate target, that category is reset to the
        /// "PellaLor" folder and its cached user is dropped. Settings are saved once under the lock
        /// after all IDs are checked; a null array does nothing.
        /// </summary>
        protected override void UsersDeleteCallback(Guid[] uniqueUserIDs)
        {
            if (uniqueUserIDs != null)
            {
                // Holds the lock on SyncObject for the whole scan and save, so the settings fields
                // and the cached users change together.
                using (ReaderWriterLockManager readerWriterLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderWriterLock))
                {
                    bool settingsChanged = false;
                    for (int i = 0, count = uniqueUserIDs.Length; i != count; i++)
                    {
                        // Each category is checked separately, so an ID used as target for both
                        // mailboxes and contacts resets both in the same pass. Here the mailbox
                        // folder falls back as well, unlike in InitializeRedelegateUsers.
                        if (_settings.MailboxRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
                        {
                            _settings.MailboxRedelegateToOtherUserUniqueID = Guid.Empty;
                            _settings.MailboxMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                            _settings.MailboxMoveToFolderName = "PellaLor";
                            _mailboxRedelegateUser = null;
                            settingsChanged = true;
                        }

                        if (_settings.PublicFolderRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
                        {
                            _settings.PublicFolderRedelegateToOtherUserUniqueID = Guid.Empty;
                            _settings.PublicFolderMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                            _settings.PublicFolderMoveToFolderName = "PellaLor";
                            _publicFolderRedelegateUser = null;
                            settingsChanged = true;
                        }

                        if (_settings.ContactRedelegateToOtherUserUniqueID == uniqueUserIDs[i])
                        {
                            _settings.ContactRedelegateToOtherUserUniqueID = Guid.Empty;
                            _settings.ContactMoveToFolderType = FolderTypeEnum.PellaLorFolder;
                            _settings.ContactMoveToFolderName = "PellaLor";
                            _contactRedelegateUser = null;
                            settingsChanged = true;
                        }
                    }

                    if (settingsChanged)
                    {
                        base.SetSettings(_settings);
                    }
                }
            }
        }

        /// <summary>
        /// Web-service entry that lists the mail primitives in the user's move-to-folder. An
        /// unknown user ID, or an error, which is written to the error log, yields an empty list
        /// rather than null.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.WebService)]
        public MailItemPrimitiveList GetMoveToFolderMailList(Guid uniqueUserID)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            try
            {
                IExchangeUser user = this.PluginHost.GetUser(uniqueUserID) as IExchangeUser;
                if (user != null)
                {
                    // Passes no redelegate user and flags the mail as an existing Exchange item,
                    // as every web-service method here does.
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
                    return moveToFolderOperations.GetMailItemPrimitives();
                }
            }
            catch (Exception e)
            {
                this.PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
            return new MailItemPrimitiveList(0);
        }

        /// <summary>
        /// Returns the content for one identity in the user's move-to-folder. An unknown user, or a
        /// logged error, returns null.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.WebService)]
        public MailItemPrimitiveContent GetMailContent(string identity, Guid uniqueUserID)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            try
            {
                IExchangeUser user = this.PluginHost.GetUser(uniqueUserID) as IExchangeUser;
                if (user != null)
                {
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
                    return moveToFolderOperations.GetMailContent(identity);
                }
            }
            catch (Exception e)
            {
                this.PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Empties the user's move-to-folder. An unknown user does nothing, and errors are logged
        /// instead of thrown.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.WebService)]
        public void EmptyMoveToFolder(Guid uniqueUserID)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            try
            {
                IExchangeUser user = this.PluginHost.GetUser(uniqueUserID) as IExchangeUser;
                if (user != null)
                {
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
                    moveToFolderOperations.EmptyMoveToFolder();
                }
            }
            catch (Exception exception)
            {
                this.PluginHost.PublishToErrorLog(this, exception);
            }
            finally
            {
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
        }

        /// <summary>
        /// Deletes the listed items, using the same user lookup, error logging and disposal as the
        /// other web-service methods.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.WebService)]
        public void DeleteEmails(string[] identifiers, Guid uniqueUserID)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            try
            {
                IExchangeUser user = this.PluginHost.GetUser(uniqueUserID) as IExchangeUser;
                if (user != null)
                {
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
                    moveToFolderOperations.DeleteEmails(identifiers);
                }
            }
            catch (Exception exception)
            {
                this.PluginHost.PublishToErrorLog(this, exception);
            }
            finally
            {
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
        }

        /// <summary>
        /// Unblocks the given items. Each is moved into the folder returned through the out
        /// parameter, marked unread and passed to the mail processor's toolbar unblock. Success
        /// fires an UNBLOCKEMAIL event and logs activity; failure only logs activity.
        /// </summary>
        [PluginMethodInvokeType(PluginInvokeTypeEnum.WebService)]
        public void UnlockEmails(string[] identifiers, Guid uniqueUserID)
        {
            IMoveToFolderOperations moveToFolderOperations = null;
            IMailboxFolder toBeEmptiedFolder = null;
            AutoDisposableList<IMailboxMail> mails = null;
            try
            {
                IExchangeUser user = this.PluginHost.GetUser(uniqueUserID) as IExchangeUser;
                if (user != null)
                {
                    moveToFolderOperations = MoveToFolderOperationsFactory.Create(user, _settings, null, true);
                    // The folder returned through the out parameter belongs to this method and is
                    // disposed in the outer finally.
                    mails = moveToFolderOperations.GetMailsForUnblock(identifiers, out toBeEmptiedFolder);
                    // A null or empty list unblocks nothing.
                    if ((mails != null) && (mails.Count > 0))
                    {
                        for (int i = 0, count = mails.Count; i != count; i++)
                        {
                            IMailboxMail unblockedMail = mails[i];
                            ExchMail mail = null;
                            try
                            {
                                // The move and the unread flag happen before the processor call,
                                // so they remain even when the unblock reports failure.
                                unblockedMail.MoveToFolder(toBeEmptiedFolder, true);
                                unblockedMail.IsRead = false;
                                if (ExchangeEngine.Current.MailProcessor.ToolbarUnblockEmail(user, unblockedMail, out mail))
                                {
                                    // The event arguments are the user, the processed mail and
                                    // false.
                                    SolutionEventPool.Current.FireEvent("UNBLOCKEMAIL", new ObjectEventArgs(new object[] { user, mail, false }));
                                    this.PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; unblocked the message \"" + unblockedMail.Subject + "\" from the Administration Module");
                                }
                                else
                                {
                                    this.PluginHost.PublishToActivityLog(this, "User=" + user.Username + " ; failed to unblock the message \"" + unblockedMail.Subject + "\"");
                                }
                            }
                            finally
                            {
                                // The per-item ExchMail is disposed after each item. An exception
                                // in one item goes to the outer catch, so later items in the list
                                // are not processed.
                                if (mail != null)
                                {
                                    mail.Dispose();
                                    mail = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                this.PluginHost.PublishToErrorLog(this, e);
            }
            finally
            {
                // Disposal order is the mail list, then the target folder, then the operations
                // object.
                if (mails != null)
                {
                    mails.Dispose();
                    mails = null;
                }
                if (toBeEmptiedFolder != null)
                {
                    toBeEmptiedFolder.Dispose();
                    toBeEmptiedFolder = null;
                }
                if (moveToFolderOperations != null)
                {
                    moveToFolderOperations.Dispose();
                    moveToFolderOperations = null;
                }
            }
        }
    }
}
