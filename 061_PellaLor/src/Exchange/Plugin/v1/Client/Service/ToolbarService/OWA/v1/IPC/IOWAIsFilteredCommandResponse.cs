using System;
using System.Runtime.InteropServices;
using PellaLor.Common.IO.Serialization;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	#region IOWAIsFilteredCommandResponse interface

	/// <summary>
	/// Interface for the Is Filtered response.
	/// </summary>
	[ComVisible(false)]
	public interface IOWAIsFilteredCommandResponse : IFastSerializableObject, IOWACommandResponse
	{

		/// <summary>
		/// Gets the UsergroupID
		/// </summary>
		Guid UsergroupID { get; }

	}

	#endregion
}
