/*
 * Bootstrap step whose only action is calling AssemblyLoader.SafeGetAssembly with null.
 */
using PellaLor.Common;


namespace PellaLor.Enterprise.Administration.Controls.Plugin {

    sealed class PluginBootstrapper : IBootstrapper {

        public void RunBootstrapper() {
			Common.IO.AssemblyLoader.SafeGetAssembly(null);
        }
    }
}
