using System.Web;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Net.Http;
using PellaLor.Common.Web.Plugins.PluginServices;
using PellaLor.Enterprise.Administration.Controls;
using PellaLor.Enterprise.Administration.WebMethods;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService;
using PellaLor.Common.Web;
using PellaLor.Common.Core;
using PellaLor.Exchange.Administration.Plugins.PluginServices.ToolbarService.Web.JSON;
using PellaLor.Common.Web.Administration;
using System.Xml.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.Administration.Plugins.PluginServices.ToolbarService.Web.WebMethods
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
    public sealed class ToolbarPluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : PluginServiceWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION>
        where TREQUESTCONTEXT : EnterpriseWebMethodContext
        where TADMININTERACTION : IAdminInteraction
    {
        #region CONSTANTS

        /// <summary>
        /// The two method name constants are the wire names clients send. Only setusergroupsettings
        /// has a handler in this class.
        /// </summary>
        private const string METHOD_SET_USERGROUP_SETTINGS = "setusergroupsettings";
        private const string METHOD_UPLOAD_LOGO = "uploadlogo";

        #endregion CONSTANTS

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarPluginServiceWebMethodHandler{TREQUESTCONTEXT, TADMININTERACTION}"/> class.
        /// </summary>
        public ToolbarPluginServiceWebMethodHandler()
            : base(ToolbarServiceConstants.MODULE_GUID)
        {
        }

        #endregion CONSTRUCTORS

        #region PROPERTIES

        /// <summary>
        /// Gets the names of the web methods handled by this instance.
        /// </summary>
        public override string[] SupportedWebMethodNames
        {
            get { return new[] { METHOD_SET_USERGROUP_SETTINGS, METHOD_UPLOAD_LOGO }; }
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
            // Toolbar settings can be changed only by administrators.
            get { return SecurityTypeEnum.Administrator; }
        }

        #endregion PROPERTIES

        #region METHODS

        /// <summary>
        /// Handles the <see cref="METHOD_SET_USERGROUP_SETTINGS"/> web method.
        /// </summary>
        private HttpErrorCodeEnum SetUsergroupSettings(TREQUESTCONTEXT handlerContext)
        {
            ToolbarServiceUsergroupSettings toolbarServiceUsergroupSettings = JSONHelper.FromJSON<ToolbarServiceUsergroupSettings>(handlerContext);

            // The global group is refused, and so is a group ID missing from the cache. Only an
            // existing, non-global group is stored.
            if (toolbarServiceUsergroupSettings.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID && EnterpriseCacheManager.GetUsergroups().GetUsergroup(toolbarServiceUsergroupSettings.UsergroupID) != null)
            {
                // The service name passed here is "SetUsergroupSetting", which differs from the
                // web method name; the two are separate strings.
                base.PluginServiceMethodInvocation("SetUsergroupSetting", false, toolbarServiceUsergroupSettings);
                return HttpErrorCodeEnum.No_Content;
            }
            else
            {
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
                case METHOD_SET_USERGROUP_SETTINGS:
                    return SetUsergroupSettings(handlerContext);
            }
            return HttpErrorCodeEnum.Not_Found;
        }

        #endregion METHODS
    }
}
