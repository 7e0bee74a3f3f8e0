/*
 * Answers the update page's web method calls, chosen by context name. The calls list the update
 * settings, read or save one setting by GUID, check for an update, start an update, and poll the
 * update manager's state. Settings are read from EnterpriseCacheManager, while checks, installs
 * and state queries go to the current IEnterpriseAdminInteraction client.
 * EnterpriseCacheManager.IsUpdateInProgress is shared state: InitiateUpdate sets it before
 * starting a product update, and GetUpdateManagerState clears it once the manager reports Idle.
 */
using System;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Update;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.Pages.Administration.Update.JSON;
using PellaLor.Enterprise.Administration.Resources.Text;
using PellaLor.Enterprise.Administration.WebMethods;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update
{
    public sealed class EnterpriseUpdateWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region Fields

        /// <summary>
        /// Each name is both listed in SupportedWebMethodNames and matched in
        /// ProcessRequestCallback, so a new method has to be added in both places.
        /// </summary>
        private const string METHOD_GET_UPDATE_CONFIGURATION_LIST = "updateconfigurationlist";
        private const string METHOD_UPDATE_CONFIGURATION = "updateconfiguration";
        private const string METHOD_CHECK_FOR_UPDATE = "checkforupdate";
        private const string METHOD_INITIATE_UPDATE = "initiateupdate";
        private const string METHOD_UPDATE_MANAGER_STATE = "updatemanagerstate";

        #endregion

        #region Private methods

        /// <summary>
        /// A missing or empty updateGuid and a GUID with no setting both end in a 400 Bad Request
        /// exception. The response's last flag is true when the setting's update type is Product.
        /// </summary>
        private static HttpErrorCodeEnum CheckForUpdate(EnterpriseWebMethodContext handlerContext)
        {
            var updateGuid = handlerContext.GetRequestValue("updateGuid", Guid.Empty);
            if (updateGuid != Guid.Empty)
            {
                var updateSetting = EnterpriseCacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(updateGuid);
                if (updateSetting != null)
                {
                    bool updateFound;
                    string message;
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CheckForUpdate(updateGuid, handlerContext.LanguageID, out updateFound, out message);
                    // The fallback not-found text is used only when nothing was found and the
                    // client gave no message. A client message is passed on unchanged whether or
                    // not an update was found.
                    if (!updateFound && string.IsNullOrEmpty(message))
                        message = EnterpriseAdministrationUpdateTextResources.GetText(handlerContext.LanguageID, EnterpriseAdministrationUpdateTextEnum.EnterpriseDialogUpdateEngineCheckMessageUpdateNotFound);
                    return JSONHelper.OutputJSON(handlerContext, new UpdateEngineCheckResponse(updateFound, message, updateSetting.UpdateType == ProductUpdateTypeEnum.Product));
                }
            }
            throw new
                JSONException("Invalid update guid", HttpErrorCodeEnum.Bad_Request);
        }

        /// <summary>
        /// Unlike CheckForUpdate, a missing GUID or an unknown one gives 404 with no body rather
        /// than an exception. A found setting is serialized directly as the response.
        /// </summary>
        private static HttpErrorCodeEnum GetUpdateConfiguration(EnterpriseWebMethodContext handlerContext)
        {
            var updateGuid = handlerContext.GetRequestValue("updateGuid", Guid.Empty);
            if (updateGuid != Guid.Empty)
            {
                var updateSetting = EnterpriseCacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(updateGuid);
                if (updateSetting != null) return JSONHelper.OutputJSON(handlerContext, updateSetting);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        private static HttpErrorCodeEnum GetUpdateConfigurationList(EnterpriseWebMethodContext handlerContext)
        {
            var list = EnterpriseUpdatePageHandler.GetProductUpdateSettingsInfoList(handlerContext.LanguageID);
            return JSONHelper.OutputJSON(handlerContext, list);
        }

        /// <summary>
        /// Any exception from the client is reported as the Error state in a normal response
        /// instead of failing the request. Only Idle clears the in-progress flag, so Error leaves
        /// it as it was.
        /// </summary>
        private static HttpErrorCodeEnum GetUpdateManagerState(EnterpriseWebMethodContext handlerContext)
        {
            UpdateManagerStateEnum updateManagerState;
            try
            {
                updateManagerState = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.GetUpdateManagerState();
                if (updateManagerState == UpdateManagerStateEnum.Idle)
                    EnterpriseCacheManager.IsUpdateInProgress = false;
            }
            catch (Exception)
            {
                updateManagerState = UpdateManagerStateEnum.Error;
            }
            return JSONHelper.OutputJSON(handlerContext, new GetUpdateManagerStateResponse((updateManagerState)));
        }

        /// <summary>
        /// Runs the check again before installing, so an install starts only when that check finds
        /// an update; success returns 204 with no body. The in-progress flag is set only for
        /// Product updates and before InitiateUpdate is called, so if that call throws, the flag
        /// stays set until a state poll sees Idle.
        /// </summary>
        private static HttpErrorCodeEnum InitiateUpdate(EnterpriseWebMethodContext handlerContext)
        {
            var updateGuid = handlerContext.GetRequestValue("updateGuid", Guid.Empty);
            if (updateGuid != Guid.Empty)
            {
                var updateSetting = EnterpriseCacheManager.GetUpdateManagerSettings(true).GetUpdateSetting(updateGuid);
                if (updateSetting != null)
                {
                    bool updateFound;
                    string message;
                    ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.CheckForUpdate(updateGuid, handlerContext.LanguageID, out updateFound, out message);
                    if (updateFound)
                    {
                        if (updateSetting.UpdateType == ProductUpdateTypeEnum.Product)
                            EnterpriseCacheManager.IsUpdateInProgress = true;
                        ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.InitiateUpdate(updateGuid, true);
                        return HttpErrorCodeEnum.No_Content;
                    }

                    // Reached when no update is found: the client receives 304 Not Modified.
                    throw new JSONException("No update found", HttpErrorCodeEnum.Not_Modified);
                }
            }
            throw new
                JSONException("Invalid update guid", HttpErrorCodeEnum.Bad_Request);
        }

        /// <summary>
        /// Request JSON is applied onto the cached setting object before validation. The settings
        /// are saved only when validation passes; when it fails, the cache entry is dropped, so the
        /// next read fetches the stored settings again.
        /// </summary>
        private static HttpErrorCodeEnum SetUpdateConfiguration(EnterpriseWebMethodContext handlerContext)
        {
            var updateGuid = handlerContext.GetRequestValue("updateGuid", Guid.Empty);
            if (updateGuid != Guid.Empty)
            {
                // Only this method tests the settings object for null, answering 500 when it is
                // missing.
                var updateManagerSettings = EnterpriseCacheManager.GetUpdateManagerSettings(true);
                if (updateManagerSettings != null)
                {
                    var updateSetting = updateManagerSettings.GetUpdateSetting(updateGuid);
                    if (updateSetting != null)
                    {
                        JSONHelper.FromJSON(handlerContext, updateSetting);
                        if (updateSetting.Validate())
                        {
                            // Saves the whole settings collection, which holds the updated entry,
                            // not just the single setting.
                            EnterpriseCacheManager.SetUpdateManagerSettings(updateManagerSettings);
                            return HttpErrorCodeEnum.No_Content;
                        }
                        EnterpriseCacheManager.ClearUpdateManagerSettings();
                        throw new JSONException("Failed to validate settings", HttpErrorCodeEnum.Not_Acceptable);
                    }
                }
                else
                {
                    throw new JSONException("Failed to retrieve update manager settings", HttpErrorCodeEnum.Internal_Server_Error);
                }
            }
            // Reached when updateGuid is missing or empty, and also when the GUID has no setting,
            // because that case falls out of the nested ifs; both give 404.
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion

        #region EnterpriseWebMethodRequestHandler overrides

        public override string[] SupportedWebMethodNames
        {
            get { return new[] { METHOD_GET_UPDATE_CONFIGURATION_LIST, METHOD_UPDATE_CONFIGURATION, METHOD_CHECK_FOR_UPDATE, METHOD_INITIATE_UPDATE, METHOD_UPDATE_MANAGER_STATE }; }
        }

        public override SecurityTypeEnum RequiredSecurityType
        {
            get { return SecurityTypeEnum.REGULAR_ADMINISTRATOR; }
        }

        /// <summary>
        /// Only updateconfiguration depends on the verb: GET reads, POST saves and any other verb
        /// gets 405. The other methods run for any verb, and an unknown context name gives 404.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_GET_UPDATE_CONFIGURATION_LIST:
                    return GetUpdateConfigurationList(handlerContext);
                case METHOD_UPDATE_CONFIGURATION:
                    {
                        switch (handlerContext.HttpVerb)
                        {
                            case HttpVerbEnum.Get:
                                return GetUpdateConfiguration(handlerContext);
                            case HttpVerbEnum.Post:
                                return SetUpdateConfiguration(handlerContext);
                            default:
                                return HttpErrorCodeEnum.Method_Not_Allowed;
                        }
                    }
                case METHOD_CHECK_FOR_UPDATE:
                    return CheckForUpdate(handlerContext);
                case METHOD_INITIATE_UPDATE:
                    return InitiateUpdate(handlerContext);
                case METHOD_UPDATE_MANAGER_STATE:
                    return GetUpdateManagerState(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion
    }
}
