/*
 * Declares lookups of mail domains by name, by unique ID or by user group. Implementations must
 * also be fast-serializable and enumerate their domains.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Web;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.MailGateway.UserDirectory
{
    public interface IDomainDirectory : IFastSerializableObject, IEnumerable<IDomain>
    {
        List<IDomain> GetDomainsByUsergroup(Guid usergroupID);
        bool DomainExists(string name);
        /// <summary>
        /// Overloads with a wildcardMatch flag let callers choose whether matching may use
        /// wildcards.
        /// </summary>
        bool DomainExists(string name, bool wildcardMatch);
        IDomain GetDomain(string name);
        IDomain GetDomain(string name, bool wildcardMatch);
        IDomain GetDomain(Guid uniqueID);
    }
}
