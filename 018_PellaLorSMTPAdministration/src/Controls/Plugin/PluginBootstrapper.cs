namespace PellaLor.SMTP.Administration.Controls.Plugin
{
    /// <summary>
    /// Used to run the bootstrapper for PellaLor administration plugin
    /// </summary>
    internal sealed class PluginBootstrapper : PellaLor.Common.IBootstrapper
    {
        /// <summary>
        /// Initializes a new instance of the bootstrapper
        /// </summary>
        internal PluginBootstrapper()
        {
        }

        /// <summary>
        /// Runs the bootstrapper
        /// </summary>
        public void RunBootstrapper()
        {
            // Will add all embedded and installed assemblies to the assembly cache.
            PellaLor.Common.IO.AssemblyLoader.SafeGetAssembly(null);
        }
    }
}
