/*
 * Binds the generic POP3 connector web method handler to the enterprise administration. The base
 * class calls these overrides to learn whether the caller may administer the usergroup, whether
 * the caller is a solution administrator, and which mailbox a unique user ID refers to.
 */
namespace PellaLor.Enterprise.Administration.Plugins.PluginServices.Pop3Connector.Web.WebMethods {
    using System;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Common.Web.Administration;
    using PellaLor.Common.Web.Plugins.PluginServices.Pop3Connector.Web.WebMethods;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.WebMethods;

    public sealed class Pop3ConnectorWebMethodHandler<TREQUESTCONTEXT, TADMININTERACTION> : Pop3ConnectorWebMethodHandlerBase<TREQUESTCONTEXT, TADMININTERACTION>
        where TREQUESTCONTEXT : EnterpriseWebMethodContext
        where TADMININTERACTION : IAdminInteraction {

        #region Constructors

        public Pop3ConnectorWebMethodHandler() {
        }

        #endregion

        protected override Boolean AdministrationAllowed(TREQUESTCONTEXT handlerContext) {
            return handlerContext.UsergroupAdministrationAllowed;
        }

        protected override Boolean IsSolutionAdministrator(TREQUESTCONTEXT handlerContext) {
            return handlerContext.UserSecurityType == SecurityTypeEnum.SolutionAdministrator;
        }

        /// <summary>
        /// Resolves the mailbox by unique user ID from the cached user list held by
        /// EnterpriseCacheManager.
        /// </summary>
        protected override IPluginUser GetRecipientMailbox(Guid uniqueUserID) {
            PluginUserList cachedUsers = EnterpriseCacheManager.GetUserList(true);
            return cachedUsers.GetUser(uniqueUserID);
        }
    }
}
