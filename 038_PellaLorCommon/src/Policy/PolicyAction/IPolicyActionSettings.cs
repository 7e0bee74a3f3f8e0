using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// Settings of one policy action. They must support fast and JSON serialization and cloning, and
  /// Validate checks value ranges.
  /// </summary>
  public interface IPolicyActionSettings : ISettings,
    IFastSerializableObject,
    IJSONSerializableObject,
    ICloneable<IPolicyActionSettings>
  {
    /// <summary>
    /// Validates that all settings
    /// made to the plugin is
    /// correct (values inside correct
    /// range, etc.)
    /// </summary>
    /// <returns>
    /// True if the settings are
    /// valid for this plugin,
    /// otherwise false.
    /// </returns>
    bool Validate();
  }
}
