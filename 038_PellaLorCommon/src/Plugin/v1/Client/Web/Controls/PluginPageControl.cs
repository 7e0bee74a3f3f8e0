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
        /// <summary>
        /// The page of the administration that shows a plug-in's page control.
        /// </summary>
        public const string PLUGIN_PAGE_CONTAINER = "PluginPageContainer.aspx";

        /// <summary>
        /// The query string parameter that names the page control by its module GUID.
        /// </summary>
        public const string MODULE_GUID_PARAMETER = "pc";

        /// <summary>
        /// The address, relative to the administration's root, of the page that shows the page control;
        /// its query string goes on with "&amp;", for one "PluginPageContainer.aspx?pc=e68c31cf8e564e5894644b397d69ba66".
        /// </summary>
        public static string GetPluginPageUrl(PluginPageControl pluginPageControl)
        {
            return PLUGIN_PAGE_CONTAINER + "?" + MODULE_GUID_PARAMETER + "=" + pluginPageControl.ModuleGUID.ToString("N");
        }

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

        /// <summary>
        /// Calls a method (one marked with PluginMethodInvokeTypeAttribute) of a policy action of a policy in the engine:
        /// the action of the policy's inbound mails, where a page control shows what the action kept of a mailbox's mails.
        /// </summary>
        protected object PolicyActionMethodInvocation(Guid policyGUID, Guid moduleGUID, string methodName, object[] parameters)
        {
            return ServerInteraction.RemotingHandle.PolicyPluginMethodInvocation(policyGUID, moduleGUID, MailDirectionEnum.Inbound, methodName, parameters);
        }
    }
}
