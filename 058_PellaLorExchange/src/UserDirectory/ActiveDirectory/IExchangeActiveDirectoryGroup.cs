/*
 * Describes an Active Directory group by distinguished name, with its nested subgroups kept in a
 * set, so each subgroup is held once.
 */
using System.Collections.Generic;

using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Exchange.UserDirectory.ActiveDirectory
{
    public interface IExchangeActiveDirectoryGroup : IPluginUserDirectoryEntity
    {
        string DistinguishedName { get; }

        HashSet<IExchangeActiveDirectoryGroup> SubGroups { get; }
        void AddSubGroup(IExchangeActiveDirectoryGroup group);
    }
}
