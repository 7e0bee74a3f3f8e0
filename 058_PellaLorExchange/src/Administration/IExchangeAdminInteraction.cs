using System.ServiceProcess;

using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.Data;
using PellaLor.Common.Plugin.v1.Data.Remoting;
using PellaLor.Common.Policy.Filter.EventHandling;
using PellaLor.Common.Policy.Filter.ResolverControl;
using PellaLor.Common.Ref.Packet;
using PellaLor.Common.Ref.Platform.Filter;

using PellaLor.Common.License;
using PellaLor.Common.Platform.IPC;
using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Platform.IPC.Client.SystemManagement;

using PellaLor.Common.Serialization;
using PellaLor.Common.Web.Administration;
using PellaLor.Common.Web.Administration.AdmCFtp;
using PellaLor.Common.Web.Administration.AdmNews;

using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Plugin.v1.Data.Remoting.VersionControl;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed.Administration;
using PellaLor.Exchange.License;
using PellaLor.Common.Core.License;
using PellaLor.Common.Core.License.Vendor;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Update;
using PellaLor.Exchange.Platform.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Mail;

namespace PellaLor.Exchange.Administration
{
    public interface IExchangeAdminInteraction : IEnterpriseAdminInteraction, IPluginRemotingInteraction, IQuarantineManagerServerInteraction
    {
        bool CheckExchangeVersionUpdateAvailable( out ExchangeServerVersionInfo currentVersion, out ExchangeServerVersionInfo[] updateVersionList );
        ExchangeServerVersionInfoList GetExchangeVersionList();        
    }
}
