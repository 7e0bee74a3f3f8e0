using System;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// The older, non-generic administration control of a plug-in (the SMTP edition's site, 018), with its module and
    /// its connection to the service.
    /// </summary>
    public abstract class CustomPluginAdministration : BasePluginAdministration
    {
        private Guid _moduleGUID;
        private AdministrationServerInteraction _serverInteraction;

        public virtual string Copyright
        {
            get { return null; }
        }

        /// <summary>
        /// Created on first use and kept for the control's lifetime.
        /// </summary>
        public AdministrationServerInteraction ServerInteraction
        {
            get
            {
                if (_serverInteraction == null)
                    _serverInteraction = new AdministrationServerInteraction();
                return _serverInteraction;
            }
        }

        public Guid ModuleGUID
        {
            get { return _moduleGUID; }
            set { _moduleGUID = value; }
        }
    }
}
