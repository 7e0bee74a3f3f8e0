using System;
using System.Web.UI;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    public abstract class CustomPluginAdministration<TSETTINGS> : BasePluginAdministration<TSETTINGS> where TSETTINGS : class, ISettings
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Constructor
        /// </summary>
        protected CustomPluginAdministration() : base() { }

        protected CustomPluginAdministration( TSETTINGS settings) : base(settings) 
        {
        }
        #endregion

        #region PROPERTIES (public)
        public virtual string Copyright
        {
            get
            {
                return null;
            }
        }

        public AdministrationServerInteraction ServerInteraction
        {
            get
            {
                // The instance is created on first read and reused for the rest of the control's
                // life, so every caller shares it.
                if (_serverInteraction == null)
                    _serverInteraction = new AdministrationServerInteraction();
                return _serverInteraction;
            }
        }

        public System.Guid ModuleGUID
        {
            get
            {
                // The GUID is held in a plain field rather than ViewState, so it is Guid.Empty on
                // each request until the page sets it.
                return _moduleGUID;
            }
            set
            {
                _moduleGUID = value;
            }
        }
        #endregion

        #region INSTANCE VARIABLES
        /// <summary>
        /// Module GUID
        /// </summary>
        private System.Guid _moduleGUID;

        /// <summary>
        /// Instance of AdministrationServerInteraction class
        /// </summary>
        private AdministrationServerInteraction _serverInteraction = null;
        #endregion
    }
}
