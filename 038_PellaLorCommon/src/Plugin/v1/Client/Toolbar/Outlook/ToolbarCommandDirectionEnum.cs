namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	/// <summary>
	/// Enumeration describes available toolbar communication directions
	/// </summary>
	public enum ToolbarCommandDirectionEnum : byte
	{
		/// <summary>
		/// Communication direction from plugin service to toolbar
		/// </summary>
		ServerToToolbar = 0x01,

		/// <summary>
		/// Communication direction from toolbar to plugin service
		/// </summary>
		ToolbarToServer = 0x02,

		/// <summary>
		/// The names the Exchange edition gives the direction from the toolbar to the server
		/// </summary>
		ClientToServer = ToolbarToServer,
		From = ToolbarToServer,
		// the name the Exchange transport agents give a command the toolbar client sends
		Client = ToolbarToServer,
	}
}
