using System.Runtime.CompilerServices;

// The transport agent of the line, which uses its internal classes (the agent's common BaseEventHandler).
[assembly: InternalsVisibleTo("PellaLor.Enterprise.Exchange.v8.Agent")]
// The system diagnostics, whose sterile test engine (the line's Engine) sets the licence's test mode.
[assembly: InternalsVisibleTo("SystemDiagnostics")]
// The post-installation program, which runs its scripts through the line's SimpleLaunchWsh.
[assembly: InternalsVisibleTo("PostInstallation")]
