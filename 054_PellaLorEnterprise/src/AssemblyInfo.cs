using System.Runtime.CompilerServices;

// The transport agent of the line, which uses its internal classes (the agent's common BaseEventHandler).
[assembly: InternalsVisibleTo("PellaLor.Enterprise.Exchange.v8.Agent")]
// The system diagnostics (issue 18), whose sterile test engine (054's Engine, built with that program) sets the licence's test mode.
[assembly: InternalsVisibleTo("SystemDiagnostics")]
// The post-installation program (issue 18), which runs its scripts through the line's SimpleLaunchWsh.
[assembly: InternalsVisibleTo("PostInstallation")]
