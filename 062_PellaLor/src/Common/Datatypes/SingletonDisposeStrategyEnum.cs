using System.Runtime.InteropServices;

namespace PellaLor.Common.Datatypes
{
    /// <summary>
    /// Starts at 1, so a zero default matches no named strategy.
    /// </summary>
    [ComVisible(false)]
    public enum SingletonDisposeStrategyEnum
    {
        Normal = 1,
        DisposeAsLast = 2,
        SelfMaintained = 3,
        /// <summary>The name the Windows Update pieces of 044 give <see cref="Normal"/>.</summary>
        Default = Normal
    }
}
