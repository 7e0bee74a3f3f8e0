#region Imports

using System;
using PellaLor.Common.Plugin.v1.Client.Filter;
using PellaLor.Common.Policy.PolicyAction;
using PellaLor.Common.Plugin.v1.Client.Service;

#endregion

namespace PellaLor.Common.Plugin.v1.Server
{
    /// <summary>
    /// IDisposable, so its owner should call Dispose once it no longer needs the manager.
    /// </summary>
    public interface IPluginManager : IDisposable
    {
        /// <summary>
        /// Array of plugin GUIDs, one per plugin.
        /// </summary>
        System.Guid[] PluginOrder { get; }

        System.Guid GetPluginUpdateModuleGuid(System.Guid pluginGuid);
        /// <summary>
        /// The name is looked up for the given languageID.
        /// </summary>
        String GetPluginName(System.Guid pluginGuid, Int32 languageID);
        PluginTypeEnum GetPluginType(Guid pluginGuid);

        /// <summary>
        /// These type checks take a plugin GUID, as GetPluginType does, so a caller can test a type
        /// without creating an instance.
        /// </summary>
        Boolean IsMailFilter(Guid pluginGuid);
        Boolean IsPolicyAction(Guid pluginGuid);
        Boolean IsPluginService(Guid pluginGuid);
        Boolean HasPluginAdministrationModule(Guid pPluginGuid);

        /// <summary>
        /// Generic method to create a new instance of a plugin.
        /// </summary>
        /// <param name="pPluginGuid">Unique plugin GUID.</param>
        /// <returns>Plugin instance.</returns>
        TPLUGIN NewInstanceOf<TPLUGIN, TSETTINGS>(Guid pPluginGuid) where TPLUGIN : class, IPlugin<TSETTINGS> where TSETTINGS : ISettings;

        /// <summary>
        /// Create new instance of a mail filter object.
        /// </summary>
        /// <param name="mailFilterGuid">Unique plugin GUID.</param>
        /// <returns>Plugin instance.</returns>
        IMailFilter NewMailFilterInstance(Guid mailFilterGuid);

        /// <summary>
        /// Create new instance of a policy action object.
        /// </summary>
        /// <param name="policyActionGuid">Unique plugin GUID.</param>
        /// <returns>Policy action plugin instance.</returns>
        IPolicyAction NewPolicyActionInstance(Guid policyActionGuid);

        /// <summary>
        /// Create new instance of a plugin service object.
        /// </summary>
        /// <param name="pluginServiceGuid">Unique plugin GUID.</param>
        /// <returns>Plugin service instance.</returns>
        IPluginService NewPluginServiceInstance(Guid pluginServiceGuid);
        
        /// <summary>
        /// Counterpart to NewInstanceOf and the New...Instance factories. The overload with a GUID
        /// names the plugin explicitly.
        /// </summary>
        void ReleaseInstanceOf<TSETTINGS>(IPlugin<TSETTINGS> pPlugin) where TSETTINGS : ISettings;

        void ReleaseInstanceOf<TSETTINGS>(Guid pPluginGuid, IPlugin<TSETTINGS> pFilter) where TSETTINGS : ISettings;
    }
}
