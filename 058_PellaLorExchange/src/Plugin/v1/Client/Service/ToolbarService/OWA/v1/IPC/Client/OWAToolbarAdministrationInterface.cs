/*
 * Client-side proxy for the OWA toolbar plugin. Each interface method is forwarded through the
 * inherited PluginMethodInvocation, using the toolbar module GUID and the method name as a string
 * with the arguments packed in an object array. Replies are narrowed with as casts, so a missing
 * or wrongly typed reply becomes null rather than an exception.
 */
using System;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC.Client
{
    public sealed class OWAToolbarAdministrationInterface : Common.Platform.IPC.Client.IPCClientInteractionObjectWrapper<IOWAToolbarPluginRemotingInteraction>, IOWAToolbarPluginRemotingInteraction
    {
        public OWAToolbarAdministrationInterface()
        {
        }

        private IOWAToolbarPluginRemotingInteraction StrongIPCClientInteractionRemoteObject
        {
            get
            {
                // Casts the untyped remote object from the base wrapper to the plugin interface;
                // the cast throws if the object has a different type.
                return (IOWAToolbarPluginRemotingInteraction)base.IPCClientInteractionRemoteObject;
            }
        }

        #region --- Plugin Methods ---

        public string OWAGetSEMVersion()
        {
            // An empty argument array is passed for methods without parameters, and a non-string
            // reply yields null.
            object toReturn = this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAGetSEMVersion", new object[0], true);

            return toReturn as string;
        }

        #endregion

        #region -- OWA Toolbar Methods --

        public IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(IOWAIsFilteredCommand cmd)
        {
            // The command object is the only argument, and any reply that is not the expected
            // response type comes back as null.
            object toReturn = this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarIsFiltered", new object[] { cmd }, true);

            return toReturn as IOWAIsFilteredCommandResponse;
        }

        public IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(IOWAGetUsergroupSettingsCommand cmd)
        {
            object toReturn = this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarGetUsergroupSettings", new object[] { cmd }, true);

            return toReturn as IOWAGetUsergroupSettingsCommandResponse;
        }

        public IOWABlockMessageCommandResponse OWAToolbarBlockMessages(IOWABlockMessageCommand cmd)
        {
            object toReturn = this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarBlockMessages", new object[] {cmd}, true);

            return toReturn as IOWABlockMessageCommandResponse;
        }

        public IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(IOWAUnblockMessageCommand cmd)
        {
            object toReturn = this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarUnblockMessages", new object[] { cmd }, true);

            return toReturn as IOWAUnblockMessageCommandResponse;
        }

        public bool OWAToolbarTestCommunication()
        {
            // A null reply converts to false, so a missing answer reads as failed communication.
            return Convert.ToBoolean(this.PluginMethodInvocation(ToolbarServiceConstants.MODULE_GUID, "OWAToolbarTestCommunication", new object[0], true));
        }

        #endregion
    }
}
