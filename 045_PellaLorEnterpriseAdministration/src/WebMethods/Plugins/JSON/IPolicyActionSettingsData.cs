/*
 * JSON-serializable, cloneable wrapper that pairs policy action settings with a flag saying
 * whether they may be edited.
 */
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    public interface IPolicyActionSettingsData : IJSONSerializableObject, ICloneable<IPolicyActionSettingsData>
    {
        IPolicyActionSettings Settings { get; set; }

        bool CanEdit { get; set; }
    }
}
