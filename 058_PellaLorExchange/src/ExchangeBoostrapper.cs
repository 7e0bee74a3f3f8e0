using System.Runtime.InteropServices;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
namespace PellaLor.Exchange
{
	using System.IO;
	using System.Reflection;
	using System.Net;
    using System.Net.Security;
    using System.Net.Mail;
    using System.Security.Cryptography.X509Certificates;
	using Microsoft.Win32;
	using PellaLor.Common;
	using PellaLor.Common.Diagnostics;
	using PellaLor.Common.IO;
	using PellaLor.Common.Net;
	using PellaLor.Common.Net.Mail;
	using PellaLor.Common.Security;
	using PellaLor.Exchange.Platform.Exchange;
	using PellaLor.Exchange.Platform.Exchange.Server;
	using PellaLor.Common.License;
	using PellaLor.Common.Core;
	using PellaLor.Enterprise;
	using PellaLor.Enterprise.Diagnostics;
	using PellaLor.Enterprise.License;
	using PellaLor.Enterprise.Administration;
	using PellaLor.Enterprise.UserDirectory;
	using PellaLor.Enterprise.Net.Distributed.Messaging;
	using PellaLor.Exchange.Administration;
	using PellaLor.Exchange.Data;
	using PellaLor.Exchange.Data.Help;
	using PellaLor.Exchange.Diagnostics;
	using PellaLor.Exchange.License;
	using PellaLor.Exchange.Net.Distributed.Messaging;
	using PellaLor.Exchange.Net.Mail;
	using PellaLor.Exchange.UserDirectory;
    using PellaLor.Enterprise.Data.Statistics.Presentation;
    using PellaLor.Enterprise.Data.Help;

	
	internal sealed class ExchangeBoostrapper : EnterpriseBootstrapper<IExchangeUserDirectory, IExchangeUser>
	{
		internal ExchangeBoostrapper()
            : base()
		{

		}

        protected override void RegisterEnterpriseMailInstantiators()
		{
			base.RegisterEnterpriseMailInstantiators();
			ObjectContainer.RegisterSingleton<IMailInstantiator<ExchMail>>(typeof(ExchMailInstantiator));
		}

        protected override void RegisterProductHostTypeResolverSingleton()
        {
            ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new Platform.Exchange.Server.ExchangeProductHostTypeResolverSingleton());
        }

        protected override void RegisterDistributedServerManagerSingleton()
        {
            ObjectContainer.RegisterSingleton<IEnterpriseDistributedManager>(new PellaLor.Exchange.Net.Distributed.Messaging.ExchangeDistributedManager());
        }

        protected override void RegisterEnterpriseLicenseManagementFactorySingleton()
        {
            ObjectContainer.RegisterSingleton<EnterpriseLicenseManagementProvider>(new ExchangeLicenseManagementProvider());
        }

        protected override void RegisterEnterprisePerformanceMonitorSingleton()
        {
            ObjectContainer.RegisterSingleton<EnterprisePerformanceMonitor>(typeof(PellaLor.Exchange.Diagnostics.ExchangePerformanceMonitor));
        }

        protected override void RegisterEnterpriseUserDirectoryProviderSingleton()
        {
            ObjectContainer.RegisterSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(new ExchangeUserDirectoryProvider());
        }

        protected override void RegisterEnterpriseKeepAliveSingleton()
		{
			ObjectContainer.RegisterSingleton<EnterpriseKeepAlive>(new EnterpriseKeepAlive());
		}

		protected override void RegisterEnterpriseAdministrationSingleton()
		{
			ObjectContainer.RegisterSingleton<IEnterpriseAdministration>(new ExchangeAdministration());
		}

        protected override void RegisterEnterpriseCoreLoginIDProviderSingleton()
        {
            LicenseManagement.EnsureCoreLoginDelegate ensureCoreLogin = new LicenseManagement.EnsureCoreLoginDelegate(ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.EnsureCoreLoginID);
            ObjectContainer.RegisterSingleton<CommunityLoginIDProvider>(new CommunityLoginIDProvider(ensureCoreLogin, ExchangeCoreLoginTypeEnum.SEMEngine, ExchangeCoreLoginTypeEnum.SEMUser));
        }

        protected override void RunProductSpecificBootstrapper()
		{

			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

			Configuration.LogPath = Path.Combine(Configuration.InstallationPath, @"Logs\Exchange");
			ActivityLog log = (ActivityLog)ExchangeActivityLog.CreateLogger();
			ObjectContainer.RegisterSingleton<ActivityLog>(log);
			ExceptionLog exceptionLog = (ExceptionLog)ExchangeExceptionLog.CreateLogger();
			ObjectContainer.RegisterSingleton<ExceptionLog>(exceptionLog);
			CoreLog coreLog = (CoreLog)ExchangeCoreLog.CreateLogger();
			ObjectContainer.RegisterSingleton<CoreLog>(coreLog);
			SPFLog spfLog = (SPFLog)ExchangeSPFLog.CreateLogger();
			ObjectContainer.RegisterSingleton<SPFLog>(spfLog);

			ExchangeServerVersionInfoManager exchangeServerVersionInfoManager = new ExchangeServerVersionInfoManager();
			ObjectContainer.RegisterSingleton<ExchangeServerVersionInfoManager>(exchangeServerVersionInfoManager);

            ExchangeDataManager dataManager = ExchangeDataManager.Current;

			//Bug 11670
            ServicePointManager.ServerCertificateValidationCallback = delegate(object x, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors) { return true; };

			using (new ASCIIStringBuffer())
			{

			}

			string proxyInfoFile = Path.Combine(Configuration.ConfigurationPath, "ProxyInfo.dat");
			if (FileHelper.FileExists(proxyInfoFile))
			{
			}

			string dNLDirectory = Configuration.DownloadPath;

            try
            {
                var _ = StatisticsPresentationDataFactory.GraphDetails;
            }
            catch { }
        }

        protected override void RegisterEnterpriseVideoGuideInfoManagerSingleton()
        {
            ObjectContainer.RegisterSingleton<EnterpriseVideoGuideInfoManager>(new ExchangeVideoGuideInfoManager());
        }
	}
}
