namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Base of the administration panels of the policy actions: the settings of one action in one
    /// policy and mail direction, which the page that loads the panel hands it.
    /// </summary>
    public abstract class PolicyActionAdministration : PolicyPluginAdministration<ISettings>
    {
        protected PolicyActionAdministration() : base() { }

        protected PolicyActionAdministration(ISettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Calls a method of the policy action of the policy and mail direction in the service.
        /// </summary>
        protected object PolicyActionMethodInvocation(string methodName, params object[] parameters)
        {
            return PolicyPluginMethodInvocation(methodName, parameters);
        }
    }
}
