/*
 * Prepares the transport component once per process. It points configuration at this assembly's
 * own .config file, then redirects references to PellaLor.Enterprise assemblies to this assembly's
 * name. Finally it starts file logging. Any failure is swallowed, so steps after a failing one are
 * skipped silently. EnsureBootstrapperRun registers the bootstrapper with a Bootstrapper only the
 * first time it is called.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using PellaLor.Common;
using PellaLor.Common.IO;

namespace PellaLor.Exchange.Platform.Exchange.Transport
{
    internal sealed class TransportRegistrationBootstrapper : IBootstrapper
    {
        private static bool _bootstrapperHasRun;

        internal TransportRegistrationBootstrapper()
        {
        }

        public void RunBootstrapper()
        {
            try
            {
                // We need to run under full trust level in order to be able to read our shared
                // configuration file
                new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();

                // For example, an assembly at C:\x\T.dll reads C:\x\T.dll.config.
                TransportRegistrationConfiguration.SetAppSettingsFile(Assembly.GetExecutingAssembly().Location + ".config");

                AssemblyLoader.AssemblyBindingRedirectInfo.Add(new AssemblyBindingRedirectInformation(@"^(PellaLor.Enterprise, Version=[0-9.]+.*)", typeof(TransportRegistrationBootstrapper).Assembly.FullName));

                // Must follow SetAppSettingsFile, because InitializeLog reads EnableLog and
                // LogPath from the settings that call loaded.
                TransportRegistrationConfiguration.InitializeLog();
            }
            // avoid exception to the caller
            catch (Exception)
            { 
            }
        }

        internal static void EnsureBootstrapperRun()
        {
            if (!_bootstrapperHasRun)
            {
                using (Bootstrapper bootstrapper = new Bootstrapper())
                {
                    bootstrapper.AddBoostrapper(new TransportRegistrationBootstrapper());
                }

                // The flag is set only after the using block finishes, so a throw inside the block
                // leaves it false and a later call tries again.
                _bootstrapperHasRun = true;
            }
        }
    }
}
