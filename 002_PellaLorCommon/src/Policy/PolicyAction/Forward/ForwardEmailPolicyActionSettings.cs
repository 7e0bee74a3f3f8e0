/*
 * Holds the Forward action's configuration, a list of forward addresses and a spam-scan flag, and
 * moves it through JSON, cloning and a validity check. The base action's settings loader reads
 * Receipients, trims each entry and drops blank ones, so Validate and the loader judge entries
 * differently: an entry of spaces passes Validate but is discarded on load.
 */
using System;
using System.Runtime.Serialization;

using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.PolicyAction.Forward
{
  #region class ForwardEmailPolicyActionSettings
  /// <summary>
  /// Policy action settings for the Forward policy action.
  /// </summary>
  [Serializable]
  public sealed class ForwardEmailPolicyActionSettings: PellaLor.Common.Data.Settings, IPolicyActionSettings, IAutomateSerialization
  {
    #region Constants

    /// <summary>
    /// Default for the spam-scan flag, used both as the field initializer and as the fallback when
    /// JSON deserialization finds no value.
    /// </summary>
    internal const bool DEFAULT_SCAN_RECIPIENTS_EMAIL_FOR_SPAM = false;
    #endregion

    #region Instance members

    public bool ScanRecipientEmailForSpam = DEFAULT_SCAN_RECIPIENTS_EMAIL_FOR_SPAM;
    /// <summary>
    /// Starts as an empty array rather than null, so a fresh instance passes Validate while an
    /// action loaded from it stays disabled for lack of addresses.
    /// </summary>
    public string[] Receipients = new string[0];

    #endregion

    #region Constructor/d'tor

    /// <summary>
    /// Constructor.
    /// </summary>
    public ForwardEmailPolicyActionSettings(): base()
    {
    }

    /// <summary>
    /// A serialization-constructor.
    /// </summary>
    /// <param name="info">The target to deserialize data from.</param>
    /// <param name="context"></param>
    /// <exception cref="ArgumentNullException">If info is null.</exception>
    private ForwardEmailPolicyActionSettings(SerializationInfo info, StreamingContext context): base(info, context)
    {
    }

    private ForwardEmailPolicyActionSettings(ForwardEmailPolicyActionSettings clone)
    {
      this.Receipients = CloneableHelper.Clone(clone.Receipients);
      this.ScanRecipientEmailForSpam = clone.ScanRecipientEmailForSpam;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Check whether the settings are valid and can be used.
    /// </summary>
    /// <returns>Returns true if the settings are valid and can be used.</returns>
    public bool Validate()
    {
      // A null list fails outright; an empty list skips the loop and returns true.
      if (this.Receipients == null)
      {
        return false;
      }
      
      // Any null or empty entry rejects the whole list; entries are not trimmed here, so " "
      // counts as valid.
      foreach (string receipient in this.Receipients)
      {
        if (String.IsNullOrEmpty(receipient))
        {
          return false;
        }
      }

      return true;
    }

    public void JsonSerialize(JsonWriter writer)
    {
      // The addresses are written under the key "Recipients", not the field's spelling; the
      // deserializer reads the same key, so both must change together or stored settings stop
      // loading.
      writer.Serialize
      (
        writer.CreateAttributeSerializer<string[]>("Recipients", this.Receipients, true)
        , writer.CreateAttributeSerializer<bool>("ScanRecipientEmailForSpam", this.ScanRecipientEmailForSpam, true)
      );
    }

    public void JsonDeserialize(JsonReader reader)
    {
      reader.Deserialize
      (
        reader.CreateAttributeDeserializer<string>("Recipients", delegate(string[] v) { this.Receipients = v; }, null, true)
        , reader.CreateAttributeDeserializer("ScanRecipientEmailForSpam", delegate(bool v) { this.ScanRecipientEmailForSpam = v; }, DEFAULT_SCAN_RECIPIENTS_EMAIL_FOR_SPAM, true)
      );
    }

    #endregion

    /// <summary>
    /// Goes through the private copy constructor, which passes the array through
    /// CloneableHelper.Clone and copies the flag.
    /// </summary>
    public IPolicyActionSettings Clone()
    {
      return new ForwardEmailPolicyActionSettings(this);
    }
  }
  #endregion
}
