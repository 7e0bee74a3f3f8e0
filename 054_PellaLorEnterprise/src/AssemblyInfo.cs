using System.Runtime.CompilerServices;

// The transport agent of the line, which uses its internal classes (the agent's common BaseEventHandler).
[assembly: InternalsVisibleTo("PellaLor.Enterprise.Exchange.v8.Agent")]
