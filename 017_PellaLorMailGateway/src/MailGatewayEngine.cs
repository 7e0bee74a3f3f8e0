/*
 * Sets up and runs the mail gateway as a process-wide singleton on top of EnterpriseEngine. The
 * static constructor checks unmanaged code permission and runs a chain of bootstrappers once per
 * process. The instance constructor publishes itself as Current, creates the plugin host and runs
 * base.Initialize. InitializeCallback registers providers in ObjectContainer and builds the mail
 * processor and both queues. Login callbacks switch processing and the plugin service manager on
 * or off. The start and stop callbacks, guarded by IsRunning, bring services, queues and listening
 * up and down, and DisposeCallback releases the processor and plugin host.
 */
using System;

using PellaLor.Common;
using PellaLor.Common.License;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.MailGateway.Net.Routing;
using PellaLor.MailGateway.Plugin.v1.Server;
using PellaLor.MailGateway.Resources.Text;
using PellaLor.MailGateway.Processing;
using PellaLor.MailGateway.Processing.Queue;
using PellaLor.MailGateway.UserDirectory;
using PellaLor.Common.Resources.Text;
using PellaLor.Common.Interop.Win32;
using PellaLor.Common.Net.Distributed.Messaging;
using PellaLor.Common.Platform.IPC.Server;
using PellaLor.Enterprise;
using PellaLor.Enterprise.Administration;
using PellaLor.Enterprise.License;
using PellaLor.Enterprise.Net.Distributed.Messaging;
using PellaLor.Enterprise.UserDirectory;
using PellaLor.Enterprise.Processing;
using PellaLor.Common.Core.Mail;
using PellaLor.Common.UserDirectory;
using PellaLor.Common.Interop;
using PellaLor.MailGateway.Policy.Filter;

