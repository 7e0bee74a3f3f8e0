using System;
using System.Runtime.Serialization;

namespace PellaLor.Common.License
{
  /// <summary>
  /// Determines the type of a licence key. The values are bit flags: TRIAL (1) marks a trial key
  /// and each edition derives its own key types from this class (2, 4, ...), so a trial key of a
  /// type is TRIAL | type.
  /// </summary>
  [Serializable]
  public class LicenseKeyTypeEnum : ByteEnum
  {
    /// <summary>
    /// Trial key
    /// </summary>
    public static readonly LicenseKeyTypeEnum TRIAL = new LicenseKeyTypeEnum(1, "TRIAL");

    protected LicenseKeyTypeEnum(byte value, string description)
      : base(value, description)
    {
    }

    /// <summary>
    /// Deserialization constructor
    /// </summary>
    protected LicenseKeyTypeEnum(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #region operators overloading

#pragma warning disable CS0660,CS0661
    public static LicenseKeyTypeEnum operator |(LicenseKeyTypeEnum a, LicenseKeyTypeEnum b)
    {
      return ResolveType((byte) (a.Value | b.Value));
    }

    public static LicenseKeyTypeEnum operator &(LicenseKeyTypeEnum a, LicenseKeyTypeEnum b)
    {
      return ResolveType((byte) (a.Value & b.Value));
    }

    /// <summary>
    /// Plain byte subtraction: callers only subtract a flag they know to be set, which clears it.
    /// </summary>
    public static LicenseKeyTypeEnum operator -(LicenseKeyTypeEnum a, LicenseKeyTypeEnum b)
    {
      return ResolveType((byte) (a.Value - b.Value));
    }
#pragma warning restore CS0660,CS0661

    public static implicit operator byte(LicenseKeyTypeEnum type)
    {
      return type.Value;
    }

    public static explicit operator LicenseKeyTypeEnum(byte value)
    {
      return ResolveType(value);
    }

    /// <summary>
    /// 1 returns TRIAL; any other byte, such as a combination of flags or an edition's type, gets
    /// a new instance described as "Resolved:" plus the number. Instances compare by value, so it
    /// equals the edition's static field of that value.
    /// </summary>
    protected static LicenseKeyTypeEnum ResolveType(byte value)
    {
      if (value == TRIAL.Value)
      {
        return TRIAL;
      }
      return new LicenseKeyTypeEnum(value, Convert.ToString("Resolved:" + value));
    }

    #endregion operators overloading
  }
}
