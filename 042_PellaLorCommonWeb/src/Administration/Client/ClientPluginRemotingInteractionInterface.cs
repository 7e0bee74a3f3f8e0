using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Web.Administration.Client 
{
	/// <summary>
	/// IPC client-side remoting interaction class interfacing to the server side <see cref="IPluginRemotingInteraction"/>.
	/// </summary>
	public class ClientPluginRemotingInteractionInterface :
		IPCClientInteractionObjectWrapper <IPluginRemotingInteraction>,
		IPluginRemotingInteraction
	{
		#region Private members

		#region Private helper methods

		/// <summary>
		/// Private helper method for exposing the remote object as a strongly typed object
		/// </summary>
		private IPluginRemotingInteraction StrongIPCClientInteractionRemoteObject
		{
			get
			{
				// The typed access point of the plug-in remoting calls below.
				return IPCClientInteractionRemoteObject;
			}
		}
		#endregion

		#endregion

		#region Interface IPluginRemotingInteraction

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
