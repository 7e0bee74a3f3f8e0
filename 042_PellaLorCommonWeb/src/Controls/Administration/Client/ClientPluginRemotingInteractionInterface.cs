/*
 * Client-side proxy that lets web administration code call plugin remoting operations over IPC. It
 * derives from the generic IPC client wrapper, which supplies the remote object, and also
 * implements IPluginRemotingInteraction itself, so it can be used wherever that interface is
 * expected. Each interface method passes its arguments unchanged to the remote object and returns
 * the remote result as is; nothing is checked, cached or converted here.
 */
using System;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Platform.IPC.Client;

namespace PellaLor.Common.Web.Controls.Administration.Client
{
    /// <summary>
    /// Client IPC interaction interface for remoting with plugins
    /// </summary>
    public class ClientPluginRemotingInteractionInterface : IPCClientInteractionObjectWrapper<IPluginRemotingInteraction>, IPluginRemotingInteraction
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the ClientPluginRemotingInteractionInterface class.
        /// </summary>
        public ClientPluginRemotingInteractionInterface()
        {
        }

        #endregion
        #region Private methods & properties

        /// <summary>
        /// Exposes the base wrapper's remote object typed as IPluginRemotingInteraction, so the
        /// forwarding methods below need no casts.
        /// </summary>
        private IPluginRemotingInteraction StrongIPCClientInteractionRemoteObject
        {
            get { return IPCClientInteractionRemoteObject; }
        }

        #endregion

        #region Interface IPluginRemotingInteraction

        /// <summary>
        /// The parameter array and returnValueExpected travel to the remote side as given; the flag
        /// is not acted on here.
        /// </summary>
        public object PluginMethodInvocation(Guid moduleGUID, string methodName, object[] parameters, bool returnValueExpected)
        {
            return StrongIPCClientInteractionRemoteObject.PluginMethodInvocation(moduleGUID, methodName, parameters, returnValueExpected);
        }

        public object PolicyPluginMethodInvocation(Guid policyGUID, Guid moduleGUID, MailDirectionEnum mailDirection, string methodName, object[] parameters)
        {
            return StrongIPCClientInteractionRemoteObject.PolicyPluginMethodInvocation(policyGUID, moduleGUID, mailDirection, methodName, parameters);
        }

        public PluginUserList GetPluginUserList(Guid usergroupID)
        {
            return StrongIPCClientInteractionRemoteObject.GetPluginUserList(usergroupID);
        }

        public IPluginUsergroupList GetPluginUsergroupList()
        {
            return StrongIPCClientInteractionRemoteObject.GetPluginUsergroupList();
        }

        #endregion
  }
}
