using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Reflection;
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	/// <summary>
	/// Interface for the response of an IOWACommand to block messages.
	/// </summary>
	[ComVisible(false)]
	public interface IOWABlockMessageCommandResponse : IFastSerializableObject, IOWACommandResponse
	{
		/// <summary>
		/// Gets the owaFolderID of the folder where the OWAmsgID lived (INBOX)
		/// </summary>
		String MoveFromFolderID { get; }
	}
}
