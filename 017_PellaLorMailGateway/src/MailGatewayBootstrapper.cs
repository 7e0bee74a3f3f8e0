/*
 * Sets up the mail gateway engine's shared services at startup by putting product-specific
 * implementations into ObjectContainer, each registered under the enterprise base type or
 * interface that the shared code resolves. Each override fills one hook of the enterprise
 * bootstrapper, and the core login ID hook resolves the license management provider from the
 * container, so that provider must already be registered when it runs.
 * RunProductSpecificBootstrapper then points configuration at this assembly's config file and log
 * folder, and creates the product's log singletons. If a registry flag is set, it adds type-name
 * mappings for older serialized data, and it finally touches the statistics data factory.
 */
using System;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using PellaLor.Common;
using PellaLor.Common.Core;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.License;
using static PellaLor.Common.License.LicenseManagement;
using PellaLor.Common.Platform;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.Data.Help;
using PellaLor.Enterprise.Data.Statistics.Presentation;
using PellaLor.Enterprise.Diagnostics;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.MailGateway.Administration;
using PellaLor.MailGateway.Data;
using PellaLor.MailGateway.Data.Help;
using PellaLor.MailGateway.Diagnostics;
using PellaLor.MailGateway.Net.Distributed.Messaging;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Obsolete;
using PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker;
using PellaLor.MailGateway.Platform;
using PellaLor.MailGateway.Policy.Filter.Linger;
using PellaLor.MailGateway.License;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete;


namespace PellaLor.MailGateway
{
	/// <summary>
	/// Provides the SMTP Mail Gateway engine bootstrapping.
	/// </summary>
	internal sealed class MailGatewayBootstrapper : EnterpriseBootstrapper<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>
	{
		/// <summary>
		/// Constructs the bootstrapper.
		/// </summary>
		internal MailGatewayBootstrapper()
		{
		}

		/// <summary>
		/// Registers a singleton of the ProductHostTypeResolver.
		/// </summary>
		protected override void RegisterProductHostTypeResolverSingleton()
		{
			// The shared code resolves this under the ProductHostTypeResolver base type, so it
			// gets the mail gateway's implementation.
			ObjectContainer.RegisterSingleton<ProductHostTypeResolver>(new MailGatewayProductHostTypeResolverSingleton());
		}

		/// <summary>
		/// Registers the DistributedServerManager singleton.
		/// </summary>
		protected override void RegisterDistributedServerManagerSingleton()
		{
			// Registered under the interface type, so callers that resolve
			// IEnterpriseDistributedManager get the mail gateway manager.
			ObjectContainer.RegisterSingleton<IEnterpriseDistributedManager>(new MailGatewayDistributedManager());
		}

		/// <summary>
		/// Registers the EnterpriseLicenseManagementFactory singleton.
		/// </summary>
		protected override void RegisterEnterpriseLicenseManagementFactorySingleton()
		{
			// The core login ID hook below resolves this provider, so it has to be registered
			// before that hook runs.
			ObjectContainer.RegisterSingleton<EnterpriseLicenseManagementProvider>(new MailGatewayLicenseManagementProvider());
		}

		/// <summary>
		/// Registers the EnterprisePerformanceMonitor singleton.
		/// </summary>
		protected override void RegisterEnterprisePerformanceMonitorSingleton()
		{
			// Unlike the other registrations, this passes a Type instead of a ready-made instance.
			ObjectContainer.RegisterSingleton<EnterprisePerformanceMonitor>(typeof(MailGatewayPerformanceMonitor));
		}

		/// <summary>
		/// Registers the EnterpriseUserDirectoryFactory singleton.
		/// </summary>
		protected override void RegisterEnterpriseUserDirectoryProviderSingleton()
		{
			// The generic arguments must match the ones this bootstrapper's base class is closed
			// over, or the registration lands under a different key than the enterprise code
			// resolves.
			ObjectContainer.RegisterSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(new MailGatewayUserDirectoryProvider());
		}

		/// <summary>
		/// Registers the EnterpriseKeepAlive singleton.
		/// </summary>
		protected override void RegisterEnterpriseKeepAliveSingleton()
		{
			// The plain enterprise class is used here, since the gateway registers no subclass of
			// its own.
			ObjectContainer.RegisterSingleton<EnterpriseKeepAlive>(new EnterpriseKeepAlive());
		}

