using System;

namespace PellaLor.Enterprise.UserDirectory
{
    /// <summary>
    /// Description of the IDomainDirectory interface.
    /// the IDomainDirectory gives control over the management of detained domains within SEMEngine.
    /// </summary>
    public interface IDomainDirectory : IModule, IDisposable, IConfigurable
    {
        string[] Domains { get; }
        string DefaultDomain { get; set; }
    }
}
