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
        OnExit = Normal,
        OnAppEnd = Normal,
        DISPOSE_IF_SINGLETON_CONTAINS_IT = Normal,
        DonNotDisposeInstance = SelfMaintained,
        NeverDispose = SelfMaintained,
        Last = DisposeAsLast,
        LastReferenceBeforeReferenceCounterDispose = DisposeAsLast,
        /// <summary>The name the enterprise engine's Windows Update pieces give <see cref="Normal"/>.</summary>
        Default = Normal,
        // and the names of the enterprise singletons (user directory providers, extended SMTP filtering data,
        // the gateway's domain directory provider): disposed by the singleton disposer among the ordinary ones
        NormalDispose = Normal,
        Dispose = Normal,
        NoReferences = Normal,
        Throw = Normal,
        // and the enterprise engine's cluster object manager: disposed by the singleton disposer at run time, among the ordinary ones
        RuntimeSingletonDisposer = Normal,
        // and the enterprise engine's video guides, whose list is loaded when first asked for: disposed among the ordinary ones
        LazyDestroy = Normal,
        // and the enterprise engine's Active Directory settings provider: disposed by the singleton disposer among the ordinary ones
        ExplicitDispose = Normal,
        // and the Mail Gateway's distributed manager, SMTP client provider and routing manager: disposed among the
        // ordinary ones
        DisposeOnExit = Normal,
        SelfRegisterOnSingletonConstruction = Normal,
        OnAppDomainShutdown = Normal,
        // and the names of the SMTP edition's singletons: the statistics and distributed managers keep themselves (Manual), the others are disposed among the ordinary ones
        Manual = SelfMaintained,
        DisposeOnShutdown = Normal,
        NonDeterministicDispose = Normal,
        UnloadObjectAfterDispose = Normal,
        adExplicit = Normal,
        iDisposeWithContainer = Normal,
        CallOnceATexitExecutionAborting = Normal,
        // and the names of the Exchange edition's singletons: disposed among the ordinary ones
        ImmediateDispose = Normal,
        ManagedSingleton = Normal,
        NonSharedInstance = Normal,
        NotifyParentContainer = Normal,
        ObjectContainerReleaseAll = Normal,
        ShutdownStrategy = Normal,
        Unbound = Normal,
        EAGER = Normal,
        DisposeOnlyWhenLastUnreferenced = Normal,
        // and the Exchange edition's system diagnostics' full log: disposed among the ordinary ones
        Synchronous = Normal,
        UserSpecified = Normal,
        // and the SMTP edition's database conversion log: disposed among the ordinary ones
        OnApplicationExit = Normal
    }
}
