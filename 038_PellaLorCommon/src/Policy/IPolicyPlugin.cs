using System;

namespace PellaLor.Common.Policy
{
  /// <summary>
  /// IPolicyAction inherits this, so every policy action must supply a plugin group guid and state
  /// whether its settings are shared by all policies that use the same plugin type.
  /// </summary>
  public interface IPolicyPlugin
  {
    /// <summary>
    /// Gets the policy plugin group unique identifier. If the mail direction supports the policy plugin group guid, then
    /// users can switch between policy plugin while maintaining spam quarantine settings and quarantined emails. The
    /// policy plugin group guid basically splits your policy plugin into distinct groups. Plugins within the same group
    /// can share profile settings and do not necessary have to share true/false functionality but can transfer knowledge
    /// and settings if the user decides to use a different plugin within the same group.
    /// </summary>
    Guid PolicyPluginGroupGuid { get; }

    /// <summary>
    /// If a policy plugin shares across groups, then the settings from a plugin across different policies can be shared.
    /// This means that a policy can control the profile attributes and only one plugin instance of that plugin type
    /// will be used for all policies which share that setting. Note that this option can only affect a policy plugin
    /// when the mail direction or the same booster supports policy plugin groups.
    /// </summary>
    bool SharesSettingsAcrossPolicyPluginGroup { get; }
  }
}
