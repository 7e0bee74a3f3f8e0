using System;

using PellaLor.Common;
using PellaLor.Common.IO;
using PellaLor.Enterprise.Administration.WebMethods.Plugins;

namespace PellaLor.Enterprise.Administration.Bootstrapping
{
    /// <summary>
    /// Logical unit doing that Enterprise Plugin architecture is prepared when the application is starting.
    /// </summary>
    internal sealed class EnterprisePluginBootstrapper : IBootstrapper
    {
        /// <summary>
        /// Runs a number of specific static initializations, resolving any dependency issues.
        /// </summary>
        public void RunBootstrapper()
        {
            // Called with null before the plugin settings are read, presumably to set up assembly
            // loading before any plugin types are needed.
            AssemblyLoader.SafeGetAssembly(null);

            // A failure here is swallowed, so start-up is not blocked by plugin settings that
            // cannot be read.
            try
            {
                PluginSettingsSerializationHelper.GetGlobalMailFilterSettingsData(new Guid("{D1BCCC76-9649-41B4-BE8B-9A0A69C0181D}"));
            }
            catch
            {
            }
        }
    }
}
