/*
 * Gives the administration layer its link to the running service through an IPC client. The
 * interaction object is whatever the IPC client factory currently holds, typed by the admin
 * interface, configuration and client-interface types. Recreating it releases that object and
 * reads the property again. The constructor is internal, and the bootstrapper creates the one
 * instance it registers as a singleton.
 */
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Enterprise.Administration;
using PellaLor.Exchange.Administration.Client;

namespace PellaLor.Exchange.Administration
{
    public sealed class ExchangeAdministrationFactory : Enterprise.Administration.Controls.EnterpriseAdministrationFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeAdministrationFactory"/> class.
        /// </summary>
        internal ExchangeAdministrationFactory()
            : base()
        {

        }

        /// <summary>
        /// Retrieves an interaction object for the underlying exchange application.
        /// </summary>
        protected override IEnterpriseAdminInteraction InteractionObject
        {
            get { return IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.Current; }
        }

        protected override IEnterpriseAdminInteraction RecreateInteractionObjectInternal()
        {
           // ReleaseObject runs before the read of InteractionObject, so the object returned is
           // taken from the factory after the release, not before it.
           IPCClientInteractionFactory<IAdminInteraction, IPCAdministrationClientInteractionConfiguration, ExchangeClientAdministrationInterface>.ReleaseObject();
            return this.InteractionObject;
        }
    }
}
