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

        // Other names that the engine's singletons give the same strategies: disposed by the
        // singleton disposer among the ordinary ones, or after them.
        SmartSingletonDisposer = Normal,
        Last = DisposeAsLast,
        LastReferenceBeforeReferenceCounterDispose = DisposeAsLast,
        // and the names of the enterprise singletons (user directory providers, extended SMTP filtering data):
        // disposed by the singleton disposer among the ordinary ones
        NormalDispose = Normal,
        Dispose = Normal,
        Throw = Normal
    }
}
