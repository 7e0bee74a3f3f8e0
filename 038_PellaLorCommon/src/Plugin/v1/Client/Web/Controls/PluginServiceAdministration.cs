using System;
using PellaLor.Common.Plugin.v1.Client.Service;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Enterprise.Administration;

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
        /// Whether the page shows the state of the service (running or stopped) beside the panel.
        /// </summary>
        public bool ServiceStatusVisible
        {
            get
            {
                object serviceStatusVisibleObject = ViewState["ServiceStatusVisible"];
                return serviceStatusVisibleObject == null || (bool)serviceStatusVisibleObject;
            }
            set
            {
                ViewState["ServiceStatusVisible"] = value;
            }
        }

        /// <summary>
        /// The settings of the service in the engine.
        /// </summary>
        public ISettings GetSettings()
        {
            return ((IEnterpriseAdminInteraction)ServerInteraction.RemotingHandle).GetPluginServiceSettings(ModuleGUID);
        }

        /// <summary>
        /// Stores the settings of the service in the engine, which hands them to the service.
        /// </summary>
        public void SetSettings(ISettings settings)
        {
            ((IEnterpriseAdminInteraction)ServerInteraction.RemotingHandle).SetPluginServiceSettings(ModuleGUID, (IPluginServiceSettings)settings);
            base.PluginSettings = settings;
        }

        /// <summary>
        /// The users of the panel's user group (of all user groups for the global one).
        /// </summary>
        public PluginUserList GetPluginUserList()
        {
            return ServerInteraction.GetPluginUserList(UsergroupID);
        }

        /// <summary>
        /// The user name of a user of the panel's user group, or null when the user is none of them.
        /// </summary>
        public string GetUserName(Guid uniqueUserID)
        {
            return ServerInteraction.GetUserName(uniqueUserID, UsergroupID);
        }

        /// <summary>
        /// Calls a method (one marked with PluginMethodInvokeTypeAttribute) of the service in the engine.
        /// </summary>
        public object PluginMethodInvocation(string methodName, bool returnValueExpected, params object[] parameters)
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

        /// <summary>
        /// Closes the dialog that shows the panel (the page's dialog that configures the plug-in service); a panel shown
        /// in no dialog stays.
        /// </summary>
        public void Close()
        {
            for (System.Web.UI.Control parent = Parent; parent != null; parent = parent.Parent)
            {
                PellaLor.Common.Web.Controls.ModalDialog dialog = parent as PellaLor.Common.Web.Controls.ModalDialog;
                if (dialog != null)
                {
                    dialog.Close();
                    return;
                }
            }
        }
    }
}
