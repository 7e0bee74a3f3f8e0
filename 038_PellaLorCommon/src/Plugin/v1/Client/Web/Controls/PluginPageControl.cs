using System;

namespace PellaLor.Common.Plugin.v1.Client.Web.Controls
{
    /// <summary>
    /// Base of the pages a plug-in adds to the administration (e.g. a mailbox's quarantine): the page
    /// container hands the control the signed-in user, the language, user group and security type,
    /// and the administration interface it calls the plug-in services through. It has no settings.
    /// </summary>
    public abstract class PluginPageControl : CustomPluginAdministration<ISettings>
    {
        protected PluginPageControl() : base() { }

        /// <summary>
        /// The module GUID of the page control.
        /// </summary>
        public new abstract Guid ModuleGUID { get; }

        /// <summary>
        /// Whether the page may only be shown to a signed-in user.
        /// </summary>
        public virtual bool RequiresAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// The signed-in user (Guid.Empty for the solution administrator and before a sign-in).
        /// </summary>
        public Guid CurrentUserID
        {
            get
            {
                object currentUserIDObject = ViewState["CurrentUserID"];
                return currentUserIDObject == null ? Guid.Empty : (Guid)currentUserIDObject;
            }
            set
            {
                ViewState["CurrentUserID"] = value;
            }
        }

        public override string ModuleShortName
        {
            get { return ModuleFullName; }
        }

        public override bool ValidateSettings()
        {
            return true;
        }

        protected override ISettings CreateDefaultSettings()
        {
            return null;
        }

        /// <summary>
        /// Fills the page when it is first shown.
        /// </summary>
        protected abstract void InitializePluginPageControl();

        protected override void OnInitializePluginControl()
        {
            InitializePluginPageControl();
        }

        /// <summary>
        /// Calls a method (one marked with PluginMethodInvokeTypeAttribute) of a plug-in service in the engine.
        /// </summary>
        protected object PluginMethodInvocation(Guid moduleGUID, string methodName, bool returnValueExpected, object[] parameters)
        {
            return ServerInteraction.RemotingHandle.PluginMethodInvocation(moduleGUID, methodName, parameters, returnValueExpected);
        }
    }
}
