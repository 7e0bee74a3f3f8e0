using System;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// The policy actions of one spam score range of a policy's advanced block actions: they apply
  /// to a mail whose spam score lies between MinimumScore and MaximumScore (both included).
  /// </summary>
  public class PolicyActionRangeList
  {
    private readonly Guid _rangeGUID;

    private readonly uint _minimumScore;

    private readonly uint _maximumScore;

    private readonly PolicyActionList _policyActionList;

    public PolicyActionRangeList(Guid rangeGUID, uint minimumScore, uint maximumScore, PolicyActionList policyActionList)
    {
      _rangeGUID = rangeGUID;
      _minimumScore = minimumScore;
      _maximumScore = maximumScore;
      _policyActionList = policyActionList ?? new PolicyActionList();
    }

    public Guid RangeGUID
    {
      get { return _rangeGUID; }
    }

    public uint MinimumScore
    {
      get { return _minimumScore; }
    }

    public uint MaximumScore
    {
      get { return _maximumScore; }
    }

    public PolicyActionList PolicyActionList
    {
      get { return _policyActionList; }
    }

    /// <summary>
    /// True when the actions of this range apply to a mail of the given spam score.
    /// </summary>
    public bool Contains(uint spamScore)
    {
      return spamScore >= _minimumScore && spamScore <= _maximumScore;
    }
  }
}
