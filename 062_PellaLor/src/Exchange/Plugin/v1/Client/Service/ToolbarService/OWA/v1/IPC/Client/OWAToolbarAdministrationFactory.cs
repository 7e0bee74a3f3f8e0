/*
 * Supplies the OWA toolbar administration client with its remote interaction object, taken from
 * the shared generic IPCClientInteractionFactory for this interface, configuration and wrapper
 * type. The three delegates given to the constructor are passed on every time, so the factory can
 * look up compression, server address and port when it needs them.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client {
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Common.Web.Administration.Client;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class OWAToolbarAdministrationFactory : ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>
    {
        private readonly GetIpcTcpServerAddressDelegate _getServerAddressDelegate;
        private readonly GetIpcTcpPortNumberDelegate _getServerPortDelegate;
        private readonly GetIpcTcpCompressionTypeDelegate _getCompressionTypeDelegate;

        /// <summary>
        /// The fields are assigned before Initialize runs because InteractionObject reads them.
        /// </summary>
        public OWAToolbarAdministrationFactory(GetIpcTcpCompressionTypeDelegate getCompressionTypeDelegate, GetIpcTcpServerAddressDelegate getServerAddressDelegate, GetIpcTcpPortNumberDelegate getServerPortDelegate)
            : base(false)
        {
            _getServerAddressDelegate = getServerAddressDelegate;
            _getServerPortDelegate = getServerPortDelegate;
            _getCompressionTypeDelegate = getCompressionTypeDelegate;
            Initialize();
        }

        protected override IOWAToolbarPluginRemotingInteraction InteractionObject {
            get {
                return IPCClientInteractionFactory<IOWAToolbarPluginRemotingInteraction, IPCAdministrationClientInteractionConfiguration, OWAToolbarAdministrationInterface>.GetCurrent(_getCompressionTypeDelegate, _getServerAddressDelegate, _getServerPortDelegate);
            }
        }

        /// <summary>
        /// Releases the factory's current object first, then reads InteractionObject again to get
        /// whatever the factory now hands out.
        /// </summary>
        protected override IOWAToolbarPluginRemotingInteraction RecreateInteractionObjectInternal() {
            IPCClientInteractionFactory<IOWAToolbarPluginRemotingInteraction, IPCAdministrationClientInteractionConfiguration, OWAToolbarAdministrationInterface>.ReleaseObject();
            return InteractionObject;
        }
    }
}
