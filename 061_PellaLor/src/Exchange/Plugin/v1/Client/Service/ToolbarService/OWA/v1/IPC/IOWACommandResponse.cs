using PellaLor.Common.IO.Serialization;
using System.Runtime.InteropServices;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	#region IOWACommandResponse interface

	/// <summary>
	/// Base contract for toolbar responses. CommandVersion tells the receiver which response
	/// version it holds.
	/// </summary>
	[ComVisible(false)]
	public interface IOWACommandResponse : IFastSerializableObject
	{
		/// <summary>
		/// Gets the VersionIndicator of this command object.
		/// </summary>
		uint CommandVersion { get; }
	}

	#endregion
}
