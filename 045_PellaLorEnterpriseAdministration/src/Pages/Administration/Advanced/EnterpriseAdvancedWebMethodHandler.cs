/*
 * Serves the JSON web methods of the advanced administration dialog. ProcessRequestCallback routes
 * on the method name and HTTP verb to private handlers. These read and write engine settings
 * through the current administration interaction, and read installation details and usergroups
 * through the enterprise cache manager. After changing usergroups they clear the cached
 * usergroups, so later reads fetch fresh data. Derived classes build the settings document and
 * decide how administrator group lists are applied, through the abstract members.
 */
namespace PellaLor.Enterprise.Administration.Pages.Administration.Advanced {
    using System;
    using System.Collections.Generic;
    using System.ServiceProcess;
    using PellaLor.Common;
    using PellaLor.Common.Net.Http;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Resources.Text;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.Pages.Administration.Advanced.JSON;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Enterprise.Administration.WebMethods;
    using PellaLor.Enterprise.Data;
    using PellaLor.Enterprise.UserDirectory;

    /// <summary>
    /// Represents the base method handler for the advanced dialog
    /// </summary>
    public abstract class EnterpriseAdvancedWebMethodHandler : EnterpriseWebMethodRequestHandler {
        #region Constants

        /// <summary>
        /// Method name controlling the setting the default language
        /// </summary>
        private const String METHOD_ADVANCED_DEFAULT_LANGUAGE = "advanceddefaultlanguage";

        /// <summary>
        /// Method name controlling the setting of all administration settings at a time, in 1 request
        /// </summary>
        private const String METHOD_ADVANCED_SETTINGS = "advancedsettings";

        /// <summary>
        /// Method name controlling the restarting of the service
        /// </summary>
        private const String METHOD_RESTART_SERVICE = "restartservice";

        /// <summary>
        /// Method name for clearing the cache
        /// </summary>
        private const String METHOD_CLEAR_CACHE = "clearcache";

        /// <summary>
        /// Mehtod name for getting the service state
        /// </summary>
        private const String METHOD_SERVICE_STATE = "servicestate";

        /// <summary>
        /// Method name controlling the enabling of the performance counters
        /// </summary>
        private const String METHOD_PERFORMANCE_COUNTERS = "performancecounters";

        /// <summary>
        /// Method name controlling the enabling of the keep administration alive setting
        /// </summary>
        private const String METHOD_KEEP_ADMINISTRATION_ALIVE = "keepadministrationalive";

        /// <summary>
        /// Method name controlling the enabling of the userdirectory type
        /// </summary>
        private const String METHOD_USERDIRECTORY_TYPE = "userdirectorytype";

        /// <summary>
        /// Method name controlling setting of the registration details
        /// </summary>
        private const String METHOD_REGISTRATION_DETAILS = "registrationdetails";

        /// <summary>
        /// Method name controlling list of solution administrator groups 
        /// </summary>
        private const String METHOD_SOLUTIONADMINISTRATOR_GROUPS = "solutionadministratorgroups";

        /// <summary>
        /// Method name controlling list of usergroupadministrator groups
        /// </summary>
        private const String METHOD_USERGROUPADMINISTRATOR_GROUPS = "usergroupadministratorgroups";
        #endregion

        #region Protected methods

        /// <summary>
        /// Returns the advanced JSON document
        /// </summary>
        protected abstract AdvancedSettings GetAdvancedSettings(UserDirectoryTypeEnum userDirectoryType, int defaultLanguageID, Boolean publishPerformanceCounters, Boolean keepAdministrationAlive,
                                                                    ServiceControllerStatus? serviceStatus, Boolean antivirusAvailable, String antivirusVersion,
                                                                    String antivirusDefinitionVersion, DateTime antivirusDefinitionDate,
                                                                    String registrationCompany, String registrationContact, String registrationEmail,
                                                                    String installationID, String toolkitUserID, String productVersion, String coreVersion, 
                                                                    String platformName, String frameworkVersion);

        /// <summary>
        /// Sets the list of the solution administrator groups
        /// </summary>
        /// <param name="solutionAdministratorGroups"></param>
        /// <returns></returns>
        protected abstract HttpErrorCodeEnum SetSolutionAdministratorGroups(List<Guid> solutionAdministratorGroups);

        /// <summary>
        /// Sets the list of the usergroup administrator groups
        /// </summary>
        /// <param name="solutionAdministratorGroups"></param>
        /// <returns></returns>
        protected abstract HttpErrorCodeEnum SetUsergroupAdministratorGroups(List<Guid> solutionAdministratorGroups);
        #endregion

        #region Private methods

