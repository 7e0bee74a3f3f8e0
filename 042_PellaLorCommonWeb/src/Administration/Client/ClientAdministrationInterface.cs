using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using PellaLor.Common.Data.Schemas;
using PellaLor.Common.Datatypes;
using PellaLor.Common.License;
using PellaLor.Common.Net.Rss;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Reflection;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Update;
using PellaLor.Common.Web.Controls.WebServices;

namespace PellaLor.Common.Web.Administration.Client
{
    /// <summary>
    /// IPC Client Interface to the service, admin interface. The methods correspond to the descriptions in <see cref="IAdminInteraction"/>.
    /// </summary>
    public class ClientAdministrationInterface :
        IPCClientInteractionObjectWrapper <IAdminInteraction>,
        IAdminInteraction,
        IQuarantineManagerInteraction

    {
        #region Private members

        #region Private helper methods

        /// <summary>
        /// Exposes the remote object as a strongly typed object.
        /// </summary>
        /// <value>The strong IPC client interaction remote object.</value>
        private IAdminInteraction StrongIPCClientInteractionRemoteObject
        {
            get
            {
                // The wrapper's remote object is already typed as IAdminInteraction; this property
                // gives the calls below a single, shorter access point.
                return IPCClientInteractionRemoteObject;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Sends a spam test mail to the address which is given by the userguid param.
        /// </summary>
        /// <param name = "uniqueUserID">The unique string ID of the user/email address the spam test mail should be sent to.</param>
        public void SendTestSpamMail(Guid uniqueUserID)
        {
            // The call goes through RemoteInvoke rather than straight to the remote object, so
            // every call shares the wrapper's handling of the IPC connection.
            RemoteInvoke<Guid>(StrongIPCClientInteractionRemoteObject.SendTestSpamMail, uniqueUserID);
        }

        /// <summary>
        /// Sends a spam test mail to the given email address.
        /// </summary>
        /// <param name="emailAddress">The email address the spam test mail should be sent to.</param>
        public void SendTestSpamMail(string emailAddress)
        {
            // The Guid and string overloads pick different remote overloads through the explicit
            // generic argument, so changing either type argument changes which remote method group
            // is bound.
            RemoteInvoke<string>(StrongIPCClientInteractionRemoteObject.SendTestSpamMail, emailAddress);
        }

        /// <summary>
        /// Unblocks an installation that has been forcefully blocked.
        /// </summary>
        /// <param name="data">Data string used ot validate the request</param>
        /// <returns>True if the unblock operation was successful.</returns>
        public bool UnblockForcefullyBlockedInstallation(string data)
        {
            // The data string is passed on unchanged; checking it is left to the service.
            return RemoteInvoke<string, bool>(StrongIPCClientInteractionRemoteObject.UnblockForcefullyBlockedInstallation, data);
        }

        /// <summary>
        /// A simple method that sends a string to the client that can be used to test if the client actually can talk to the service.
        /// </summary>
        /// <returns>True if the call succeeded.</returns>
        public bool AvailabilityTest()
        {
            // The result comes from the service, so a false result or an exception raised by the
            // wrapper can both mean the service is unreachable.
            return RemoteInvoke<bool>(StrongIPCClientInteractionRemoteObject.AvailabilityTest);
        }

        /// <summary>
        /// Retreives the full standard licens text from the service, external as well as internal.
        /// </summary>
        /// <returns>The standard license texts.</returns>
        public string[] GetExternalLicenseText()
        {
            return RemoteInvoke<string[]>(StrongIPCClientInteractionRemoteObject.GetExternalLicenseText);
        }

        /// <summary>
        /// Gets performance value matching the given type.
        /// </summary>
        /// <param name="type">The UserDataTypeEnum type to request the value for</param>
        /// <returns>The performance value</returns>
        public long GetPerformanceValue(byte type)
        {
            // The value is sent as a raw byte, so the caller must convert the UserDataTypeEnum
            // value to byte before calling.
            return RemoteInvoke<byte, long>(StrongIPCClientInteractionRemoteObject.GetPerformanceValue, type);
        }

        /// <summary>
        /// Gets the active directory groups.
        /// </summary>
        /// <returns>The active directory groups.</returns>
        public ADGroupList GetActiveDirectoryGroups()
        {
            return RemoteInvoke<ADGroupList>(StrongIPCClientInteractionRemoteObject.GetActiveDirectoryGroups);
        }

        /// <summary>
        /// Retrives the webservice security settings
        /// </summary>
        /// <returns>Array of the security settings, empty if unavailable.</returns>
        public WebServiceSecuritySettingsList GetWebServiceSecuritySettings()
        {
            return RemoteInvoke<WebServiceSecuritySettingsList>(StrongIPCClientInteractionRemoteObject.GetWebServiceSecuritySettings);
        }

        /// <summary>
        /// Gets the web service method and their description (may be empty).
        /// </summary>
        /// <param name="reload">Reload the documentation and methods from file. If false, use cache.</param>
        /// <returns>Array of triplets (MethodName, MethodDescription, WebServiceLCID). Empty on failure.</returns>
        public Triplet<string, string, int>[] GetWebserviceMethodDescription(bool reload)
        {
            // Type arguments are listed as input then result, so bool is the reload flag and the
            // triplet array is the return value.
            return RemoteInvoke<bool, Triplet<string, string, int>[]>(StrongIPCClientInteractionRemoteObject.GetWebserviceMethodDescription, reload);
        }

        /// <summary>
        /// Get a list of supported and available web services.
        /// </summary>
        /// <returns>List of the description and types of the web services or null on error.</returns>
        public Dictionary<string, Type> GetWebserviceList()
        {
            // Type values cross the process boundary, so both ends need the referenced assemblies
            // loaded to deserialize them.
            return RemoteInvoke<Dictionary<string, Type>>(StrongIPCClientInteractionRemoteObject.GetWebserviceList);
        }


        /// <summary>
        /// Retreives a list of the plugins currently loaded.
        /// </summary>
        /// <returns>The list, may be null on error.</returns>
        public List<Pair<string, Guid>> GetPluginList()
        {
            return RemoteInvoke<List<Pair<string, Guid>>>(StrongIPCClientInteractionRemoteObject.GetPluginList);
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            // Without type arguments the compiler picks the overload that takes a parameterless
            // void delegate.
            RemoteInvoke(
                StrongIPCClientInteractionRemoteObject.ClearCache
                );
        }

        /// <summary>
        /// Uses product key
        /// </summary>
        /// <param name="type">The type of the product key</param>
        /// <param name="licenseKey">The license key to use</param>
        /// <param name="languageLCID">LCID of the process message</param>
        /// <param name="usergroupID">The usergroup to give product key to</param>
        /// <param name="processMessage">The result of applying the license key</param>
        /// <returns>True if install license key</returns>
        public bool UseProductKey(LicenseKeyTypeEnum type, string licenseKey, int languageLCID, Guid usergroupID, out string processMessage)
        {
            // The out parameter is set from the remote call's out value through the wrapper, so
            // processMessage is assigned even when the method returns false, as the out rule of
            // the language requires.
            return RemoteInvokeRetvalWithOutParam(
                StrongIPCClientInteractionRemoteObject.UseProductKey,
                type,
                licenseKey,
                languageLCID,
                usergroupID,
                out processMessage
                );
        }

        /// <summary>
        /// Gets the license data very quick.
        /// </summary>
        /// <returns>Empty array on fail.</returns>
        public LicenseDataList GetLicenseData()
        {
            // The comment states an empty list on failure; callers should still allow for null if
            // the wrapper swallows a transport error.
            return RemoteInvoke<LicenseDataList>(StrongIPCClientInteractionRemoteObject.GetLicenseData);
        }


        /// <summary>
        /// Forces the login of the user by deleting the IP cache.
        /// </summary>
        /// <param name = "usergroupID">The usergroup ID of the user to force login for.</param>
        public void ForceLogin(Guid usergroupID)
        {
            // Type arguments are inferred from the method group and the Guid here.
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.ForceLogin, usergroupID);
        }

        /// <summary>
        /// Notfies that a user has above the service in some way.
        /// </summary>
        /// <param name="usergroupID">The usergroup ID of the user to force login for.</param>
        /// <param name="uniqueUserID">The actual user ID that was operated on or 'Guid.Empty' if no user was operated on.</param>
        public void UserLoggedIn(Guid usergroupID, Guid uniqueUserID) 
        {
            // Guid.Empty for uniqueUserID means no single user was affected.
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.UserLoggedIn, usergroupID, uniqueUserID);
        }

        /// <summary>
        /// Get all usergroups.
        /// </summary>
        /// <returns>Array of usergroups or null on error.</returns>
        public IUsergroupList GetUsergroups()
        {
            return RemoteInvoke<IUsergroupList>(StrongIPCClientInteractionRemoteObject.GetUsergroups);
        }

        /// <summary>
        /// Creates the given usergroup
        /// </summary>
        /// <param name="usergroup">The usergroup to create.</param>
        /// <returns>The new usergroup ID.</returns>
        public Guid CreateUsergroup(IUsergroup usergroup)
        {
            // The usergroup object is serialized to the service, so changes made there do not show
            // up in the caller's copy; use the returned ID.
            return RemoteInvoke<IUsergroup, Guid>(StrongIPCClientInteractionRemoteObject.CreateUsergroup, usergroup);
        }

        /// <summary>
        /// Deletes the given usergroup.
        /// </summary>
        /// <param name="usergroupID">The usergroup ID to delete the usergroup for.</param>
        public void DeleteUsergroup(Guid usergroupID)
        {
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.DeleteUsergroup, usergroupID);
        }


