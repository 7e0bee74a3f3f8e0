/*
 * Serves the JSON web methods behind the policy configuration pages. These methods list, read,
 * create and delete policies, edit per-policy and per-user mail filter settings, edit policy
 * actions and advanced action ranges, reorder filters, move users between policies and search
 * users. ProcessRequestCallback matches the method name and HTTP verb to a private handler. Before
 * most handlers run, it asks PolicyAccessAllowed whether the caller may see the policy and whether
 * they may change it; handlers that take a policy GUID from the request body re-check with
 * EnsurePolicyAdministrationAllowed. Writes go through the current IEnterpriseAdminInteraction and
 * are usually followed by clearing EnterpriseCacheManager's policy list, while reads come from
 * EnterpriseCacheManager's lists. Failures are mostly thrown as JSONException carrying an HTTP
 * code, though some handlers return a code directly.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ServiceProcess;
using PellaLor.Common;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Common.IO.Serialization.Web;
using PellaLor.Common.Web.Controls.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Resources;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Configuration.Policies.JSON;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Enterprise.Administration.WebMethods.Plugins;
using PellaLor.Common.IO.Serialization.QueryString;
using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;

namespace PellaLor.Enterprise.Administration.Pages.Configuration.Policies
{
    /// <summary>
    /// ProcessRequestCallback, the override, is the only entry point in this class: every private
    /// handler is reached only through its switch. All the static handlers share no instance state.
    /// </summary>
    public sealed class EnterprisePoliciesWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        /// <summary>
        /// Web method names. Each one is listed in SupportedWebMethodNames and used as a case label
        /// in ProcessRequestCallback, and a C# string switch compares them exactly, so renaming one
        /// means changing both places and the callers.
        /// </summary>
        private const string METHOD_GET_POLICIES = "getpolicies";
        private const string METHOD_POLICY = "policy";
        private const string METHOD_FILTER_SETTINGS = "filtersettings";
        private const string METHOD_USERFILTER_SETTINGS = "userfiltersettings";
        private const string METHOD_POLICY_ACTION_SETTINGS = "policyactionsettings";
        private const string METHOD_PERFORM_SEARCH = "policysearch";
        private const string METHOD_FILTER_ORDER = "filterorder";
        private const string METHOD_POLICY_CREATE = "policycreate";
        private const string METHOD_POLICY_IMPORT_USERS = "policyimportusers";
        private const string METHOD_TOGGLE_ADVANCED_POLICY_ACTION = "toggleadvancedpolicyaction";
        private const string METHOD_ADVANCED_POLICYACTION_RANGE = "advancedpolicyactionrange";
        private const string METHOD_GET_USER_POLICY = "getuserpolicy";

        /// <summary>
        /// Reached only for DELETE on filtersettings after the dispatcher has confirmed
        /// administration rights for the request's policyGuid. It removes the filter from the
        /// policy for the given mail direction and answers 204 with no body.
        /// </summary>
        private static HttpErrorCodeEnum DeleteMailFilterSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetMailFilterSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetMailFilterSettingsRequestData>(handlerContext.Context, true);

            IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
            enterpriseAdminInteraction.DeleteMailFilter(requestData.PolicyGuid, requestData.FilterGuid, requestData.MailDirection);
            // Clearing the cached policy list after the write keeps later
            // EnterpriseCacheManager.GetPolicyList reads from serving the state held before the
            // delete.
            EnterpriseCacheManager.ClearPolicyList();

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Reads one filter's settings for a policy and direction, wraps them in the filter's
        /// global settings data object, and writes that as JSON; administrationAllowed comes from
        /// the dispatcher's access check.
        /// </summary>
        private HttpErrorCodeEnum GetMailFilterSettings(EnterpriseWebMethodContext handlerContext, bool administrationAllowed)
        {
            GetMailFilterSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetMailFilterSettingsRequestData>(handlerContext.Context, true);

            IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
            IMailFilterSettings settings = enterpriseAdminInteraction.GetFilterSettings(requestData.PolicyGuid, requestData.FilterGuid, requestData.MailDirection);
            if (settings != null)
            {
                // The helper supplies the wrapper for this filter GUID. Its Settings are then
                // replaced with the policy's stored values, and CanEdit tells the client whether
                // this caller may PUT changes back.
                IMailFilterSettingsData settingsData = PluginSettingsSerializationHelper.GetGlobalMailFilterSettingsData(requestData.FilterGuid);
                settingsData.Settings = settings;
                settingsData.CanEdit = administrationAllowed;

                return (HttpErrorCodeEnum)JSONHelper.OutputJSON<IMailFilterSettingsData>(handlerContext, settingsData);
            }

            // A null result from the admin interaction, such as an unknown filter or policy GUID,
            // becomes a 404.
            throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);
        }

        /// <summary>
        /// The identifying keys (policy, filter, direction) come from the query string, while the
        /// new settings come from the JSON body.
        /// </summary>
        private HttpErrorCodeEnum SetMailFilterSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetMailFilterSettingsRequestData requestData = new GetMailFilterSettingsRequestData();
            requestData.QueryStringDeserialize(new QueryStringReader(handlerContext.Request, true));

            // This order is required: the filter GUID from the query string picks which settings
            // data object FromJSON fills, so the body cannot be parsed before the query string is
            // read.
            IMailFilterSettingsData settingsData = PluginSettingsSerializationHelper.GetGlobalMailFilterSettingsData(requestData.FilterGuid);
            JSONHelper.FromJSON<IMailFilterSettingsData>(handlerContext, settingsData);

            // If the filled settings fail their own Validate, nothing is written and the client
            // gets 406.
            if (settingsData.Settings.Validate() == true)
            {
                IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                enterpriseAdminInteraction.SetFilterSettings(requestData.PolicyGuid, requestData.FilterGuid, requestData.MailDirection, settingsData.Settings);
                EnterpriseCacheManager.ClearPolicyList();

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Creates a policy in the caller's context usergroup, optionally copying from
        /// CopyFromPolicyGuid, and returns the new GUID as JSON. The dispatcher only checks
        /// UsergroupAdministrationAllowed before calling this.
        /// </summary>
        private static HttpErrorCodeEnum CreatePolicy(EnterpriseWebMethodContext handlerContext)
        {
            PolicyCreateRequestData requestData = JSONHelper.FromJSON<PolicyCreateRequestData>(handlerContext);

            if (requestData.Validate() == true)
            {
                IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                Guid newPolicyGuid = enterpriseAdminInteraction.CreateNewPolicy(requestData.Name, handlerContext.UsergroupID, requestData.CopyFromPolicyGuid);
                // The admin interaction signals failure by returning Guid.Empty, which is reported
                // as 500 rather than 406 because the request itself passed validation.
                if (newPolicyGuid != Guid.Empty)
                {
                    EnterpriseCacheManager.ClearPolicyList();

                    PolicyCreateResponseData responseData = new PolicyCreateResponseData(newPolicyGuid);
                    return (HttpErrorCodeEnum)JSONHelper.OutputJSON<PolicyCreateResponseData>(handlerContext, responseData);
                }

                throw new JSONException("Failed to create policy", HttpErrorCodeEnum.Internal_Server_Error, false);
            }

            throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// An empty or missing policyGuid gives 406, and a GUID that matches no policy gives 404.
        /// Otherwise the policy is deleted and 204 returned.
        /// </summary>
        private static HttpErrorCodeEnum DeletePolicy(EnterpriseWebMethodContext handlerContext)
        {
            Guid policyGuid = handlerContext.GetRequestValue("policyGuid", Guid.Empty);
            if (policyGuid != Guid.Empty)
            {
                // The policy is looked up only to obtain its own UsergroupID, which the delete
                // call takes; the caller's context usergroup is not what gets passed.
                PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(policyGuid);
                if (policySettings != null)
                {
                    IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                    enterpriseAdminInteraction.DeletePolicy(policyGuid, policySettings.UsergroupID);
                    // Both caches are cleared because deleting a policy also affects the user
                    // list, not only the policy list.
                    EnterpriseCacheManager.ClearPolicyList();
                    EnterpriseCacheManager.ClearUserList();

                    return HttpErrorCodeEnum.No_Content;
                }

                throw new JSONException("Policy not found", HttpErrorCodeEnum.Not_Found, false);
            }

            throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// In the global usergroup context, only a solution administrator may call this, and they
        /// get every policy grouped by owning usergroup. In any other usergroup context, the caller
        /// gets that usergroup's policies as a flat list. Both lists are sorted by name before
        /// being sent.
        /// </summary>
        private static HttpErrorCodeEnum GetPolicies(EnterpriseWebMethodContext handlerContext)
        {
            if (handlerContext.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                if (handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministration)
                {
                    IUsergroupList usergroupList = EnterpriseCacheManager.GetUsergroups(true);
                    List<PolicySettings> settingsList = EnterpriseCacheManager.GetPolicyList(true).GetAllPolicies(true);

                    // Groups policies by UsergroupID. For example, policies A and C in group g1
                    // and B in group g2 give the map g1 → [A, C] and g2 → [B], which becomes two
                    // PolicyListData entries.
                    Dictionary<Guid, List<PolicySettings>> policySetMap = new Dictionary<Guid, List<PolicySettings>>();
                    List<PolicySettings> polSettingsList;
                    foreach (PolicySettings settings in settingsList)
                    {
                        polSettingsList = null;
                        if (!policySetMap.TryGetValue(settings.UsergroupID,out polSettingsList))
                        {
                            polSettingsList = new List<PolicySettings>();
                            policySetMap.Add(settings.UsergroupID, polSettingsList);
                        }
                        polSettingsList.Add(settings);
                    }

                    // construct response data
                    List<PolicyListData> responseData = new List<PolicyListData>(policySetMap.Count);
                    // Dictionary enumeration order is not defined, so the entries are built first
                    // and sorted by usergroup name afterwards.
                    foreach (KeyValuePair<Guid,List<PolicySettings>> kvp in policySetMap)
                    {
                        responseData.Add(new PolicyListData(kvp.Key, usergroupList.GetUsergroup(kvp.Key).Name, kvp.Value));
                    }
                    // Sort list based on name
                    responseData.Sort(
                        delegate(PolicyListData pd1, PolicyListData pd2)
                        {
                            // An invariant-culture comparison keeps the order the same whatever
                            // culture the server thread runs under.
                            return string.Compare(pd1.UsergroupName, pd2.UsergroupName, StringComparison.InvariantCulture);
                        }
                    );

                    // The true passed here is the edit flag; only solution administrators reach
                    // this point, so it is fixed.
                    return JSONHelper.OutputJSON<GetPoliciesResponseData<PolicyListData>>(handlerContext, new GetPoliciesResponseData<PolicyListData>(responseData,true));
                }

                throw new JSONException("Not solution administration", HttpErrorCodeEnum.Forbidden, false);
            }

            // Non-global context: only the policies of the caller's context usergroup are
            // returned, each wrapped in PolicyData and sorted by policy name.
            List<PolicySettings> policyList = EnterpriseCacheManager.GetPolicyList(handlerContext.UsergroupID, true);
            int count = policyList.Count;
            List<PolicyData> data = new List<PolicyData>(count);
            for (int i = 0; i != count; i++)
            {
                data.Add(new PolicyData(policyList[i]));
            }
            // Sort list based on name
            data.Sort(
                delegate(PolicyData pd1, PolicyData pd2)
                {
                    return string.Compare(pd1.Name, pd2.Name, StringComparison.InvariantCulture);
                }
            );

            // The edit flag is true for solution and usergroup administrators and false for every
            // other security type.
            return JSONHelper.OutputJSON<GetPoliciesResponseData<PolicyData>>(handlerContext, 
                new GetPoliciesResponseData<PolicyData>(data, (handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministration) || (handlerContext.UserSecurityType == SecurityTypeEnum.UsergroupAdministration)));
        }

        /// <summary>
        /// Returns the full PolicySettings for policyGuid as JSON. The dispatcher has already
        /// checked access for that GUID, so this method applies no usergroup filter. An empty GUID
        /// or unknown policy returns 404 instead of throwing.
        /// </summary>
        private static HttpErrorCodeEnum GetPolicy(EnterpriseWebMethodContext handlerContext)
        {
            Guid policyGuid = handlerContext.GetRequestValue("policyGuid", Guid.Empty);
            if (policyGuid != Guid.Empty)
            {
                PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(policyGuid);
                if (policySettings != null)
                {
					return JSONHelper.OutputJSON<PolicySettings>(handlerContext, policySettings);
                }
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// Returns only the GUID of the policy assigned to the given user. It has no
        /// dispatcher-level check; the check here lets a solution administrator read any user, and
        /// anyone else only users whose UsergroupID equals the caller's UserUsergroupID.
        /// </summary>
        private static HttpErrorCodeEnum GetUserPolicy(EnterpriseWebMethodContext handlerContext)
        {
            Guid uniqueUserID = handlerContext.GetRequestValue("uniqueUserID", Guid.Empty);
            if (uniqueUserID != Guid.Empty)
            {
                IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
                if (user != null)
                {
                    // An existing user outside the caller's reach gives 403, while an empty or
                    // unknown uniqueUserID gives 404.
                    if (handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministration || user.UsergroupID == handlerContext.UserUsergroupID)
                    {
						return JSONHelper.OutputJSON<Guid>(handlerContext, user.PolicyGUID);
                    }

                    return HttpErrorCodeEnum.Forbidden;
                }
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// Assigns the policy in the request body to every user listed in ImportUserUniqueIDs and
        /// stores the changed users through EnterpriseCacheManager.SetUserList.
        /// </summary>
        private static HttpErrorCodeEnum ImportUsers(EnterpriseWebMethodContext handlerContext)
        {
            PolicyImportUsersRequestData requestData = JSONHelper.FromJSON<PolicyImportUsersRequestData>(handlerContext);

            if (requestData.Validate() == true)
            {
                PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(requestData.PolicyGuid);
                if (policySettings != null)
                {
                    // The policy GUID comes from the body, not from the policyGuid request value
                    // the dispatcher could check, so administration rights are confirmed here;
                    // this throws 403 if they are missing.
                    EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);

                    PluginUserList users = EnterpriseCacheManager.GetUserList(true).GetUniqueIDUsers(requestData.ImportUserUniqueIDs);
                    // Outside the global context, every user in the list must belong to the
                    // caller's context usergroup. One foreign user aborts the whole import with
                    // 403 before any user is changed.
                    if (handlerContext.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        foreach (IPluginUser pluginUser in users)
                        {
                            if (pluginUser.UsergroupID != handlerContext.UsergroupID)
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }
                    }
                    // The foreach casts each IPluginUser to IEnterpriseUser, so an element that
                    // does not implement IEnterpriseUser stops the loop with InvalidCastException
                    // partway through.
                    foreach (IEnterpriseUser user in users)
                    {
                        user.PolicyGUID = requestData.PolicyGuid;
                    }
                    // Persists only the users that changed. This method does not clear the policy
                    // list cache.
                    EnterpriseCacheManager.SetUserList(users, true);

                    return HttpErrorCodeEnum.No_Content;
                }
            }

            // Reached both when validation fails and when the policy GUID matches no policy, so
            // both cases give the same 406 message.
            throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Searches the users of the caller's context usergroup and reports how many matched
        /// together with the first match's ID, policy and username. Invalid input and zero matches
        /// both give 404.
        /// </summary>
        private static HttpErrorCodeEnum PerformSearch(EnterpriseWebMethodContext handlerContext)
        {
            SearchControlRequest requestData = WebObjectSerializer.Deserialize<SearchControlRequest>(handlerContext.Context, true);
            if (requestData.Validate() == true)
            {
                PluginUserList pluginUsers = EnterpriseCacheManager.GetUserList(true).GetUsergroupUsers(handlerContext.UsergroupID);
                // WhereType is passed as its integer value, so PerformSearch depends on the enum's
                // numeric values staying in step with it.
                List<IPluginUser> searchResults = pluginUsers.PerformSearch(requestData.FieldIndex, (int)requestData.WhereType, requestData.SearchTerm, true);
                if (searchResults != null && searchResults.Count > 0)
                {
                    IPluginUser user = searchResults[0];

                    string secondSelectValue = null;
                    switch (PluginUserSearchHelper.ConvertSearchFieldIndex(requestData.FieldIndex))
                    {
                        case PluginUserSearchHelper.SearchFieldTypeEnum.Username: secondSelectValue = user.Username; break;
                        case PluginUserSearchHelper.SearchFieldTypeEnum.Email: secondSelectValue = user.Name; break;
                        case PluginUserSearchHelper.SearchFieldTypeEnum.DisplayName: secondSelectValue = user.Name; break;
                    }

                    // Only the first hit is described. For example, three matches give a count of
                    // 3 plus the UniqueID, PolicyGUID and Username of searchResults[0].
                    SearchControlResponse<PolicySearchResponseData> searchResult = new SearchControlResponse<PolicySearchResponseData>(new PolicySearchResponseData(searchResults.Count, user.UniqueID, user.PolicyGUID, user.Username));

                    return JSONHelper.OutputJSON<SearchControlResponse<PolicySearchResponseData>>(handlerContext, searchResult);
                }
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        private static HttpErrorCodeEnum SetPolicy(EnterpriseWebMethodContext handlerContext)
        {
            return HttpErrorCodeEnum.Forbidden;
        }

        /// <summary>
        /// Stores a new filter order for one policy and mail direction. The order of FilterGuids in
        /// the body is the order saved.
        /// </summary>
        private static HttpErrorCodeEnum SetPolicyFilterOrder(EnterpriseWebMethodContext handlerContext)
        {
            SetPolicyFilterOrderRequestData requestData = JSONHelper.FromJSON<SetPolicyFilterOrderRequestData>(handlerContext);
            if (requestData.Validate() == true)
            {
                EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);
                // The order is written through EnterpriseCacheManager rather than the admin
                // interaction, and no ClearPolicyList call follows it here.
                EnterpriseCacheManager.SetPolicyFilterOrder(requestData.PolicyGuid, requestData.FilterGuids.ToArray(), requestData.MailDirection);

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Switches a policy between simple and advanced block actions for one mail direction. The
        /// request is not run through Validate; the only gate besides the dispatcher is the
        /// administration check on the body's PolicyGuid.
        /// </summary>
        private static HttpErrorCodeEnum ToggleAdvancedPolicyAction(EnterpriseWebMethodContext handlerContext)
        {
            PolicyToggleAdvancedPolicyActionRequestData requestData = WebObjectSerializer.Deserialize<PolicyToggleAdvancedPolicyActionRequestData>(handlerContext.Context, true);
            EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);

            IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
            enterpriseAdminInteraction.ToggleAdvancedPolicyAction(requestData.PolicyGuid, requestData.UseAdvancedBlockActions, requestData.MailDirection);
            EnterpriseCacheManager.ClearPolicyList();

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Adds an advanced policy action range to a policy for one action type and mail direction.
        /// The range's options are taken from the defaults, copied from an existing range, or
        /// neither, depending on CopyOptionsType.
        /// </summary>
        private static HttpErrorCodeEnum CreatePolicyActionRange(EnterpriseWebMethodContext handlerContext)
        {
            PolicyActionRangeCreateRequestData requestData = JSONHelper.FromJSON<PolicyActionRangeCreateRequestData>(handlerContext);

            if (requestData.Validate() == true)
            {
                EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);
                IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                // RangeMin and RangeMax go through Convert.ToUInt32, which throws
                // OverflowException for a value below zero or above UInt32.MaxValue. With
                // CopyFromExisting and CopyRangeGuid R, the call gets false and R; with
                // CopyFromDefault it gets true and Guid.Empty; with any other option it gets false
                // and Guid.Empty.
                enterpriseAdminInteraction.CreateNewAdvancedPolicyActionRange(requestData.PolicyGuid,
                    requestData.PolicyActionType, requestData.MailDirection, Convert.ToUInt32(requestData.RangeMin), Convert.ToUInt32(requestData.RangeMax), requestData.CopyOptionsType == PolicyRangeCopyOptionsTypeEnum.CopyFromDefault, 
                    requestData.CopyOptionsType == PolicyRangeCopyOptionsTypeEnum.CopyFromExisting ? requestData.CopyRangeGuid : Guid.Empty);
                EnterpriseCacheManager.ClearPolicyList();

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Removes one advanced range, identified by RangeGuid, from a policy for the given action
        /// type and direction, after validation and the administration check.
        /// </summary>
        private static HttpErrorCodeEnum DeletePolicyActionRange(EnterpriseWebMethodContext handlerContext)
        {
            PolicyActionRangeDeleteRequestData requestData = JSONHelper.FromJSON<PolicyActionRangeDeleteRequestData>(handlerContext);

            if (requestData.Validate() == true)
            {
                EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);
                IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                enterpriseAdminInteraction.DeleteAdvancedPolicyActionRange(requestData.PolicyGuid, requestData.RangeGuid, requestData.PolicyActionType, requestData.MailDirection);
                EnterpriseCacheManager.ClearPolicyList();

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Changes the bounds and mail filter of an existing advanced range. The range is first
        /// found in the cached policy, then sent back through the admin interaction.
        /// </summary>
        private static HttpErrorCodeEnum SetPolicyActionRangeSettings(EnterpriseWebMethodContext handlerContext)
        {
            PolicyActionRangeConfigureRequestData requestData = JSONHelper.FromJSON<PolicyActionRangeConfigureRequestData>(handlerContext);

            if (requestData.Validate() == true)
            {
                EnsurePolicyAdministrationAllowed(handlerContext, requestData.PolicyGuid);
                PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(requestData.PolicyGuid);
                if (policySettings != null)
                {
                    // The range is searched for by RangeGuid among the policy's advanced block
                    // action ranges for the request's mail direction, so a range GUID from the
                    // other direction is not found.
                    PolicyActionListRangeSettings rangeSettings = PolicyActionListRangeSettings.GetPolicyActionRangeList(policySettings.GetAdvancedBlockActionRangeSettings(requestData.MailDirection), requestData.RangeGuid);
                    if (rangeSettings != null)
                    {
                        // Convert.ToUInt32 throws OverflowException for values below zero or above
                        // UInt32.MaxValue, which surfaces as that exception rather than as a 406.
                        rangeSettings.RangeMin = Convert.ToUInt32(requestData.RangeMin);
                        rangeSettings.RangeMax = Convert.ToUInt32(requestData.RangeMax);
                        rangeSettings.MailFilterGuid = requestData.FilterGuid;

                        IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
                        enterpriseAdminInteraction.SetPolicyActionRangeSettings(requestData.PolicyGuid, requestData.RangeGuid, requestData.PolicyActionType, rangeSettings, requestData.MailDirection);
                        EnterpriseCacheManager.ClearPolicyList();

                        return HttpErrorCodeEnum.No_Content;
                    }
                }
            }

            // Failed validation, an unknown policy and an unknown range all end here with the same
            // 406.
            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// An empty PolicyActionRangeGuid means a plain policy action; any other value names the
        /// advanced range that holds the action. Administration rights were checked by the
        /// dispatcher.
        /// </summary>
        private static HttpErrorCodeEnum DeletePolicyActionSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetPolicyActionSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetPolicyActionSettingsRequestData>(handlerContext.Context, true);

            IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
            if (requestData.PolicyActionRangeGuid == Guid.Empty)
            {
                enterpriseAdminInteraction.DeletePolicyAction(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionType, requestData.MailDirection);
            }
            else
            {
                enterpriseAdminInteraction.DeleteAdvancedPolicyAction(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionRangeGuid, requestData.PolicyActionType, requestData.MailDirection);
            }
            EnterpriseCacheManager.ClearPolicyList();

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Reads one policy action's settings, plain or inside an advanced range, and returns them
        /// wrapped in the action's global settings data, with CanEdit taken from the dispatcher.
        /// </summary>
        private static HttpErrorCodeEnum GetPolicyActionSettings(EnterpriseWebMethodContext handlerContext, bool administrationAllowed)
        {
            GetPolicyActionSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetPolicyActionSettingsRequestData>(handlerContext.Context, true);

            IPolicyActionSettings settings = null;
            if (requestData.PolicyActionRangeGuid == Guid.Empty)
            {
                // The `as` cast turns a result that does not implement IPolicyActionSettings into
                // null, which then gives 404 just like a missing action.
                settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPolicyActionSettings(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionType, requestData.MailDirection) as IPolicyActionSettings;
            }
            else
            {
                settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetAdvancedPolicyActionSettings(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionRangeGuid, requestData.PolicyActionType, requestData.MailDirection) as IPolicyActionSettings;
            }
            if (settings != null)
            {
                IPolicyActionSettingsData settingsData = PluginSettingsSerializationHelper.GetGlobalPolicyActionSettingsData(requestData.PolicyActionGuid, requestData.PolicyActionType);
                settingsData.Settings = settings;
                settingsData.CanEdit = administrationAllowed;

                return (HttpErrorCodeEnum)JSONHelper.OutputJSON<IPolicyActionSettingsData>(handlerContext, settingsData);
            }

            throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);
        }

        /// <summary>
        /// As with mail filter settings, the keys come from the query string and the new settings
        /// from the JSON body. The range GUID chooses between the plain and the advanced setter.
        /// </summary>
        private static HttpErrorCodeEnum SetPolicyActionSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetPolicyActionSettingsRequestData requestData = new GetPolicyActionSettingsRequestData();
            requestData.QueryStringDeserialize(new QueryStringReader(handlerContext.Request, true));

            // The action GUID and type from the query string choose the settings data object, so
            // the query string must be read before FromJSON fills it.
            IPolicyActionSettingsData settingsData = PluginSettingsSerializationHelper.GetGlobalPolicyActionSettingsData(requestData.PolicyActionGuid, requestData.PolicyActionType);
            JSONHelper.FromJSON<IPolicyActionSettingsData>(handlerContext, settingsData);

            if (settingsData.Settings.Validate() == true)
            {
                if (requestData.PolicyActionRangeGuid == Guid.Empty)
                {
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetPolicyActionSettings(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionType, requestData.MailDirection, settingsData.Settings);
                }
                else
                {
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetAdvancedPolicyActionSettings(requestData.PolicyGuid, requestData.PolicyActionGuid, requestData.PolicyActionRangeGuid, requestData.PolicyActionType, requestData.MailDirection, settingsData.Settings);
                }
                EnterpriseCacheManager.ClearPolicyList();

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Deletes one user's personal settings for a filter. An empty UniqueUserID in the request
        /// means the caller themselves, and a user ID that is not found gives 406.
        /// </summary>
        private static HttpErrorCodeEnum DeleteUserMailFilterSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetMailFilterSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetMailFilterSettingsRequestData>(handlerContext.Context, true);

            Guid uniqueUserID = requestData.UniqueUserID;
            if (uniqueUserID == Guid.Empty) uniqueUserID = handlerContext.UniqueUserID;

            IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
            if (user == null) throw new JSONException("User not found", HttpErrorCodeEnum.Not_Acceptable, false);

            // Usergroup administrators may act only on users whose UsergroupID equals their
            // UserUsergroupID, otherwise 401 is returned. Solution administrators may act on any
            // user.
            switch (handlerContext.UserSecurityType)
            {
                case SecurityTypeEnum.UsergroupAdministration:
                    if (user.UsergroupID != handlerContext.UserUsergroupID)
                        return HttpErrorCodeEnum.Unauthorized;
                    break;
                case SecurityTypeEnum.SolutionAdministration:
                    break;
                default:
                    // Any other security type is forced back to the caller's own ID, so a plain
                    // user naming someone else still only affects their own settings. That other
                    // user must exist, though, or the lookup above has already thrown.
                    uniqueUserID = handlerContext.UniqueUserID;
                    break;
            }

            IEnterpriseAdminInteraction enterpriseAdminInteraction = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
            // Unlike the policy-level writes, no cache is cleared after user filter changes.
            enterpriseAdminInteraction.DeleteFilterUserSettings(uniqueUserID, requestData.FilterGuid);

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Reads one user's personal settings for a filter, using the same target-user and
        /// security-type rules as DeleteUserMailFilterSettings, and returns them wrapped in the
        /// filter's user settings data.
        /// </summary>
        private HttpErrorCodeEnum GetUserMailFilterSettings(EnterpriseWebMethodContext handlerContext, bool administrationAllowed)
        {
            GetMailFilterSettingsRequestData requestData = WebObjectSerializer.Deserialize<GetMailFilterSettingsRequestData>(handlerContext.Context, true);

            Guid uniqueUserID = requestData.UniqueUserID;
            if (uniqueUserID == Guid.Empty) uniqueUserID = handlerContext.UniqueUserID;

            IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
            if (user == null) throw new JSONException("User not found", HttpErrorCodeEnum.Not_Acceptable, false);

            switch (handlerContext.UserSecurityType)
            {
                case SecurityTypeEnum.UsergroupAdministration:
                    if (user.UsergroupID != handlerContext.UserUsergroupID)
                        return HttpErrorCodeEnum.Unauthorized;
                    break;
                case SecurityTypeEnum.SolutionAdministration:
                    if (uniqueUserID == Guid.Empty) uniqueUserID = handlerContext.UniqueUserID;
                    break;
                default:
                    uniqueUserID = handlerContext.UniqueUserID;
                    break;
            }

            IMailFilterUserSettings settings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetFilterUserSettings(uniqueUserID, requestData.FilterGuid);
            if (settings != null)
            {
                IMailFilterUserSettingsData settingsData = PluginSettingsSerializationHelper.GetUserMailFilterSettingsData(requestData.FilterGuid);
                settingsData.Settings = settings;
                // administrationAllowed is the flag the dispatcher got from PolicyAccessAllowed
                // with isUserFilter set to true.
                settingsData.CanEdit = administrationAllowed;

                return (HttpErrorCodeEnum)JSONHelper.OutputJSON<IMailFilterUserSettingsData>(handlerContext, settingsData);
            }

            throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);
        }

        /// <summary>
        /// Keys, including the optional target user, come from the query string and the settings
        /// from the body. The target user is resolved and access checked before the body is read,
        /// so a rejected caller gets 401 without the body being parsed.
        /// </summary>
        private HttpErrorCodeEnum SetUserMailFilterSettings(EnterpriseWebMethodContext handlerContext)
        {
            GetMailFilterSettingsRequestData requestData = new GetMailFilterSettingsRequestData();
            requestData.QueryStringDeserialize(new QueryStringReader(handlerContext.Request, true));

            Guid uniqueUserID = requestData.UniqueUserID;
            if (uniqueUserID == Guid.Empty) uniqueUserID = handlerContext.UniqueUserID;

            IPluginUser user = EnterpriseCacheManager.GetUserList(true).GetUser(uniqueUserID);
            if (user == null) throw new JSONException("User not found", HttpErrorCodeEnum.Not_Acceptable, false);

            switch (handlerContext.UserSecurityType)
            {
                case SecurityTypeEnum.UsergroupAdministration:
                    if (user.UsergroupID != handlerContext.UserUsergroupID)
                        return HttpErrorCodeEnum.Unauthorized;
                    break;
                case SecurityTypeEnum.SolutionAdministration:
                    if (uniqueUserID == Guid.Empty) uniqueUserID = handlerContext.UniqueUserID;
                    break;
                default:
                    uniqueUserID = handlerContext.UniqueUserID;
                    break;
            }

            // The filter GUID picks the user settings data object that FromJSON fills, so it must
            // be known before the body is read.
            IMailFilterUserSettingsData settingsData = PluginSettingsSerializationHelper.GetUserMailFilterSettingsData(requestData.FilterGuid);
            JSONHelper.FromJSON<IMailFilterUserSettingsData>(handlerContext, settingsData);

            if (settingsData.Settings.Validate() == true)
            {
                ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetFilterUserSettings(uniqueUserID, requestData.FilterGuid, settingsData.Settings);

                return HttpErrorCodeEnum.No_Content;
            }

            throw new JSONException("Settings failed to validate", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Returns a new array on each read, holding the twelve method names that
        /// ProcessRequestCallback handles.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new string[] 
            { 
                METHOD_GET_POLICIES, 
                METHOD_POLICY,
                METHOD_FILTER_SETTINGS,
                METHOD_USERFILTER_SETTINGS,
                METHOD_POLICY_ACTION_SETTINGS,
                METHOD_PERFORM_SEARCH,
                METHOD_FILTER_ORDER,
                METHOD_POLICY_CREATE,
                METHOD_POLICY_IMPORT_USERS,
                METHOD_TOGGLE_ADVANCED_POLICY_ACTION,
                METHOD_ADVANCED_POLICYACTION_RANGE,
                METHOD_GET_USER_POLICY
        };
            }
        }

        /// <summary>
        /// Dispatches on the method name, then on the HTTP verb. Name groups tied to a policy ask
        /// PolicyAccessAllowed about the request's policyGuid, and read access alone allows GET
        /// while other verbs also need administrationAllowed. Groups not tied to a policy check
        /// only UsergroupAdministrationAllowed, or nothing, and leave finer checks to the handler.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            bool administrationAllowed; 
            bool isUserFilter;

            switch (handlerContext.ContextName)
            {
                case METHOD_GET_POLICIES:
                    return GetPolicies(handlerContext);

                case METHOD_POLICY:
                    // A caller with no access at all to the policy gets 404 rather than 403. A
                    // caller with read-only access gets 403 on POST or DELETE.
                    if (PolicyAccessAllowed(handlerContext, out administrationAllowed) == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetPolicy(handlerContext);

                            case HttpVerbEnum.POST:
                                if (administrationAllowed == true)
                                    return SetPolicy(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                            case HttpVerbEnum.DELETE:
                                if (administrationAllowed == true)
                                    return DeletePolicy(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }

                        // Reached when the verb has no case, for example PUT on policy, which
                        // gives 405.
                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                case METHOD_FILTER_SETTINGS:
                    if (PolicyAccessAllowed(handlerContext, out administrationAllowed) == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetMailFilterSettings(handlerContext, administrationAllowed);

                            case HttpVerbEnum.PUT:
                                if (administrationAllowed == true)
                                    return SetMailFilterSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                            case HttpVerbEnum.DELETE:
                                if (administrationAllowed == true)
                                    return DeleteMailFilterSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                case METHOD_USERFILTER_SETTINGS:
                    // With isUserFilter set to true, PolicyAccessAllowed gives true for every
                    // caller it lets in. A solution administrator in the global context gets true
                    // directly, and an in-group caller gets UsergroupAdministrationAllowed or
                    // true. So PUT and DELETE are never refused here once access is granted, and
                    // the per-user checks live in the handlers.
                    if (PolicyAccessAllowed(handlerContext,true, out isUserFilter) == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetUserMailFilterSettings(handlerContext, isUserFilter);

                            case HttpVerbEnum.PUT:
                                if (isUserFilter == true)
                                    return SetUserMailFilterSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                            case HttpVerbEnum.DELETE:
                                if (isUserFilter == true)
                                    return DeleteUserMailFilterSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                case METHOD_POLICY_ACTION_SETTINGS:
                    if (PolicyAccessAllowed(handlerContext, out administrationAllowed) == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.GET:
                                return GetPolicyActionSettings(handlerContext, administrationAllowed); 

                            case HttpVerbEnum.PUT:
                                if (administrationAllowed == true)
                                    return SetPolicyActionSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                            case HttpVerbEnum.DELETE:
                                if (administrationAllowed == true)
                                    return DeletePolicyActionSettings(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                // Search has no access check here. It is limited only by searching the caller's
                // context usergroup inside PerformSearch.
                case METHOD_PERFORM_SEARCH:
                    return PerformSearch(handlerContext);

                case METHOD_FILTER_ORDER:
                    if (PolicyAccessAllowed(handlerContext, out administrationAllowed) == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.POST:
                                if (administrationAllowed == true)
                                    return SetPolicyFilterOrder(handlerContext);
                                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                case METHOD_POLICY_CREATE:
                    // Lacking usergroup administration rights here gives 404, while the next three
                    // groups answer the same case with 403.
                    if (handlerContext.UsergroupAdministrationAllowed == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.POST:
                                return CreatePolicy(handlerContext);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Not found", HttpErrorCodeEnum.Not_Found, false);

                case METHOD_POLICY_IMPORT_USERS:
                    if (handlerContext.UsergroupAdministrationAllowed == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.POST:
                                return ImportUsers(handlerContext);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                case METHOD_TOGGLE_ADVANCED_POLICY_ACTION:
                    if (handlerContext.UsergroupAdministrationAllowed == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.PUT:
                                return ToggleAdvancedPolicyAction(handlerContext);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                case METHOD_ADVANCED_POLICYACTION_RANGE:
                    // Only UsergroupAdministrationAllowed is checked here. Each range handler then
                    // confirms administration rights on the PolicyGuid from its body.
                    if (handlerContext.UsergroupAdministrationAllowed == true)
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.POST:
                                return CreatePolicyActionRange(handlerContext);

                            case HttpVerbEnum.PUT:
                                return SetPolicyActionRangeSettings(handlerContext);

                            case HttpVerbEnum.DELETE:
                                return DeletePolicyActionRange(handlerContext);
                        }

                        throw new JSONException("Invalid verb", HttpErrorCodeEnum.Method_Not_Allowed, false);
                    }

                    throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);

                case METHOD_GET_USER_POLICY:
                    // GetUserPolicy does its own access check.
                    return GetUserPolicy(handlerContext);
            }

            // A method name with no case label gives 404.
            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// Shortcut for policy-level checks: the policy GUID comes from the policyGuid request
        /// value, and isUserFilter is false.
        /// </summary>
        private static bool PolicyAccessAllowed(EnterpriseWebMethodContext handlerContext, out bool administrationAllowed)
        {
            return PolicyAccessAllowed(handlerContext, false, out administrationAllowed);
        }

        /// <summary>
        /// Reads policyGuid from the request, defaulting to Guid.Empty, which is refused in every
        /// context except the global one.
        /// </summary>
        private static bool PolicyAccessAllowed(EnterpriseWebMethodContext handlerContext, bool isUserFilter, out bool administrationAllowed)
        {
            Guid policyGuid = handlerContext.GetRequestValue("policyGuid", Guid.Empty);
            return PolicyAccessAllowed(handlerContext, policyGuid, isUserFilter, out administrationAllowed);
        }

        /// <summary>
        /// Overload for a policy GUID taken from a request body instead of the request values.
        /// </summary>
        private static bool PolicyAccessAllowed(EnterpriseWebMethodContext handlerContext, Guid policyGuid, out bool administrationAllowed)
        {
            return PolicyAccessAllowed(handlerContext, policyGuid, false, out administrationAllowed);
        }

        /// <summary>
        /// Throws 403 unless the caller both has access to the policy and may administer it.
        /// Read-only access counts as a refusal.
        /// </summary>
        private static void EnsurePolicyAdministrationAllowed(EnterpriseWebMethodContext handlerContext, Guid policyGuid)
        {
            bool administrationAllowed;
            if (PolicyAccessAllowed(handlerContext, policyGuid, out administrationAllowed) == false || administrationAllowed == false)
                throw new JSONException("Access denied", HttpErrorCodeEnum.Forbidden, false);
        }

        /// <summary>
        /// Returns whether the caller may see the policy, and in administrationAllowed whether they
        /// may change it. A solution administrator in the global context gets both for any GUID,
        /// even an empty one. In any other context, the policy must exist and belong to the
        /// caller's context usergroup.
        /// </summary>
        private static bool PolicyAccessAllowed(EnterpriseWebMethodContext handlerContext, Guid policyGuid, bool isUserFilter, out bool administrationAllowed)
        {
            // A caller in the global context who is not a solution administrator falls through to
            // the refusal at the end.
            if (handlerContext.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                if(handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministration)
                {
                    administrationAllowed = true;
                    return true;
                }
            }
            else
            {
                // An empty GUID, an unknown policy or a policy of another usergroup is refused the
                // same way, so callers cannot tell these cases apart.
                if (policyGuid != Guid.Empty) // handle filter/policy context
                {
                    // only allow filter context for non-global policies
                    PolicySettings policySettings = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(policyGuid);
                    if (policySettings != null)
                    {
                        // make sure user is of same usergroup as policy
                        if (policySettings.UsergroupID == handlerContext.UsergroupID)
                        {
                            // For example, a caller without usergroup administration rights gets
                            // read-only access (false) on policy checks, but true on the
                            // userfiltersettings path where isUserFilter is true.
                            administrationAllowed = handlerContext.UsergroupAdministrationAllowed ? true : isUserFilter;
                            return true;
                        }
                    }
                }
            }

            // Both out values are false on refusal, so callers that only test the flag still fail
            // closed.
            administrationAllowed = false;
            return false;
        }
    }
}
