/*
 * Wires the enterprise administration web-method endpoint onto the generic WebMethodManager base.
 * The constructor registers the enterprise request handlers. The overrides supply the per-request
 * EnterpriseWebMethodContext, the user list and policy list from EnterpriseCacheManager, and the
 * current admin interaction. GetPolicyAccessAllowed decides whether a caller may reach a policy,
 * and whether they may also administer it, from the caller's usergroup, security type and the
 * policy's owning usergroup.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Security.Principal;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.WebMethods;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Common;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Policy;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.Policy.Filter;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Common.Policy.PolicyAction;

using PellaLor.Enterprise.Administration.WebMethods.Menu;
using PellaLor.Common.Web.Plugins.JSON;

#pragma warning disable 1591
namespace PellaLor.Enterprise.Administration.WebMethods
{
    /// <summary>
    /// TADMININTERACTION must implement IEnterpriseAdminInteraction so that the factory instance
    /// fetched in GetAdminInteraction can be cast to it.
    /// </summary>
    public abstract class EnterpriseWebMethodManager<TADMININTERACTION> : WebMethodManager<EnterpriseWebMethodContext, TADMININTERACTION> where TADMININTERACTION : IEnterpriseAdminInteraction
    {
        /// <summary>
        /// Each handler is created once here and kept by the base for the life of this manager.
        /// </summary>
        protected EnterpriseWebMethodManager()
        {
            AddWebMethodRequestHandler(new Pages.Configuration.Policies.EnterprisePoliciesWebMethodHandler());
            AddWebMethodRequestHandler(new Plugins.PluginWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Statistics.EnterpriseStatisticsWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Help.Contact.EnterpriseContactWebMethodHandler());
            AddWebMethodRequestHandler(new AutoComplete.EnterpriseAutoCompleteWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Configuration.Plugins.EnterprisePluginsWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Administration.Update.EnterpriseUpdateWebMethodHandler());
            AddWebMethodRequestHandler(new Resources.EnterpriseResourcesWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Configuration.Usergroups.EnterpriseUsergroupsWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Notifications.EnterpriseNotificationsWebMethodHandler());
            AddWebMethodRequestHandler(new Pages.Overview.LatestNews.EnterpriseLatestNewsWebMethodHandler());
            AddWebMethodRequestHandler(new VideoGuides.EnterpriseVideoGuidesWebMethodHandler());
            AddWebMethodRequestHandler(new Solution.EnterpriseSolutionWebMethodHandler());
        }

        /// <summary>
        /// Builds a fresh context around the current HttpContext for each request; no context is
        /// reused between requests.
        /// </summary>
        protected override EnterpriseWebMethodContext GetRequestHandlerContext(HttpContext context)
        {
            return new EnterpriseWebMethodContext(context);
        }

        protected override PluginUserList GetUserList()
        {
            return EnterpriseCacheManager.GetUserList(true);
        }

        /// <summary>
        /// The factory is typed on the interface, so the result is cast; if the current instance is
        /// not a TADMININTERACTION, the cast throws InvalidCastException.
        /// </summary>
        protected override TADMININTERACTION GetAdminInteraction()
        {
            return (TADMININTERACTION)ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current;
        }

        /// <summary>
        /// Return value means the policy may be reached; administrationAllowed says whether it may
        /// also be changed. Both outputs are always assigned together, and a false return always
        /// pairs with administrationAllowed false.
        /// </summary>
        protected override bool GetPolicyAccessAllowed(EnterpriseWebMethodContext handlerContext, PolicyPluginMethodCallRequestData requestData, bool isUserFilter, out bool administrationAllowed)
        {
            // A caller in the global usergroup is judged only by security type. Because the branch
            // below is an else-if, a global-usergroup caller who is not a GlobalAdministrator
            // falls straight to the denial, whatever PolicyGuid holds.
            if (handlerContext.UsergroupID == PluginUsergroupConstants.GLOBAL_USERGROUPID)
            {
                if (handlerContext.UserSecurityType == SecurityTypeEnum.GlobalAdministrator)
                {
                    administrationAllowed = true;
                    return true;
                }
            }
            else if (requestData.PolicyGuid != Guid.Empty)
            {
                // The lookup goes through the cached policy list; an unknown GUID yields null and
                // ends in denial.
                PolicySettings policy = EnterpriseCacheManager.GetPolicyList(true).GetPolicy(requestData.PolicyGuid);
                // A usergroup caller may only reach policies owned by their own usergroup.
                if (policy != null && policy.UsergroupID == handlerContext.UsergroupID)
                {
                    // Access is granted, but administration needs either the usergroup's
                    // administration right or a user-filter request. For example, with
                    // UsergroupAdministrationAllowed false and isUserFilter true, the call returns
                    // true with administrationAllowed true.
                    administrationAllowed = handlerContext.UsergroupAdministrationAllowed || isUserFilter;
                    return true;
                }
            }

            administrationAllowed = false;
            return false;
        }
    }
}
#pragma warning restore 1591
