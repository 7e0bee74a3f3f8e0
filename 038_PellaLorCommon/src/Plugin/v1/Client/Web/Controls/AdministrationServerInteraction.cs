namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The connection of a plug-in's administration control to the service it administers: the administration site
    /// hands in its remoting handle to the service.
    /// </summary>
    public sealed class AdministrationServerInteraction
    {
        private IPluginRemoting _remotingHandle;

        /// <summary>
        /// The service's administration interface, as the site hands it in.
        /// </summary>
        public IPluginRemoting RemotingHandle
        {
            get { return _remotingHandle; }
            set { _remotingHandle = value; }
        }
    }
}
