#region Imports

using System;
using System.IO;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.PolicyAction;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// Callback surface the host offers to plugins: user directory, per-user filter settings, mail
    /// sending, credential and key validation, logging and cross-plugin calls.
    /// </summary>
    public interface IPluginHost : ISingleton
    {
        /// <summary>
        /// True if the PellaLor license is valid
        /// </summary>
        Boolean HasValidLicense { get; }

        /// <summary>
        /// This is an array, so it can list more than one path.
        /// </summary>
        String[] PluginPath { get; }

        /// <summary>
        /// Usergroups come from a property, while users are fetched through GetUserList or GetUser,
        /// which throw UnableToAccessUserDirectoryException when the directory can't be reached.
        /// </summary>
        IPluginUsergroupList UsergroupList { get; }

        /// <summary>
        /// Gets the global plugin user list.
        /// </summary>
        /// <returns>The list of global plugin users.</returns>
        /// <exception cref="UnableToAccessUserDirectoryException">Is thrown when access to the user direcotry couldn't be made.</exception>
        PluginUserList GetUserList();

        /// <summary>
        /// Gets the plugin user list for a specific usergroup.
        /// </summary>
        /// <param name="usergroupID">The unique ID of the usergroup to fetch.</param>
        /// <returns>The list of users for the specific usergroup. PluginUserList will be empty on not existing usergroup.</returns>
        /// <exception cref="UnableToAccessUserDirectoryException">Is thrown when access to the user direcotry couldn't be made.</exception>
        PluginUserList GetUserList(Guid usergroupID);

        /// <summary>
        /// Gets a user by its unique ID.
        /// </summary>
        /// <param name="uniqueUserID">The unique ID of the user to fetch.</param>
        /// <returns>The user, null if user wasn't found.</returns>
        /// <exception cref="UnableToAccessUserDirectoryException">Is thrown when access to the user direcotry couldn't be made.</exception>
        IPluginUser GetUser(Guid uniqueUserID);

        /// <summary>
        /// Gets a user from the common user directory.
        /// </summary>
        /// <param name="smtpAddress">Primary SMTP-address.</param>
        /// <returns>The user.</returns>
        /// <exception cref="UnableToAccessUserDirectoryException">Is thrown when access to the user direcotry couldn't be made.</exception>
        IPluginUser GetUser(String smtpAddress);

        /// <summary>
        /// Get plugin user settings
        /// </summary>
        /// <param name="uniqueUserIDList">Requested users unique IDs</param>
        /// <returns>Array of plugin user settings.</returns>
        MailFilterUserSettingsMap[] GetMailFilterUsersSettings(Guid[] uniqueUserIDList);

        /// <summary>
        /// Single-user form of GetMailFilterUsersSettings; it returns one map instead of an array.
        /// </summary>
        MailFilterUserSettingsMap GetMailFilterUserSettings(Guid uniqueUserID);

        /// <summary>
        /// Set plugin user settings
        /// </summary>
        /// <param name="uniqueUserID">Requested user unique ID.</param>
        /// <param name="userSettingsMap">The settings for the requested user.</param>
        void SetMailFilterUserSettings(Guid uniqueUserID, MailFilterUserSettingsMap userSettingsMap);

        /// <summary>
        /// Delete plugin user settings.
        /// </summary>
        /// <param name="uniqueUserID">Requested user unique ID.</param>
        void DeleteMailFilterUserSettings(Guid uniqueUserID);

        /// <summary>
        /// The SendMail overloads vary in three ways: one or many recipients, an IPluginMail or a
        /// raw Stream, and the sender type. The sender is either a policy action post-processing
        /// handler or a plugin. Only plugin senders can pass a Stream.
        /// </summary>
        Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, IPluginMail mail,
                         IPolicyActionPostProcessingEmailManipulationHandler sender);

        Boolean SendMail(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail,
                         IPolicyActionPostProcessingEmailManipulationHandler sender);

        /// <summary>
        /// Stream overloads are generic over the sender's settings type, as are all other
        /// plugin-sender overloads.
        /// </summary>
        Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress,
                                    Stream mailStream, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String toEmailAddress, IPluginMail mail, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, Stream mailStream, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        Boolean SendMail<TSETTINGS>(PluginHostCallbackProcessingTypeEnum processType, String fromEmailAddress, String[] toEmailAddresses, IPluginMail mail,
                                    IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        /// <summary>
        /// Checks a mailbox login and password on behalf of a plugin and returns the result as a
        /// bool.
        /// </summary>
        Boolean ValidateMailboxCredentials<TSETTINGS>(String login, String password, IPlugin<TSETTINGS> sender) where TSETTINGS : ISettings;

        /// <summary>
        /// Request a validation of a product key.
        /// </summary>
        /// <param name="productKey">The productkey which needs to be validated</param>
        /// <param name="languageID">The LanguageID of the calling plugin</param>
        /// <param name="processResult">out: a string containing information about success or failure.</param>
        /// <returns>True on successful validation otherwise false.</returns>
        Boolean ValidateProductKey(String productKey, Int32 languageID, out String processResult);

        /// <summary>
        /// The activity log takes only a message. The error log also accepts an Exception and an
        /// includeExtendedCallstack switch.
        /// </summary>
        void PublishToActivityLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message) where TSETTINGS : ISettings;

        void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message) where TSETTINGS : ISettings;

        /// <summary>
        /// includeExtendedCallstack exists only on these two error log overloads.
        /// </summary>
        void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, String message,
                                          Boolean includeExtendedCallstack) where TSETTINGS : ISettings;

        void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception) where TSETTINGS : ISettings;

        void PublishToErrorLog<TSETTINGS>(IPlugin<TSETTINGS> sender, Exception exception,
                                          Boolean includeExtendedCallstack) where TSETTINGS : ISettings;

        /// <summary>
        /// Execute a plugin method via the IPluginHost
        /// </summary>
        /// <param name="moduleGUID">The GUID of the module that is to be executed.</param>
        /// <param name="methodName">The name of the method to call.</param>
        /// <param name="parameters">The parameters, if any, of the method to call.</param>
        /// <param name="returnValueExpected">Boolean true if the method call wraps a non-void return value.</param>
        /// <returns>Only used if returnValueExpected is true, otherwise null. Returns the method call return value the caller has requested.</returns>
        Object PluginMethodInvocation(Guid moduleGUID, String methodName, Object[] parameters, Boolean returnValueExpected);
    }
}
