/*
 * JSON-serializable, cloneable wrapper that pairs mail filter user settings with a flag saying
 * whether they may be edited.
 */
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    public interface IMailFilterUserSettingsData : IJSONSerializableObject, ICloneable<IMailFilterUserSettingsData>
    {
        IMailFilterUserSettings Settings { get; set; }

        bool CanEdit { get; set; }
    }
}
