/*
 * Prepares the process for the console: it points configuration at the executable's own .config
 * file and then registers singletons for the product host resolver, the solution-configuration
 * logs, the user directory settings, the server directory and the system user account provider.
 * ExecuteConsoleApplication calls it first, so everything the helper later resolves from
 * ObjectContainer is registered before any command uses it.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Platform;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Data;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory.ActiveDirectory;
using PellaLor.Exchange.Windows.Applications.SolutionConfiguration.Diagnostics;

namespace PellaLor.Exchange.Windows.Applications.SolutionConfiguration {
	/// <summary>
	/// Bootstrapper for Exchange Integration Manager
	/// </summary>
	internal sealed class ExchangeIntegrationManagerBootstrapper : IBootstrapper {

		public void RunBootstrapper() {
			// The settings file is the assembly's full path plus ".config"; for example Tool.exe
			// gives Tool.exe.config in the same folder.
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

			// Setup application platform
			ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new ExchangeProductHostTypeResolverSingleton());
			ObjectContainer.RegisterSingleton<SolutionConfigurationFullLog>(new SolutionConfigurationFullLog());
			ObjectContainer.RegisterSingleton<PellaLor.Common.Diagnostics.ActivityLog>(SolutionConfigurationActivityLog.CreateLogger());
			ObjectContainer.RegisterSingleton<PellaLor.Common.Diagnostics.ExceptionLog>(SolutionConfigurationExceptionLog.CreateLogger());

			// Running ExchangeDataManager.Initialize() because it is required to validate the service settings
			ExchangeDataManager exchangeDataManager = ExchangeDataManager.Current;

			// ConfigureUserAccountCredentials resolves this provider and reads its Current
			// settings as ExchangeActiveDirectoryUserDirectorySettings to find the directory
			// server.
			ObjectContainer.RegisterSingleton<IEnterpriseUserDirectorySettingsProvider>(new ExchangeActiveDirectoryUserDirectorySettingsProvider());
			ObjectContainer.RegisterSingleton<ServerDirectory>(new ServerDirectory());
			ObjectContainer.RegisterSingleton<SystemUserAccountProvider>(new SystemUserAccountProvider());

			return;
		}
	}
}