namespace PellaLor.MailGateway
{
    /// <summary>
    /// Main class of the MailGateway, responsible for managing and controlling application resources
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    internal sealed class MailGatewayEngine : EnterpriseEngine<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser, MailGatewayPluginHost, MailGatewayMailProcessor, ICoreMail>
    {
        #region Constant

        /// <summary>
        /// Flag indicating if the startup procedure should wait for an debugger to attach to the process
        /// </summary>
        private const bool ATTACH_DEBUGGER = false;

        #endregion

        #region Private

        /// <summary>
        /// Plugin Host with knowledge about plugins
        /// </summary>
        private MailGatewayPluginHost _pluginHost = null;

        /// <summary>
        /// Filter processor to be used to check messages for confirmation
        /// </summary>
        private MailGatewayMailProcessor _mailProcessor = null;

        /// <summary>
        /// Container object for the inbound queue
        /// </summary>
        private InboundQueue _inboundQueue = null;

        /// <summary>
        /// Container object for the outbound queue
        /// </summary>
        private OutboundQueue _outboundQueue = null;

        #endregion

        #region Static


        /// <summary>
        /// Singleton instance
        /// </summary>
        private static MailGatewayEngine _instance = null;

        /// <summary>
        /// Static constructor
        /// </summary>
        static MailGatewayEngine()
        {
            // The permission check comes before any bootstrapper runs. A static constructor runs
            // once per AppDomain before the type is first used, so this configuration happens
            // once. If it throws, every later use of the type fails with a
            // TypeInitializationException.
            Win32Kernel.EnsureUnmanagedCodePermission();

            // Configuration
            using (Bootstrapper bootstrapper = new Bootstrapper())
            {
                // ---------- Solution

                bootstrapper.AddBoostrapper(new SolutionBootstrapper());

                // ---------- Serialization

                bootstrapper.AddBoostrapper(new SerializationBoostrapper(Configuration.AssemblyPath));

                // ---------- Resource

                bootstrapper.AddBoostrapper(new MailGatewayTextResourceBootstrapper());
                // Bootstrappers are added in the order solution, serialization, text resources,
                // application. The using block disposes the Bootstrapper only after the last one
                // is added.
                bootstrapper.AddBoostrapper(new TextSectionBootstrapper());

                // ---------- Application

                bootstrapper.AddBoostrapper(new MailGatewayBootstrapper());
            }
        }

        /// <summary>
        /// Returns null until a constructor has run. Each constructor overwrites _instance, so this
        /// is the most recently constructed engine.
        /// </summary>
        public static MailGatewayEngine Current
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Singleton

        /// <summary>
        /// Constructor
        /// </summary>
        internal MailGatewayEngine()
        {
            // Assigned before anything else, so Current is already set while the plugin host is
            // built and base.Initialize runs.
            _instance = this;

            // Plugin host
            _pluginHost = new MailGatewayPluginHost();

            // Run enterprise engine initialization
            base.Initialize();
        }

        #endregion

        #region EnterpriseEngine overrides

        /// <summary>
        /// Registers the plugin host, usergroup and domain providers as singletons, then builds
        /// processing objects. _pluginHost must already be set here, which the constructor
        /// guarantees by creating it before base.Initialize.
        /// </summary>
        protected override void InitializeCallback()
        {
            // Register PluginHost reference with singleton class factory
            ObjectContainer.RegisterSingleton<IPluginHost>(_pluginHost);

            // Register the usergroup directory provider
            ObjectContainer.RegisterSingleton<IUsergroupDirectoryProvider>(new MailGatewayUsergroupDirectoryProvider());

            // Register the domain directory provider
            ObjectContainer.RegisterSingleton<DomainDirectoryProvider>(new DomainDirectoryProvider());

            // Register user registry object
            EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser> userDirectoryProvider =
                ObjectContainer.ResolveSingleton<EnterpriseUserDirectoryProvider<IMailGatewayUserDirectory<IMailGatewayUser>, IMailGatewayUser>>(true);

            IMailGatewayUserDirectory<IMailGatewayUser> registry = userDirectoryProvider.Current;

            // Create mail processor
            _mailProcessor = new MailGatewayMailProcessor();

            // Create queues
            _inboundQueue = new InboundQueue(_mailProcessor);
            // InboundQueue takes the processor created just above, so the processor must be built
            // first; the outbound queue takes no processor.
            _outboundQueue = new OutboundQueue();

            // Execute run once operation
            RunOnce.Current.Execute();
        }

        /// <summary>
        /// Processing is enabled before the plugin service manager starts.
        /// </summary>
        protected override void OnLoginSuccessfullCallback()
        {
            // Enable processing
            MailProcessor.ProcessingAllowed = true;

            // Start plugin service manager
            PluginHost.PluginServiceManager.Start();
        }

        /// <summary>
        /// Mirrors the success callback: processing is disabled first, then the plugin service
        /// manager stops.
        /// </summary>
        protected override void OnLoginPermanentFailureCallback()
        {
            // Disable processing
            MailProcessor.ProcessingAllowed = false;

            // Stop plugin service manager
            PluginHost.PluginServiceManager.Stop();
        }

        /// <summary>
        /// Left empty, so a license validation error changes neither processing nor the plugin
        /// service manager.
        /// </summary>
        protected override void OnLoginLicenseValidationErrorCallback()
        {
        }

        /// <summary>
        /// Both this and MailProcessor are null before initialization and again after
        /// DisposeCallback.
        /// </summary>
        internal override MailGatewayPluginHost PluginHost
        {
            get { return _pluginHost; }
        }

        internal override MailGatewayMailProcessor MailProcessor
        {
            get { return _mailProcessor; }
        }

        /// <summary>
        /// Both queue properties stay null until InitializeCallback has run.
        /// </summary>
        internal InboundQueue InboundQueue
        {
            get { return _inboundQueue; }
        }

        internal OutboundQueue OutboundQueue
        {
            get { return _outboundQueue; }
        }

        /// <summary>
        /// Default settings are a MailGatewayEngineSettings returned as the base settings type.
        /// </summary>
        protected override EnterpriseEngineSettings CreateDefaultSettings()
        {
            return new MailGatewayEngineSettings();
        }


        #endregion

        #region Callback methods

        /// <summary>
        /// IsRunning is set before the try block, so a second call returns at once even if startup
        /// throws. After a caught failure it stays true, so StopServiceCallback still runs its stop
        /// sequence.
        /// </summary>
        protected override void StartServiceCallback()
        {
            if (!this.IsRunning)
            {
                this.IsRunning = true;

                try
                {
                    // Initialize and start services

                    ((IIPCServerInteractionEngine)ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true)).Start();
                    ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).Start();
                    PluginHost.PluginServiceManager.Start();
                    ((LicenseManagement)ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current).Start();

                    // Queues
                    _inboundQueue.InitializeQueue();
                    // Queues are initialized only after administration, distributed manager,
                    // plugin services and license management have started.
                    _outboundQueue.InitializeQueue();

                    // Listen for service connections after successful initialization
                    if (RoutingManager.Current.BeginListening())
                    {
                        // The administration module is bootstrapped only when BeginListening
                        // returns true. A false result skips it without logging anything.
                        EnterpriseKeepAlive.BootstrapAdministrationModule();
                    }
                }
                catch (Exception exp)
                {
                    // A failing step is logged as critical and as a startup activity error and is
                    // not rethrown. The steps after it are skipped and the caller returns
                    // normally.
                    ExceptionLog.Publish(new Exception("Error occurred during service start procedure", exp), ExceptionLevelEnum.Critical);
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Startup, ActivityStatusEnum.Error, "Error occurred during service start procedure");
                }
            }
        }

        protected override void StopServiceCallback()
        {
            if (this.IsRunning)
            {
                // The shutdown flag is raised before any component is stopped.
                Configuration.ShutdownFlag = true;

                try
                {
                    // Listening ends first, so no new connections arrive while the queues and
                    // services stop.
                    RoutingManager.Current.EndListening();
                    _inboundQueue.StopQueue();
                    _outboundQueue.StopQueue();
                    ((IIPCServerInteractionEngine)ObjectContainer.ResolveSingleton<IEnterpriseAdministration>(true)).Stop();
                    ObjectContainer.ResolveSingleton<IEnterpriseDistributedManager>(true).Stop();
                    PluginHost.PluginServiceManager.Stop();
                    ((LicenseManagement)ObjectContainer.ResolveSingleton<EnterpriseLicenseManagementProvider>(true).Current).Stop();
                }
                catch (Exception exp)
                {
                    // As in startup, the first failing step ends the sequence and the error is
                    // logged, not rethrown.
                    ExceptionLog.Publish(new Exception("Error occurred during service stop procedure", exp), ExceptionLevelEnum.Critical);
                    ActivityLog.LogActivityEvent(ActivityTypeEnum.Shutdown, ActivityStatusEnum.Error, "Error occurred during service stop procedure");
                }

                // Cleared even after a failed stop, so a repeated stop call does nothing.
                this.IsRunning = false;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Clears all caches in the engine and its child objects
        /// </summary>
        public override void ClearCache()
        {
            // Base caches are cleared first, then the mail processor's.
            base.ClearCache();

            _mailProcessor.ClearCache();
        }

        /// <summary>
        /// Disposes the processor, then the plugin host, nulling each field so a repeated call
        /// skips it. The disposing flag is not consulted.
        /// </summary>
        protected override void DisposeCallback(bool disposing)
        {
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

        #endregion
    }
}
