/*
 * Handles the mailbox administration web methods: it matches the request's method name (and
 * sometimes its HTTP verb) to a handler that reads the cached user list from
 * EnterpriseCacheManager, narrows it by usergroup, policy or unique ID, and returns JSON or a
 * status code. Access depends on the caller's security type: group-bound admins are limited to
 * users of their own usergroup, and usergroup-independent admins are not. Handlers that change
 * users follow one order: get the list, check every target, change each user, then write the same
 * list back with SetUserList. Derived classes supply mailbox creation, the create template,
 * deserialization and how a filtering state is applied.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Web.Security;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Web.Controls.Datagrid.JSON;
using PellaLor.Common.Web.Controls.JSON;
using PellaLor.Common.Policy.Settings;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes.JSON;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Common.Web.Controls.Datagrid;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Plugin.v1;

#endregion

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Mailboxes
{
    public abstract partial class EnterpriseMailboxesWebMethodHandler<TUSER> : EnterpriseWebMethodRequestHandler
        where TUSER : class, UserDirectory.IEnterpriseUser
    {
        /// <summary>
        /// Each name is matched against ContextName in ProcessRequestCallback and must also be
        /// listed in SupportedWebMethodNames to be routed to this handler.
        /// </summary>
        private const string METHOD_GETMAILBOXES = "getmailboxes";
        private const string METHOD_SET_FILTERING = "setmailboxfilteringstate";
        private const string METHOD_MAILBOX = "mailboxdata";
        private const string METHOD_GET_MAILBOX_FOR_CONFIGURATION = "configuremailbox";
        private const string METHOD_GET_MAILBOXES_BY_UNIQUEID = "getmailboxesbyuniqueid";
        private const string METHOD_SEARCH_SINGLE_MAILBOX = "searchsinglemailbox";
        private const string METHOD_CLEAR_MAILBOXES_CACHE = "clearmailboxescache";
        private const string METHOD_GET_CREATE_MAILBOX_TEMPLATE = "mailboxtemplate";
        private const string METHOD_MAILBOX_VALIDATE_EMAILADDRESS = "mailboxvalidateemailaddress";

        /// <summary>
        /// Compared against PolicyActionSettings.PolicyActionGuid by the two policy action
        /// predicates further down.
        /// </summary>
        protected readonly Guid _quarantinePolicyActionGuid = new Guid("{724CF6BF-06F9-4398-A31F-493E39B0927F}");
        protected readonly Guid _moveToFolderPolicyActionGuid = new Guid("{D6DCC53D-D22B-4b3e-9BE2-A021F852F344}");

        #region EnterpriseWebMethodRequestHandler Members

        /// <summary>
        /// Builds a new array on each call; a name added to the constants above but left out here
        /// is never routed to this handler.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[]
                       {
                           METHOD_GETMAILBOXES,
                           METHOD_SET_FILTERING,
                           METHOD_MAILBOX,
                           METHOD_GET_MAILBOX_FOR_CONFIGURATION,
                           METHOD_GET_MAILBOXES_BY_UNIQUEID,
                           METHOD_SEARCH_SINGLE_MAILBOX,
                           METHOD_CLEAR_MAILBOXES_CACHE,
                           METHOD_GET_CREATE_MAILBOX_TEMPLATE,
                           METHOD_MAILBOX_VALIDATE_EMAILADDRESS,
                       };
            }
        }

        /// <summary>
        /// Reports false to the base handler, because the mailbox methods return or change the
        /// shared user list, which SetUserList can replace between calls.
        /// </summary>
        protected override bool SupportsCaching
        {
            get { return false; }
        }

        /// <summary>
        /// Routes by method name: mailboxdata picks its handler by verb, three names accept a
        /// single verb and return Method_Not_Allowed otherwise, the remaining names accept any
        /// verb, and unknown names end at Not_Found.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GETMAILBOXES:
                    return GetMailboxes(handlerContext);
                case METHOD_SET_FILTERING:
                    return SetFiltering(handlerContext);
                case METHOD_MAILBOX:
                    switch (handlerContext.HttpVerb)
                    {
                        case HttpVerbEnum.GET:
                            return GetSingleMailbox(handlerContext);
                        case HttpVerbEnum.POST:
                            return CreateSingleMailbox(handlerContext);
                        case HttpVerbEnum.PUT:
                            return SetSingleMailbox(handlerContext);
                        case HttpVerbEnum.DELETE:
                            return DeleteMailboxes(handlerContext);
                        default:
                            return HttpErrorCodeEnum.Method_Not_Allowed;
                    }
                case METHOD_GET_MAILBOX_FOR_CONFIGURATION:
                    return GetMailboxForConfiguration(handlerContext);
                case METHOD_GET_CREATE_MAILBOX_TEMPLATE:
                    if (handlerContext.HttpVerb != HttpVerbEnum.GET)
                        return HttpErrorCodeEnum.Method_Not_Allowed;

                    return GetCreateMailboxTemplate(handlerContext);
                case METHOD_GET_MAILBOXES_BY_UNIQUEID:
                    if (handlerContext.HttpVerb != HttpVerbEnum.POST)
                        return HttpErrorCodeEnum.Method_Not_Allowed;
                    return GetMailboxesByUniqueID(handlerContext);
                case METHOD_SEARCH_SINGLE_MAILBOX:
                    return SearchSingleMailbox(handlerContext);
                case METHOD_CLEAR_MAILBOXES_CACHE:
                    return ClearMailboxesCache(handlerContext);
                case METHOD_MAILBOX_VALIDATE_EMAILADDRESS:
                    if (handlerContext.HttpVerb != HttpVerbEnum.POST)
                        return HttpErrorCodeEnum.Method_Not_Allowed;
                    return MailboxValidateEmailAddress(handlerContext);
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the two admin security types trigger RefreshUserList, but every caller gets
        /// No_Content, so a non-admin call is not told that nothing happened.
        /// </summary>
        private static HttpErrorCodeEnum ClearMailboxesCache(EnterpriseWebMethodContext handlerContext)
        {
            if (handlerContext.UserSecurityType == SecurityTypeEnum.NormalAdmin ||
                handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin)
            {
                // Refresh again now as the manually clearing of the cache, clears it after a mailbox is create now!
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.RefreshUserList();
            }

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Deletion sets a delete flag on each user rather than removing entries; the flagged list
        /// is then stored back with SetUserList.
        /// </summary>
        private static HttpErrorCodeEnum DeleteMailboxes(EnterpriseWebMethodContext handlerContext)
        {
            // Check only have single directory support
            var deleteMailboxesRequestData = JSONHelper.FromJSON<DeleteMailboxesRequestData>(handlerContext);
            // Null or invalid request data, or any installation whose user directory type is not
            // SingleLDAP, is rejected with Not_Acceptable before any security check.
            if (deleteMailboxesRequestData == null || !deleteMailboxesRequestData.Validate() ||
                EnterpriseCacheManager.GetInstallationDetails().UserDirectoryType != UserDirectory.UserDirectoryTypeEnum.SingleLDAP)
                return HttpErrorCodeEnum.Not_Acceptable;

            // Only admins can delete mailboxes
            PluginUserList userList;
            if (handlerContext.UserSecurityType == SecurityTypeEnum.NormalAdmin ||
                handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupIndependentAdmin)
            {
                userList = EnterpriseCacheManager.GetUserList();
                // For a NormalAdmin, every requested user is checked against the caller's
                // usergroup before any flag is set, so one foreign user rejects the whole batch
                // and nothing is changed.
                if (handlerContext.UserSecurityType == SecurityTypeEnum.NormalAdmin)
                    foreach (UserDirectory.IEnterpriseUser user in userList.GetUniqueIDUsers(deleteMailboxesRequestData.UniqueIDs))
                        if (user.UsergroupID != handlerContext.UserUsergroupID)
                            return HttpErrorCodeEnum.Not_Acceptable;

                // Each user is cast to ISolutionUser, so a user object that does not implement it
                // throws here instead of being skipped.
                foreach (UserDirectory.IEnterpriseUser user in userList.GetUniqueIDUsers(deleteMailboxesRequestData.UniqueIDs))
                    ((ISolutionUser)user).SetDeleteFlag();

                // The list is written back only after all flags are set; without this call the
                // flags stay on the list fetched in this request.
                EnterpriseCacheManager.SetUserList(userList);

                return HttpErrorCodeEnum.No_Content;
            }

            return HttpErrorCodeEnum.Unauthorized;
        }

        /// <summary>
        /// Builds the grid data for either the users of one policy or the users of the caller's
        /// usergroup, then applies exclusions and the search term before serializing.
        /// </summary>
        private static HttpErrorCodeEnum GetMailboxes(EnterpriseWebMethodContext handlerContext)
        {
            var request = DataGridDataRequest.Create<MailboxGridDataRequest>(handlerContext);

            // Can only force refresh when not a policy request
            bool useCache = !request.ForceRefresh;
            PluginUserList userList=null;

            // A policy request is allowed only when the policy exists and, for Remote and
            // NormalAdmin callers, belongs to the caller's usergroup; Normal and UsergroupAdmin
            // callers get Not_Found.
            if (request.PolicyGuid != Guid.Empty)
            {
                switch (handlerContext.UserSecurityType)
                {
                    case SecurityTypeEnum.Normal:
                    case SecurityTypeEnum.UsergroupAdmin:
                        return HttpErrorCodeEnum.Not_Found;
                    case SecurityTypeEnum.Remote:
                    case SecurityTypeEnum.NormalAdmin:
                        var policySettings =
                            EnterpriseCacheManager.GetPolicyList(useCache).GetPolicy(request.PolicyGuid);
                        if (policySettings == null || policySettings.UsergroupID != handlerContext.UsergroupID)
                            return HttpErrorCodeEnum.Not_Found;
                        // After the policy check passes, the user list is always read from the
                        // cache, even when ForceRefresh asked otherwise; the policy lookup itself
                        // still honoured ForceRefresh.
                        useCache = true;
                        break;
                    case SecurityTypeEnum.UsergroupIndependentAdmin:
                        if (EnterpriseCacheManager.GetPolicyList(useCache).GetPolicy(request.PolicyGuid) == null)
                            return HttpErrorCodeEnum.Not_Found;
                        useCache = true;
                        break;
                }

                userList = EnterpriseCacheManager.GetUserList(useCache).GetPolicyUsers(request.PolicyGuid);
            }
            else
            {
                // The global usergroup ID is mapped to Guid.Empty before GetUsergroupUsers; any
                // other usergroup ID is passed unchanged.
                var cleanID =
                    handlerContext.UsergroupID ==
                    PluginUsergroupConstants.GLOBAL_USERGROUPID
                        ? Guid.Empty
                        : handlerContext.UsergroupID;
                
                userList = EnterpriseCacheManager.GetUserList(useCache).GetUsergroupUsers(cleanID);
            }

            if (request.ExcludeUserUniqueIDs != null && request.ExcludeUserUniqueIDs.Count > 0)
                userList = userList.Exclude(request.ExcludeUserUniqueIDs);

            List<Guid> searchMatches = null;

            // FilterOutResults shrinks the list to the matches, while the ShowOnlyMatches variants
            // keep the full list and only collect matching IDs; for example, with 5 users and 2
            // matches the first sends 5 and the second sends 5 rows plus 2 IDs. Any other result
            // type leaves the list unsearched and searchMatches null.
            if (request.HasSearchTerm)
            {
                switch (request.SearchResultType)
                {
                    case SearchResultTypeEnum.FilterOutResults:
                        userList = userList.PerformSearch(request.SearchFieldIndex, request.SearchFieldType, request.SearchTerm, true);
                        break;
                    case SearchResultTypeEnum.ShowOnlyMatches:
                    case SearchResultTypeEnum.ShowOnlyMatchesHighlightResults:

                        searchMatches = new List<Guid>();
                        foreach (var user in userList.PerformSearch(request.SearchFieldIndex, request.SearchFieldType, request.SearchTerm, true))
                            searchMatches.Add(user.UniqueID);
                        break;
                }
            }

            return JSONHelper.OutputJSON(handlerContext,
                MailboxGridDataList.Create(userList, request, handlerContext.UsergroupAdministrationAllowed, searchMatches));
        }

        /// <summary>
        /// Takes a JSON list of unique IDs (POST only) and returns only those users that are also
        /// in the caller's usergroup; a null or empty list gives Not_Acceptable.
        /// </summary>
        private HttpErrorCodeEnum GetMailboxesByUniqueID(EnterpriseWebMethodContext handlerContext)
        {
            var uniqueIDs = JSONHelper.FromJSON<List<Guid>>(handlerContext);

            if (uniqueIDs != null && uniqueIDs.Count > 0)
            {
                PluginUserList userList =
                    EnterpriseCacheManager.GetUserList().GetUsergroupUsers(handlerContext.UsergroupID).GetUniqueIDUsers(
                        uniqueIDs);

                return JSONHelper.OutputJSON(handlerContext,
                                             MailboxDataSerializer.Serialize(userList));
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Checks a proposed address for a user in a given usergroup: its domain must be one of the
        /// usergroup's top domains, and the address must be well-formed and not held by another
        /// user of that usergroup.
        /// </summary>
        private static HttpErrorCodeEnum MailboxValidateEmailAddress(EnterpriseWebMethodContext handlerContext)
        {
            var request = JSONHelper.FromJSON<MailboxValidateEmailAddressRequest>(handlerContext);

            // An invalid request or an unknown usergroup gives a bare Not_Acceptable, while a
            // failed domain or address check throws a JSONException carrying a localized message
            // from the mailbox text resources.
            if (request.Validate())
            {
                var usergroup = EnterpriseCacheManager.GetUsergroups().GetUsergroup(request.UsergroupID);
                if (usergroup != null)
                {
                    if (usergroup.TopDomains.Contains(MailStrategy.SplitEmailAddress(request.EmailAddress).Domain))
                    {
                        var userList = EnterpriseCacheManager.GetUserList().GetUsergroupUsers(request.UsergroupID);
                        if (ValidateSingleEmailAddress(request.UniqueUserID, request.EmailAddress, userList))
                        {
                            return HttpErrorCodeEnum.No_Content;
                        }

                        throw new JSONException(EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 44), HttpErrorCodeEnum.Not_Acceptable, false);

                    }

                    throw new JSONException(EnterpriseMailboxesTextResources.GetText(handlerContext.LanguageID, 46), HttpErrorCodeEnum.Not_Acceptable, false);
                }
            }

            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Searches the caller's usergroup and answers with the first match, the total number of
        /// matches, and a result string for that match; no match or invalid data gives Not_Found.
        /// </summary>
        private HttpErrorCodeEnum SearchSingleMailbox(EnterpriseWebMethodContext handlerContext)
        {
            // Unlike the other handlers, the request is read with WebObjectSerializer from the raw
            // context, not with JSONHelper.
            var data = WebObjectSerializer.Deserialize<SearchSingleMailboxRequestData>(handlerContext.Context, true);

            if (data.Validate())
            {
                var userList = EnterpriseCacheManager.GetUserList().GetUsergroupUsers(handlerContext.UsergroupID);

                var result = userList.PerformSearch(data.FieldIndex, (int)data.WhereType, data.SearchTerm, true);

                if (result != null && result.Count > 0)
                {
                    var actualUserResult = result[0];
                    string userSearchResult = null;

                    // The result string depends on the searched field: Email and DistributionList
                    // give the primary SMTP address, LdapEnabled gives the first entry of
                    // GetSearchResult, and any other field leaves it null.
                    switch (PluginUserSearchHelper.ConvertSearchFieldIndex(data.FieldIndex))
                    {
                        case PluginUserSearchHelper.SearchFieldTypeEnum.Email:
                        case PluginUserSearchHelper.SearchFieldTypeEnum.DistributionList:
                            userSearchResult = actualUserResult.PrimarySMTPAddress;
                            break;
                        case PluginUserSearchHelper.SearchFieldTypeEnum.LdapEnabled:
                            userSearchResult =
                                PluginUserSearchHelper.GetSearchResult(actualUserResult,
                                    PluginUserSearchHelper.ConvertSearchFieldIndex(data.FieldIndex),
                                    (PluginUserSearchHelper.WhereFieldEnum)(byte)data.WhereType, data.SearchTerm)[0];

                            break;
                    }

                    var response =
                        new SearchControlResponse
                            <SearchSingleMailboxResponseData>(
                            new SearchSingleMailboxResponseData(result.Count, actualUserResult, userSearchResult,
                                data.IncludePolicyGuid));
                    return JSONHelper.OutputJSON(handlerContext, response);
                }
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// Passes default(TUSER), which is null because TUSER is a class, as the first TUSER
        /// argument of the four-argument overload, ahead of the deserialized mailbox.
        /// </summary>
        protected static void ValidateDetails(EnterpriseWebMethodContext handlerContext,
            TUSER jsonMailbox, PluginUserList userList)
        {
            ValidateDetails(handlerContext, default(TUSER), jsonMailbox, userList);
        }

        /// <summary>
        /// Implements POST on mailboxdata; the verb routing in ProcessRequestCallback calls it.
        /// </summary>
        protected abstract HttpErrorCodeEnum CreateSingleMailbox(EnterpriseWebMethodContext handlerContext);

        /// <summary>
        /// Returns Guid.Empty when the policy is not in the list read through GetPolicyList, so
        /// callers cannot tell a missing policy from one with an empty usergroup ID.
        /// </summary>
        private static Guid GetUsergroupIDFromPolicyGuid(Guid policyGUID)
        {
            var policySettings = EnterpriseCacheManager.GetPolicyList().GetPolicy(policyGUID);
            return policySettings == null ? Guid.Empty : policySettings.UsergroupID;
        }

        protected abstract HttpErrorCodeEnum GetCreateMailboxTemplate(EnterpriseWebMethodContext handlerContext);
        /// <summary>
        /// Left to derived classes, which decide how a TUSER is built from the request.
        /// </summary>
        protected abstract TUSER DeserializeMailbox(EnterpriseWebMethodContext handlerContext);

        /// <summary>
        /// Changes the filtering state of a batch of users; invalid request data throws
        /// Not_Acceptable instead of returning a status code.
        /// </summary>
        private HttpErrorCodeEnum SetFiltering(EnterpriseWebMethodContext handlerContext)
        {
            var setMailboxFilterStateData = JSONHelper.FromJSON<SetMailboxFilterStateRequestData>(handlerContext);

            if (setMailboxFilterStateData.Validate())
            {
                PluginUserList userList;
                switch (handlerContext.UserSecurityType)
                {
                    // A NormalAdmin must own every listed ID: a missing user, a user that is not a
                    // TUSER, or one from another usergroup throws before any state is changed.
                    case SecurityTypeEnum.NormalAdmin:
                        var usergroupID = EnterpriseSecurityManager.GetUserGroupID();
                        userList = EnterpriseCacheManager.GetUserList();

                        foreach (var uid in setMailboxFilterStateData.UniqueIDList)
                        {
                            var user = userList.GetUser(uid) as TUSER;
                            if (user == null || user.UsergroupID != usergroupID)
                                throw new JSONException("Failed to validate security",
                                    HttpErrorCodeEnum.Non_Authoritative, false);
                        }

                        break;
                    // A UsergroupIndependentAdmin skips the ownership check; any other security
                    // type throws Non_Authoritative.
                    case SecurityTypeEnum.UsergroupIndependentAdmin:
                        userList = EnterpriseCacheManager.GetUserList();
                        break;
                    default:
                        throw new JSONException("Failed to validate security",
                            HttpErrorCodeEnum.Non_Authoritative, false);
                }

                // IDs with no matching TUSER are skipped here; after the NormalAdmin check, only a
                // UsergroupIndependentAdmin request can reach this loop with such IDs.
                foreach (var uid in setMailboxFilterStateData.UniqueIDList)
                {
                    var user = userList.GetUser(uid) as TUSER;
                    if (user != null)
                        SetMailboxUserState(user, setMailboxFilterStateData.UserState);
                }

                // Stores the changed users back in the cache; without this the state changes stay
                // on the list fetched in this request.
                EnterpriseCacheManager.SetUserList(userList);

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Called once for each found user by SetFiltering, before the list is written back, so
        /// implementations should change the user object they receive.
        /// </summary>
        protected abstract void SetMailboxUserState(TUSER user, UserStateEnum userState);

        /// <summary>
        /// True when the action's guid equals either of the two guid fields above.
        /// </summary>
        private bool MoveToFolderPolicyAction(PolicyActionSettings pas)
        {
            return pas.PolicyActionGuid == _quarantinePolicyActionGuid || pas.PolicyActionGuid == _moveToFolderPolicyActionGuid;
        }

        private bool QuarantinePolicyAction(PolicyActionSettings pas)
        {
            return (pas.PolicyActionGuid == _quarantinePolicyActionGuid || pas.PolicyActionGuid == _moveToFolderPolicyActionGuid);
        }

        /// <summary>
        /// Wraps the settings in a new PolicyData.
        /// </summary>
        private static PolicyData MapToPolicyData(PolicySettings settings)
        {
            return new PolicyData(settings);
        }

        /// <summary>
        /// Convenience overload for callers that need only the user and not the list it came from.
        /// </summary>
        private static bool MailboxAdministrationAllowed(EnterpriseWebMethodContext handlerContext,
            out TUSER user)
        {
            PluginUserList userList;
            return MailboxAdministrationAllowed(handlerContext, out userList, out user);
        }

        private static bool MailboxAdministrationAllowed(EnterpriseWebMethodContext handlerContext,
            out PluginUserList userList, out TUSER user)
        {
            // Reads the target user from the request value "uniqueID"; when it is absent,
            // Guid.Empty makes the final overload deny access.
            var uniqueID = handlerContext.GetRequestValue("uniqueID", Guid.Empty);

            return MailboxAdministrationAllowed(handlerContext, uniqueID, out userList, out user);
        }

        /// <summary>
        /// Grants access to a UsergroupIndependentAdmin for any existing user and to a NormalAdmin
        /// only for users of their own usergroup. On a false result the out values may still be set
        /// (the list, and even the user when only the usergroup check failed), so callers must test
        /// the return value, not the outs.
        /// </summary>
        private static bool MailboxAdministrationAllowed(EnterpriseWebMethodContext handlerContext, Guid uniqueUserID,
            out PluginUserList userList, out TUSER user)
        {
            if (uniqueUserID != Guid.Empty)
            {
                userList = EnterpriseCacheManager.GetUserList();

                user = userList.GetUser(uniqueUserID) as TUSER;
                if (user != null)
                {
                    switch (handlerContext.UserSecurityType)
                    {
                        case SecurityTypeEnum.UsergroupIndependentAdmin:
                            return true;
                        case SecurityTypeEnum.NormalAdmin:
                            if (EnterpriseSecurityManager.GetUserGroupID() == user.UsergroupID)
                                return true;
                            break;
                    }
                }
            }
            else
            {
                // Both outs are cleared only on the empty-ID path, which returns false.
                user = default(TUSER);
                userList = null;
            }

            return false;
        }

        /// <summary>
        /// Stops at the first address that fails; an empty array passes and returns true.
        /// </summary>
        private static bool ValidateEmailAddresses(Guid uniqueUserID, string[] emailAddresses, PluginUserList userList, IUsergroup usergroup = null)
        {
            foreach (var address in emailAddresses)
                if (!ValidateSingleEmailAddress(uniqueUserID, address, userList, usergroup))
                    return false;

            return true;
        }

        private static bool ValidateSingleEmailAddress(Guid uniqueUserID, string emailAddress, PluginUserList userList, IUsergroup usergroup = null)
        {
            var userAddress = userList.GetUserByEmailAddress(emailAddress);
            if (userAddress == null || userAddress.UniqueID == uniqueUserID)
                if (MailStrategy.ValidateEmail(emailAddress))
                    return usergroup == null ? true : usergroup.TopDomains.Contains(MailStrategy.SplitEmailAddress(emailAddress).Domain);

            return false;
        }
        #endregion
    }
}
