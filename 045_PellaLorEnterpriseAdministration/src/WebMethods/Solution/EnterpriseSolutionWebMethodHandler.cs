/*
 * Answers four parameterless web methods, for local requests only, that refresh or probe
 * server-side caches. ProcessRequestCallback checks Request.IsLocal first and then dispatches by
 * ContextName; anything else gets Not_Found. Each helper wraps its calls in a catch-all, so
 * failures never surface as exceptions: the refresh methods always answer No_Content, while the
 * diagnostics test reports failure as Service_Unavailable. Authentication and response caching are
 * both turned off for these methods.
 */
using System;

using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods.Plugins;
using PellaLor.Common.Web.Administration.Client;

namespace PellaLor.Enterprise.Administration.WebMethods.Solution
{
    internal sealed class EnterpriseSolutionWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region constants
        private const string METHOD_KEEPALIVE = "keepalive";
        private const string METHOD_LICENSEERROR = "licenseerror";
        private const string METHOD_CLEAR_WINDOWS_UPDATE_ENTRY_CACHE = "clearwinupdates";
        private const string METHOD_SYSTEM_DIAGNOSTICS_TEST = "sysdiagtest";
        #endregion constants

        #region methods

        #region override

        /// <summary>
        /// A new array is built on each read; these strings must match the cases in
        /// ProcessRequestCallback for a method to be reachable.
        /// </summary>
        public override string[] SupportedWebMethodNames { get { return new string[] {       METHOD_KEEPALIVE,                                                        
                                                                                            METHOD_LICENSEERROR,
                                                                                            METHOD_CLEAR_WINDOWS_UPDATE_ENTRY_CACHE,
                                                                                            METHOD_SYSTEM_DIAGNOSTICS_TEST}; } }

        /// <summary>
        /// No sign-in is needed, so the IsLocal check in ProcessRequestCallback is the only
        /// condition shown here that limits who can call these methods.
        /// </summary>
        public override bool RequiresAuthentication { get { return false; } }

        protected override bool SupportsCaching { get { return false; } }

        #endregion override
        
        #region helper methods

        /// <summary>
        /// Clears the cached Windows update entry list for the value 2057 and answers No_Content
        /// whether or not the clear threw.
        /// </summary>
        private static HttpErrorCodeEnum ClearWindowsUpdateEntryCache(EnterpriseWebMethodContext handlerContext)
        {
            try
            {
                EnterpriseCacheManager.ClearWindowsUpdateEntryList(2057);
            }
            catch (Exception) { }

            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Drops the cached installation details, user list, license data and policy list, then
        /// reloads them in the same order. All four clears run before any reload; if one step
        /// throws, the remaining steps are skipped silently and the answer is still No_Content.
        /// </summary>
        private static HttpErrorCodeEnum LicenseError(EnterpriseWebMethodContext handlerContext)
        {
            try
            {
                EnterpriseCacheManager.ClearInstallationDetails();
                EnterpriseCacheManager.ClearUserList();
                EnterpriseCacheManager.ClearLicenseData();
                EnterpriseCacheManager.ClearPolicyList();

                EnterpriseCacheManager.GetInstallationDetails(false);
                EnterpriseCacheManager.GetUserList(false);
                EnterpriseCacheManager.GetLicenseData(false);
                EnterpriseCacheManager.GetPolicyList(false);
            }
            catch (Exception) { }

            return HttpErrorCodeEnum.No_Content;
        }


        /// <summary>
        /// Fetches the user list and asks it for the users of Guid.Empty; a non-null result writes
        /// "1" with OK, while a null result or any exception yields Service_Unavailable.
        /// </summary>
        private static HttpErrorCodeEnum WebsiteSystemDiagnosticsTest(EnterpriseWebMethodContext handlerContext)
        {
            try
            {
                PluginUserList users = EnterpriseCacheManager.GetUserList(false).GetUsergroupUsers(Guid.Empty);

                if (users != null)
                {
                    handlerContext.Response.Write("1");
                    return HttpErrorCodeEnum.OK;
                }
            }
            catch (Exception) { }

            return HttpErrorCodeEnum.Service_Unavailable;
        }
        #endregion helper methods

        #region override
        /// <summary>
        /// Non-local requests fall straight to Not_Found, as do local ones whose ContextName
        /// matches none of the four methods.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            if (handlerContext.Request.IsLocal)
            {
                switch (handlerContext.ContextName)
                {
                    case METHOD_KEEPALIVE: return KeepAlive(handlerContext);
                    case METHOD_LICENSEERROR: return LicenseError(handlerContext);
                    case METHOD_CLEAR_WINDOWS_UPDATE_ENTRY_CACHE: return ClearWindowsUpdateEntryCache(handlerContext);
                    case METHOD_SYSTEM_DIAGNOSTICS_TEST: return WebsiteSystemDiagnosticsTest(handlerContext);
                }
            }

            return HttpErrorCodeEnum.Not_Found;
        }

        /// <summary>
        /// Reads installation details, user list, usergroups, license data, period statistics over
        /// the full DateTime range, community statistics and global mail filter settings, in that
        /// order. The first exception stops the sequence and is swallowed, so the reply is
        /// No_Content either way.
        /// </summary>
        private static HttpErrorCodeEnum KeepAlive(EnterpriseWebMethodContext handlerContext)
        {
            try
            {
                object result;
                
                // retrieve installation details
                result = EnterpriseCacheManager.GetInstallationDetails(false);

                // retrieve user list (from et)
                result = EnterpriseCacheManager.GetUserList(false);

                // retrieve usergroups (from et)
                result = EnterpriseCacheManager.GetUsergroups(false);

                // retrieve license data (from splf)
                result = EnterpriseCacheManager.GetLicenseData(true);

                // retrieve period period statistics (from splf)
                result = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetPeriodPeriodStatistics(DateTime.MinValue, DateTime.MaxValue, Guid.Empty, Guid.Empty, Guid.Empty, MailDirectionEnum.Unassigned);

                // retrieve period community statistics (from splf)
                result = EnterpriseCacheManager.GetGlobalCommunityStatistics();

                // retrieve filter settings (from et / spam plugin)
                result = PluginSettingsSerializationHelper.GetGlobalMailFilterSettingsData(new Guid("{D1BCCC76-9649-41B4-BE8B-9A0A69C0181D}"));
            }
            catch (Exception) { }

            return HttpErrorCodeEnum.No_Content;
        }
        #endregion override

        #endregion methods
    }
}
