/*
 * Base of user directory entries: a unique GUID, a name and a user type.
 */
#region Imports

using System;
using PellaLor.Common.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public interface IPluginUserDirectoryEntity
    {
        Guid UniqueID { get; }
        String Name { get; }

        UserTypeEnum UserType { get; }
    }
}
