/*
 * Bit-flag filter type values; each member uses its own bit, so they can be combined.
 */
using System;
namespace PellaLor.Common.Policy.Filter.Fenvonix
{
    [Flags]
    public enum FenvonixFilterTypeEnum : int
    {
        Antivirus = 1,
        Spyware = 2,
    }
}
