/*
 * Default is an alias of Tcp, so both equal 2 and compare equal.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IPC
{
    [ComVisible(false)]
    public enum IPCTypeEnum
    {
        Default = Tcp,
        Tcp = 2
    }
}
