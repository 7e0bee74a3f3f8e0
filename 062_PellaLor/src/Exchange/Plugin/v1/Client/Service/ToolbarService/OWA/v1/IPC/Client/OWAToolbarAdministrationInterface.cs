/*
 * Client-side wrapper that turns each typed OWA toolbar call into a generic plug-in invocation on
 * the remote administration object. Every method sends ToolbarServiceConstants.MODULE_GUID, its
 * own name as a string and its arguments as an object array through PluginMethodInvocation. It
 * then converts the untyped reply to the expected type.
 */
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client
{
    using System;
    using PellaLor.Common.Platform.IPC.Client;
    using PellaLor.Common.Web.Administration.Client;
    using PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Commands.v1;
    using System.Runtime.InteropServices;

    [ComVisible(false)]

    public sealed class OWAToolbarAdministrationInterface : IPCClientInteractionObjectWrapper<IOWAToolbarPluginRemotingInteraction>, IOWAToolbarPluginRemotingInteraction, IOWAToolbarAdminInteraction
    {
        public OWAToolbarAdministrationInterface()
        {
        }

        /// <summary>
        /// Only retypes the base class's remote object; it adds no caching or checks.
        /// </summary>
        private IOWAToolbarPluginRemotingInteraction StrongIPCClientInteractionRemoteObject
        {
            get
            {
                return IPCClientInteractionRemoteObject;
            }
        }

        #region Helper methods

        /// <summary>
        /// Returns null when the reply is not a string.
        /// </summary>
        public string OWAGetSEMVersion() {
            return PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAGetSEMVersion", new object[] { }, true) as string;
        }

        #endregion

        #region IPCClientInteractionRemoteObject Invoke Methods
        
        /// <summary>
        /// RemoteInvoke wraps the remote call. Callers cast the result with "as", so a reply of the
        /// wrong type becomes null rather than an exception. The call names the plug-ins' remoting interface, which the
        /// service's administration object implements (the remoting server checks the interface a call names).
        /// </summary>
        public object PluginMethodInvocation(System.Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
        {
            // The cast and the method-group binding happen before RemoteInvoke is entered. A
            // remote object that does not implement IPluginRemoting therefore throws
            // InvalidCastException here.
            return RemoteInvoke(((PellaLor.Common.Plugin.v1.IPluginRemoting)StrongIPCClientInteractionRemoteObject).PluginMethodInvocation, moduleGUID, methodName, parameters, returnValueExpected);
        }
        
        #endregion

        #region IOWAPluginRemotingInteraction Invoke Methods

        /// <summary>
        /// Each name string must match the remote method exactly, because only the name identifies
        /// the target. Parameterless calls send an empty array, not null.
        /// </summary>
        public IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(IOWAIsFilteredCommand cmd)
        {
            return PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarIsFiltered", new object[] { cmd }, true) as IOWAIsFilteredCommandResponse;
        }

        public IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(IOWAGetUsergroupSettingsCommand cmd)
        {
            return PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarGetUsergroupSettings", new object[] { cmd }, true) as IOWAGetUsergroupSettingsCommandResponse;
        }

        public IOWABlockMessageCommandResponse OWAToolbarBlockMessages(IOWABlockMessageCommand cmd)
        {
            return PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarBlockMessages", new object[] { cmd }, true) as IOWABlockMessageCommandResponse;
        }

        public IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(IOWAUnblockMessageCommand cmd)
        {
            return PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarUnblockMessages", new object[] { cmd }, true) as IOWAUnblockMessageCommandResponse;
        }
        
        public bool OWAToolbarTestCommunication()
        {
            // Convert.ToBoolean turns a null reply into false, so no reply reads as a failed test.
            // A reply that cannot be converted throws.
            return Convert.ToBoolean(PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarTestCommunication", new object[] { }, true));
        }
        #endregion
    }
}
