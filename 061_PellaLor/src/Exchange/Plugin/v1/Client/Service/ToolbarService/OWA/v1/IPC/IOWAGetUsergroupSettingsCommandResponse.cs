using PellaLor.Common.IO.Serialization;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	#region IOWAGetUsergroupSettingsCommandResponse interface

	/// <summary>
	/// Interface for the Get Usergroup settings response.
	/// </summary>
	[ComVisible(false)]
	public interface IOWAGetUsergroupSettingsCommandResponse : IFastSerializableObject, IOWACommandResponse
	{
		/// <summary>
		/// Gets the logo image data
		/// </summary>
		byte[] Logo { get; }

		/// <summary>
		/// Gets the logo click target url
		/// </summary>
		String LogoUrl { get; }

		/// <summary>
		/// Gets the message
		/// </summary>
		String Message { get; }

		/// <summary>
		/// Gets the message click target url
		/// </summary>
		String MessageUrl { get; }
	}

	#endregion
}
