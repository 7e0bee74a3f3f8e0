using System;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Policy.PolicyAction;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// One policy action of a policy: the action's module GUID, the set it belongs to (accept,
  /// block …) and the action's settings in that policy.
  /// </summary>
  [Serializable]
  public class PolicyActionSettings : FastSerializableObject
  {
    private Guid _policyActionGuid;

    private PolicyActionTypeEnum _policyActionType;

    private IPolicyActionSettings _settings;

    public PolicyActionSettings()
    {
    }

    public PolicyActionSettings(Guid policyActionGuid, PolicyActionTypeEnum policyActionType, IPolicyActionSettings settings)
    {
      _policyActionGuid = policyActionGuid;
      _policyActionType = policyActionType;
      _settings = settings;
    }

    public PolicyActionSettings(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicyActionSettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public Guid PolicyActionGuid
    {
      get { return _policyActionGuid; }
      set { _policyActionGuid = value; }
    }

    public PolicyActionTypeEnum PolicyActionType
    {
      get { return _policyActionType; }
      set { _policyActionType = value; }
    }

    /// <summary>
    /// The action's settings in this policy; null while the action runs on its default settings.
    /// </summary>
    public IPolicyActionSettings Settings
    {
      get { return _settings; }
      set { _settings = value; }
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write(_policyActionGuid);
      writer.Write((byte)_policyActionType);
      writer.WriteObject(_settings);
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      _policyActionGuid = reader.ReadGuid();
      _policyActionType = (PolicyActionTypeEnum)reader.ReadByte();
      _settings = reader.ReadObject() as IPolicyActionSettings;
    }
  }
}
