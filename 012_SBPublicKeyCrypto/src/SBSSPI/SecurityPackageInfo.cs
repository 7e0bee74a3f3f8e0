/*
 * Mirrors one security package record for Marshal.PtrToStructure; Name picks the recognised
 * package and cbMaxToken sizes its output tokens.
 */
using System;
using System.Runtime.InteropServices;

namespace SBSSPI
{
    public struct SecurityPackageInfo
    {
        public UInt32 fCapabilities;
        public UInt16 wVersion;
        public UInt16 wRPCID;
        public UInt32 cbMaxToken;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Name;
        [MarshalAs(UnmanagedType.LPTStr)]
        public string Comment;
    }
}
