using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.Webserver
{
	/// <summary>
	/// The available webservers as enumeration
	/// </summary>
	[ComVisible(false)]
	public enum WebserverTypeEnum : byte
	{
		/// <summary>
		/// The WebserverType is unknown
		/// </summary>
		Unknown,
		/// <summary>
		/// The Microsoft Internet Information Services version 5.0 webserver
		/// </summary>
		IIS5,
		/// <summary>
		/// The Microsoft Internet Information Services version 6.0 webserver
		/// </summary>
		IIS6,
		/// <summary>
		/// The Microsoft Internet Information Services version 7.0 webserver
		/// </summary>
		IIS7,
		/// <summary>
		/// The PellaLor webserver
		/// </summary>
		PellaLor,
		/// <summary>
		/// The Microsoft Internet Information Services version 8.0 webserver
		/// </summary>
		IIS8,
		/// <summary>
		/// The Microsoft Internet Information Services version 10.0 webserver
		/// </summary>
		IIS10,
	}
}