        /// <summary>
        /// Updates the user group, note that all users registered to this usergroup will be deleted.
        /// </summary>
        /// <param name="usergroup">The usergroup to update.</param>
        public void UpdateUsergroup(IUsergroup usergroup)
        {
            // Per the service's contract, updating removes all users registered to the group, so
            // callers must warn or re-add users.
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.UpdateUsergroup, usergroup);
        }

        /// <summary>
        /// Validates that the name for a usergroup is legal in the product.
        /// </summary>
        /// <param name="usergroupName">The name to check.</param>
        /// <returns>True if valid, false otherwise.</returns>
        public bool ValidateUsergroupName(string usergroupName)
        {
            return RemoteInvoke<string, bool>(StrongIPCClientInteractionRemoteObject.ValidateUsergroupName, usergroupName);
        }

        /// <summary>
        /// Sends or queues an support email for sending.
        /// </summary>
        /// <param name="type">One of the contact types, see <see cref="SupportContactTypeEnum"/>.</param>
        /// <param name="from">The 'from' email address.</param>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="body">The body of the email.</param>
        /// <param name="sendCopy">True to send a copy of the email to the users of the product.</param>
        public void SendEmail(SupportContactTypeEnum type, string from, string subject, string body, bool sendCopy)
        {
            // Every argument is passed in order to the remote SendEmail; the five types must match
            // the remote signature exactly or inference fails.
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.SendEmail, type, from, subject, body, sendCopy);
        }

        /// <summary>
        /// Sends a deleted email which indicated that something has been deleted and thus should be undeleted.
        /// </summary>
        /// <param name="usergroupID">ID of usergroup</param>
        /// <param name="mailboxID">The actual email address that was deleted.</param>
        public void SendDeletedByUserEmail(Guid usergroupID, Guid mailboxID)
        {
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.SendDeletedByUserEmail, usergroupID, mailboxID);
        }

        /// <summary>
        /// Gets the update manager settings.
        /// </summary>
        /// <returns>The update manager settings.</returns>
        public ISettings GetUpdateManagerSettings()
        {
            // The generic arguments are inferred from the delegate's return type.
            return RemoteInvoke(StrongIPCClientInteractionRemoteObject.GetUpdateManagerSettings);
        }

        /// <summary>
        /// Sets the update manager settings.
        /// </summary>
        /// <param name="settings">The update manager settings.</param>
        public void SetUpdateManagerSettings(ISettings settings)
        {
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.SetUpdateManagerSettings, settings);
        }

        /// <summary>
        /// Checks for update
        /// </summary>
        /// <param name="productUpdateGUID">The product update GUID.</param>
        /// <param name="languageID">The languageID to check for.</param>
        /// <param name="isUpdateAvailable">if set to false there is no update. If true there is an update.</param>
        /// <param name="updateDescription">The update description.</param>
        public void CheckForUpdate(Guid productUpdateGUID, int languageID, out bool isUpdateAvailable, out string updateDescription)
        {
            // Both out values are assigned from the remote call; when isUpdateAvailable is false,
            // updateDescription may not mean anything.
            RemoteInvokeVoidWithOutParam(
                StrongIPCClientInteractionRemoteObject.CheckForUpdate,
                productUpdateGUID,
                languageID,
                out isUpdateAvailable,
                out updateDescription
                );
        }


        /// <summary>
        /// Initiates the update.
        /// </summary>
        /// <param name="productUpdateGUID">The product update GUID.</param>
        /// <param name="async">if true the update is installed in a async manner.</param>
        public void InitiateUpdate(Guid productUpdateGUID, bool async)
        {
            // When async is true the remote call may return before the update is finished; use
            // GetUpdateManagerState to follow its progress.
            RemoteInvoke(
                StrongIPCClientInteractionRemoteObject.InitiateUpdate,
                productUpdateGUID,
                async
                );
        }

        /// <summary>
        /// Gets the state of the update manager.
        /// </summary>
        /// <returns>The state of the update manager.</returns>
        public UpdateManagerStateEnum GetUpdateManagerState()
        {
            return RemoteInvoke(StrongIPCClientInteractionRemoteObject.GetUpdateManagerState);
        }

        /// <summary>
        /// Gets the latest news.
        /// </summary>
        /// <param name="languageId">The language to receive in.</param>
        /// <param name="itemList">Information about the rss item.</param>
        /// <param name="rssFeedUri">The URI to listen to.</param>
        /// <returns>true if anything, false if faulty.</returns>
        public bool GetLatestNews(int languageId, out IRssItemList itemList, out string rssFeedUri)
        {
            // The two out parameters keep the same order as the remote signature: the item list
            // first, then the feed URI.
            return RemoteInvokeRetvalWithOutParam(
                StrongIPCClientInteractionRemoteObject.GetLatestNews,
                languageId,
                out itemList,
                out rssFeedUri
                );
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="ex">The exception to log.</param>
        public void LogException(Exception ex)
        {
            // The exception is serialized across the IPC boundary, so an exception type that
            // cannot be serialized may make the log call itself fail; LogExceptionMessage only
            // sends the text.
            RemoteInvoke(StrongIPCClientInteractionRemoteObject.LogException, ex);
        }

        /// <summary>
        /// Logs the exception message.
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        public void LogExceptionMessage(string message)
        {
            RemoteInvoke(
                StrongIPCClientInteractionRemoteObject.LogExceptionMessage,
                message
                );
        }

        /// <summary>
        /// Gets quarantined email content.
        /// </summary>
        /// <param name="mailID">The ID of the mail.</param>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The direction of the mail.</param>
        /// <returns>Content of quarantined email or null on any error.</returns>
        public QuarantinedEmailContent GetQuarantinedEmailContent(
            string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection
            )
        {
            // The strongly typed property is IAdminInteraction, so the cast is needed to reach
            // quarantine members; it only succeeds if the remote object also implements
            // IQuarantineManagerInteraction, otherwise it throws InvalidCastException.
            return RemoteInvoke<string, Guid, MailDirectionEnum, QuarantinedEmailContent>(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).GetQuarantinedEmailContent,
                mailID, uniqueUserID, mailDirection
                );
        }

        /// <summary>
        /// Retrieves list with information about quarantined emails for the specified user.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The mail direction.</param>
        /// <returns>The list of quarantined emails from oldest towards newest or null on any error.</returns>
        public QuarantinedEmailInfoList GetQuarantinedEmailList(
            Guid uniqueUserID, MailDirectionEnum mailDirection
            )
        {
            return RemoteInvoke<Guid, MailDirectionEnum, QuarantinedEmailInfoList>(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).GetQuarantinedEmailList,
                uniqueUserID, mailDirection
                );
        }

        /// <summary>
        /// Deletes the quarantined emails.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The direction of the mailbox - sender or recipient mailbox.</param>
        /// <param name="mailIDs">The ids for emails to be deleted.</param>
        public void DeleteQuarantinedEmails(
            IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection
            )
        {
            // The parameter order here (IDs, user, direction) differs from the other quarantine
            // calls, which put mailID last; keep the remote signature order.
            RemoteInvoke(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).
                    DeleteQuarantinedEmails, mailIDs, uniqueUserID,
                mailDirection
                );
        }

        /// <summary>
        /// Unlocks the quarantined emails.
        /// </summary>
        /// <param name="mailIDs">The ids for emails to be unlocked.</param>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The direction of the mail.</param>
        public void UnlockQuarantinedEmails(
            IEnumerable<string> mailIDs, Guid uniqueUserID, MailDirectionEnum mailDirection
            )
        {
            // mailIDs is serialized as it crosses the boundary, so a lazily evaluated sequence is
            // enumerated at call time.
            RemoteInvoke(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).
                    UnlockQuarantinedEmails, mailIDs,
                uniqueUserID, mailDirection
                );
        }

        /// <summary>
        /// Empties the quarantine for the specified user.
        /// </summary>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The direction of the mailbox - sender or recipient mailbox.</param>
        public void EmptyQuarantine(Guid uniqueUserID, MailDirectionEnum mailDirection)
        {
            RemoteInvoke(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).EmptyQuarantine,
                uniqueUserID, mailDirection
                );
        }

        /// <summary>
        /// Checks for quarantined email data.
        /// </summary>
        /// <param name="mailID">The ID of the mail.</param>
        /// <param name="uniqueUserID">The unique user ID.</param>
        /// <param name="mailDirection">The direction of the mail.</param>
        /// <returns>Content of quarantined email or empy array on any error.</returns>
        public byte[] GetQuarantinedEmailData(
            string mailID, Guid uniqueUserID, MailDirectionEnum mailDirection
            )
        {
            // The documented failure result is an empty array rather than null, unlike
            // GetQuarantinedEmailContent, which returns null.
            return RemoteInvoke<string, Guid, MailDirectionEnum, byte[]>(
                ((IQuarantineManagerInteraction) StrongIPCClientInteractionRemoteObject).GetQuarantinedEmailData,
                mailID, uniqueUserID, mailDirection
                );
        }

        /// <summary>
        /// Calls a plug-in module's method by name on the service.
        /// </summary>
        /// <param name="moduleGUID">The module to call.</param>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="parameters">The parameters of the method.</param>
        /// <param name="returnValueExpected">True if the method returns a value.</param>
        /// <returns>The method's return value.</returns>
        public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
        {
            return RemoteInvoke<Guid, string, object[], bool, object>(
                StrongIPCClientInteractionRemoteObject.PluginMethodInvocation,
                moduleGUID, methodName, parameters, returnValueExpected
                );
        }

        /// <summary>
        /// Calls a method by name of a plug-in module of a policy on the service.
        /// </summary>
        /// <param name="policyGUID">The policy of the module.</param>
        /// <param name="moduleGUID">The module to call.</param>
        /// <param name="mailDirection">The mail direction of the policy.</param>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="parameters">The parameters of the method.</param>
        /// <returns>The method's return value.</returns>
        public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
        {
            return RemoteInvoke<Guid, Guid, MailDirectionEnum, string, object[], object>(
                StrongIPCClientInteractionRemoteObject.PolicyPluginMethodInvocation,
                policyGUID, moduleGUID, mailDirection, methodName, parameters
                );
        }

        /// <summary>
        /// Gets the plug-in users of a usergroup.
        /// </summary>
        /// <param name="usergroupID">The usergroup.</param>
        /// <returns>The users of the usergroup.</returns>
        public PluginUserList GetPluginUserList(Guid usergroupID)
        {
            return RemoteInvoke<Guid, PluginUserList>(StrongIPCClientInteractionRemoteObject.GetPluginUserList, usergroupID);
        }

        /// <summary>
        /// Gets the plug-in usergroups.
        /// </summary>
        /// <returns>The usergroups.</returns>
        public IPluginUsergroupList GetPluginUsergroupList()
        {
            return RemoteInvoke<IPluginUsergroupList>(StrongIPCClientInteractionRemoteObject.GetPluginUsergroupList);
        }
    }
}
