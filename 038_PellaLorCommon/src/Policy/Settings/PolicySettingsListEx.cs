using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.Data;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Plugin.v1.UserDirectory;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// The settings of all policies of the solution, of every usergroup: what the policy manager
  /// stores and hands to the administration.
  /// </summary>
  [Serializable]
  public class PolicySettingsListEx : PellaLor.Common.Data.Settings
  {
    private List<PolicySettings> _policies = new List<PolicySettings>();

    public PolicySettingsListEx()
    {
    }

    public PolicySettingsListEx(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicySettingsListEx(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// The policies (the list itself).
    /// </summary>
    public List<PolicySettings> Policies
    {
      get { return _policies; }
    }

    /// <summary>
    /// The policy of the GUID, or null.
    /// </summary>
    public PolicySettings GetPolicy(Guid policyGuid)
    {
      return _policies.Find(delegate(PolicySettings policy) { return policy.PolicyGuid == policyGuid; });
    }

    /// <summary>
    /// The policies of one usergroup.
    /// </summary>
    public List<PolicySettings> GetUsergroupPolicies(Guid usergroupID)
    {
      return _policies.FindAll(delegate(PolicySettings policy) { return policy.UsergroupID == usergroupID; });
    }

    /// <summary>
    /// The default policy of the usergroup; null when it has none.
    /// </summary>
    public PolicySettings GetDefaultPolicy(Guid usergroupID)
    {
      return GetUsergroupPolicies(usergroupID).Find(delegate(PolicySettings p) { return p.IsDefault; });
    }

    /// <summary>
    /// All policies in a new list; with excludeGlobalUsergroup, those of the global usergroup
    /// are left out, so only the policies of real usergroups remain.
    /// </summary>
    public List<PolicySettings> GetAllPolicies(bool excludeGlobalUsergroup)
    {
      if (!excludeGlobalUsergroup)
      {
        return new List<PolicySettings>(_policies);
      }
      return _policies.FindAll(delegate(PolicySettings policy) { return policy.UsergroupID != PluginUsergroupConstants.GLOBAL_USERGROUPID; });
    }

    #region Settings

    public override uint Version
    {
      get { return 1; }
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write(Version);
      writer.Write(_policies.Count);
      foreach (PolicySettings policy in _policies)
      {
        policy.SerializeObjectData(writer);
      }
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      uint version = reader.ReadUInt32();
      if (version != Version)
      {
        throw new SerializationException("Unknown version " + version + " of the policy list");
      }

      int count = reader.ReadInt32();
      _policies = new List<PolicySettings>(count);
      for (int i = 0; i < count; i++)
      {
        _policies.Add(new PolicySettings(reader));
      }
    }

    #endregion
  }
}
