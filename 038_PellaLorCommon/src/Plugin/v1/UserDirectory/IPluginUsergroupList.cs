/*
 * An enumerable, settings-based collection of usergroups that can be looked up by GUID and
 * counted.
 */
#region Imports

using System;
using System.Collections.Generic;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public interface IPluginUsergroupList : ISettings, IEnumerable<IPluginUsergroup>
    {
        IPluginUsergroup GetUsergroup(Guid usergroupID);

        int Count { get; }
    }
}
