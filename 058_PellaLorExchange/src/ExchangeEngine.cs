/*
 * Runs the Exchange service engine. A static constructor runs a fixed chain of bootstrappers once
 * per process. Each instance records itself as the process-wide engine and registers shared
 * singletons in ObjectContainer, which the start, stop, synchronize and login callbacks later
 * resolve. Start and stop bring the integration, administration, distributed, plugin and license
 * components up or down under the IsRunning flag, so repeated calls do nothing. Disposal releases
 * the mail processor and plugin host.
 */
using System;
using System.Xml;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.UserDirectory;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Exchange.Platform.Exchange.Server;
using PellaLor.Exchange.Plugin.v1.Server;
using PellaLor.Exchange.Processing;
using PellaLor.Exchange.Resources.Text;
using PellaLor.Exchange.Security;
using PellaLor.Exchange.UserDirectory;

namespace PellaLor.Exchange
{
	internal sealed class ExchangeEngine : EnterpriseEngine<IExchangeUserDirectory, IExchangeUser, ExchangePluginHost, ExchangeMailProcessor, byte[]>
	{
		#region static

		/// <summary>
		/// The unmanaged code permission check comes first. The five bootstrappers are then added
		/// in this order inside a using block, so the Bootstrapper is disposed once all of them
		/// have been added.
		/// </summary>
		static ExchangeEngine()
		{

			// Ensure unmanaged code permission to proceed static startup code successfully
			Win32Kernel.EnsureUnmanagedCodePermission();

			using (Bootstrapper boot = new Bootstrapper())
			{
				boot.AddBoostrapper(new SolutionBootstrapper());
				boot.AddBoostrapper(new SerializationBoostrapper(Configuration.AssemblyPath));
				boot.AddBoostrapper(new ExchangeTextResourceBootstrapper());
				boot.AddBoostrapper(new TextSectionBootstrapper());
				boot.AddBoostrapper(new ExchangeBoostrapper());
			}
		}

		#endregion static


		#region constants
		private const bool ATTACH_DEBUGGER = false;
		#endregion constants

		#region private fields

		private ExchangePluginHost _pluginHost;
		private ExchangeMailProcessor _mailProcessor;
		/// <summary>
		/// Written by every constructor call, so Current returns null until an engine is
		/// constructed and the latest instance afterwards.
		/// </summary>
		private static ExchangeEngine _instance;

		#endregion private fields

		#region static properties

		public static ExchangeEngine Current
		{
			get { return _instance; }
		}

		#endregion static properties


		#region construction

		internal ExchangeEngine()
		{
			// initialize singleton
			_instance = this;

			EnterpriseConfiguration.EventSinkGreylistingCheckEnabled = false;

			// The plugin host has to exist before InitializeCallback runs, because that method
			// registers _pluginHost as the IPluginHost singleton.
			_pluginHost = new ExchangePluginHost();

			Initialize();
		}

		#endregion construction


		#region control behavior

		/// <summary>
		/// Initialization
		/// </summary>
		protected override void InitializeCallback()
		{
			ObjectContainer.RegisterSingleton<IPluginHost>(_pluginHost);
			ObjectContainer.RegisterSingleton<IUsergroupDirectoryProvider>(new ExchangeUsergroupDirectoryProvider());

			ObjectContainer.RegisterSingleton<ServerDirectory>(new ServerDirectory());
			ObjectContainer.RegisterSingleton<IntegrationManager>(new IntegrationManager());
			ObjectContainer.RegisterSingleton<SystemUserAccountProvider>(new SystemUserAccountProvider());

			// The Current value is discarded. Reading it only forces the user directory provider
			// to be resolved and created at this point.
			var preWarm = ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IExchangeUserDirectory, IExchangeUser>>(true).Current; //preWarm
			_mailProcessor = new ExchangeMailProcessor();

			// Runs after the singletons and the mail processor are in place.
			RunOnce.Current.Execute();
		}

