using System;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Web.Controls;
using PellaLor.Common.Web.Controls.Bootstrapping;

namespace PellaLor.Enterprise.Administration.Controls.Bootstrapping
{
    /// <summary>
    /// This bootstrapper creates the type provider that dictates what linked-types to use.
    /// </summary>
    public abstract class EnterpriseTypeProviderBoostrapper : BaseTypeProviderBoostrapper
    {
        #region abstract methods
        /// <summary>
        /// The control type that will be instantiated as the base page pre render checker.
        /// </summary>
        protected abstract Type GetBasePagePreRenderChecker();

        /// <summary>
        /// The control type that will be instantiated as modal dialog to configure mailboxes.
        /// </summary>
        protected abstract Type GetModalDialogConfigureMailboxType();

        /// <summary>
        /// The control type that will be instantiated as a modal dialog for deleting usergroups, together with 
        /// removing its settings.
        /// </summary>
        protected abstract Type GetModalDialogDeleteUsergroup();

        /// <summary>
        /// The control type that will be instantiated as the license helper.
        /// </summary>
        protected abstract Type GetLicenseHelper();

        /// <summary>
        /// Installations may choose to disallow sub-types of user accounts.
        /// </summary>
        /// <remarks>
        /// <para>Example usage of this is when special versions of Anti-Spam filtering are available but
        /// should not be mixed e.g. with spam warden GUI that is required for some user types.</para>
        /// </remarks>
        protected abstract UserTypeEnum[] GetAvailableUserTypes();
        #endregion

        /// <summary>
        /// Protected because the class is abstract; a deriving bootstrapper supplies the concrete
        /// control types.
        /// </summary>
        protected EnterpriseTypeProviderBoostrapper()
        {
        }
        #region RunBootstrapper
        /// <summary>
        /// Instantiate an enterprise type provider and configure it.
        /// </summary>
        public override void RunBootstrapper()
        {
            // Base registrations run first, so the keys added here come on top of or after
            // anything the base provider configures.
            base.RunBootstrapper();
            // These keys are the names by which the pages look up each linked type, so renaming
            // one breaks every lookup that uses it.
            EnterpriseTypeProvider.Add("MODALDIALOG_CONFIGUREMAILBOX",
                GetModalDialogConfigureMailboxType());
            EnterpriseTypeProvider.Add("MODALDIALOG_DELETEUSERGROUP",
                GetModalDialogDeleteUsergroup());
            EnterpriseTypeProvider.Add("LICENSEHELPER",
                GetLicenseHelper());
            EnterpriseTypeProvider.Add("PRERENDERCHECKER",
                GetBasePagePreRenderChecker());
            // Whatever array the subclass returns is stored as is and restricts which user account
            // types are offered.
            EnterpriseTypeProvider.AvailableUserTypes = GetAvailableUserTypes();
        }
        #endregion
        #region GetMailboxSearchControlType
        /// <summary>
        /// The control type that will be instantiated as the mailbox search control.
        /// </summary>
        protected override Type GetMailboxSearchControlType()
        {
            // Fixed for every enterprise installation; the other linked types are left to
            // subclasses.
            return typeof(MailboxSearchControl);
        } 
        #endregion
    }
}
