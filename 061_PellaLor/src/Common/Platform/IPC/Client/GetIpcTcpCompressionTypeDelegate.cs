using System.Runtime.InteropServices;
using PellaLor.Common.IO.Compression;

namespace PellaLor.Common.Platform.IPC.Client
{
	/// <summary>
	/// Delegate for referring the IpcTcpCompressionType Getter on a property/method
	/// </summary>
	[ComVisible(false)]
	public delegate CompressionTypeEnum GetIpcTcpCompressionTypeDelegate();
}
