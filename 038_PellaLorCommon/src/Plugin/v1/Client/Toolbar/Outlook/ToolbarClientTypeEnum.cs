namespace PellaLor.Common.Plugin.v1.Client.Toolbar.Outlook
{
	/// <summary>
	/// Enumeration describes available toolbar types
	/// </summary>
	public enum ToolbarClientTypeEnum : byte
	{
		/// <summary>
		/// Server toolbar
		/// </summary>
		Server = 0x01,

		/// <summary>
		/// Outlook toolbar
		/// </summary>
		Outlook = 0x02,

		/// <summary>
		/// OWA toolbar
		/// </summary>
		OWA = 0x03
	}
}
