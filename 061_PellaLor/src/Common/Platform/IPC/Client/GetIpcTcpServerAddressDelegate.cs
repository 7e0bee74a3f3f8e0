using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
	/// <summary>
	/// The delegate to refer the GetIpcTcpAddress Getter on properties/methods
	/// </summary>
	[ComVisible(false)]
	public delegate string GetIpcTcpServerAddressDelegate();
}
