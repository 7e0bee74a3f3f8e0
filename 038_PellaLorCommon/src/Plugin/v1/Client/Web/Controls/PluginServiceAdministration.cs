namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Base of the administration panels of the plug-in services: the panel calls its service in the
    /// engine by the module GUID the page gives it.
    /// </summary>
    public abstract class PluginServiceAdministration : CustomPluginAdministration<ISettings>
    {
        protected PluginServiceAdministration() : base() { }

        protected PluginServiceAdministration(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The settings the page handed the panel (its defaults when it handed none), whatever the
        /// panel's controls show now.
        /// </summary>
        public ISettings GetSettings()
        {
            return base.PluginSettings;
        }

        /// <summary>
        /// Calls a method (one marked with PluginMethodInvokeTypeAttribute) of the service in the engine.
        /// </summary>
        protected object PluginMethodInvocation(string methodName, bool returnValueExpected, params object[] parameters)
        {
            return ServerInteraction.RemotingHandle.PluginMethodInvocation(ModuleGUID, methodName, parameters, returnValueExpected);
        }

        /// <summary>
        /// Fills the panel when the page first shows it.
        /// </summary>
        protected virtual void InitializePluginServiceAdministration()
        {
        }

        protected override void OnInitializePluginControl()
        {
            InitializePluginServiceAdministration();
        }
    }
}
