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
		OWA = 0x03,

		/// <summary>
		/// The name the Exchange edition gives the Outlook toolbar
		/// </summary>
		Outlook2007Toolbar = Outlook
	}
}
