using System;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Prefix
{
  #region class PrefixSubjectPolicyActionSettings
  /// <summary>
  /// Policy action settings for the Prefix Subject policy action.
  /// </summary>
  [Serializable]
  public sealed class PrefixSubjectPolicyActionSettings: PellaLor.Common.Data.Settings, IPolicyActionSettings, IAutomateSerialization
  {
    #region Instance members

    /// <summary>
    /// Defaults to an empty string, which Validate rejects, so a prefix has to be entered.
    /// </summary>
    public string Prefix = string.Empty;

    #endregion

    #region Constructor/d'tor

    /// <summary>
    /// Constructor.
    /// </summary>
    public PrefixSubjectPolicyActionSettings(): base()
    {
    }

    private PrefixSubjectPolicyActionSettings(PrefixSubjectPolicyActionSettings clone)
    {
      this.Prefix = clone.Prefix;
    }

    /// <summary>
    /// A serialization-constructor.
    /// </summary>
    /// <param name="info">The target to deserialize data from.</param>
    /// <param name="context"></param>
    /// <exception cref="ArgumentNullException">If info is null.</exception>
    public PrefixSubjectPolicyActionSettings(SerializationInfo info, StreamingContext context): base(info, context)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// Check whether the settings are valid and can be used.
    /// </summary>
    /// <returns>Returns true if the settings are valid and can be used.</returns>
    public bool Validate()
    {
      // Any non-empty prefix passes, including one made only of whitespace.
      return !String.IsNullOrEmpty(this.Prefix);
    }

    public void JsonSerialize(JsonWriter writer)
    {
      writer.Serialize
      (
        writer.CreateAttributeSerializer<string>("Prefix", this.Prefix, true)
      );
    }

    public void JsonDeserialize(JsonReader reader)
    {
      reader.Deserialize
      (
        reader.CreateAttributeDeserializer("Prefix", delegate(string v) { this.Prefix = v; }, null, true)
      );
    }
    #endregion

    public IPolicyActionSettings Clone()
    {
      return new PrefixSubjectPolicyActionSettings(this);
    }
  }
  #endregion
}
