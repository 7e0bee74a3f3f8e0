namespace PellaLor.Exchange.Administration.Controls.Bootstrapping
{
    using System;
    using PellaLor.Common.UserDirectory;
    using PellaLor.Enterprise.UserDirectory.ActiveDirectory;
    using PellaLor.Enterprise.Administration.Controls.Bootstrapping;
    using PellaLor.Exchange.Administration.Controls.ModalDialog;
    using PellaLor.Exchange.Administration.Pages.Administration.ProductKeys;

    /// <summary>
    /// Provides the Exchange specific types.
    /// </summary>
    public sealed class ExchangeTypeProviderBoostrapper : EnterpriseTypeProviderBoostrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeTypeProviderBoostrapper"/> class.
        /// </summary>
        public ExchangeTypeProviderBoostrapper()
        {
        }

        /// <summary>
        /// Gets the page check type.
        /// </summary>
        /// <returns>The type that implements checking the integrity of the infrastructure.</returns>
        protected override Type GetBasePagePreRenderChecker()
        {
            // The base class asks for a type, not an instance, so the page checker is created
            // elsewhere; this only ties the Exchange checker into the Enterprise bootstrapping.
            return typeof(ExchangeBasePagePreRenderChecker);
        }

        /// <summary>
        /// Gets the modal dialog configure mailbox.
        /// </summary>
        /// <returns>The configure mailbox modal dialog type.</returns>
        protected override Type GetModalDialogConfigureMailboxType()
        {
            // Swapping this type makes every configure-mailbox dialog use the Exchange variant,
            // including its refusal of database users.
            return typeof(ExchangeModalDialogConfigureMailbox);
        }
        
        /// <summary>
        /// Gets the modal dialog delete usergroup.
        /// </summary>
        /// <returns>The modal dialog delete usergroup type.</returns>
        protected override Type GetModalDialogDeleteUsergroup()
        {
            // Returned as a type so the Enterprise layer decides when to create the
            // delete-usergroup dialog.
            return typeof(ExchangeModalDialogDeleteUsergroup);
        }
        
        /// <summary>
        /// Gets the license helper.
        /// </summary>
        /// <returns>The license helper type</returns>
        protected override Type GetLicenseHelper()
        {
            // Routes license name lookups and key validation through the Exchange license helper.
            return typeof(ExchangeLicenseHelper);
        }

        /// <summary>
        /// Gets the user types the usergroups may take: the Exchange edition disallows none.
        /// </summary>
        /// <returns>Every user type.</returns>
        protected override UserTypeEnum[] GetAvailableUserTypes()
        {
            return EnterpriseActiveDirectoryUsergroupCriteriaEx.ALL_USERTYPES;
        }
    }
}
