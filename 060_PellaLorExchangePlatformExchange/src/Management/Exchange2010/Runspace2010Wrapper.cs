using System;

namespace PellaLor.Exchange.Platform.Exchange.Transport.Management.Exchange2010
{
    /// <summary>
    /// A remote runspace of the engine (the Exchange shell of a server, over WS-Management), which a PowerShell object runs
    /// its commands in.
    /// </summary>
    internal sealed class Runspace2010Wrapper : RunspaceWrapper
    {
        internal Runspace2010Wrapper(Object wrappedObject) : base(wrappedObject)
        {
        }
    }
}
