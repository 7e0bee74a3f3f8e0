/*
 * Callbacks that supply an IPC TCP client's compression type, port number and server address, each
 * read when invoked.
 */
using PellaLor.Common.IO.Compression;

namespace PellaLor.Common.Platform.IPC.Client
{
    using System.Runtime.InteropServices;
    [ComVisible(false)]
    public delegate CompressionTypeEnum GetIpcTcpCompressionTypeDelegate();
    [ComVisible(false)]
    public delegate int GetIpcTcpPortNumberDelegate();
    [ComVisible(false)]
    public delegate string GetIpcTcpServerAddressDelegate();
}