        /// <summary>
        /// Clears the cache
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum ClearCache(EnterpriseWebMethodContext handlerContext) {
            // No response body is produced, so success is reported as No_Content.
            EnterpriseCacheManager.ClearCache();
            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Returns the advanced settings
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private HttpErrorCodeEnum GetAdvancedSettings(EnterpriseWebMethodContext handlerContext) {
            //get service status
            ServiceControllerStatus? serviceState = null;
            // Declared outside the try so the finally can dispose whatever was created, even when
            // reading Status throws.
            ServiceController controller = null;
            try {
                // If the service cannot be opened or its status cannot be read, the exception is
                // swallowed and serviceState stays null. The settings document is still produced,
                // just without a service status.
                controller = new ServiceController(WhitelabelConfiguration.SolutionServiceName);
                serviceState = controller.Status;
            } catch {
            } finally {
                if (controller != null) {
                    controller.Dispose();
                }
            }

            //get engine settings
            var engineSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetEngineSettings() as EnterpriseEngineSettings;
            //get installation details
            var installationDetails = EnterpriseCacheManager.GetInstallationDetails(true);
            //get global usergroup
            var globalUsergroup = EnterpriseCacheManager.GetUsergroups(true).GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
            // Several values are derived rather than copied. Antivirus availability is true
            // exactly when the installed antivirus version string is non-empty. The platform text
            // joins the platform name with the bitness, so a platform name P on a 64-bit install
            // yields "P 64 bit". The default language and registration details come from the
            // global usergroup.
            var settings = GetAdvancedSettings(installationDetails.UserDirectoryType, globalUsergroup.DefaultLanguageID, engineSettings.EnablePerformanceCounters,
                engineSettings.AdminKeepAlive,
                serviceState, !String.IsNullOrEmpty(installationDetails.VIRUSfighterVersion), installationDetails.VIRUSfighterVersion,
                installationDetails.VIRUSfighterDefinitionVersion, installationDetails.VIRUSfighterDefinitionDate,
                globalUsergroup.CompanyName, globalUsergroup.CompanyContactFullName, globalUsergroup.CompanyContactEmail,
                installationDetails.InstallationID, installationDetails.ToolkitUserID, installationDetails.ProductVersion, installationDetails.CoreVersion,
                installationDetails.PlatformName + " " + (installationDetails.Is64Bit ? "64 bit" : "32 bit"),
                installationDetails.FrameworkVersion);
            // Serializes whatever the derived class built, and the status code from the JSON
            // output is returned to the router.
            return JSONHelper.OutputJSON(handlerContext, settings);
        }

        /// <summary>
        /// Returns the service status
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum GetServiceStatus(EnterpriseWebMethodContext handlerContext) {
            // Unlike GetAdvancedSettings, a failure to read the status is not caught here, so it
            // reaches the caller instead of producing a null status.
            using (var controller = new ServiceController(WhitelabelConfiguration.SolutionServiceName)) {
                return JSONHelper.OutputJSON(handlerContext, controller.Status);
            }
        }

        /// <summary>
        /// Restarts the service
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum RestartService(EnterpriseWebMethodContext handlerContext) {
            // Asks the administration interaction to restart the service and returns No_Content
            // without waiting for any service state. The router reaches this for any HTTP verb.
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.RestartService();
            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Handles the selection of the keeping administration alive
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum SetKeepAdministrationAlive(EnterpriseWebMethodContext handlerContext) {
            // A request without enable reads as false, so a POST that omits it turns keep-alive
            // off.
            var enable = handlerContext.GetRequestValue("enable", false);
            // The engine settings are read, changed in one field and written back whole, so the
            // other engine settings keep their current values.
            var engineSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetEngineSettings() as EnterpriseEngineSettings;
            engineSettings.AdminKeepAlive = enable;
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetEngineSettings(engineSettings);
            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Handles the new default langauge selection
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum SetDefaultLanguage(EnterpriseWebMethodContext handlerContext) {
            // A missing lcid becomes -1, which matches no available language and ends in
            // Not_Acceptable.
            var lcid = handlerContext.GetRequestValue("lcid", -1);
            // validate our new value
            for (int i = 0, n = TextResource.AvailableLanguages.Length; i != n; i++) {
                // Only a language ID present in the available-language list is stored; the loop
                // stops at the first match.
                if (lcid == TextResource.AvailableLanguages[i]) {
                    // The new default is written to the global usergroup. The usergroup cache is
                    // then cleared, so the next GetUsergroups call rereads it instead of returning
                    // the old language.
                    var usergroups = EnterpriseCacheManager.GetUsergroups(true);
                    var globalUsergroup = usergroups.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);
                    globalUsergroup.DefaultLanguageID = lcid;
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(globalUsergroup);
                    EnterpriseCacheManager.ClearUsergroups();
                    return HttpErrorCodeEnum.No_Content;
                }
            }
            // Reached when no available language matched the requested ID.
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Handles the selection of the performance counters
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum SetPerformanceCounters(EnterpriseWebMethodContext handlerContext) {
            // As with keep-alive, a missing enable reads as false, and the rest of the engine
            // settings are written back unchanged.
            var enable = handlerContext.GetRequestValue("enable", false);
            var engineSettings = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetEngineSettings() as EnterpriseEngineSettings;
            engineSettings.EnablePerformanceCounters = enable;
            ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetEngineSettings(engineSettings);
            return HttpErrorCodeEnum.No_Content;
        }

        /// <summary>
        /// Sets the registration details
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum SetRegistrationDetails(EnterpriseWebMethodContext handlerContext) {
            // The request body is deserialized into registration details; a null result or a
            // failed Validate goes to the exception below.
            var registrationDetails = JSONHelper.FromJSON<RegistrationDetails>(handlerContext);
            if (registrationDetails != null && registrationDetails.Validate()) {
                var usergroupList = EnterpriseCacheManager.GetUsergroups(true);
                var solutionUsergroup = usergroupList.GetUsergroup(PluginUsergroupConstants.GLOBAL_USERGROUPID);

                // The global usergroup's current registration values are captured first, so they
                // can be used to find the usergroups that share them.
                var company = solutionUsergroup.CompanyName;
                var contact = solutionUsergroup.CompanyContactFullName;
                var email = solutionUsergroup.CompanyContactEmail;

                solutionUsergroup = null;

                // Every usergroup in the list whose company, contact and email all equal the
                // captured values receives the new details and is saved one at a time. A usergroup
                // that differs in any one of the three fields is left as it is.
                foreach (var usergroup in usergroupList) {
                    if (usergroup.CompanyName == company &&
                            usergroup.CompanyContactFullName == contact &&
                            usergroup.CompanyContactEmail == email) {
                        usergroup.CompanyName = registrationDetails.Company;
                        usergroup.CompanyContactFullName = registrationDetails.Contact;
                        usergroup.CompanyContactEmail = registrationDetails.Email;
                        ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.UpdateUsergroup(usergroup);
                    }
                }

                // Cleared once after the loop, so cached reads pick up all the saved usergroups
                // together.
                EnterpriseCacheManager.ClearUsergroups();

                return HttpErrorCodeEnum.No_Content;
            }
            // Invalid or missing registration details are reported by throwing with Not_Acceptable
            // rather than by returning a status code.
            throw new JSONException("Failed to validate registration details", HttpErrorCodeEnum.Not_Acceptable, false);
        }

        /// <summary>
        /// Sets the service administrator groups to a new list of group id's
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private HttpErrorCodeEnum SetSolutionAdministratorGroups(EnterpriseWebMethodContext handlerContext) {
            // The body must deserialize to a JSON list of group GUIDs; a null result answers
            // Bad_Request.
            var usergroups = JSONHelper.FromJSON<List<Guid>>(handlerContext);
            if (usergroups == null) {
                return HttpErrorCodeEnum.Bad_Request;
            }
            // Passing a List of Guid selects the abstract overload, so the derived class decides
            // how the list is applied and which status is returned.
            return SetSolutionAdministratorGroups(usergroups);
        }

        /// <summary>
        /// Changes the userdirectory type
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private static HttpErrorCodeEnum SetUserDirectoryType(EnterpriseWebMethodContext handlerContext) {
            // The type arrives as an integer and is cast to the enum. A missing or unparseable
            // value fails TryGetRequestValue and ends in Not_Acceptable.
            var userdirectoryValue = 0;
            if (handlerContext.TryGetRequestValue("type", out userdirectoryValue)) {
                var userdirectoryType = (UserDirectoryTypeEnum)userdirectoryValue;
                // Only Workgroup and ActiveDirectory are accepted; any other integer, including
                // one outside the enum, falls through to Not_Acceptable.
                if (userdirectoryType == UserDirectoryTypeEnum.Workgroup ||
                        userdirectoryType == UserDirectoryTypeEnum.ActiveDirectory) {
                    var details = EnterpriseCacheManager.GetInstallationDetails(true);
                    // The directory type is changed only when it differs from the one in the
                    // installation details.
                    if (userdirectoryType != details.UserDirectoryType) {
                        ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.SetUserDirectoryType(userdirectoryType);
                        return HttpErrorCodeEnum.No_Content;
                    }
                    // Requesting the type already in use changes nothing and answers Not_Modified.
                    return HttpErrorCodeEnum.Not_Modified;
                }
            }
            return HttpErrorCodeEnum.Not_Acceptable;
        }

        /// <summary>
        /// Sets the user group administrator groups to a new list of group id's
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        private HttpErrorCodeEnum SetUsergroupAdministratorGroups(EnterpriseWebMethodContext handlerContext) {
            // Mirrors SetSolutionAdministratorGroups: a body that does not give a GUID list
            // answers Bad_Request, and otherwise the abstract overload decides the result.
            var usergroups = JSONHelper.FromJSON<List<Guid>>(handlerContext);
            if (usergroups == null) {
                return HttpErrorCodeEnum.Bad_Request;
            }
            return SetUsergroupAdministratorGroups(usergroups);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns the names of the web methods supported by this handler
        /// </summary>
        public override String[] SupportedWebMethodNames {
            // Builds a new array on each read. It lists the eleven names, one for each named case
            // in ProcessRequestCallback.
            get {
                return new String[] {
                    METHOD_ADVANCED_DEFAULT_LANGUAGE,
                    METHOD_ADVANCED_SETTINGS,
                    METHOD_RESTART_SERVICE,
                    METHOD_CLEAR_CACHE,
                    METHOD_SERVICE_STATE,
                    METHOD_PERFORMANCE_COUNTERS,
                    METHOD_KEEP_ADMINISTRATION_ALIVE,
                    METHOD_USERDIRECTORY_TYPE,
                    METHOD_REGISTRATION_DETAILS,
                    METHOD_SOLUTIONADMINISTRATOR_GROUPS,
                    METHOD_USERGROUPADMINISTRATOR_GROUPS
                };
            }
        }

        /// <summary>
        /// Processes the method context callback
        /// </summary>
        /// <param name="handlerContext"></param>
        /// <returns></returns>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext) {
            // An unknown method name answers Not_Found. A known name reached with the wrong verb
            // breaks out of its case and answers Method_Not_Allowed. For example, a GET on the
            // default-language method breaks out of the inner switch and returns
            // Method_Not_Allowed.
            switch (handlerContext.ContextName) {
                case METHOD_ADVANCED_SETTINGS:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.GET:
                            return GetAdvancedSettings(handlerContext);
                    }
                    break;
                case METHOD_ADVANCED_DEFAULT_LANGUAGE:
                    switch(handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetDefaultLanguage(handlerContext);
                    }
                    break;
                // Restart and clear cache have no verb check, so any HTTP verb reaches them.
                case METHOD_RESTART_SERVICE:
                    return RestartService(handlerContext);
                case METHOD_CLEAR_CACHE:
                    return ClearCache(handlerContext);
                case METHOD_SERVICE_STATE:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.GET:
                            return GetServiceStatus(handlerContext);
                    }
                    break;
                case METHOD_PERFORMANCE_COUNTERS:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetPerformanceCounters(handlerContext);
                    }
                    break;
                case METHOD_KEEP_ADMINISTRATION_ALIVE:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetKeepAdministrationAlive(handlerContext);
                    }
                    break;
                case METHOD_USERDIRECTORY_TYPE:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetUserDirectoryType(handlerContext);
                    }
                    break;
                case METHOD_REGISTRATION_DETAILS:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetRegistrationDetails(handlerContext);
                    }
                    break;
                case METHOD_SOLUTIONADMINISTRATOR_GROUPS:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetSolutionAdministratorGroups(handlerContext);
                    }
                    break;
                case METHOD_USERGROUPADMINISTRATOR_GROUPS:
                    switch (handlerContext.HttpVerb) {
                        case HttpVerbEnum.POST:
                            return SetUsergroupAdministratorGroups(handlerContext);
                    }
                    break;
                // Not_Found is kept apart from the Method_Not_Allowed answer below, which is
                // reached only through a break from a known method name.
                default:
                    return HttpErrorCodeEnum.Not_Found;
            }
            // Reached only by a break from a known method name whose verb was not handled.
            return HttpErrorCodeEnum.Method_Not_Allowed;
        }

        /// <summary>
        /// Returns the security type required to call methods on this web method handler
        /// </summary>
        public override SecurityTypeEnum RequiredSecurityType {
            // One value for the whole handler, so every method routed here shares the enterprise
            // administrator security type.
            get { return SecurityTypeEnum.EnterpriseAdministrator; }
        }

        /// <summary>
        /// Returns true if we require authentication in order to execute methods on this web method
        /// </summary>
        public override Boolean RequiresAuthentication {
            // Fixed to true for the whole handler, so none of its methods is exempt from
            // authentication.
            get { return true; }
        }
        #endregion
    }
}
