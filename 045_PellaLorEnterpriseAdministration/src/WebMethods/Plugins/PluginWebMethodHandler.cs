using System;
using System.Collections.Generic;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Policy.Settings;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON;
using PellaLor.Enterprise.Data;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins
{
    /// <summary>
    /// The WebMethod handler for all handling plugins services.
    /// </summary>
    internal sealed class PluginWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region Constants (WebMethod names)

        /// <summary>
        /// These strings are the WebMethod names the browser sends; they are matched exactly
        /// against the context name in the dispatch, caching and ETag code, so renaming one breaks
        /// all three.
        /// </summary>
        private const string METHOD_GET_PLUGIN_DETAILS = "plugindetails";
        private const string METHOD_GET_USERGROUP_FILTERS_USED_BY_USERGROUP = "usergroupfilters";

        #endregion

        /// <summary>
        /// Gets the list of filters Guid used by a given usergroup.
        /// </summary>
        /// <param name="handlerContext">
        /// The enterprise web method context.
        /// </param>
        /// <returns>
        /// The Http Error code.
        /// </returns>
        private static HttpErrorCodeEnum GetFiltersUsedByUsergroup(EnterpriseWebMethodContext handlerContext)
        {
            var usergroupGuid = handlerContext.UsergroupID;
            // The direction comes from the request and defaults to inbound when the value is
            // absent; the int is cast to the enum without a range check.
            var mailDirectionIndex = (MailDirectionEnum)handlerContext.GetRequestValue("mailDirection", (int)MailDirectionEnum.Inbound);

            // The usergroup lookup must succeed, because its allowed plugin list is read for every
            // filter below.
            var usergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(usergroupGuid);
            var policies = EnterpriseCacheManager.GetPolicyList(true);

            var returnList = new List<Guid>();

            foreach (var policy in policies.Policies)
            {
                // The global usergroup only collects filters from global policies, while any other
                // usergroup only collects from policies whose usergroup ID matches its own.
                if (usergroupGuid == PluginUsergroupConstants.GLOBAL_USERGROUPID)
                {
                    if (policy.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID)
                    {
                        continue;
                    }
                }
                else if (usergroupGuid != policy.UsergroupID)
                {
                    continue;
                }

                var mailFilters = policy.GetMailFilterSettings(mailDirectionIndex);

                foreach (var mailFilter in mailFilters)
                {
                    // Array.BinarySearch is only correct when PluginsAllowed is sorted by Guid
                    // order; on an unsorted array it can miss an allowed filter. The Contains
                    // check keeps each filter Guid once even when several policies use it.
                    if (!returnList.Contains(mailFilter.MailFilterGuid) && Array.BinarySearch(usergroup.PluginsAllowed, mailFilter.MailFilterGuid) >= 0)
                    {
                        returnList.Add(mailFilter.MailFilterGuid);
                    }
                }
            }

            // The result is a JSON array of filter Guids, in the order they are first met across
            // the policies; it is empty when no policy matches.
            return JSONHelper.OutputJSON(handlerContext, returnList);
        }

        /// <summary>
        /// Gets the plugin details.
        /// </summary>
        /// <param name="handlerContext">
        /// The enterprise web method context.
        /// </param>
        /// <returns>
        /// The Http Error code.
        /// </returns>
        private static HttpErrorCodeEnum GetPluginDetails(EnterpriseWebMethodContext handlerContext)
        {
            // Installation details are static per installation, which is what allows the long
            // browser caching of this response.
            var insDetails = EnterpriseCacheManager.GetInstallationDetails(true);

            // Only policy plugins are requested here, so the plugin service list is left out of
            // the JSON.
            var details = new PluginDetailsData(insDetails, handlerContext.LanguageID, PluginDetailsData.PluginDetailsTypeEnum.PolicyPlugins);

            return JSONHelper.OutputJSON(handlerContext, details);
        }

        /// <summary>
        /// Gets the supported WebMethod names.
        /// </summary>
        /// <value>
        /// The supported Enterprise WebMethod names.
        /// </value>
        public override string[] SupportedWebMethodNames
        {
            get
            {
                return new[]
                {
                    METHOD_GET_PLUGIN_DETAILS,
                    METHOD_GET_USERGROUP_FILTERS_USED_BY_USERGROUP,
                };
            }
        }

        /// <summary>
        /// Determines whether this handler supports WebMethod context caching
        /// against a given WebMethod context.
        /// </summary>
        /// <param name="handlerContext">
        /// The enterprise web method context.
        /// </param>
        /// <returns>
        /// <c>true</c> if context caching is supported; otherwise, <c>false</c>.
        /// </returns>
        protected override bool SupportsContextCaching(EnterpriseWebMethodContext handlerContext)
        {
            // Only plugin details are cached; the filter list depends on the usergroup and
            // direction in the request and must stay fresh.
            return handlerContext.ContextName == METHOD_GET_PLUGIN_DETAILS;
        }

        /// <summary>
        /// Gets the ETag and cache header values for a given WebMethod context.
        /// </summary>
        /// <param name="handlerContext">
        /// The enterprise web method context.
        /// </param>
        /// <param name="etag">
        /// The etag value.
        /// </param>
        /// <param name="secondsInCache">
        /// The seconds in cache.
        /// </param>
        protected override void GetBrowserCacheValues(EnterpriseWebMethodContext handlerContext, out string etag, out int secondsInCache)
        {
            if (handlerContext.ContextName == METHOD_GET_PLUGIN_DETAILS)
            {
                // The ETag is built from the language ID alone, so a plugin change that keeps the
                // language does not change the ETag, and browsers may keep stale details for up to
                // the cache lifetime.
                etag = new EtagBuilder(handlerContext.LanguageID).ToString();
                // 30 * 24 * 3600 = 2,592,000 seconds.
                secondsInCache = 30 * 24 * 3600; // 30 days.

                return;
            }

            // Every other method falls back to the base class defaults.
            base.GetBrowserCacheValues(handlerContext, out etag, out secondsInCache);
        }

        /// <summary>
        /// Handles the processing of Enterprise WebMethods.
        /// </summary>
        /// <param name="handlerContext">
        /// The enterprise web method context.
        /// </param>
        /// <returns>
        /// The http status code.
        /// </returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GET_PLUGIN_DETAILS:
                    {
                        return GetPluginDetails(handlerContext);
                    }
                case METHOD_GET_USERGROUP_FILTERS_USED_BY_USERGROUP:
                    {
                        return GetFiltersUsedByUsergroup(handlerContext);
                    }
            }

            // Unknown method names answer Not_Found instead of throwing.
            return HttpErrorCodeEnum.Not_Found;
        }
    }
}
