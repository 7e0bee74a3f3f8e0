/*
 * Byte-sized Windows release names, numbered implicitly from zero in declaration order.
 */
namespace PellaLor.Common.Platform
{
    public enum OperatingSystemVersionEnum : byte
    {
        /// <summary>
        /// Unknown operating system version
        /// </summary>
        Unknown,
        /// <summary>
        /// Windows95 takes 1 and Windows2019 takes 20; inserting a member renumbers every later
        /// member.
        /// </summary>
        Windows95,
        Windows98,
        WindowsME,
        WindowsNT_Workstation,
        WindowsNT_Server,
        Windows2000_Workstation,
        Windows2000_Server,
        WindowsXP,
        Windows2003,
        WindowsVista,
        Windows2008,
        Windows2008R2,
        Windows7,
        Windows8,
        Windows8_1,
        Windows2012,
        Windows2012R2,
        Windows10,
        Windows2016,
        Windows2019
    }
}
