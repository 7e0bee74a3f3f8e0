using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.Policy.PolicyAction
{
  /// <summary>
  /// A policy action could not be applied; ModuleGUID names the action module that failed.
  /// </summary>
  [Serializable]
  public class PolicyActionException : Exception
  {
    private readonly Guid _moduleGUID;

    public PolicyActionException(Guid moduleGUID, string message)
      : this(moduleGUID, message, null)
    {
    }

    public PolicyActionException(Guid moduleGUID, string message, Exception innerException)
      : base(message, innerException)
    {
      _moduleGUID = moduleGUID;
    }

    protected PolicyActionException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      _moduleGUID = (Guid)info.GetValue("ModuleGUID", typeof(Guid));
    }

    /// <summary>
    /// The module GUID of the action that failed.
    /// </summary>
    public Guid ModuleGUID
    {
      get { return _moduleGUID; }
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("ModuleGUID", _moduleGUID);
    }
  }
}
