using System;
using PellaLor.Common.Core;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Web;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange.Administration.Plugins.PluginServices.Rescan.Web.JSON;
using PellaLor.Common.Web.Administration;
using PellaLor.Exchange.Plugin.v1.Client.Service.RescanService;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.Rescan.Web.WebMethods
{
    /// <summary>
    /// Defines the web methods of the administration console.
    /// </summary>
    /// <remarks>
    /// Failures within web methods are handled with exceptions. The callsite of a web method (i.e.: the Ajax
    /// server handler) must handle such exceptions as an error occured during the invocation of a web method
    /// and the returned information may be invalid or incomplete. So when an exception is caught, it should
    /// be checked first and changes based upon its result should be applied after that. The exception also
    /// carries a error descirptor string as well that may contain a plausible error message. If such a message
    /// is specified, it is recommended to show to the user as it may contain the reason of the error.
    /// </remarks>
    public sealed class RescanPluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
        where TREQUESTCONTEXT : EnterpriseWebMethodContext
        where TADMININTERACTION : IAdminInteraction
    {
        #region CONSTANTS

        private const string METHOD_START_RESCAN = "startrescan";
        private const string METHOD_SET_RESCAN_SERVER_USERGROUP_SETTINGS = "setrescanserverusergroupsettings";

        #endregion CONSTANTS

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="RescanPluginServiceWebMethodHandler{TREQUESTCONTEXT, TADMININTERACTION}"/> class.
        /// </summary>
        public RescanPluginServiceWebMethodHandler()
            : base(new Guid("{56D41F92-AAB7-490f-A8FE-FDE567827039}"))
        {
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Gets the names of the web methods handled by this instance.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            // Only setrescanserverusergroupsettings has a handler among the methods shown.
            get { return new[] { METHOD_START_RESCAN, METHOD_SET_RESCAN_SERVER_USERGROUP_SETTINGS }; }
        }

        /// <summary>
        /// Gets a value indicating whether the web methods require an authenticated user.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the security type required to invoke the web methods.
        /// </summary>
        public override SecurityTypeEnum RequiredSecurityType
        {
            // Changing group settings requires administrator rights on top of authentication.
            get { return SecurityTypeEnum.Administrator; }
        }

        #endregion PROPERTIES

        #region METHODS

        /// <summary>
        /// Handles the <see cref="METHOD_SET_RESCAN_SERVER_USERGROUP_SETTINGS"/> web method.
        /// </summary>
        private HttpErrorCodeEnum SetRescanServerUsergroupSettings(TREQUESTCONTEXT handlerContext)
        {
            RescanServiceUsergroupSetting rescanServiceUsergroupSetting = JSONHelper.FromJSON<RescanServiceUsergroupSetting>(handlerContext);

            // The global group is refused, and so is any group ID the cached directory does not
            // know. Only an existing, non-global group reaches the plugin service.
            if (rescanServiceUsergroupSetting.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID && EnterpriseCacheManager.GetUsergroups().GetUsergroup(rescanServiceUsergroupSetting.UsergroupID) != null)
            {
                // The service call returns no result, so the method answers with No_Content.
                base.PluginServiceMethodInvocation("SetRescanServerUsergroupSettings", false, rescanServiceUsergroupSetting);
                return HttpErrorCodeEnum.No_Content;
            }
            else
            {
                // Not_Acceptable tells the console that the group ID is unusable and that nothing
                // was saved.
                throw new JSONException("Invalid usergroupID", HttpErrorCodeEnum.Not_Acceptable, false);
            }
        }
        /// <summary>
        /// Dispatches the web method named by the request to its handler.
        /// </summary>
        protected override HttpErrorCodeEnum ProcessRequestCallback(TREQUESTCONTEXT handlerContext)
        {
            switch (handlerContext.ContextName)
            {
                case METHOD_SET_RESCAN_SERVER_USERGROUP_SETTINGS:
                    return SetRescanServerUsergroupSettings(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion METHODS
    }
}
