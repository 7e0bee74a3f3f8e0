/*
 * Pipeline modes for callers; Unknown is 0, so an unset value reads as Unknown.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform.IIS.W3C
{
    [ComVisible(false)]
    public enum IISManagedPipelineModeEnum
    {
        Unknown = 0x00,
        Classic = 0x01,
        Integrated = 0x02
    }
}
