namespace PellaLor.Exchange.Administration.Controls
{
    using System;
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Common.Web.Controls.Administration;
    using PellaLor.Common.Web.Controls.Administration.Client;
    using PellaLor.Enterprise.Administration;
    using PellaLor.Enterprise.Administration.Controls;
    using PellaLor.Exchange.Administration.Client;

    /// <summary>
    /// The administration factory for the Exchange Administration Console.
    /// </summary>
    public sealed class ExchangeAdministrationFactory : EnterpriseAdministrationFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeAdministrationFactory"/> class.
        /// </summary>
        internal ExchangeAdministrationFactory()
        {
        }

        /// <summary>
        /// Gets the administration interaction object.
        /// </summary>
        /// <value>An IEnterpriseIpcAdminInteraction which can communicate with the Exchange Administration Service.</value>
        protected override IEnterpriseAdminInteraction InteractionObject
        {
            get
            {
                // Reads the shared Current instance from the factory keyed on these three type
                // arguments; callers get the same object until it is released.
                return IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.Current;
            }
        }

        /// <summary>
        /// Recreates the interaction object.
        /// </summary>
        /// <returns>A newly created interaction object.</returns>
        protected override IEnterpriseAdminInteraction RecreateInteractionObjectInternal()
        {
            // The release must come first; otherwise Current would hand back the old cached object
            // instead of a new one.
            IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.ReleaseObject();
            // Reading the property after the release makes Current build a fresh object, which is
            // also stored as the new shared instance.
            return this.InteractionObject;
        }
    }
}
