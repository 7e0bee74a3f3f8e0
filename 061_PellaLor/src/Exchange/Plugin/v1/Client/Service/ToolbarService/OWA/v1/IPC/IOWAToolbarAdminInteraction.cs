using System;
using System.Runtime.InteropServices;

/// <summary>
/// Exchange.Plugin namespace
/// </summary>
namespace PellaLor.Exchange.Plugin.v1.Client.Service.ToolbarService.OWA.v1.IPC
{
	#region IOWAToolbarAdminInteraction interface

	/// <summary>
	/// Interface for admin IPC interaction with PellaLor ExchangeModule OWA Toolbar/ISAPI.
	/// OWA Client -> iis -> ISAPI -> IPC.->PellaLorContext/PellaLorWorker -> ISAPI -> iis -> OWA Client
	/// </summary>
	[ComVisible(false)]
	public interface IOWAToolbarAdminInteraction
	{
		/// <summary>
		/// Get filtering details of the owa request assigned
		/// </summary>
		/// <param name="cmd">normal command object</param>
		/// <returns>command response object to denote isfiltered</returns>
		IOWAIsFilteredCommandResponse OWAToolbarIsFiltered(IOWAIsFilteredCommand cmd);

		/// <summary>
		/// Gets the settings of the requested user (usergroup)
		/// </summary>
		/// <param name="cmd">request command</param>
		/// <returns>Object containing the OWA Toolbar settings of the user making the request through OWA</returns>
		IOWAGetUsergroupSettingsCommandResponse OWAToolbarGetUsergroupSettings(IOWAGetUsergroupSettingsCommand cmd);

		/// <summary>
		/// Method to perform the block messages command
		/// </summary>
		IOWABlockMessageCommandResponse OWAToolbarBlockMessages(IOWABlockMessageCommand cmd);

		/// <summary>
		/// Method to perform the unblock messages command
		/// </summary>
		IOWAUnblockMessageCommandResponse OWAToolbarUnblockMessages(IOWAUnblockMessageCommand cmd);

		/// <summary>
		/// IPC Communication test. Test if sender has proper rights etc.
		/// </summary>
		/// <returns>always true if all ok.</returns>
		bool OWAToolbarTestCommunication();

		/// <summary>
		/// Gets the version of E2K7 Toolbar
		/// </summary>
		/// <returns>version of the E2K7 toolbar as string</returns>
		string OWAGetSEMVersion();
	}
	#endregion
}
