/*
 * Extends the enterprise mailbox web methods for gateway users. It adds database-directory mailbox
 * creation, a blank creation template, bulk import of addresses from an uploaded text file, and
 * merging several mailboxes into one primary with aliases. ProcessRequestCallback routes the two
 * added method names, POST only, to ImportMailboxes and MergeMailboxes, hands every other name to
 * the base handler, and SupportedWebMethodNames advertises both. The methods share state only
 * through EnterpriseCacheManager: they read installation details, usergroups, policies and the
 * user list, change users in memory, then write them back with SetUserList. Creation, import and
 * merge all require the database user directory.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Security;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.WebMethods.Utility.JSON;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;
using PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes.JSON;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.ActiveDirectory;
using PellaLor.MailGateway.UserDirectory.DatabaseDirectory;

namespace PellaLor.MailGateway.Administration.Pages.Configuration.Mailboxes
{
    #region class MailGatewayMailboxesWebMethodHandler

    internal sealed class MailGatewayMailboxesWebMethodHandler
        :
            EnterpriseMailboxesWebMethodHandler<IMailGatewayUser>
    {
        #region constants

        /// <summary>
        /// Matched against ContextName in ProcessRequestCallback and appended in
        /// SupportedWebMethodNames; both places use these constants, so one change here keeps them
        /// in step.
        /// </summary>
        private const string METHOD_IMPORT_MAILBOXES = "importmailboxes";
        private const string METHOD_MERGE_MAILBOXES = "mergemailboxes";

        #endregion

        #region class private methods

        /// <summary>
        /// Creates one database mailbox only when the installation uses the database directory, the
        /// context allows usergroup administration, and a concrete usergroup is selected rather
        /// than the global one. Otherwise, or when the password decrypts to an empty string, it
        /// returns Not_Acceptable and stores nothing.
        /// </summary>
        protected override HttpErrorCodeEnum CreateSingleMailbox(EnterpriseWebMethodContext handlerContext)
        {
            UserDirectoryTypeEnum type = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
            if (type == UserDirectoryTypeEnum.Database && handlerContext.UsergroupAdministrationAllowed &&
                handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                IMailGatewayUser user = DeserializeMailbox(handlerContext);

                PluginUserList userList = EnterpriseCacheManager.GetUserList(true);
                // ValidateDetails receives the same list the new user is later added to, so the
                // check and the write work on one list instance.
                ValidateDetails(handlerContext, user, userList);

                // The posted password arrives asymmetrically encrypted. It is decrypted here, and
                // only its hash from Password.HashPassword is stored on the new user.
                string decryptedPassword = Common.Web.WebMethods.Security.EncryptionProvider.Current.
                    AsymmetricDecryptString((user as IEnterpriseDatabaseUser).Password);
                if (!string.IsNullOrEmpty(decryptedPassword))
                {
                    // A new GUID replaces any posted one, and the usergroup comes from the
                    // context, so posted values for both are ignored.
                    IMailGatewayDatabaseUser gatewayDatabaseUser =
                        new MailGatewayDatabaseUser(
                            Guid.NewGuid(),
                            user.Username,
                            user.Name,
                            Password.HashPassword(decryptedPassword),
                            user.PrimarySMTPAddress,
                            user.SecondarySMTPAddresses,
                            handlerContext.UsergroupID,
                            user.UserState,
                            user.UserType,
                            user.PolicyGUID,
                            user.UserConfigurationPolicyGUID,
                            user.LanguageID,
                            user.SecurityType);

                    // The full list including the added user is written back, and success answers
                    // No_Content with no body.
                    userList.Add(gatewayDatabaseUser);
                    EnterpriseCacheManager.SetUserList(userList, true);

                    return HttpErrorCodeEnum.No_Content;
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Returns JSON for an empty database mailbox prefilled with the selected usergroup's
        /// default state and language, its default policy and the User security type, together with
        /// the usergroup's policies converted to PolicyData. The same directory and usergroup gate
        /// as CreateSingleMailbox applies. A missing usergroup, policy list or default policy also
        /// yields Not_Acceptable.
        /// </summary>
        protected override HttpErrorCodeEnum GetCreateMailboxTemplate(EnterpriseWebMethodContext handlerContext)
        {
            UserDirectoryTypeEnum type = EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType;
            if (type == UserDirectoryTypeEnum.Database && handlerContext.UsergroupAdministrationAllowed &&
                handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                var usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(handlerContext.UsergroupID);
                if (usergroup != null)
                {
                    List<PolicySettings> policyList =
                       EnterpriseCacheManager.GetPolicyList(usergroup.UsergroupID, true);

                    if (policyList != null)
                    {
                        // Find returns the first policy flagged IsDefault, so if several are
                        // flagged the earliest in the list wins.
                        PolicySettings defaultPolicySettings = policyList.Find(p1 => p1.IsDefault);

                        if (defaultPolicySettings != null)
                        {
                            // An empty GUID, empty names and password, and null addresses describe
                            // a mailbox not yet created; CreateSingleMailbox later assigns a new
                            // GUID of its own.
                            var mailbox = new MailGatewayDatabaseUser(
                                Guid.Empty, String.Empty, String.Empty, String.Empty, null, null, usergroup.UsergroupID,
                                usergroup.DefaultUserState, UserTypeEnum.Default, defaultPolicySettings.PolicyGuid,
                                Guid.Empty, usergroup.DefaultLanguageID,
                                SecurityTypeEnum.User);

                            var dto = new EnterpriseConfigureMailboxDialogData<IMailGatewayDatabaseUser>(
                                mailbox,
                                true,
                                false, false,
                                false,
                                true,
                                true,
                                EnterpriseCacheManager.GetInstallationDetails(true).VIRUSfighterAvailable,
                                false,
                                policyList.ConvertToArray(
                                    settings => new PolicyData(settings)));

                            return JSONHelper.OutputJSON(handlerContext, dto);
                        }
                    }
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Accepts one uploaded file and always answers OK with an HTML page whose script sets var
        /// data to the serialized import result. data is null when the request was not a POST, did
        /// not carry exactly one file, the directory is not the database one, or the size check
        /// failed.
        /// </summary>
        private static HttpErrorCodeEnum ImportMailboxes(EnterpriseWebMethodContext handlerContext)
        {
            string responseHtml = null;

            if (handlerContext.HttpVerb == HttpVerbEnum.POST)
            {
                // dataType falls back to enum value 1 when absent and maxDataSize to
                // Int32.MaxValue, so without a limit any non-empty file passes the size check.
                var dataType = (FileDataTypeEnum)handlerContext.GetRequestValue("dataType", 1);
                int maxDataSize = handlerContext.GetRequestValue("maxDataSize", Int32.MaxValue);

                var files = handlerContext.Request.Files;

                if (files.Count == 1 &&
                    EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
                {
                    var file = files[0];

                    int fileLength = file.ContentLength;
                    // Both bounds are strict: with maxDataSize 1000 a 999-byte file is processed,
                    // while an empty file or one of exactly 1000 bytes leaves data null.
                    if (fileLength > 0 && fileLength < maxDataSize)
                    {
                        responseHtml = CreateImportMailboxesHtmlResponse(
                            dataType, file, handlerContext);
                    }
                }
            }

            // The JSON is inserted as a script expression, so a missing result becomes the literal
            // null the page script sees.
            responseHtml = "<html><head><script type='text/javascript'>var data=" +
                           (responseHtml ?? "null") + ";</script></head><body></body></html>";

            handlerContext.WriteContent(responseHtml);
            handlerContext.ContentType = "text/html";

            return HttpErrorCodeEnum.OK;
        }

        /// <summary>
        /// Only the Text data type is handled: the file is read as text, imported, and the result
        /// wrapped in UploadFileResponseData and serialized with the given flags. Any other type
        /// throws JSONException with Bad_Request instead of returning.
        /// </summary>
        private static string CreateImportMailboxesHtmlResponse(
            FileDataTypeEnum dataType, System.Web.HttpPostedFile file, EnterpriseWebMethodContext handlerContext)
        {
            switch (dataType)
            {
                case FileDataTypeEnum.Text:
                    var textFileData = TextFileData.Create(file);
                    bool success = ProcessImportMailboxes(textFileData, handlerContext);

                    UploadFileResponseData<ImportMailboxesResponseData> response =
                        new UploadFileResponseData<ImportMailboxesResponseData>(
                            new ImportMailboxesResponseData(success));

                    string attributesJSON = JSONSerializerConfiguration.Serialize(
                        response, true, JsonSerializationFlagsEnum.
                                        ZEROS_TREAT_AS_ASSIGNED_PROPERTIES |
                                        JsonSerializationFlagsEnum.WRITE_LENGTHY_PROPERTIES);

                    return attributesJSON;
            }

            throw new JSONException("Unknown file data type", HttpErrorCodeEnum.Bad_Request, false);
        }

        /// <summary>
        /// Creates a database mailbox for each new address in the file. It returns true once the
        /// usergroup, address list and default policy are found, even when no line produced a
        /// mailbox. It returns false for empty content, the global usergroup as target, a local
        /// administrator acting on another usergroup, or any other security type.
        /// </summary>
        private static bool ProcessImportMailboxes(TextFileData fileData, EnterpriseWebMethodContext handlerContext)
        {
            if (fileData.Content.Length > 0)
            {
                switch (handlerContext.UserSecurityType)
                {
                    case SecurityTypeEnum.LocalAdministrator:
                        {
                            // A local administrator may import only into their own usergroup;
                            // after this check they follow the global administrator path.
                            if (handlerContext.UsergroupID != handlerContext.UserUsergroupID)
                                return false;
                            goto case SecurityTypeEnum.GlobalAdministrator;
                        }
                    case SecurityTypeEnum.GlobalAdministrator:
                        {
                            if (handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                            {
                                IUsergroup usergroup = EnterpriseCacheManager.GetUsergroups(true).
                                    GetUsergroup(handlerContext.UsergroupID);
                                List<string> existingSMTPAddresses =
                                    EnterpriseCacheManager.GetUserList(false).GetAllSMTPAddresses();

                                // The loop keeps the first policy of the usergroup flagged
                                // IsDefault; Guid.Empty afterwards means none was found and stops
                                // the import.
                                Guid defaultPolicyGuid = Guid.Empty;
                                foreach (var policySettings in
                                    EnterpriseCacheManager.GetPolicyList(true).GetUsergroupPolicies(handlerContext.UsergroupID))
                                {
                                    if (policySettings.IsDefault)
                                    {
                                        defaultPolicyGuid = policySettings.PolicyGuid;
                                        break;
                                    }
                                }

                                if (usergroup != null && existingSMTPAddresses != null && defaultPolicyGuid != Guid.Empty)
                                {
                                    PluginUserList newUsers = new PluginUserList();

                                    UserStateEnum defaultUserState = usergroup.DefaultUserState;
                                    int defaultLanguageID = usergroup.DefaultLanguageID;

                                    foreach (string emailAddress in fileData.Content)
                                    {
                                        string normalizedEmailAddress = emailAddress.Trim().ToLowerInvariant();
                                        if (MailStrategy.ValidateEmail(normalizedEmailAddress))
                                        {
                                            normalizedEmailAddress =
                                                MailStrategy.ConvertToEmailAddress(normalizedEmailAddress);
                                            // Only addresses whose domain is one of the
                                            // usergroup's TopDomains are imported; others are
                                            // skipped without any report.
                                            if (usergroup.TopDomains.Contains(
                                                MailStrategy.SplitEmailAddress(normalizedEmailAddress).Domain))
                                            {
                                                // The lookup ignores case, and each imported address
                                                // is added to this list below. A second occurrence
                                                // in the same file is therefore skipped just like an
                                                // address already in the directory.
                                                if (
                                                    existingSMTPAddresses.FindIndex(s => Functions.StringCompareIgnoreCase(
                                                                                             normalizedEmailAddress,
                                                                                             s)) == -1)
                                                {
                                                    // An imported mailbox gets the address, wrapped as
                                                    // '[Imported ...]', as both username and name, plus
                                                    // a freshly generated password and the usergroup's
                                                    // default state, language and policy.
                                                    IMailGatewayUser user =
                                                        new MailGatewayDatabaseUser(
                                                            Guid.NewGuid(), 
                                                            "[Imported " + normalizedEmailAddress + "]",
                                                            "[Imported " + normalizedEmailAddress + "]",
                                                            Common.Security.Password.GeneratePassword(),
                                                            normalizedEmailAddress,
                                                            null,
                                                            handlerContext.UsergroupID,
                                                            defaultUserState,
                                                            UserTypeEnum.Default,
                                                            defaultPolicyGuid,
                                                            Guid.Empty,
                                                            defaultLanguageID,
                                                            SecurityTypeEnum.User);

                                                    newUsers.Add(user);
                                                    existingSMTPAddresses.Add(normalizedEmailAddress);
                                                }
                                            }
                                        }
                                    }

                                    // Only the new users are passed to SetUserList, and only when
                                    // at least one was created.
                                    if (newUsers.Count > 0)
                                        EnterpriseCacheManager.SetUserList(newUsers, true);

                                    return true;
                                }
                            }
                            break;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Merges mailboxes only in the database directory, and only if the posted request passes
        /// Validate and the merge succeeds, answering No_Content; every other outcome is
        /// Not_Acceptable.
        /// </summary>
        private static HttpErrorCodeEnum MergeMailboxes(EnterpriseWebMethodContext handlerContext)
        {
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                MergeMailboxesRequest request = JSONHelper.FromJSON<MergeMailboxesRequest>(handlerContext);

                if (request.Validate())
                {
                    if (PerformMailboxMerge(request, handlerContext))
                        return HttpErrorCodeEnum.No_Content;
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Applies the same security gate as the import and needs at least two of the requested
        /// users. For a local administrator every one of them must belong to the administrator's
        /// usergroup. That check runs over all users before any UserType is changed, so a rejected
        /// merge leaves every mailbox untouched.
        /// </summary>
        private static bool PerformMailboxMerge(
            MergeMailboxesRequest request, EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.UserSecurityType)
            {
                case SecurityTypeEnum.LocalAdministrator:
                    {
                        if (handlerContext.UsergroupID != handlerContext.UserUsergroupID)
                            return false;
                        goto case SecurityTypeEnum.GlobalAdministrator;                        
                    }
                case SecurityTypeEnum.GlobalAdministrator:
                    {
                        PluginUserList userList = GetMergeMailboxUserList(request);
                        if (userList.Count >= 2)
                        {
                            if (handlerContext.UserSecurityType == SecurityTypeEnum.LocalAdministrator)
                            {
                                foreach (IMailGatewayUser user in userList)
                                {
                                    if (user.UsergroupID != handlerContext.UserUsergroupID)
                                        return false;
                                }
                            }

                            foreach (IMailGatewayUser user in userList)
                            {
                                // The user whose UniqueID equals PrimaryUniqueID becomes Primary
                                // and every other becomes Alias; for IDs A and B with primary P, P
                                // is Primary and A and B are aliases.
                                user.UserType = user.UniqueID == request.PrimaryUniqueID ? UserTypeEnum.Primary : UserTypeEnum.Alias;
                            }

                            // The whole merged list is written back in one call.
                            EnterpriseCacheManager.SetUserList(userList, true);
                            return true;
                        }
                        break;
                    }
            }

            return false;
        }

        private static PluginUserList GetMergeMailboxUserList(MergeMailboxesRequest request)
        {
            // Copies UniqueIDs into a new list before adding the primary ID, so the request's own
            // collection is not changed.
            List<Guid> uniqueIDs = new List<Guid>(request.UniqueIDs);
            uniqueIDs.Add(request.PrimaryUniqueID);

            return EnterpriseCacheManager.GetUserList(true).GetUniqueIDUsers(uniqueIDs);
        }

        #endregion

        #region class protected methods

        /// <summary>
        /// Assigns the state on the passed object only; nothing is written to the cache here.
        /// </summary>
        protected override void SetMailboxUserState(IMailGatewayUser user, UserStateEnum userState)
        {
            user.UserState = userState;
        }

        /// <summary>
        /// Picks the concrete type by directory: a database installation yields
        /// MailGatewayDatabaseUser, any other type MailGatewayActiveDirectoryUser.
        /// </summary>
        protected override IMailGatewayUser DeserializeMailbox(EnterpriseWebMethodContext handlerContext)
        {
            if (EnterpriseCacheManager.GetInstallationDetails(true).UserDirectoryType == UserDirectoryTypeEnum.Database)
            {
                return JSONHelper.FromJSON<MailGatewayDatabaseUser>(handlerContext);
            }
            else
            {
                return JSONHelper.FromJSON<MailGatewayActiveDirectoryUser>(handlerContext);
            }
        }

        #endregion

        #region class constructors

        public MailGatewayMailboxesWebMethodHandler()
            : base()
        {
        }

        #endregion

        #region class properties

        /// <summary>
        /// Builds a new list from the base names on each call and appends the import and merge
        /// names, leaving the base array as it was.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                List<string> methodNames = new List<string>(base.SupportedWebMethodNames);
                methodNames.Add(METHOD_IMPORT_MAILBOXES);
                methodNames.Add(METHOD_MERGE_MAILBOXES);

                return methodNames.ToArray();
            }
        }

        #endregion

        #region class protected methods

        /// <summary>
        /// The import and merge names are handled here and answer Method_Not_Allowed to any verb
        /// other than POST; every other name, including the base mailbox methods, goes to the base
        /// implementation.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_IMPORT_MAILBOXES:
                    if (handlerContext.HttpVerb == HttpVerbEnum.POST)
                        return ImportMailboxes(handlerContext);

                    return HttpErrorCodeEnum.Method_Not_Allowed;

                case METHOD_MERGE_MAILBOXES:
                    if (handlerContext.HttpVerb == HttpVerbEnum.POST)
                        return MergeMailboxes(handlerContext);

                    return HttpErrorCodeEnum.Method_Not_Allowed;
            }

            return base.ProcessRequestCallback(handlerContext);
        }

        #endregion
    }

    #endregion

}
