using System;

namespace PellaLor.Common.Web
{
    /// <summary>
    /// Values are distinct bits, so levels can be combined with | and tested with &amp;.
    /// </summary>
    [Flags]
    public enum PageAccessListEnum : byte
    {
        Normal = 1,
        Administration = 2,
        SolutionAdministration = 4
    }
}
