/*
 * Answers the OWA toolbar web methods named by the request's ContextName: a status query, an
 * install and an uninstall. The status comes from cached installation details, where a nonzero
 * OWAToolbarVersion counts as installed. Install and uninstall share one routine. It checks
 * administrative rights, skips the plugin call when the toolbar is already in the wanted state,
 * invokes the plugin method on the toolbar module, and clears the cached details so the next
 * status read sees the change.
 */
namespace PellaLor.Exchange.Administration.Pages.Overview.Toolbars
{
    #region Using Directives

    using System;
    using System.Security;

    using PellaLor.Common.Net.Http;
    using PellaLor.Common.IO.Serialization.JSON;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.WebMethods;

    using PellaLor.Exchange.Data;
    using PellaLor.Exchange.Plugin.v1;
    using PellaLor.Exchange.Plugin.v1.Client;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
    using PellaLor.Exchange.Administration.Resources.Text;
    using PellaLor.Exchange.Administration.Pages.Overview.Toolbars.JSON;

    #endregion Using Directives

    public sealed class ExchangeToolbarsWebMethodHandler : EnterpriseWebMethodRequestHandler
    {
        #region Constants

        /// <summary>
        /// The switch in ProcessRequestCallback matches these names with ordinal, case-sensitive
        /// comparison, so a request must use these exact lowercase forms.
        /// </summary>
        private const string METHOD_IS_OWA_TOOLBAR_INSTALLED = "owatoolbarinstalled";
        private const string METHOD_INSTALL_OWA_TOOLBAR = "installowatoolbar";
        private const string METHOD_UNINSTALL_OWA_TOOLBAR = "uninstallowatoolbar";

        #endregion Constants

        #region Methods

        private static HttpErrorCodeEnum InstallOWAToolbar(EnterpriseWebMethodContext handlerContext)
        {
            return InstallUninstallOWAToolbar(handlerContext, true);
        }

        /// <summary>
        /// Returns the status as a ToolbarsOWAInformation JSON object; unlike install and
        /// uninstall, it does not check the caller's security type.
        /// </summary>
        private static HttpErrorCodeEnum IsOWAToolbarInstalled(EnterpriseWebMethodContext handlerContext)
        {
            return JSONHelper.OutputJSON(handlerContext,
                                         new ToolbarsOWAInformation(OwaToolbarInstalled));
        }

        private static HttpErrorCodeEnum UninstallOWAToolbar(EnterpriseWebMethodContext handlerContext)
        {
            return InstallUninstallOWAToolbar(handlerContext, false);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Reads OWAToolbarVersion from the details returned by GetInstallationDetails(true), cast
        /// with as to InstallationDetailsEx; version 0 means not installed, and any other value
        /// means installed.
        /// </summary>
        private static bool OwaToolbarInstalled
        {
            get
            {
                return
                    ((EnterpriseCacheManager.GetInstallationDetails(true) as InstallationDetailsEx).OWAToolbarVersion != 0);
            }
        }

        #endregion Properties

        #region Overrides

        #region Properties

        /// <summary>
        /// Builds a new array on each read, listing the same three names that
        /// ProcessRequestCallback dispatches on.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get { return new string[] {METHOD_IS_OWA_TOOLBAR_INSTALLED, METHOD_INSTALL_OWA_TOOLBAR, METHOD_UNINSTALL_OWA_TOOLBAR}; }
        }

        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        #endregion Properties

        protected override HttpErrorCodeEnum ProcessRequestCallback(EnterpriseWebMethodContext handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_IS_OWA_TOOLBAR_INSTALLED:
                    return IsOWAToolbarInstalled(handlerContext);

                case METHOD_INSTALL_OWA_TOOLBAR:
                    return InstallOWAToolbar(handlerContext);

                case METHOD_UNINSTALL_OWA_TOOLBAR:
                    return UninstallOWAToolbar(handlerContext);
            }

            // Any name outside the three constants falls through to Not_Found.
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion Overrides

        #region Private

        private static HttpErrorCodeEnum InstallUninstallOWAToolbar(EnterpriseWebMethodContext handlerContext, bool install)
        {
            // Only users of the AdministrativeGroup security type may change the toolbar; all
            // others get Forbidden before any state is read.
            if (handlerContext.UserSecurityType != SecurityTypeEnum.AdministrativeGroup)
            {
                return HttpErrorCodeEnum.Forbidden;
            }

            //Install/Uninstall if necessary
            if (install)
            {
                // Install is skipped when the toolbar already counts as installed, so a repeated
                // request still ends in No_Content without calling the plugin.
                if (!OwaToolbarInstalled)
                {
                    Object result = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID,
                                                                                                                            "InstallOWAToolbar", null, true);

                    // A null result, or one that converts to false, is treated as failure and
                    // raised as a JSONException with the localized installation error and
                    // Internal_Server_Error. The cache is then left as it was.
                    if (result == null || !Convert.ToBoolean(result))
                    {
                        throw new JSONException(ExchangeToolbarTextResources.GetText(handlerContext.LanguageID, ExchangeToolbarTextResources.TextIDAnErrorOccurredDuringInstallation), HttpErrorCodeEnum.Internal_Server_Error, false);
                    }

                    // Dropping the cached details forces the next OwaToolbarInstalled read to
                    // fetch fresh ones; without it, the status could still report the old state.
                    EnterpriseCacheManager.ClearInstallationDetails();
                }
            }
            else
            {
                if (OwaToolbarInstalled)
                {
                    Object result = ClientAdministrationFactory<IEnterpriseAdminInteraction>.Current.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID,
                                                                                                                            "UninstallOWAToolbar", null, true);

                    if (result == null || !Convert.ToBoolean(result))
                    {
                        throw new JSONException(ExchangeToolbarTextResources.GetText(handlerContext.LanguageID, ExchangeToolbarTextResources.TextIDAnErrorOccurredDuringUninstallation), HttpErrorCodeEnum.Internal_Server_Error, false);
                    }

                    EnterpriseCacheManager.ClearInstallationDetails();
                }
            }

            // Both success and the case where no change was needed return No_Content, with no
            // body.
            return HttpErrorCodeEnum.No_Content;
        }

        #endregion Private
    }
}
