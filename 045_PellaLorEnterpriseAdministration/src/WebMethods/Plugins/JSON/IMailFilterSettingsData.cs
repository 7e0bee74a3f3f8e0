/*
 * JSON-serializable, cloneable wrapper that pairs mail filter settings with whether they may be
 * edited and which license type the filter requires.
 */
using PellaLor.Common;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1.Client.Filter;

namespace PellaLor.Enterprise.Administration.WebMethods.Plugins.JSON
{
    public interface IMailFilterSettingsData : IJSONSerializableObject, ICloneable<IMailFilterSettingsData>
    {
        IMailFilterSettings Settings { get; set; }

        bool CanEdit { get; set; }

        MailFilterLicenseTypeRequiredEnum LicenseTypeRequired { get; set; }
    }
}
