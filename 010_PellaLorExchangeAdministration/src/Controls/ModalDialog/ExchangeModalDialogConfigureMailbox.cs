namespace PellaLor.Exchange.Administration.Controls.ModalDialog
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using PellaLor.Common;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Common.Plugin.v1;
    using PellaLor.Common.Plugin.v1.UserDirectory;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Enterprise.Administration.Controls.ModalDialog;
    using PellaLor.Enterprise.UserDirectory;
    using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
    using PellaLor.Enterprise.UserDirectory.DatabaseDirectory;
    using PellaLor.Exchange;
    using PellaLor.Exchange.License;
    using PellaLor.Exchange.Policy.PolicyAction.MoveToFolder.Inbound;
    using PellaLor.Exchange.UserDirectory;

    /// <summary>
    /// The modal dialog for configuring mailboxes.
    /// </summary>
    public sealed class ExchangeModalDialogConfigureMailbox : EnterpriseModalDialogConfigureMailbox
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeModalDialogConfigureMailbox"/> class.
        /// </summary>
        public ExchangeModalDialogConfigureMailbox()
        {
        }

        /// <summary>
        /// Gets the move to folder policy GUID.
        /// </summary>
        /// <value>The move to folder policy GUID.</value>
        protected override Guid MoveToFolderPolicyGuid
        {
            get
            {
                // Exchange uses the inbound move-to-folder action's module id, so the base dialog
                // finds the matching policy action.
                return MoveToFolderPolicyAction.MODULEGUID;
            }
        }

        /// <summary>
        /// Called on create new database user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="name">The name.</param>
        /// <param name="password">The password.</param>
        /// <param name="primarySMTPAddress">The primary SMTP address.</param>
        /// <param name="secondarySMTPAddress">The secondary SMTP address.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        /// <param name="state">The state.</param>
        /// <param name="userType">Type of the user.</param>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="userConfigurationPolicyGUID">The user configuration policy GUID.</param>
        /// <param name="languageID">The language ID.</param>
        /// <param name="securityType">Type of the security.</param>
        /// <returns>Never returns; database users are not supported for Exchange.</returns>
        protected override IEnterpriseDatabaseUser OnCreateNewDatabaseUser(string username, string name, string password, string primarySMTPAddress, string[] secondarySMTPAddress, Guid usergroupID, UserStateEnum state, UserTypeEnum userType, Guid policyGUID, Guid userConfigurationPolicyGUID, int languageID, SecurityTypeEnum securityType)
        {
            // Exchange has no database users, so creating one always throws; the dialog must not
            // offer this path.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Called on update existing database user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="name">The name.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="primarySMTPAddress">The primary SMTP address.</param>
        /// <param name="secondarySMTPAddress">The secondary SMTP address.</param>
        /// <param name="state">The state.</param>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="languageID">The language ID.</param>
        /// <param name="securityType">Type of the security.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        protected override void OnUpdateExistingDatabaseUser(IEnterpriseDatabaseUser user, string name, string username, string password, string primarySMTPAddress, string[] secondarySMTPAddress, UserStateEnum state, Guid policyGUID, int languageID, SecurityTypeEnum securityType, Guid usergroupID)
        {
            // Updating a database user always throws for the same reason as creation.
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Called on update existing Active Directory user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="state">The state.</param>
        /// <param name="policyGUID">The policy GUID.</param>
        /// <param name="languageID">The language ID.</param>
        /// <param name="securityType">Type of the security.</param>
        /// <param name="usergroupID">The usergroup ID.</param>
        protected override void OnUpdateExistingActiveDirectoryUser(IEnterpriseActiveDirectoryUser user, UserStateEnum state, Guid policyGUID, int languageID, SecurityTypeEnum securityType, Guid usergroupID)
        {
            // Only these five fields are changed; the directory-owned attributes of the Active
            // Directory user are left as they are. Nothing is saved here; persisting is left to
            // the caller.
            user.UserState = state;
            user.PolicyGUID = policyGUID;
            user.LanguageID = languageID;
            user.SecurityType = securityType;
            user.UsergroupID = usergroupID;
        }
    }
}
