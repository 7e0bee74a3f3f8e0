using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;

namespace PellaLor.Common.Policy.Settings
{
  /// <summary>
  /// One range of a policy's advanced block actions: the actions that apply to a blocked mail
  /// whose score, as given by the filter MailFilterGuid (Guid.Empty: the combined score), lies
  /// between RangeMin and RangeMax (both included).
  /// </summary>
  [Serializable]
  public class PolicyActionListRangeSettings : FastSerializableObject
  {
    private Guid _rangeGuid;

    private uint _rangeMin;

    private uint _rangeMax;

    private Guid _mailFilterGuid;

    private List<PolicyActionSettings> _policyActionSettings = new List<PolicyActionSettings>();

    public PolicyActionListRangeSettings()
    {
    }

    public PolicyActionListRangeSettings(Guid rangeGuid, uint rangeMin, uint rangeMax, Guid mailFilterGuid)
    {
      _rangeGuid = rangeGuid;
      _rangeMin = rangeMin;
      _rangeMax = rangeMax;
      _mailFilterGuid = mailFilterGuid;
    }

    public PolicyActionListRangeSettings(SerializationReader reader)
      : base(reader)
    {
    }

    protected PolicyActionListRangeSettings(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public Guid RangeGuid
    {
      get { return _rangeGuid; }
      set { _rangeGuid = value; }
    }

    public uint RangeMin
    {
      get { return _rangeMin; }
      set { _rangeMin = value; }
    }

    public uint RangeMax
    {
      get { return _rangeMax; }
      set { _rangeMax = value; }
    }

    public Guid MailFilterGuid
    {
      get { return _mailFilterGuid; }
      set { _mailFilterGuid = value; }
    }

    /// <summary>
    /// The actions of the range, in the order they are applied.
    /// </summary>
    public List<PolicyActionSettings> PolicyActionSettings
    {
      get { return _policyActionSettings; }
    }

    /// <summary>
    /// The range of the given GUID in a list of ranges, or null.
    /// </summary>
    public static PolicyActionListRangeSettings GetPolicyActionRangeList(List<PolicyActionListRangeSettings> ranges, Guid rangeGuid)
    {
      if (ranges != null)
      {
        foreach (PolicyActionListRangeSettings range in ranges)
        {
          if (range != null && range.RangeGuid == rangeGuid)
          {
            return range;
          }
        }
      }
      return null;
    }

    public override void SerializeObjectData(SerializationWriter writer)
    {
      writer.Write(_rangeGuid);
      writer.Write(_rangeMin);
      writer.Write(_rangeMax);
      writer.Write(_mailFilterGuid);
      writer.Write(_policyActionSettings.Count);
      foreach (PolicyActionSettings settings in _policyActionSettings)
      {
        settings.SerializeObjectData(writer);
      }
    }

    public override void DeserializeObjectData(SerializationReader reader)
    {
      _rangeGuid = reader.ReadGuid();
      _rangeMin = reader.ReadUInt32();
      _rangeMax = reader.ReadUInt32();
      _mailFilterGuid = reader.ReadGuid();
      int count = reader.ReadInt32();
      _policyActionSettings = new List<PolicyActionSettings>(count);
      for (int i = 0; i < count; i++)
      {
        _policyActionSettings.Add(new PolicyActionSettings(reader));
      }
    }
  }
}
