#region Imports

using System;
using PellaLor.Common.Plugin.v1.Server;
using PellaLor.Common.Plugin.v1.UserDirectory;
using PellaLor.Common.Threading;

#endregion

namespace PellaLor.Common.Plugin.v1
{
    /// <summary>
    /// Every plugin is a module with typed settings, and it must implement equality against other
    /// plugins of the same settings type.
    /// </summary>
    public interface IPlugin<TSETTINGS> : IPluginModule, IPluginConfigurable<TSETTINGS>, IEquatable<IPlugin<TSETTINGS>> where TSETTINGS : ISettings
    {
        IPluginHost PluginHost { get; set; }
        int PluginOrder { get; }
        bool PluginAdmin { get; }
        /// <summary>
        /// This lock is exposed so callers can coordinate reads and writes on this plugin's state.
        /// </summary>
        IReaderWriterLock SyncObject { get; }

        bool PluginAllowed { get; }

        /// <summary>
        /// Defines the minimum usergroup which is allowed to remote set/get configuratio settings from the plugin module.
        /// This property has no effect to locally plugin settings read by the plugin module.
        /// </summary>
        SecurityTypeEnum PluginVisibleTo { get; }

        /// <summary>
        /// True if host shall notify this plugin when a user has been deleted.
        /// </summary>
        bool NotifyOnDeletedUsers { get; }

        /// <summary>
        /// True if host shall notify this plugin when a user has been merged, normally a caller subscribes when it has a notion of users.
        /// </summary>
        bool NotifyOnMergedUsers { get; }
    }
}
