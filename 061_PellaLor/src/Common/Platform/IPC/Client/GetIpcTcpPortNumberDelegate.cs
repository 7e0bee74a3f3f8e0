using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC.Client
{
	/// <summary>
	/// Delegate to refer the IpcTcpPort getter from properties/methods
	/// </summary>
	[ComVisible(false)]
	public delegate int GetIpcTcpPortNumberDelegate();
}
