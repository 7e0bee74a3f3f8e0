/*
 * JSON-serializable, cloneable wrapper that pairs plugin service settings with flags for
 * editability, whether the service is running and whether its state may be changed.
 */
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Service;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    public interface IPluginServiceSettingsData : IJSONSerializableObject, ICloneable<IPluginServiceSettingsData>
    {
        IPluginServiceSettings Settings { get; set; }

        bool CanEdit { get; set; }

        bool ServiceRunning { get; set; }

        bool ServiceStateChangeAllowed { get; set; }
    }
}
