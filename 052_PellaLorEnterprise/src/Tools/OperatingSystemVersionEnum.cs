namespace PellaLor.Enterprise.Tools
{
	#region OperatingSystemVersionEnum enumeration
	/// <summary>
	/// Operating system versions.
	/// </summary>
	public enum OperatingSystemVersionEnum : byte
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Windows 95.
		/// </summary>
		Windows95 = 1,
		/// <summary>
		/// Windows 98.
		/// </summary>
		Windows98 = 2,
		/// <summary>
		/// Windows ME.
		/// </summary>
		WindowsME = 3,
		/// <summary>
		/// NT workstation.
		/// </summary>
		WindowsNT_Workstation = 4,
		/// <summary>
		/// NT server.
		/// </summary>
		WindowsNT_Server = 5,
		/// <summary>
		/// Windows 2000 workstation.
		/// </summary>
		Windows2000_Workstation = 6,
		/// <summary>
		/// Windows 2000 server.
		/// </summary>
		Windows2000_Server = 7,
		/// <summary>
		/// Windows XP.
		/// </summary>
		WindowsXP = 8,
		/// <summary>
		/// Windows 2003.
		/// </summary>
		Windows2003 = 9,
        /// <summary>
        /// Windows Vista
        /// </summary>
        WindowsVista = 10,
        /// <summary>
        /// Windows 2008 Server
        /// </summary>
        Windows2008 = 11
	}
	#endregion
}
