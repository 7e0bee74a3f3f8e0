using PellaLor.Common.IO.Serialization;
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	/// <summary>
	/// Interface for MoveMessageCommanad - An IOWACommand to block messages.
	/// </summary>
	[ComVisible(false)]
	public interface IOWABlockMessageCommand : IFastSerializableObject, IOWACommand
	{
		/// <summary>
		/// Gets the sid of the user requesting the command
		/// </summary>
		String Sid { get; }

		/// <summary>
		/// Gets the owaFolderID of the folder where the OWAmsgID lives (INBOX)
		/// </summary>
		String OwaFolderID { get; }

		/// <summary>
		/// Gets the owaMsgIDs of the messages to block
		/// </summary>
		String[] OwaMsgIDs { get; }

		/// <summary>
		/// Gets whether the OwaMsgIDs is a list of conversation identificators instead of message identificators.
		/// </summary>
		bool IsConversationID { get; }
	}
}
