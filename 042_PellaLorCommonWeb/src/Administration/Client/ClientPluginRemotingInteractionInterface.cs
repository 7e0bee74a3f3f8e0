using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;

using PellaLor.Common.Platform.IPC.Client;
using PellaLor.Common.Plugin.v1;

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
				// No remote members are exposed yet, so this property only gives later members a
				// typed access point.
				return IPCClientInteractionRemoteObject;
			}
		}
		#endregion

		#endregion
	}
}
