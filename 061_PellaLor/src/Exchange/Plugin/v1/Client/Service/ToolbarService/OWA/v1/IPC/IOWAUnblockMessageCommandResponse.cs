using PellaLor.Common.IO.Serialization;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	/// <summary>
	/// Interface for the response of an IOWACommand to unblock messages.
	/// </summary>
	[ComVisible(false)]
	public interface IOWAUnblockMessageCommandResponse : IFastSerializableObject, IOWACommandResponse
	{
		/// <summary>
		/// Gets the owaFolderID of the folder where the OWAmsgID lived (INBOX)
		/// </summary>
		String InboxFolderID  { get; }

		/// <summary>
		/// Gets the owaFolderID of the folder where the OWAmsgID was moved to (Junk)
		/// </summary>
		String MoveToFolderID { get; }
	}
}
