/*
 * A mail-enabled user directory entry with a user name, state, security type and language, plus
 * the GUIDs of its policy, user configuration policy and usergroup.
 */
#region Imports

using System;
using PellaLor.Common.UserDirectory;

#endregion

namespace PellaLor.Common.Plugin.v1.UserDirectory
{
    public interface IPluginUser : IPluginMailEnabledEntity, IEquatable<IPluginUser>, ICloneable<IPluginUser>
    {
        String Username { get; }
        UserStateEnum UserState { get; }
        SecurityTypeEnum SecurityType { get; }
        Int32 LanguageID { get; }

        Guid PolicyGUID { get; }
        Guid UserConfigurationPolicyGUID { get; }
        Guid UsergroupID { get; }
    }
}
