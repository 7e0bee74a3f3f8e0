/*
 * Windows versions as byte codes 0x01 to 0x14 in the order listed, with Unknown as 0, the value of
 * an unset field. Client and server editions share one sequence, so Windows7 (0x0D) compares above
 * Windows2008R2 (0x0C).
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Platform
{
    [ComVisible(false)]
    public enum OperatingSystemVersionEnum : byte
    {
        Unknown = 0x00,
        Windows95 = 0x01,
        Windows98 = 0x02,
        WindowsME = 0x03,
        WindowsNT_Workstation = 0x04,
        WindowsNT_Server = 0x05,
        Windows2000_Workstation = 0x06,
        Windows2000_Server = 0x07,
        WindowsXP = 0x08,
        Windows2003 = 0x09,
        WindowsVista = 0x0A,
        Windows2008 = 0x0B,
        Windows2008R2 = 0x0C,
        Windows7 = 0x0D,
        Windows8 = 0x0E,
        Windows8_1 = 0x0F,
        Windows2012 = 0x10,
        Windows2012R2 = 0x11,
        Windows10 = 0x12,
        Windows2016 = 0x13,
        Windows2019 = 0x14
    }
}