		internal override ExchangePluginHost PluginHost
		{
			get { return _pluginHost; }
		}

		internal override ExchangeMailProcessor MailProcessor
		{
			get { return _mailProcessor; }
		}

		/// <summary>
		/// A successful login allows mail processing and starts plugin services. A permanent
		/// failure below reverses both steps.
		/// </summary>
		protected override void OnLoginSuccessfullCallback()
		{
			MailProcessor.ProcessingAllowed = true;

			PluginHost.PluginServiceManager.Start();
		}

		protected override void OnLoginPermanentFailureCallback()
		{
			MailProcessor.ProcessingAllowed = false;

			PluginHost.PluginServiceManager.Stop();
		}

		/// <summary>
		/// A license validation error leaves processing and plugin services as they are.
		/// </summary>
		protected override void OnLoginLicenseValidationErrorCallback()
		{
		}

		protected override EnterpriseEngineSettings CreateDefaultSettings()
		{
			return new ExchangeEngineSettings();
		}

		protected override void StartServiceCallback()
		{
			if (!IsRunning)
			{
				// IsRunning is set before the steps run. If one of them throws, the later steps
				// are skipped and the error is logged, but the flag stays true.
				IsRunning = true;
				try
				{
					ObjectContainer.ResolveSingleton<IntegrationManager>(true).Register();

					ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true).Start();
					ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).Start();

					PluginHost.PluginServiceManager.Start();

					ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.Start();
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						// on error notification
						ExceptionLog.Publish(new Exception("Error occurred during service start procedure", ex), ExceptionLevelEnum.Error);
					}

					if (ActivityLog.Enabled)
					{
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Error occurred during service start procedure");
					}
				}
			}
		}

		protected override void StopServiceCallback()
		{
			if (IsRunning)
			{
				// The shutdown flags are raised before any component is stopped. Here
				// administration stops before integration is unregistered, which is the reverse of
				// the start order.
				Configuration.ShutdownFlag = true;

				ExchangeConfiguration.EventSinkServiceRunning = false;

				try
				{
					ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true).Stop();
					ObjectContainer.ResolveSingleton<IntegrationManager>(true).Unregister();

					ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).Stop();

					PluginHost.PluginServiceManager.Stop();

					ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current.Stop();
				}
				catch (Exception ex)
				{
					if (ExceptionLog.Enabled)
					{
						// on error notification
						ExceptionLog.Publish(new Exception("Error occurred during service stop procedure", ex), ExceptionLevelEnum.Error);
					}

					if (ActivityLog.Enabled)
					{
						ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Error occurred during service stop procedure");
					}
				}

				// Reached even when a stop step throws, so the engine is always marked as not
				// running and a later start can run again.
				IsRunning = false;
			}
		}

		public override void OnGlobalMasterServiceSettingsSynchronizeCallback(System.Xml.XmlDocument doc)
		{
			base.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);

			// After the base handling, the synchronized settings document is passed to the server
			// version info manager if one is resolved.
			IPluginGlobalMasterServiceSettingsParticipant obj = ObjectContainer.ResolveSingleton<ExchangeServerVersionInfoManager>(true);
			if (obj != null)
			{
				obj.OnGlobalMasterServiceSettingsSynchronizeCallback(doc);
			}
		}

		public override void ClearCache()
		{
			base.ClearCache();

			// Base caches are cleared first, then the mail processor's own cache.
			_mailProcessor.ClearCache();
		}

		protected override void DisposeCallback(bool disposing)
		{
			// Each field is set to null after disposal, so a repeated call does not dispose the
			// same object twice. Afterwards MailProcessor and PluginHost return null.
			if (_mailProcessor != null)
			{
				_mailProcessor.Dispose();
				_mailProcessor = null;
			}

			if (_pluginHost != null)
			{
				_pluginHost.Dispose();
				_pluginHost = null;
			}
		}

		#endregion control behavior
	}
}
