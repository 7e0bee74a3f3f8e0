using System;
using System.Runtime.InteropServices;
using PellaLor.Common;
using PellaLor.Common.Datatypes;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Web.Administration.Client;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC;
using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client;
using PellaLor.Exchange.Toolbar.OWA.Diagnostics;

namespace PellaLor.Exchange.Toolbar.OWA
{
    /// <summary>
    /// Sets up the toolbar's logs and its client of the toolbar service once per process (the web mail server's
    /// worker, the COM+ application, the registration provider).
    /// </summary>
    [ComVisible(false)]
    internal sealed class OWAToolbarBootstrapper : IBootstrapper
    {
        private static bool _bootstrapperHasRun;
        private static bool _administrationFactoryCreated;

        internal OWAToolbarBootstrapper()
        {
        }

        public void RunBootstrapper()
        {
            try
            {
                ObjectContainer.RegisterSingleton<ActivityLog>(OWAActivityLog.CreateLogger());
                ObjectContainer.RegisterSingleton<ExceptionLog>(OWAExceptionLog.CreateLogger());

                EnsureAdministrationFactory();
            }
            // avoid exception to the caller
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the bootstrapper at most once; the flag is not locked, so concurrent first calls
        /// may both run it.
        /// </summary>
        internal static void EnsureBootstrapperRun()
        {
            if (!_bootstrapperHasRun)
            {
                using (Bootstrapper bootstrapper = new Bootstrapper())
                {
                    bootstrapper.AddBoostrapper(new OWAToolbarBootstrapper());
                }

                _bootstrapperHasRun = true;
            }
        }

        /// <summary>
        /// Makes the toolbar service's client (ClientAdministrationFactory of the toolbar's interaction) over the
        /// toolbar's IPC settings, which it reads at each connection.
        /// </summary>
        internal static void EnsureAdministrationFactory()
        {
            if (!_administrationFactoryCreated)
            {
                new OWAToolbarAdministrationFactory(OWAToolbarConfiguration.GetOWAIpcTcpCompressionType, OWAToolbarConfiguration.GetOWAIpcTcpServerAddress, OWAToolbarConfiguration.GetOWAIpcTcpPortNumber);
                _administrationFactoryCreated = true;
            }
        }
    }
}
