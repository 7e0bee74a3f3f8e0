using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC
{
	/// <summary>
	/// The available IPC types
	/// </summary>
	[ComVisible(false)]
	public enum IPCTypeEnum : int
	{
		/// <summary>
		/// Tcp, alias for Default
		/// </summary>
		Default = 2,

		/// <summary>
		/// TCP (SEMP 4+compliant)
		/// </summary>
		Tcp = 2,

		/// <summary>
		/// TCP, the name the system diagnostics' environment test gives it
		/// </summary>
		TCPIP = Tcp,

	}
}