		/// <summary>
		/// Registers the EnterpriseAdministration singleton.
		/// </summary>
		protected override void RegisterEnterpriseAdministrationSingleton()
		{
			// Registered under the IEnterpriseAdministration interface, like the distributed
			// manager.
			ObjectContainer.RegisterSingleton<IEnterpriseAdministration>(new MailGatewayAdministration());
		}

		/// <summary>
		/// Registers the EnterpriseCoreLoginIDProvider singleton.
		/// </summary>
		protected override void RegisterEnterpriseCoreLoginIDProviderSingleton()
		{
			// Current is read once, when the delegate is created. The provider registered in
			// RegisterEnterpriseLicenseManagementFactorySingleton must already be in the container
			// at this point.
			EnsureCoreLoginDelegate ensureCoreLoginDelegate = ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>().Current.EnsureCoreLoginID;
			// The two enum values give the login types for the engine and for a user, and they are
			// passed along with the delegate.
			ObjectContainer.RegisterSingleton<CommunityLoginIDProvider>(new CommunityLoginIDProvider(ensureCoreLoginDelegate, MailGatewayCoreLoginTypeEnum.MailGatewayEngine, MailGatewayCoreLoginTypeEnum.MailGatewayUser));
		}

		/// <summary>
		/// Gets or creates objects specific to SMTP Mail Gateway
		/// </summary>
		protected override void RunProductSpecificBootstrapper()
		{
			//<!BEWARE! While it is tempting to make this a delegate to a method instead, be aware that
			// in that case the order of evaluation can never be guranteed if writing several RegisterSingleton() lines
			Configuration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

			// For an installation path X this gives X\Logs\SMTP. It is assigned before the
			// CreateLogger calls below.
			Configuration.LogPath = Path.Combine(Configuration.InstallationPath, "Logs\\SMTP");

			// Each logger is created through its product class, then registered under the shared
			// log type that other code resolves.
			ObjectContainer.RegisterSingleton<ActivityLog>(MailGatewayActivityLog.CreateLogger());
			ObjectContainer.RegisterSingleton<ExceptionLog>(MailGatewayExceptionLog.CreateLogger());
			ObjectContainer.RegisterSingleton<CoreLog>(MailGatewayCoreLog.CreateLogger());
			ObjectContainer.RegisterSingleton<SPFLog>(MailGatewaySPFLog.CreateLogger());

			// The protocol logs are keyed by their own concrete types, because no shared base type
			// is used for them.
			ObjectContainer.RegisterSingleton<MailGatewaySMTPProtocolInboundLog>(MailGatewaySMTPProtocolInboundLog.CreateLogger());
			ObjectContainer.RegisterSingleton<MailGatewaySMTPProtocolOutboundLog>(MailGatewaySMTPProtocolOutboundLog.CreateLogger());

			// The instance is not kept here, so only what its constructor does has any effect.
			new MailGatewayDataManager();

			using (ASCIIStringBuffer asciiStringBuffer = new ASCIIStringBuffer())
			{
				// NOOP
			}

			// The result is discarded, and the DownloadPath read below is likewise thrown away.
			// Only any side effects of these calls matter here.
			FileHelper.FileExists(Path.Combine(Configuration.ConfigurationPath, "ProxyInfo.dat"));
			string ignore = Configuration.DownloadPath;



			#region Upgrade custom registry entries age old

			// The key is opened read-only because the second argument is false. It is null when
			// the key does not exist, and then the whole upgrade block is skipped.
			RegistryKey installationKey = Registry.LocalMachine.OpenSubKey(WhitelabelConfiguration.RegistryRootPath + "Installation", false);
			// The key is only closed inside this branch, because there is nothing to close when it
			// was not found.
			if (installationKey != null)
			{
				// Only the value's presence is checked, so any value, whatever its content, turns
				// the legacy mappings on.
				if (installationKey.GetValue("UseLegacySerialization") != null)
				{
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.UserDirectory.ActiveDirectoryUsergroupCriteria", "PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete.MailGatewayActiveDirectoryUsergroupCriteria", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(MailGatewayActiveDirectoryUsergroupCriteria).Assembly.GetName().Version.ToString(4)));
					// This is the same mapping for the Ex variant of the usergroup criteria, which
					// also moves into the Obsolete namespace.
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.UserDirectory.ActiveDirectoryUsergroupCriteriaEx", "PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete.MailGatewayActiveDirectoryUsergroupCriteriaEx", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(MailGatewayActiveDirectoryUsergroupCriteriaEx).Assembly.GetName().Version.ToString(4)));
					// The old name refers to a nested type with the + separator, and it maps to a
					// top-level settings class.
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.UserDirectory.SMTPActiveDirectoryUserDirectory+ActiveDirectorySettings", "PellaLor.MailGateway.UserDirectory.ActiveDirectory.Obsolete.MailGatewayActiveDirectorySettings", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(MailGatewayActiveDirectorySettings).Assembly.GetName().Version.ToString(4)));

					// Added entries to LegacySerializationPatcher
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.License.SMTPLicenseData", "PellaLor.MailGateway.License.MailGatewayLicenseData", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(MailGatewayLicenseData).Assembly.GetName().Version.ToString(4)));
					// The three routing types keep their class names and move from the SMTP.Net
					// namespace into MailGateway.Net.Routing.
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Net.RoutingEntry", "PellaLor.MailGateway.Net.Routing.RoutingEntry", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(RoutingEntry).Assembly.GetName().Version.ToString(4)));
					// This maps the routing entry data type with the same namespace move as
					// RoutingEntry.
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Net.RoutingEntryData", "PellaLor.MailGateway.Net.Routing.RoutingEntryData", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(RoutingEntryData).Assembly.GetName().Version.ToString(4)));
					// This maps the routing list type with the same namespace move.
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Net.RoutingList", "PellaLor.MailGateway.Net.Routing.RoutingList", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(RoutingList).Assembly.GetName().Version.ToString(4)));

					//ServiceConfigurationSerializationPatcher
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker.UsergroupDataCheckerSettings", "PellaLor.MailGateway.Plugin.v1.Client.Service.BRAVORO.UsergroupDataChecker.UsergroupDataCheckerSettings", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(UsergroupDataCheckerSettings).Assembly.GetName().Version.ToString(4)));

					//MailGatewayDataManagerProviderConfigurationSerializationPatcher
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Data.SMTPDataManagerProviderConfiguration", "PellaLor.MailGateway.Data.MailGatewayDataManagerProviderConfiguration", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(MailGatewayDataManagerProviderConfiguration).Assembly.GetName().Version.ToString(4)));

					// LegacySMTPEngineSettingsSerializationPatcher
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.EngineSettings", "PellaLor.MailGateway.Obsolete.LegacySMTPEngineSettings", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(LegacySMTPEngineSettings).Assembly.GetName().Version.ToString(4)));

					// Plugin.v1.Client.Service.UpdateManager.SMTPProductUpdateSetting
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.SMTP.Plugin.v1.Client.Service.UpdateManager.SMTPProductUpdateSetting", "PellaLor.Enterprise.Plugin.v1.Client.Service.UpdateManager.EnterpriseProductUpdateSetting", "^(SYNENOR, Version=[0-9.]+)", "PellaLor.Enterprise, Version=" + typeof(EnterpriseProductUpdateSetting).Assembly.GetName().Version.ToString(4)));

					// LingerFilter
					FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(new VersionDeserializationBinderInformation("PellaLor.Common.Policy.Filter.Linger.LingerFilterSettings", "PellaLor.MailGateway.Policy.Filter.Linger.LingerFilterSettings", "^(PellaLor.Common.Policy.Filter, Version=[0-9.]+)", "PellaLor.MailGateway, Version=" + typeof(LingerFilterSettings).Assembly.GetName().Version.ToString(4)));
				}

				// Close releases the registry handle once the lookup of the flag and the mappings
				// are done.
				installationKey.Close();
				// The variable is cleared so that the closed key is not used again later in the
				// method.
				installationKey = null;
			}

			#endregion

			// The catch takes every exception without logging it, so any failure while reading the
			// factory lets startup carry on.
			try
			{
				// The value is never used. The property is read only so that the factory is
				// reached here, during bootstrapping.
				var graphDetails = StatisticsPresentationDataFactory.GraphDetails;
			}
			catch
			{
				// Statistics (STATPAGE) is not installed
			}
		}

		/// <summary>
		/// Registers the EnterpriseVideoGuideInfoManager singleton.
		/// </summary>
		protected override void RegisterEnterpriseVideoGuideInfoManagerSingleton()
		{
			// This is the last hook in the class, and it follows the same pattern of a product
			// subclass registered under the enterprise base type.
			ObjectContainer.RegisterSingleton<EnterpriseVideoGuideInfoManager>(new MailGatewayVideoGuideInfoManager());
		}
	}
}
