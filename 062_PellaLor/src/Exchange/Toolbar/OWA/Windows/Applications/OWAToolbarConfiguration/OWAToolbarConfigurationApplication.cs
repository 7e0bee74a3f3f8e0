using System;
using System.Runtime.InteropServices;
using PellaLor.Common.IO.Compression;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client;

namespace PellaLor.Exchange.Toolbar.OWA.Windows.Applications.OWAToolbarConfiguration
{
    /// <summary>
    /// The toolbar's configuration: checks a toolbar service's address and keeps the IPC settings that the web mail
    /// server's toolbar reads (PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration).
    /// </summary>
    [ComVisible(false)]
    internal static class OWAToolbarConfigurationApplication
    {
        /// <summary>
        /// True when the toolbar service answers at the address and port; the compression it is asked with is the
        /// configured one. The toolbar's client is left pointing at the address.
        /// </summary>
        internal static bool CheckAddress(string address, int port, out CompressionTypeEnum compressionType)
        {
            CompressionTypeEnum configuredCompressionType = PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.GetOWAIpcTcpCompressionType();
            compressionType = configuredCompressionType;

            new OWAToolbarAdministrationFactory(() => configuredCompressionType, () => address, () => port);
            ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.RecreateInteractionObject();
            try
            {
                return ClientAdministrationFactory<IOWAToolbarPluginRemotingInteraction>.Current.OWAToolbarTestCommunication();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the IPC settings; <paramref name="silent"/> (the registration provider) writes no message.
        /// </summary>
        internal static void SaveSettings(string address, int port, CompressionTypeEnum compressionType, bool silent)
        {
            PellaLor.Exchange.Toolbar.OWA.OWAToolbarConfiguration.SetValues(address, port, compressionType);
            if (!silent)
            {
                Console.WriteLine("Settings saved");
            }
        }
    }
}
