/*
 * Defines the remote administration contract for the Exchange module. It merges the enterprise
 * admin, plugin remoting and quarantine manager server interactions into one interface and adds
 * two Exchange server version queries.
 */
using System.ServiceProcess;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;

using PellaLor.Common.License;
using PellaLor.Common.Platform.IPC;
using PellaLor.Common.Platform.IPC.Client;

using PellaLor.Common.Web.Administration;

using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.License;
using PellaLor.Exchange.License;
using PellaLor.Exchange.Data;

namespace PellaLor.Exchange.Administration
{
    public interface IExchangeAdminInteraction : IEnterpriseAdminInteraction, IPluginRemotingInteraction, IQuarantineManagerServerInteraction
    {
        /// <summary>
        /// The result comes back as a bool, and the current version and candidate list come back
        /// through out parameters, so an implementation must assign both on every return path.
        /// </summary>
        bool CheckExchangeVersionUpdateAvailable( out ExchangeServerVersionInfo currentVersion, out ExchangeServerVersionInfo[] updateVersionList );
        ExchangeServerVersionInfoList GetExchangeVersionList();        
    }
}
