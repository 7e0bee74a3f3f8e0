using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Plugin.v1;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// The stored form of one policy: its GUID, name and usergroup, whether it is the usergroup's
  /// default policy, and per mail direction (inbound, outbound, internal) its mail filters in the
  /// order they check a mail, its accept and block actions and the ranges of its advanced block
  /// actions with the switch that chooses them over the plain block actions.
  /// </summary>
  [Serializable]
  public class PolicySettings : FastSerializableObject, IJSONWritableObject
  {
    #region Private members

    /// <summary>
    /// Version of the serialized data, written first.
    /// </summary>
    private const uint VERSION = 1;

    private Guid _policyGuid;

    private Guid _usergroupID;

    private string _name;

    private bool _isDefault;

    private List<PolicyMailFilterSettings>[] _mailFilterSettings;

    private List<PolicyActionSettings>[] _acceptActionsSettings;

    private List<PolicyActionSettings>[] _blockActionsSettings;

    private List<PolicyActionListRangeSettings>[] _advancedBlockActionRangeSettings;

    private bool[] _useAdvancedBlockActionList;

    #endregion

    #region Constructors

    public PolicySettings()
    {
      CreateDirectionLists();
    }

    public PolicySettings(Guid policyGuid, Guid usergroupID, string name, bool isDefault)
      : this()
    {
      _policyGuid = policyGuid;
      _usergroupID = usergroupID;
      _name = name;
      _isDefault = isDefault;
    }

    public PolicySettings(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicySettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion

    #region Properties

    public Guid PolicyGuid
    {
      get { return _policyGuid; }
      set { _policyGuid = value; }
    }

    public Guid UsergroupID
    {
      get { return _usergroupID; }
      set { _usergroupID = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// True for the policy created with the usergroup, which its users get by default.
    /// </summary>
    public bool IsDefault
    {
      get { return _isDefault; }
      set { _isDefault = value; }
    }

    // The settings without a direction are those of inbound mail, the one direction of the
    // editions whose policies have no directions.

    public List<PolicyMailFilterSettings> MailFilterSettings
    {
      get { return GetMailFilterSettings(MailDirectionEnum.Inbound); }
    }

    public List<PolicyActionSettings> AcceptActionsSettings
    {
      get { return GetAcceptActionsSettings(MailDirectionEnum.Inbound); }
    }

    public List<PolicyActionSettings> BlockActionsSettings
    {
      get { return GetBlockActionsSettings(MailDirectionEnum.Inbound); }
    }

    public List<PolicyActionListRangeSettings> AdvancedBlockActionRangeSettings
    {
      get { return GetAdvancedBlockActionRangeSettings(MailDirectionEnum.Inbound); }
    }

    public bool UseAdvancedBlockActionList
    {
      get { return GetUseAdvancedBlockActionList(MailDirectionEnum.Inbound); }
      set { SetUseAdvancedBlockActionList(MailDirectionEnum.Inbound, value); }
    }

    #endregion

    #region Per direction settings

    /// <summary>
    /// The mail filters of the direction, in the order they check a mail (the list itself, so
    /// changes to it change the policy's settings).
    /// </summary>
    public List<PolicyMailFilterSettings> GetMailFilterSettings(MailDirectionEnum mailDirection)
    {
      return _mailFilterSettings[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
    }

    public List<PolicyActionSettings> GetAcceptActionsSettings(MailDirectionEnum mailDirection)
    {
      return _acceptActionsSettings[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
    }

    public List<PolicyActionSettings> GetBlockActionsSettings(MailDirectionEnum mailDirection)
    {
      return _blockActionsSettings[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
    }

    public List<PolicyActionListRangeSettings> GetAdvancedBlockActionRangeSettings(MailDirectionEnum mailDirection)
    {
      return _advancedBlockActionRangeSettings[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
    }

    /// <summary>
    /// True when blocked mail of the direction gets the actions of the advanced ranges instead of
    /// the block actions.
    /// </summary>
    public bool GetUseAdvancedBlockActionList(MailDirectionEnum mailDirection)
    {
      return _useAdvancedBlockActionList[MailDirectionEnumIndexMapper.GetIndex(mailDirection)];
    }

    public void SetUseAdvancedBlockActionList(MailDirectionEnum mailDirection, bool enabled)
    {
      _useAdvancedBlockActionList[MailDirectionEnumIndexMapper.GetIndex(mailDirection)] = enabled;
    }

    #endregion

    #region Private methods

    private void CreateDirectionLists()
    {
      int count = MailDirectionEnumIndexMapper.COUNT;
      _mailFilterSettings = new List<PolicyMailFilterSettings>[count];
      _acceptActionsSettings = new List<PolicyActionSettings>[count];
      _blockActionsSettings = new List<PolicyActionSettings>[count];
      _advancedBlockActionRangeSettings = new List<PolicyActionListRangeSettings>[count];
      _useAdvancedBlockActionList = new bool[count];
      for (int i = 0; i < count; i++)
      {
        _mailFilterSettings[i] = new List<PolicyMailFilterSettings>();
        _acceptActionsSettings[i] = new List<PolicyActionSettings>();
        _blockActionsSettings[i] = new List<PolicyActionSettings>();
        _advancedBlockActionRangeSettings[i] = new List<PolicyActionListRangeSettings>();
      }
    }

    private static void WriteActions(SerializationWriter writer, List<PolicyActionSettings> actions)
    {
      writer.Write(actions.Count);
      foreach (PolicyActionSettings action in actions)
      {
        action.SerializeObjectData(writer);
      }
    }

    private static void ReadActions(SerializationReader reader, List<PolicyActionSettings> actions)
    {
      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        actions.Add(new PolicyActionSettings(reader));
      }
    }

    #endregion

    #region FastSerializableObject

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write(VERSION);
      writer.Write(_policyGuid);
      writer.Write(_usergroupID);
      writer.Write(_name);
      writer.Write(_isDefault);
      for (int i = 0; i < MailDirectionEnumIndexMapper.COUNT; i++)
      {
        writer.Write(_mailFilterSettings[i].Count);
        foreach (PolicyMailFilterSettings mailFilterSettings in _mailFilterSettings[i])
        {
          mailFilterSettings.SerializeObjectData(writer);
        }
        WriteActions(writer, _acceptActionsSettings[i]);
        WriteActions(writer, _blockActionsSettings[i]);
        writer.Write(_useAdvancedBlockActionList[i]);
        writer.Write(_advancedBlockActionRangeSettings[i].Count);
        foreach (PolicyActionListRangeSettings range in _advancedBlockActionRangeSettings[i])
        {
          range.SerializeObjectData(writer);
        }
      }
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      uint version = reader.ReadUInt32();
      if (version != VERSION)
      {
        throw new SerializationException("Unknown version " + version + " of the policy settings");
      }

      CreateDirectionLists();
      _policyGuid = reader.ReadGuid();
      _usergroupID = reader.ReadGuid();
      _name = reader.ReadString();
      _isDefault = reader.ReadBoolean();
      for (int i = 0; i < MailDirectionEnumIndexMapper.COUNT; i++)
      {
        int count = reader.ReadInt32();
        for (int j = 0; j < count; j++)
        {
          _mailFilterSettings[i].Add(new PolicyMailFilterSettings(reader));
        }
        ReadActions(reader, _acceptActionsSettings[i]);
        ReadActions(reader, _blockActionsSettings[i]);
        _useAdvancedBlockActionList[i] = reader.ReadBoolean();
        count = reader.ReadInt32();
        for (int j = 0; j < count; j++)
        {
          _advancedBlockActionRangeSettings[i].Add(new PolicyActionListRangeSettings(reader));
        }
      }
    }

    #endregion

    #region IJSONWritableObject

    public void JsonSerialize(JsonWriter writer)
    {
      writer.Serialize(
        writer.CreateAttributeSerializer("PolicyGuid", _policyGuid),
        writer.CreateAttributeSerializer("UsergroupID", _usergroupID),
        writer.CreateAttributeSerializer<string>("Name", _name),
        writer.CreateAttributeSerializer("IsDefault", _isDefault));
    }

    #endregion
  }
}
